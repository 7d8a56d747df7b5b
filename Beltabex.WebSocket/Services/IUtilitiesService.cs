using Beltabex.WebSocket.ServiceModel;

namespace Beltabex.WebSocket.Services
{
    public interface IUtilitiesService
    {
        /// <summary>
        /// Runs the service; a null result means the reply goes to the client later, through the
        /// connection.
        /// </summary>
        ParserResponse Run();
    }
}
