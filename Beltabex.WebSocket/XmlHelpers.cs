/*
 * Extension methods that read the first node matching an XPath expression under an XmlNode and
 * convert its text. When the node is missing or its text does not convert, they return a fallback
 * value instead of throwing.
 */
using System;
using System.Xml;
using System.Net;

namespace Beltabex.WebSocket
{
    public static class XmlHelpers
    {
        public static string GetString(this XmlNode xmlNode, string nodeName)
        {
            var nodes = xmlNode.SelectNodes(nodeName);
            if (nodes.Count > 0)
                return nodes[0].InnerText;
            return null;
        }

        /// <summary>
        /// Invalid Base64 is caught by the empty catch and gives null, the same result as a missing
        /// node.
        /// </summary>
        public static byte[] GetDataFromBase64(this XmlNode xmlNode, string nodeName)
        {
            var nodes = xmlNode.SelectNodes(nodeName);
            if (nodes.Count > 0)
            {
                var strtxt = nodes[0].InnerText;
                try
                {
                    return Convert.FromBase64String(strtxt);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Has the same shape as the framework TryParse methods, so IPAddress.TryParse,
        /// Boolean.TryParse and Int32.TryParse can be passed directly.
        /// </summary>
        delegate bool TryParseCallback<T>(string stringValue, out T typedValue);

        // Trova il node @nodeName, lo legge come stringa e lo converte nel tipo T
        static T GetWithTryParse<T>(this XmlNode xmlNode, string nodeName, TryParseCallback<T> tryParseCallback)
        {
            // The fallback is default(T): null for IPAddress, false for bool and 0 for int. A
            // missing node therefore looks the same to callers as a literal false or 0.
            XmlNodeList nodes = xmlNode.SelectNodes(nodeName);
            T result;
            if (nodes.Count > 0 && tryParseCallback(nodes[0].InnerText, out result))
                return result;
            return default(T);
        }

        public static IPAddress GetIPAddress(this XmlNode xmlNode, string nodeName)
        {
            return GetWithTryParse<IPAddress>(xmlNode, nodeName, IPAddress.TryParse);
        }

        public static bool GetBoolean(this XmlNode xmlNode, string nodeName)
        {
            return GetWithTryParse<bool>(xmlNode, nodeName, Boolean.TryParse);
        }

        public static int GetInt32(this XmlNode xmlNode, string nodeName)
        {
            return GetWithTryParse<int>(xmlNode, nodeName, Int32.TryParse);
        }

        /// <summary>
        /// Returns null rather than default when the node is missing or the text does not parse.
        /// Enum.TryParse also accepts numeric text, so "7" parses even if no member has that value,
        /// and the name match is case-sensitive.
        /// </summary>
        public static T? GetEnum<T>(this XmlNode xmlNode, string nodeName) where T : struct // È "vincolato" dal struct
        {
            T result;
            if (Enum.TryParse(xmlNode.GetString(nodeName), out result))
                return result;
            return null;
        }
    }
}
