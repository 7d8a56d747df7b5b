/*
 * Holds a file path with content, an MD5 string and an encoding name, all as plain strings.
 */
using System;

namespace Beltabex.WebSocket.ServiceModel.Requests
{
    public class FileWriteRequest
    {
        public String FilePath { get; set; }
        public String FileMD5Content { get; set; }
        public String FileContent { get; set; }
        public String Encoding { get; set; }
    }
}
