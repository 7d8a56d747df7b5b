/*
 * Base for services that reply over the connection given at construction through
 * SendMessageToClient, so a subclass can still answer after Run has returned.
 */
using Beltabex.WebSocket.ServiceModel;

namespace Beltabex.WebSocket.Services
{
    public abstract class BaseUtilitiesServiceWithConnection : IUtilitiesService
    {        
        private readonly IConnection _connectionInfo;

        protected BaseUtilitiesServiceWithConnection(IConnection connection)
        {
            _connectionInfo     =   connection;
        }             

        public abstract ParserResponse Run();

        protected void SendMessageToClient(ParserResponse response)
        {
            _connectionInfo.Send(response);
        }
    }
}
