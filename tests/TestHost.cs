using System;
using System.IO;
using System.Text;
using Fiddler;
using QualeTor;
using Xunit;

// Willow keeps its state in statics, as in the host: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the stand-in host once per run on a fresh copy of out/Fiddler (InstallPath points at
    /// it) and loads Willow in it through OnLoad, as the host does.
    /// </summary>
    internal static class TestHost
    {
        private static readonly object m_Lock = new object();
        private static Willow m_Willow;

        /// <summary>The host folder of this run, with a trailing '/'.</summary>
        internal static string Folder { get; private set; }

        internal static Willow Willow
        {
            get
            {
                lock (m_Lock)
                {
                    if (m_Willow == null)
                    {
                        string source = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../out/Fiddler"));
                        Folder = Path.Combine(Path.GetTempPath(), "willow-" + Guid.NewGuid().ToString("N")) + "/";
                        CopyFolder(source, Folder);
                        Host.Prepare(Folder);
                        m_Willow = new Willow();
                        Host.AddExtension(m_Willow);
                        // A tray icon left at the end hangs the runner's unload, as the host's unload would take it away.
                        AppDomain.CurrentDomain.DomainUnload += delegate { Notify.HideNotifyIcon(); };
                    }
                    return m_Willow;
                }
            }
        }

        /// <summary>Replays one session through the host, with Willow loaded.</summary>
        internal static Session Run(string method, string url, int status = 200, string contentType = "text/html", string body = "")
        {
            Willow.ToString();
            Session session = new Session(method, url, status, contentType, Encoding.UTF8.GetBytes(body));
            Host.Replay(session);
            return session;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }
    }
}
