/*
 * Turns a /Command XML message into a BadgeCreditsRequest and runs it on an AxessTMCUSBWorker,
 * returning an AxessTmcUsbParserResponse. The worker is created on the first message and kept in a
 * field, so later messages on the same connection reuse it. The connection's OnDispose event
 * disposes the worker when the client leaves.
 */
using Beltabex.WebSocket.ServiceModel;
using Beltabex.WebSocket.ServiceModel.Requests;
using Beltabex.WebSocket.ServiceModel.Responses;
using System.Linq;
using System.Xml;

namespace Beltabex.WebSocket.Parsers.AxessTMCUSB
{
    /// <summary>
    /// Reads a BadgeCreditsRequest from the command's children and runs it on the card reader.
    /// One parser, and one worker, per connection: the worker is disposed with the connection.
    /// </summary>
    public class AxessTMCUSBParser : BaseParser
    {
        private AxessTMCUSBWorker _worker;

        public override ParserResponse ParseMessage(XmlDocument xmlDocument)
        {
            var command = xmlDocument.SelectSingleNode("/Command");
            var request = new BadgeCreditsRequest
            {
                CommandType     =   command.GetEnum<BadgeCreditsCommandType>("CommandType"),
                SectorAddress   =   command.GetString("SectorAddress"),
                SectorPassword  =   command.GetString("SectorPassword"),
                Offset          =   command.GetInt32("Offset"),
                Length          =   command.GetInt32("Length"),
                Values          =   command.GetString("Values")
            };

            // The worker is created on first use, and the OnDispose handler is added only then, so
            // a connection subscribes once however many messages it sends.
            if (_worker == null)
            {
                _worker = new AxessTMCUSBWorker();
                Connection.OnDispose += (sender, args) => _worker.Dispose();
            }

            var response = new AxessTmcUsbParserResponse();
            switch (request.CommandType)
            {
                case BadgeCreditsCommandType.ReadBadgeNumber:
                    response.NumeroTessera  =   _worker.ReadNumber();
                    // A null or empty number counts as failure, and the generic message below is
                    // then filled in.
                    response.Success        =   !string.IsNullOrEmpty(response.NumeroTessera);
                    break;
                case BadgeCreditsCommandType.ReadValues:
                    var values              =   _worker.ReadValues(request.SectorAddress, request.SectorPassword, request.Offset, request.Length);
                    // Converted to ints because Json.NET writes a byte array as a Base64 string;
                    // for example, bytes 10 and 255 give [10,255].
                    response.Values         =   values?.Select(b => (int)b).ToArray();
                    response.Success        =   values != null;
                    break;
                case BadgeCreditsCommandType.WriteValues:
                    response.Success        =   _worker.WriteValues(request.SectorAddress, request.SectorPassword, request.Values);
                    break;
                case BadgeCreditsCommandType.WaitForBadge:
                    // Success is set without any result from the worker, which is handed the
                    // connection itself.
                    _worker.WaitPassaggioTessera(Connection);
                    response.Success        =   true;
                    break;
                case BadgeCreditsCommandType.StopWaitingForBadge:
                    _worker.Dispose();
                    response.Success        =   true;
                    break;
                default:
                    response.Message        =   "Missing or unknown CommandType.";
                    break;
            }

            // Any branch that failed without setting Message gets this text; the default branch
            // has set its own, so it keeps it.
            if (!response.Success && response.Message == null)
                response.Message = "Badge reader not found or no answer.";
            return response;
        }
    }
}
