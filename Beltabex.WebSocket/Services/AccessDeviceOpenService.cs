/*
 * Opens an access gate by choosing a worker from a static table keyed by the request's model
 * string and passing it the address, device ID, message, beep flag and relay time. The table is
 * built once by the static constructor and is shared by every instance of the service. Run replies
 * BAD_IPADDRESS when no address is given and MODEL_NOTSUPPORTED when the model has no worker.
 * Otherwise it calls OpenGate and sets Success as soon as that call returns.
 */
using Beltabex.WebSocket.Parsers.AccessDevice;
using Beltabex.WebSocket.ServiceModel;
using Beltabex.WebSocket.ServiceModel.Requests;
using System.Collections.Generic;

namespace Beltabex.WebSocket.Services
{
    class AccessDeviceOpenService : IUtilitiesService
    {
        private readonly AccessDeviceOpenRequest _accessDeviceOpenRequest;
        private static readonly Dictionary<string, IAccessDeviceWorker> _workers;

        static AccessDeviceOpenService()
        {
            var axessX1Worker       =   new AxessX1Worker();
            var ivreaWebWorker      =   new IvreaWebWorker();
            var beltabexLACWorker  =   new BeltabexLACWorker();

            // Keys are matched exactly and case-sensitively by the default comparer. IvreaWeb,
            // IvreaNFC and Ivrea125 all map to the same worker object, so that object serves all
            // three models across all service instances.
            _workers                =   new Dictionary<string, IAccessDeviceWorker>
            {
                { "AxessX1X2", axessX1Worker },
                { "IvreaWeb",   ivreaWebWorker},
                { "IvreaNFC",   ivreaWebWorker},
                { "Ivrea125",   ivreaWebWorker},
                { "BeltabexLAC", beltabexLACWorker}
            };
        }

        public AccessDeviceOpenService(AccessDeviceOpenRequest accessDeviceOpenRequest)
        {
            _accessDeviceOpenRequest = accessDeviceOpenRequest;
        }

        /// <summary>
        /// Returns null for an unknown model, which Run reports as MODEL_NOTSUPPORTED. A null
        /// modelType makes ContainsKey throw ArgumentNullException.
        /// </summary>
        private IAccessDeviceWorker GetAccessDeviceWorker(string modelType)
        {
            if(_workers.ContainsKey(modelType))
            {
                return _workers[modelType];
            }

            return null;
        }

        public ParserResponse Run()
        {
            var response = new ParserResponse();

            // Only a null address is rejected; the model is checked afterwards, so a request
            // missing both gets BAD_IPADDRESS.
            if(_accessDeviceOpenRequest.IPAddress == null)
            {
                response.Success    =   false;
                response.Message    =   "BAD_IPADDRESS";
            }
            else
            {
                var worker  =   GetAccessDeviceWorker(_accessDeviceOpenRequest.Model);

                if(worker != null)
                {
                    worker.OpenGate(
                        _accessDeviceOpenRequest.IPAddress, 
                        _accessDeviceOpenRequest.DeviceUID, 
                        _accessDeviceOpenRequest.Message,
                        _accessDeviceOpenRequest.Beep,
                        _accessDeviceOpenRequest.RelayTime
                    );

                    response.Success = true;
                }
                else
                {
                    response.Success    =   false;
                    response.Message    =   "MODEL_NOTSUPPORTED";
                }

            }


            return response;
        }
    }
}
