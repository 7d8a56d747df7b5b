/*
 * Names an executable to run and the System.Diagnostics window style for its process.
 */
using System.Diagnostics;

namespace Beltabex.WebSocket.ServiceModel.Requests
{
    public class ProcessRunRequest
    {
        public ProcessWindowStyle ProcessWindowStyle { get; set; }
        public string ExeFileName { get; set; }
    }
}
