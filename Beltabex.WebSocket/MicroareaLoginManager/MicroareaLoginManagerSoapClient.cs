using System.ServiceModel;

namespace Beltabex.WebSocket.MicroareaLoginManager
{
    [ServiceContract(Namespace = "http://microarea.it/LoginManager/")]
    public interface MicroareaLoginManagerSoap
    {
        /// <summary>
        /// Returns 0 and a fresh token when the credentials are accepted, else an error code.
        /// </summary>
        [OperationContract]
        int LoginCompact(ref string userName, ref string companyName, string password, string productKey, bool overwriteLogin, out string authenticationToken);

        [OperationContract]
        void LogOff(string authenticationToken);
    }

    /// <summary>
    /// SOAP client of the ERP's LoginManager service; the caller sets Endpoint.Address.
    /// </summary>
    public class MicroareaLoginManagerSoapClient : ClientBase<MicroareaLoginManagerSoap>, MicroareaLoginManagerSoap
    {
        public MicroareaLoginManagerSoapClient()
            : base(new BasicHttpBinding(), new EndpointAddress("http://localhost/LoginManager/LoginManager.asmx"))
        {
        }

        public int LoginCompact(ref string userName, ref string companyName, string password, string productKey, bool overwriteLogin, out string authenticationToken)
        {
            return Channel.LoginCompact(ref userName, ref companyName, password, productKey, overwriteLogin, out authenticationToken);
        }

        public void LogOff(string authenticationToken)
        {
            Channel.LogOff(authenticationToken);
        }
    }
}
