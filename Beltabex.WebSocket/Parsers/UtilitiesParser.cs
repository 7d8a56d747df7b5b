using Beltabex.WebSocket.ServiceModel;
using Beltabex.WebSocket.Services;
using System.Xml;

namespace Beltabex.WebSocket.Parsers
{
    /// <summary>
    /// Runs the service that the factory builds for the command. Services with a connection send
    /// their own reply, so only the others' result is returned.
    /// </summary>
    public class UtilitiesParser : BaseParser
    {
        private readonly IUtilitiesServiceFactory _serviceFactory;

        public UtilitiesParser(IUtilitiesServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory;
        }

        public override ParserResponse ParseMessage(XmlDocument xmlDocument)
        {
            var service = _serviceFactory.CreateService(Connection, xmlDocument);
            if (service == null)
            {
                return new ParserResponse
                {
                    Success = false,
                    Message = $"Service '{xmlDocument.SelectSingleNode("/Command").GetString("Service")}' not supported."
                };
            }

            var response = service.Run();
            return service is BaseUtilitiesServiceWithConnection ? null : response;
        }
    }
}
