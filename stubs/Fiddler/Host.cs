// Stand-in for Fiddler (a web debugging proxy host program, not available): the host's own program.
// It records its folder, loads the extensions from its Scripts folder and replays a file of
// sessions through them instead of proxying live traffic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Fiddler
{
    internal static class Host
    {
        private static List<IFiddlerExtension> m_Extensions = new List<IFiddlerExtension>();
        private static string m_Folder;

        [STAThread]
        private static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Prepare(folder);
            LoadExtensions(Path.Combine(folder, "Scripts"));
            FiddlerApplication.UI.FormClosing += delegate { Unload(); };
            if (args.Length > 0)
            {
                string baseFolder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
                foreach (string line in File.ReadAllLines(args[0]))
                {
                    try
                    {
                        Session oSession = ParseLine(line, baseFolder);
                        if (oSession != null)
                            Replay(oSession);
                    }
                    catch (Exception ex)
                    {
                        FiddlerApplication.Log.LogString(String.Format("Replay failed: {0}: {1}", line, ex));
                    }
                }
            }
            Application.Run(FiddlerApplication.UI);
        }

        // 记下安装目录（末尾带 '/'），建主窗口
        internal static void Prepare(string installFolder)
        {
            m_Folder = installFolder;
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Fiddler2"))
            {
                rk.SetValue("InstallPath", installFolder.TrimEnd('/') + "/");
                rk.Flush();// 马上写盘，别的进程（安装程序）读得到
            }
            FiddlerApplication.UI = new frmViewer();
        }

        internal static void AddExtension(IFiddlerExtension ext)
        {
            m_Extensions.Add(ext);
            ext.OnLoad();
        }

        // 每个 DLL 中实现 IFiddlerExtension 的公开非抽象类各建一个
        internal static void LoadExtensions(string scriptsFolder)
        {
            if (!Directory.Exists(scriptsFolder))
            {
                return;
            }
            string[] files = Directory.GetFiles(scriptsFolder, "*.dll");
            Array.Sort(files);
            foreach (string file in files)
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                    {
                        if (type.IsClass && !type.IsAbstract && typeof(IFiddlerExtension).IsAssignableFrom(type))
                        {
                            AddExtension((IFiddlerExtension)Activator.CreateInstance(type));
                        }
                    }
                }
                catch (Exception ex)
                {
                    FiddlerApplication.Log.LogString(String.Format("Extension load failed: {0}: {1}", Path.GetFileName(file), ex));
                }
            }
        }

        // 一行一个会话：方法 URL 状态码 Content-Type 响应体文件（相对 baseFolder；'-' 表示无）
        internal static Session ParseLine(string line, string baseFolder)
        {
            string[] parts = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#"))
            {
                return null;
            }
            if (parts.Length != 5)
            {
                throw new FormatException("expected: method URL status content-type body-file");
            }
            byte[] body = parts[4] == "-" ? new byte[0] : File.ReadAllBytes(Path.Combine(baseFolder, parts[4]));
            return new Session(parts[0], parts[1], Int32.Parse(parts[2]), parts[3] == "-" ? null : parts[3], body);
        }

        // 请求 -> (x-breakrequest 时扣住) -> 回应 -> 列表 -> 输出一行
        internal static void Replay(Session oSession)
        {
            foreach (IFiddlerExtension ext in m_Extensions)
            {
                if (ext is IAutoTamper)
                    ((IAutoTamper)ext).AutoTamperRequestBefore(oSession);
            }
            if (oSession[@"x-breakrequest"] != null)
            {
                oSession.m_Held = true;
                FiddlerApplication.UI.lvSessions.ShowSession(oSession);
                Print(oSession);
                return;
            }
            Respond(oSession);
        }

        internal static void Respond(Session oSession)
        {
            string file = oSession[@"x-replywithfile"];
            string overrideHost = oSession[@"x-overrideHost"];
            if (file != null)
            {
                if (!oSession.LoadResponseFromFile(FindResponseFile(file)))
                {
                    oSession.responseCode = 404;
                    oSession.oResponse = new ServerChunk();
                    oSession.oResponse["Content-Type"] = "text/plain";
                    oSession.responseBodyBytes = Encoding.UTF8.GetBytes("File not found: " + file);
                }
                oSession[@"x-repliedwithfile"] = file;
            }
            else if (overrideHost != null)
            {
                // 连到改写的主机
                string ip;
                int port = oSession.port;
                Utilities.CrackHostAndPort(overrideHost, out ip, ref port);
                oSession[@"x-hostIP"] = ip;
            }
            foreach (IFiddlerExtension ext in m_Extensions)
            {
                if (ext is IAutoTamper)
                    ((IAutoTamper)ext).AutoTamperResponseBefore(oSession);
            }
            FiddlerApplication.UI.lvSessions.ShowSession(oSession);
            Print(oSession);
        }

        // x-replywithfile: 给出的文件, 否则按文件名在 ResponseTemplates, 再在 我的文档\Fiddler2\Responses 中找
        private static string FindResponseFile(string file)
        {
            string[] places = { Path.GetFullPath(file), Path.Combine(m_Folder, "ResponseTemplates", file),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Fiddler2", "Responses", file) };
            return places.FirstOrDefault(File.Exists) ?? file;
        }

        private static void Print(Session oSession)
        {
            FiddlerApplication.Log.LogString(String.Format("#{0} {1} {2} {3} bytes [{4}]", oSession.id,
                oSession.m_Held ? "held" : oSession.responseCode.ToString(), oSession.fullUrl,
                oSession.responseBodyBytes.Length, String.Join("; ", oSession.oFlags.Select(f => f.Key + "=" + f.Value))));
        }

        internal static void Unload()
        {
            foreach (IFiddlerExtension ext in m_Extensions)
            {
                ext.OnBeforeUnload();
            }
        }
    }
}
