using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class SetupTests
    {
        /// <summary>
        /// WillowSetup reads its package beside its own exe (Application.StartupPath), so it runs as a
        /// process from out/WillowSetup; with no display its closing message box cannot open and the
        /// process ends right after CopyFiles.
        /// </summary>
        [Fact]
        public void InstallSeedsOnlyMissingFilesAndRemovesInit()
        {
            string package = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../out/WillowSetup")) + "/";
            string fiddler = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N")) + "/";
            string willow = fiddler + "Scripts/Willow/";
            Directory.CreateDirectory(willow);
            File.WriteAllText(willow + "data.xml", "<kept/>");
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Fiddler2");
            object old = key.GetValue("InstallPath");
            string log;
            key.SetValue("InstallPath", fiddler);
            key.Flush();
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + package + "WillowSetup.exe\"");
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                psi.EnvironmentVariables.Remove("DISPLAY");
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process p = Process.Start(psi))
                {
                    log = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                }
            }
            finally
            {
                if (old != null) key.SetValue("InstallPath", old); else key.DeleteValue("InstallPath", false);
                key.Close();
            }
            Assert.True(File.Exists(fiddler + "Scripts/QualeTor.dll"), log);
            // the image tools that ImageOpt runs
            Assert.Equal(new[] { "PngOptimizerCL.exe", "jpegtran.exe" }, Directory.GetFiles(fiddler + "Scripts", "*.exe").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.True(File.Exists(willow + "schema.xml") && File.Exists(willow + "report.xml"));
            Assert.Equal(Directory.GetFiles(package + "Scripts/Willow/formatter").Length, Directory.GetFiles(willow + "formatter", "*.js").Length);
            Assert.Equal(File.ReadAllText(package + "Scripts/Willow/init/config.xml"), File.ReadAllText(willow + "config.xml"));
            Assert.Equal("<kept/>", File.ReadAllText(willow + "data.xml"));
            Assert.False(Directory.Exists(willow + "init"));
        }
    }
}
