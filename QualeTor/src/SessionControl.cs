/*
 * Rewrites Fiddler sessions in two steps. Before a request is sent, it applies host overrides,
 * extension action lists and response rules from WillowData, and records the matched display
 * settings on the session. Before the response is shown, it checks text bodies for a UTF-8 BOM,
 * optimizes images, hides sessions that no rule touched, and beautifies JavaScript, CSS or HTML
 * through a script engine. The shared static state is the settings that InitSessionConfig loads,
 * which must run first or every toggle stays off, and the per-file merge timestamps that decide
 * when a merged target is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Fiddler;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;
using Microsoft.JScript;
using System.Xml;
using Newtonsoft.Json;

namespace QualeTor
{
    class SessionControl
    {
        /// <summary>
        /// Session flag that ControlSessionShow sets on every session a rule, host or extension
        /// matched; when OnlyShow is on, AutoTamperResponseBefore hides sessions that lack it.
        /// </summary>
        private const string FLAG_WILLOW = "willow-flag";
        /// <summary>
        /// Flag written with "True" to hide a session in the Fiddler list.
        /// </summary>
        private const string FLAG_FIDDLER_HIDE = "ui-hide";

        /// <summary>
        /// Last successful merge time, keyed by the merge-description file path given to
        /// DoMergeRule. A missing key makes IsOutOfDate report true, so the first request after
        /// start always rebuilds the target.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, DateTime> m_MergeTime = new System.Collections.Concurrent.ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// BOM Configs
        /// </summary>
        #region BOMConfig
        /// <summary>
        /// BOM Bytes
        /// </summary>
        private static byte[] BOMByte = new byte[] { 0xEF, 0xBB, 0xBF };
        /// <summary>
        /// Must equal the length of BOMByte, because hasBOM indexes both arrays with it.
        /// </summary>
        private static int BOMLength = 3;
        #endregion

        /// <summary>
        /// Toggles filled by InitSessionConfig; they stay false until it runs.
        /// </summary>
        private static bool m_isCheckBOM = false;
        public static bool IsCheckBOM { get { return m_isCheckBOM; } }
        /// <summary>
        /// Zero disables throttling; SetNetSpeed turns a positive value into a trickle delay.
        /// </summary>
        private static int m_iNetSpeed = 0;
        public static int NetSpeed { get { return m_iNetSpeed; } }
        private static bool m_isOptImage = false;
        public static bool IsOptImage { get { return m_isOptImage; } }
        private static bool m_isOnlyShow = false;
        public static bool IsOnlyShow { get { return m_isOnlyShow; } }

        /// <summary>
        /// 启用willow
        /// </summary>
        private static bool m_isEnabledWillow = true;
        public static bool IsEnabledWillow { get { return m_isEnabledWillow; } set { m_isEnabledWillow = value; } }

        /// <summary>
        /// 自动格式化
        /// </summary>
        private static bool m_isAutoFormat = true;
        public static bool IsAutoFormat { get { return m_isAutoFormat; } set { m_isAutoFormat = value; } }

        /// <summary>
        /// Javascript Engine
        /// </summary>
        private static ScriptEngine m_JSEngine = null;
        public static ScriptEngine JSEngine { get { return m_JSEngine; } set { m_JSEngine = value; } }

        /// <summary>
        /// Tested against the file extension including its dot, such as ".qzmin"; the pattern is
        /// unanchored, so any extension that contains either word matches.
        /// </summary>
        private static Regex m_WillowFileType = new Regex(@"willow|qzmin", RegexOptions.IgnoreCase);
        /// <summary>
        /// text类型的资源
        /// ==text/plain:.txt,.as,.logic,.vm,.resx,.resw,.phtml,.aspx,.ascx,.asax
        /// ==text/html:.html,.htm
        /// ==text/css:.css,
        /// ==text/javascript:.js,.json
        /// ==application/x-javascript,application/javascript:.js
        /// </summary>
        private static readonly string m_TextType = "text/plain|text/html|text/css|text/javascript|application/x-javascript|application/javascript|application/json";
        /// <summary>
        /// Keeps the text before the first '#' or '?' and turns forward slashes into backslashes,
        /// e.g. "/a/b.js?v=1" becomes "\a\b.js". The pattern can match zero characters, so the
        /// match always succeeds.
        /// </summary>
        internal static string ChangeUrlToPath(string url)
        {
            Regex RegexUrl = new Regex("[^#?]*");
            if (RegexUrl.Match(url).Success)
            {
                url = RegexUrl.Match(url).Value;
            }
            return url.Replace("/", "\\");
        }

        /// <summary>
        /// Actions containing "-SESSION_" are returned unchanged. In local mode, a rule whose
        /// WillowData names a merge file is redirected to the merged target. Otherwise the action
        /// is placed under the user path with colons removed, e.g. "C:\x\y.js" becomes the user
        /// path followed by "C\x\y.js".
        /// </summary>
        internal static string ChangeToUserPath(string sAction, string sWillowData)
        {
            if (sAction.IndexOf("-SESSION_") != -1)//排除规则标示的
            {
                return sAction;
            }
           
            if (DataHandle.IsLocal)
            {
                if (!String.IsNullOrEmpty(sWillowData))
                {
                    string extension = Path.GetExtension(sWillowData);
                    if (m_WillowFileType.IsMatch(extension))
                    {
                        sAction = DoMergeRule(sWillowData, extension);
                    }
                }
                return sAction;
            }
            else
            {
                return String.Format(@"{0}{1}", UserData.GetUserPath(), sAction.Replace(":", ""));
            }
        }

        /// <summary>
        /// Reads a merge description, either a .qzmin JSON file converted to XML under a
        /// "WillowMerge" root or any other file loaded as XML. It takes the first projects entry's
        /// target and include list, concatenates the include files in order, each followed by CRLF,
        /// and writes them to the target in the configured encoding. The target is rebuilt only
        /// when it is missing or an include is newer than the last merge. The method returns the
        /// target path, or the 404_Plain.dat template path on any failure.
        /// </summary>
        internal static string DoMergeRule(string path, string type)
        {
            if (File.Exists(path))
            {
                XmlDocument doc = null;
                StringBuilder sb = new StringBuilder();
                Encoding fileEncode = Encoding.UTF8;
                string filePath = String.Empty;
                try
                {
                    if (String.Equals(type, ".qzmin", StringComparison.OrdinalIgnoreCase))
                    {
                        // Comments are stripped before parsing because JSON itself has no comment
                        // syntax.
                        doc = JsonConvert.DeserializeXmlNode(JavaScriptTools.RemoveComment(
                            File.ReadAllText(path, Encoding.UTF8)), 
                            "WillowMerge");
                    }
                    else
                    {
                        doc = new XmlDocument();
                        doc.Load(path);                        
                    }
                }
                catch (Exception ex)
                {
                    // The parse error is reported, and the request is then answered with the 404
                    // template.
                    YUExceptionHandler.HandlerErr(new Exception(String.Format("文件格式错误：{0}", path)));
                    return String.Concat(Config.GetPath("ResponseTemplates"),
                                Path.DirectorySeparatorChar, @"404_Plain.dat");
                }
                // Only the first projects element is used.
                XmlNode node = doc.SelectSingleNode(@"//projects[1]/target");
                if (node == null)
                {
                    return String.Concat(Config.GetPath("ResponseTemplates"),
                                Path.DirectorySeparatorChar, @"404_Plain.dat");
                }
                string target = node.InnerText;
                // An empty target falls through to the 404 path at the end of the method.
                if (!String.IsNullOrEmpty(target))
                {
                    node = doc.SelectSingleNode(@"//encode");
                    if (node != null && !String.IsNullOrEmpty(node.InnerText))
                    {                        
                        try
                        {
                            // An unknown encoding name is ignored, so the files stay UTF-8.
                            fileEncode = Encoding.GetEncoding(node.InnerText);
                        }
                        catch (Exception ex)
                        { }                        
                    }
                    XmlNodeList nodeList = doc.SelectNodes(@"//projects[1]/include");
                    // With no include entries, no merge happens and the 404 path is returned.
                    if (nodeList != null && nodeList.Count > 0)
                    {
                        // A relative target is resolved against the merge file's folder, e.g.
                        // "out\all.js" next to "D:\p\a.qzmin" becomes "D:\p\out\all.js".
                        if (!Path.IsPathRooted(target))
                        {
                            target = String.Format(@"{0}{1}{2}",
                                Path.GetDirectoryName(path),
                                Path.DirectorySeparatorChar,
                                target);
                        }
                        FileInfo fi = new FileInfo(target);
                        // IsOutOfDate is only consulted when the target already exists.
                        if(!fi.Exists || (IsOutOfDate(nodeList, path)))
                        {
                            // The full name makes the returned path absolute.
                            target = fi.FullName;
                            for (int i = 0; i < nodeList.Count; i++)
                            {
                                filePath = nodeList[i].InnerText.Replace("/", "\\");
                                if (!Path.IsPathRooted(filePath))
                                {
                                    filePath = String.Format(@"{0}{1}{2}",
                                        Path.GetDirectoryName(path),
                                        Path.DirectorySeparatorChar,
                                        filePath);
                                }
                                // A missing include aborts the merge before anything is written,
                                // so an existing target and its timestamp stay as they were.
                                if (File.Exists(filePath))
                                {
                                    sb.AppendFormat("{0}\r\n", File.ReadAllText(filePath, fileEncode));
                                }
                                else
                                {
                                    return String.Concat(Config.GetPath("ResponseTemplates"),
                                                Path.DirectorySeparatorChar, @"404_Plain.dat");
                                }
                            }
                            File.WriteAllText(target, sb.ToString(), fileEncode);
                            // Recorded after the write succeeds; IsOutOfDate compares each
                            // include's write time against this value.
                            m_MergeTime[path] = DateTime.Now;
                        }
                        return target;
                    }

                }
            }
            return String.Concat(Config.GetPath("ResponseTemplates"),
                                Path.DirectorySeparatorChar, @"404_Plain.dat");
        }

        /// <summary>
        /// Returns true when the path has never been merged in this process, or when any include,
        /// resolved relative to the merge file, was written later than the recorded merge time.
        /// </summary>
        private static bool IsOutOfDate(XmlNodeList list, string path)
        {
            if (m_MergeTime.ContainsKey(path))
            {
                DateTime mergeTime = m_MergeTime[path];
                string filePath = null;//相对路径
                FileInfo fi = null;
                for (int i = 0; i < list.Count; i++)
                {
                    filePath = list[i].InnerText;
                    if (!Path.IsPathRooted(filePath))
                    {
                        filePath = String.Format(@"{0}{1}{2}",
                            Path.GetDirectoryName(path),
                            Path.DirectorySeparatorChar,
                            filePath);
                    }
                    fi = new FileInfo(filePath);
                    if (fi.LastWriteTime.CompareTo(mergeTime) > 0)
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses the display-settings row for the match kind, with the rule row as the default
        /// (including for Project). It then copies every column except "type" whose value is
        /// neither empty nor "false" into a "ui-" flag, e.g. column "BackColor" with "Red" sets
        /// "ui-backcolor" to "Red". The willow flag is set even when the row is null.
        /// </summary>
        internal static void ControlSessionShow(Session oSession, LevelRelationType type)
        {
            DataRow drv = DataHandle.DRRuleSession;
            if (type == LevelRelationType.OverrideHost)
            {
                drv = DataHandle.DRHostSession;
            }
            else if (type == LevelRelationType.Extension)
            {
                drv = DataHandle.DRExtenSession;
            }

            if (drv != null)
            {
                for (int i = 0; i < drv.Table.Columns.Count; i++)
                {
                    String caption = drv.Table.Columns[i].Caption;
                    if (caption.ToLower() != @"type" && drv[caption].ToString().ToLower() != "" && drv[caption].ToString().ToLower() != "false")
                    {
                        oSession[String.Format("ui-{0}", caption.ToLower())] = drv[caption].ToString();
                    }
                }
            }
            oSession[FLAG_WILLOW] = "true";
        }

        /// <summary>
        /// Saves the response body under sPath\hostname\path, with the query and fragment dropped.
        /// Paths with parent-directory segments are refused. The directory is created when needed,
        /// and the URL-to-file pair is recorded in TempProject. Returns the saved file name, or an
        /// empty string when nothing was saved.
        /// </summary>
        internal static string SaveSession(Session oSession, string sPath)
        {
            if (oSession == null && (File.Exists(sPath)))
            {
                return String.Empty;
            }
            else
            {
                StringBuilder stb = new StringBuilder();
                stb.Append(sPath + "\\");
                string relative = oSession.hostname + SessionControl.ChangeUrlToPath(oSession.PathAndQuery);//文件路径要兼容Windows
                // Refusing ".." segments keeps the written file inside sPath.
                if (HasParentSegment(relative))
                {
                    return String.Empty;
                }
                stb.Append(relative);
                String fullname = stb.ToString();
                // A URL ending in "/" would leave a trailing backslash, e.g. "...\host\a\" becomes
                // "...\host\a", so the body is saved as a file named after the last folder.
                if (fullname.EndsWith("\\"))
                {
                    fullname = fullname.Remove(fullname.Length - 1);
                }
                String path = Path.GetDirectoryName(fullname);

                if (!Directory.Exists(path))
                { Directory.CreateDirectory(path);}
                TempProject.AddRule(oSession.fullUrl, fullname);//保存录制备用
                if (oSession.SaveResponseBody(fullname))
                {
                    return fullname;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// A segment counts as a parent reference when it contains ".." and holds nothing but dots
        /// and trailing spaces, so "..", "..." and ".. " match while "a..b" does not. Both slash
        /// kinds are split.
        /// </summary>
        private static bool HasParentSegment(string relative)
        {
            foreach (string segment in relative.Split('\\', '/'))
            {
                if (segment.IndexOf("..", StringComparison.Ordinal) != -1 && segment.TrimEnd(' ', '.').Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 初始化错误回应设置
        /// </summary>
        internal static void InitSessionConfig()
        {
            // Empty values default to false or 0; any other value that is not a boolean or an
            // integer makes Convert throw.
            string value = DataHandle.GetValueByName(@"CheckBOM");
            m_isCheckBOM = System.Convert.ToBoolean(value == "" ? "false" : value);
            value = DataHandle.GetValueByName(@"OptImage");
            m_isOptImage = System.Convert.ToBoolean(value == "" ? "false" : value);
            value = DataHandle.GetValueByName(@"OnlyShow");
            m_isOnlyShow = System.Convert.ToBoolean(value == "" ? "false" : value);
            value = DataHandle.GetValueByName(@"NetSpeed");
            m_iNetSpeed = System.Convert.ToInt32(value == "" ? "0" : value);
        }

        internal static string GetCharset(Session oSession)
        {
            // Returns the charset parameter of Content-Type, e.g. "gbk" for "text/html;
            // charset=gbk".
            return oSession.oResponse.headers.GetTokenValue("Content-Type", "charset");
        }

        internal static bool IsTextResponse(Session oSession)
        {
            return IsTheTypeResponse(oSession, m_TextType);
        }

        /// <summary>
        /// A substring test of the response MIME type within the pipe-joined list, so "text/css"
        /// matches m_TextType. A null or empty list or MIME type gives false.
        /// </summary>
        internal static bool IsTheTypeResponse(Session oSession, string type)
        {
            if ((type != null) && (type != String.Empty) && !String.IsNullOrEmpty(oSession.oResponse.MIMEType) && (type.IndexOf(oSession.oResponse.MIMEType) != -1))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The state string is an unanchored regex over the numeric status, so "^5" matches 500 to
        /// 599 and "04" matches both 304 and 404.
        /// </summary>
        internal static bool IsTheStateResponse(Session oSession, string state)
        {
            if ((state != null) && (state != String.Empty))
            {
                Regex regex = new Regex(state);
                if (regex.IsMatch(oSession.responseCode.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 检查是否有BOM
        /// </summary>
        /// <param name="oSession"></param>
        /// <returns></returns>
        internal static bool CheckBOM(Session oSession)
        {
            // Runs only when the setting is on and the response is text. It scans every offset for
            // EF BB BF and stops at the first hit, alerting with that position: an info icon at
            // offset 0 and an error icon elsewhere.
            if ((oSession == null) || !m_isCheckBOM || !IsTextResponse(oSession))
            {
                return false;
            }
            else
            {
                byte[] buffer = oSession.responseBodyBytes;
                // The last start offset that still leaves three bytes, e.g. 7 for a 10-byte body;
                // a body shorter than three bytes gives a negative value and skips the loop.
                int ilength = buffer.Length - BOMLength;
                int i = 0;
                for (; i <= ilength; i++)
                {
                    if (hasBOM(buffer, i))
                    {
                        Notify.AlertUser(1500, @"BOM", String.Format("{0}(pos:{1}) has BOM(EF BB BF)", oSession.fullUrl, i), (i == 0) ? System.Windows.Forms.ToolTipIcon.Info : System.Windows.Forms.ToolTipIcon.Error);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The caller must make sure index + BOMLength does not pass the end of data.
        /// </summary>
        internal static bool hasBOM(byte[] data, int index)
        {
            for (int i = 0; i < BOMLength; i++)
            {
                if (data[index + i] != BOMByte[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fiddler reads response-trickle-delay as milliseconds per kilobyte; the integer division
        /// gives 20 for a speed of 50 and 0 for speeds above 1000.
        /// </summary>
        internal static void SetNetSpeed(Session oSession)
        {
            if (m_iNetSpeed > 0)
            {
                oSession["response-trickle-delay"] = (1000 / m_iNetSpeed).ToString();
            }
        }

        /// <summary>
        /// Skips HEAD and CONNECT, then tests the rules in order, and the first hit wins. A match
        /// is "REGEX:" with a pattern, "EXACT:" with a full URL, "*", or a case-insensitive
        /// substring. A hit sets x-replywithfile so Fiddler answers from that file, and records the
        /// rule display settings. An invalid regex only skips its rule.
        /// </summary>
        internal static bool DoRuleMatch(Session oSession)
        {
            if (!oSession.HTTPMethodIs("HEAD") && !oSession.HTTPMethodIs("CONNECT"))
            {
                DataRow[] willows = WillowData.RuleRow;
                string url = oSession.fullUrl;
                for (int i = 0; i < willows.Length; i++)
                {
                    string Match = willows[i]["Match"].ToString();
                    string Action = willows[i]["Action"].ToString();
                    string WillowData = willows[i]["WillowData"].ToString();
                    if (String.Empty != Action)//规则存在
                    {
                        /**如果是普通规则**/
                        if (Match.Length > 6 && Match.StartsWith("REGEX:", StringComparison.OrdinalIgnoreCase))
                        {
                            String pattern = Match.Substring(6);
                            try
                            {
                                Regex RegexUrl = new Regex(pattern);
                                if (!RegexUrl.Match(url).Success)
                                {
                                    continue;
                                }
                                oSession["x-replywithfile"] = ChangeToUserPath(Action, WillowData);
                                ControlSessionShow(oSession, LevelRelationType.ResponseRule);
                                return true;
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        else if (Match.Length > 6 && Match.StartsWith("EXACT:", StringComparison.OrdinalIgnoreCase))
                        {
                            if (Match.Substring(6).Equals(url, StringComparison.Ordinal))
                            {
                                oSession["x-replywithfile"] = ChangeToUserPath(Action, WillowData);
                                ControlSessionShow(oSession, LevelRelationType.ResponseRule);
                                return true;
                            }
                        }
                        else if (Match == @"*" || (!url.EndsWith("/") && url.IndexOf(Match, StringComparison.OrdinalIgnoreCase) > -1))
                        {
                            oSession["x-replywithfile"] = ChangeToUserPath(Action, WillowData);
                            ControlSessionShow(oSession, LevelRelationType.ResponseRule);
                            if (Match.EndsWith("/") && Action.EndsWith("\\"))
                            {
                                Regex RegexUrl = new Regex(String.Format("{0}[^#?]*", Regex.Escape(Match)));
                                if (RegexUrl.Match(url).Success)
                                {
                                    url = RegexUrl.Match(url).Value;
                                }
                                oSession["x-replywithfile"] = ChangeToUserPath(url.Replace(Match, Action).Replace("/", "\\"), WillowData);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        internal static bool DoHostMatch(Session oSession)
        {
            // The host list is scanned in order, and the first entry whose regex matches the
            // hostname sets the override and the host display settings.
            List<HostData> hosts = WillowData.HostList;
            string host = null;
            string IP = null;
            string url = oSession.hostname;
            Regex hostReg = null;//根据域名创建全并匹配
            for (int i = 0; i < hosts.Count; i++)
            {
                host = hosts[i].Host;
                IP = hosts[i].IP;
                hostReg = hosts[i].HostReg;
                if (String.Empty != host && hostReg != null && hostReg.IsMatch(url))
                {                    
                    DoHostReplace(oSession, IP);
                    ControlSessionShow(oSession, LevelRelationType.OverrideHost);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same match forms as DoRuleMatch, except that the substring form also matches
        /// URLs ending in "/". The first matching entry's action list is applied.
        /// </summary>
        internal static bool DoExtenMatch(Session oSession)
        {
            if (!oSession.HTTPMethodIs("HEAD") && !oSession.HTTPMethodIs("CONNECT"))
            {
                ExRule[] exlists = WillowData.ExRuleList;
                string url = oSession.fullUrl;
                string match;
                ExActionList extenlist;
                for (int i = 0; i < exlists.Length; i++)
                {
                    match = exlists[i].Match;
                    extenlist = exlists[i].List;
                    if (String.Empty != match && extenlist != null)
                    {
                        if (match.Length > 6 && match.StartsWith("REGEX:", StringComparison.OrdinalIgnoreCase))
                        {
                            String pattern = match.Substring(6);
                            try
                            {
                                Regex RegexUrl = new Regex(pattern);
                                if (!RegexUrl.Match(url).Success)
                                {
                                    continue;
                                }
                                doExtenShow(oSession, extenlist);
                                return true;
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        else if (match.Length > 6 && match.StartsWith("EXACT:", StringComparison.OrdinalIgnoreCase))
                        {
                            if (match.Substring(6).Equals(url, StringComparison.Ordinal))
                            {
                                doExtenShow(oSession, extenlist);
                                return true;
                            }
                        }
                        else if (match == @"*" || url.IndexOf(match, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            doExtenShow(oSession, extenlist);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static void doExtenShow(Session oSession, ExActionList exList)
        {
            // Display settings come first, so an action whose key is a "ui-" flag can overwrite
            // them.
            ControlSessionShow(oSession, LevelRelationType.Extension);
            if ((exList != null) && (exList.Actions != null) && (exList.Actions.Count > 0))
            {
                for (int i = 0; i < exList.Actions.Count; i++)
                {
                    // Trickle values are converted like SetNetSpeed, and zero or negative speeds
                    // are ignored. Other keys are copied straight into session flags, so a later
                    // action with the same key wins.
                    if (exList.Actions[i].Key == "x-overrideHost")
                    {
                        DoHostReplace(oSession, exList.Actions[i].Value);
                    }
                    else if (exList.Actions[i].Key == "response-trickle-delay")
                    {
                        // A non-numeric value makes Convert throw here.
                        int speed = System.Convert.ToInt32(exList.Actions[i].Value);
                        if (speed > 0)
                        {
                            oSession[exList.Actions[i].Key] = (1000 / speed).ToString();
                        }

                    }
                    else if (exList.Actions[i].Key == "request-trickle-delay")
                    {
                        int speed = System.Convert.ToInt32(exList.Actions[i].Value);
                        if (speed > 0)
                        {
                            oSession[exList.Actions[i].Key] = (1000 / speed).ToString();
                        }
                    }
                    else
                    {
                        oSession[exList.Actions[i].Key] = exList.Actions[i].Value;
                    }

                }
            }
        }

        private static void DoHostReplace(Session oSession, string sIP)
        {
            string ip = null;
            int port = oSession.port;
            Utilities.CrackHostAndPort(sIP, out ip, ref port);
            oSession["x-overrideHost"] = ip + ":" + port.ToString();
            // For HTTPS tunnels, the certificate keeps the original hostname, so the browser still
            // sees a matching name after redirection.
            if (oSession.isTunnel)
            {
                oSession["x-overrideCertCN"] = oSession.hostname;
            }

            oSession.bypassGateway = true;//hostip不经过代理网关，直接访问
        }

        #region 格式化JS
        public static void doFormatJS(Session oSession)
        {
            // Only successful responses whose Content-Type names javascript or ecmascript are
            // formatted, and only while auto-format is on.
            if (IsAutoFormat && oSession.responseCode == 200)
            {
                string content_type = oSession.oResponse["Content-Type"];
                if (content_type.IndexOf("javascript", StringComparison.OrdinalIgnoreCase) > -1 ||
                   content_type.IndexOf("ecmascript", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    MakeSessionPretty(oSession);
                }
            }
        }

        private static char[] m_ActionSeparator = new char[] { '|' };
        private static char[] m_ValueSeparator = new char[] { '=' };

        /// <summary>
        /// Creates the engine and loads its script on first use; once the engine field is set,
        /// later calls return true at once. A failure is shown in Fiddler's status bar.
        /// </summary>
        public static bool EnsureReady()
        {
            if (m_JSEngine != null)
            {
                return true;
            }
            try
            {
                m_JSEngine = new ScriptEngine();
                m_JSEngine.LoadJS();
                return true;
            }
            catch (Exception eX)
            {
                // Usually a missing file or exception compiling the script
                FiddlerApplication.UI.sbpInfo.Text = String.Format("Failure loading Formatter Javascript: {0}", eX.Message);
                return false;
            }
        }

        /// <summary>
        /// Decodes the body with the response encoding, with the BOM removed. It then picks
        /// BeautifyHTML, BeautifyCSS or BeautifyJS from Content-Type. When a result comes back, it
        /// replaces the body with CRLF line ends in the same encoding, updates Content-Length, and
        /// marks the session with a header and a background color. Returns the engine call's
        /// status.
        /// </summary>
        internal static bool MakeSessionPretty(Session oSession)
        {
            EnsureReady();
            // Decompressing and dechunking first lets the body be read as text, and keeps the new
            // Content-Length consistent with the bytes.
            oSession.utilDecodeResponse();
            string result = null;//1,2,0,文件处理后的数据
            string body = null;
            Encoding enc = Utilities.getResponseBodyEncoding(oSession);
            body = Utilities.GetStringFromArrayRemovingBOM(oSession.responseBodyBytes, enc);
            bool state;
            object[] param = new object[]{body};
            if (oSession.oResponse.headers.ExistsAndContains("Content-Type", "html"))
            {
                state =(m_JSEngine.DoMethod(oSession.id,@"BeautifyHTML",param, out result));
            }
            else if (oSession.oResponse.headers.ExistsAndContains("Content-Type", "css"))
            {
                state = (m_JSEngine.DoMethod(oSession.id, @"BeautifyCSS", param, out result));
            }
            else
            {
                state =(m_JSEngine.DoMethod(oSession.id,@"BeautifyJS",param, out result));
            }
            if (result != null)
            {
                result = result.Replace("\n", "\r\n");
                oSession.oResponse["X-FIDDLER-JS-FORMAT"] = "TRUE";
                oSession.responseBodyBytes = enc.GetBytes(result);
                // Recomputed because the beautified body is longer than the original.
                oSession.oResponse["Content-Length"] = oSession.responseBodyBytes.LongLength.ToString();
                oSession["ui-backcolor"] = "LightGoldenRodYellow";
            }            
            return state;
        }

        /// <summary>
        /// Throttling is applied before the empty-rules check, so NetSpeed works with no rules.
        /// Host, extension and rule matching then run in that order, each independently, so one
        /// request can receive all three.
        /// </summary>
        internal static void AutoTamperRequestBefore(Session oSession)
        {
            if(!m_isEnabledWillow)
            {
                return;
            }
            SetNetSpeed(oSession);
            if (WillowData.IsEmptyChecked())
            {
                return;
            }
            if (DoHostMatch(oSession))
            {
            }
            if (DoExtenMatch(oSession))
            {
            }
            if (DoRuleMatch(oSession))
            {
            }
        }

        /// <summary>
        /// On the response path, the BOM check, image optimization, hiding of untouched sessions
        /// and formatting each run only when enabled.
        /// </summary>
        internal static void AutoTamperResponseBefore(Session oSession)
        {
            if (!m_isEnabledWillow)
            {
                return;
            }
            #region
            if (m_isCheckBOM)
            {
                CheckBOM(oSession);
            }
            if (m_isOptImage)
            {
                ImageOpt.OptImage(oSession);
            }
            if (m_isOnlyShow)
            {
                if (!oSession.oFlags.ContainsKey(FLAG_WILLOW))
                {
                    oSession[FLAG_FIDDLER_HIDE] = Boolean.TrueString;                    
                }
            }
            doFormatJS(oSession);
            #endregion
        }

        /// <summary>
        /// Releases the script engine's loaded script when the extension unloads.
        /// </summary>
        internal static void OnBeforeUnload()
        {
            if (m_JSEngine != null)
            {
                m_JSEngine.ClearScript();
            }
        }        
        #endregion           
    }
}
