using System;

namespace Beltabex.WebSocket.ServiceModel
{
    /// <summary>
    /// Reply sent back to the client as JSON; subclasses add the fields of their job.
    /// </summary>
    public class ParserResponse
    {
        public Boolean Success { get; set; }
        public String Message { get; set; }
        public Exception Exception { get; set; }

        public static ParserResponse ExceptionResponse(Exception exception)
        {
            return new ParserResponse
            {
                Success     =   false,
                Message     =   exception.Message,
                Exception   =   exception
            };
        }
    }
}
