// Stand-in for Fiddler (a web debugging proxy host program, not available): one web session as the
// host replays it, its flags and its response headers and body.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
    public class Session
    {
        private static int m_Count = 0;
        private string m_Method;

        public int id;
        public string fullUrl;
        public string hostname;
        public int port;
        public string PathAndQuery = "";
        public bool bypassGateway;
        public int responseCode;
        public byte[] responseBodyBytes = new byte[0];
        public ServerChunk oResponse = new ServerChunk();
        // 会话标记，名字不分大小写
        public Dictionary<string, string> oFlags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal bool m_Held;
        internal ListViewItem m_Item;

        public Session(string method, string url, int responseCode, string contentType, byte[] responseBody)
        {
            id = ++m_Count;
            m_Method = method;
            fullUrl = url;
            this.responseCode = responseCode;
            if (!String.IsNullOrEmpty(contentType))
            {
                oResponse["Content-Type"] = contentType;
            }
            if (responseBody != null)
            {
                responseBodyBytes = responseBody;
            }
            oResponse["Content-Length"] = responseBodyBytes.Length.ToString();
            if (isTunnel)
            {
                port = 443;
                Utilities.CrackHostAndPort(url, out hostname, ref port);
            }
            else
            {
                Uri uri = new Uri(url);
                hostname = uri.Host;
                port = uri.Port;
                PathAndQuery = uri.PathAndQuery;
            }
        }

        #region Flags
        // 没有的标记读作 null，设为 null 即删除
        public string this[string flag]
        {
            get
            {
                string value;
                return oFlags.TryGetValue(flag, out value) ? value : null;
            }
            set
            {
                if (value == null)
                    oFlags.Remove(flag);
                else
                    oFlags[flag] = value;
                if (m_Item != null)
                    FiddlerApplication.UI.lvSessions.ShowSession(this);// 列表中的行随标记刷新
            }
        }
        #endregion

        public bool isTunnel
        {
            get { return HTTPMethodIs("CONNECT"); }
        }

        public bool HTTPMethodIs(string method)
        {
            return String.Equals(m_Method, method, StringComparison.OrdinalIgnoreCase);
        }

        #region Body
        // 解开 gzip/deflate 压缩的响应体
        public bool utilDecodeResponse()
        {
            string enc = oResponse["Content-Encoding"].Trim().ToLower();
            if (enc != "gzip" && enc != "deflate")
            {
                return false;
            }
            using (MemoryStream input = new MemoryStream(responseBodyBytes))
            using (Stream unzip = enc == "gzip" ? (Stream)new GZipStream(input, CompressionMode.Decompress) : new DeflateStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                unzip.CopyTo(output);
                responseBodyBytes = output.ToArray();
            }
            oResponse.headers.Remove("Content-Encoding");
            oResponse["Content-Length"] = responseBodyBytes.Length.ToString();
            return true;
        }

        public bool SaveResponseBody(string path)
        {
            try
            {
                File.WriteAllBytes(path, responseBodyBytes);
                return true;
            }
            catch (Exception ex)
            {
                FiddlerApplication.Log.LogString(String.Format("SaveResponseBody failed: {0}", ex.Message));
                return false;
            }
        }

        // 文件以 "HTTP/" 开头时是完整的响应（状态行、头、空行、体），否则只是响应体
        public bool LoadResponseFromFile(string path)
        {
            path = Path.GetFullPath(path);// 相对路径按当前目录；Mono 只对完整路径转换反斜杠
            if (!File.Exists(path))
            {
                return false;
            }
            byte[] data = File.ReadAllBytes(path);
            int start = 0;
            if (Encoding.ASCII.GetString(data, 0, Math.Min(5, data.Length)) == "HTTP/")
            {
                oResponse = new ServerChunk();
                // Latin-1 keeps one char per byte, so the text index is the byte index
                string text = Encoding.GetEncoding("iso-8859-1").GetString(data);
                int end = text.IndexOf("\r\n\r\n"), skip = 4;
                if (end < 0) { end = text.IndexOf("\n\n"); skip = 2; }
                if (end < 0) { end = text.Length; skip = 0; }
                string[] lines = text.Substring(0, end).Replace("\r", "").Split('\n');
                responseCode = Int32.Parse(lines[0].Split(' ')[1]);
                for (int i = 1; i < lines.Length; i++)
                {
                    int colon = lines[i].IndexOf(':');
                    if (colon > 0)
                        oResponse[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
                start = end + skip;
            }
            else
            {
                responseCode = 200;
                string type = MimeOf(Path.GetExtension(path));
                if (type != null)
                    oResponse["Content-Type"] = type;
            }
            responseBodyBytes = new byte[data.Length - start];
            Array.Copy(data, start, responseBodyBytes, 0, responseBodyBytes.Length);
            oResponse["Content-Length"] = responseBodyBytes.Length.ToString();
            return true;
        }

        private static string MimeOf(string ext)
        {
            switch (ext.ToLower())
            {
                case ".js": return "text/javascript";
                case ".css": return "text/css";
                case ".htm":
                case ".html": return "text/html";
                case ".json": return "application/json";
                case ".txt": return "text/plain";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
            }
            return null;
        }
        #endregion

        // 放行被主程序扣住的会话
        public void ThreadResume()
        {
            if (!m_Held)
            {
                return;
            }
            m_Held = false;
            FiddlerApplication.Log.LogString(String.Format("Session #{0} resumed", id));
            Host.Respond(this);
        }
    }

    public class ServerChunk
    {
        public HTTPHeaders headers = new HTTPHeaders();

        public string this[string name]
        {
            get { return headers[name]; }
            set { headers[name] = value; }
        }

        // Content-Type 中分号前的部分
        public string MIMEType
        {
            get { return headers["Content-Type"].Split(';')[0].Trim(); }
        }
    }

    public class HTTPHeaders : Dictionary<string, string>
    {
        public HTTPHeaders() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        // 没有的头读作空串
        public new string this[string name]
        {
            get
            {
                string value;
                return TryGetValue(name, out value) ? value : "";
            }
            set { base[name] = value; }
        }

        // 取头中 token=value 的 value，如 Content-Type 的 charset；没有时为 null
        public string GetTokenValue(string name, string token)
        {
            foreach (string part in this[name].Split(';', ','))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && String.Equals(part.Substring(0, eq).Trim(), token, StringComparison.OrdinalIgnoreCase))
                {
                    return part.Substring(eq + 1).Trim().Trim('"');
                }
            }
            return null;
        }

        public bool ExistsAndContains(string name, string value)
        {
            return ContainsKey(name) && this[name].IndexOf(value, StringComparison.OrdinalIgnoreCase) > -1;
        }
    }
}
