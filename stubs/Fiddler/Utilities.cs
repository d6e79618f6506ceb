// Stand-in for Fiddler (a web debugging proxy host program, not available): the helpers that
// extensions call on host and port strings and on response bodies.
using System;
using System.Linq;
using System.Text;

namespace Fiddler
{
    public static class Utilities
    {
        // "1.2.3.4:8080" -> 1.2.3.4 and 8080; without a port the given port is kept
        public static bool CrackHostAndPort(string hostPort, out string host, ref int port)
        {
            host = hostPort.Trim();
            int colon = host.LastIndexOf(':');
            if (colon > host.LastIndexOf(']') && (host.StartsWith("[") || host.IndexOf(':') == colon))
            {
                int value;
                if (!Int32.TryParse(host.Substring(colon + 1), out value))
                {
                    return false;
                }
                port = value;
                host = host.Substring(0, colon);
            }
            return host.Length > 0;
        }

        // Content-Type 的 charset，没有或不认识时用 UTF-8
        public static Encoding getResponseBodyEncoding(Session oSession)
        {
            string charset = oSession.oResponse.headers.GetTokenValue("Content-Type", "charset");
            if (!String.IsNullOrEmpty(charset))
            {
                try
                {
                    return Encoding.GetEncoding(charset);
                }
                catch (ArgumentException)
                {
                }
            }
            return Encoding.UTF8;
        }

        // 去掉开头的 BOM 再解码；BOM 表明的编码优先
        public static string GetStringFromArrayRemovingBOM(byte[] data, Encoding encoding)
        {
            if (data == null)
            {
                return String.Empty;
            }
            foreach (Encoding bom in new Encoding[] { Encoding.UTF8, Encoding.Unicode, Encoding.BigEndianUnicode })
            {
                byte[] preamble = bom.GetPreamble();
                if (data.Take(preamble.Length).SequenceEqual(preamble))
                {
                    return bom.GetString(data, preamble.Length, data.Length - preamble.Length);
                }
            }
            return encoding.GetString(data);
        }
    }
}
