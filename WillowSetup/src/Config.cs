using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace WillowSetup
{
    internal class Config
    {
        internal static string sRootKey = @"SOFTWARE\Microsoft\Fiddler2\";
        /// <summary>Path of where fiddler is installed</summary>
        internal static string sFiddler = Config.GetPath("Fiddler");

        /// <summary>My Documents path where fiddler settings reside</summary>
        internal static string sUserPath = Config.GetPath("MyDocs") + "\\Fiddler2\\";

        /// <summary>
        /// Retrieves default path values.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>relative string path</returns>
        internal static string GetPath(string key)
        {
            switch (key)
            {
                case "Fiddler":
                    //Fiddler is installed.
                    RegistryKey rKey = Registry.LocalMachine.OpenSubKey(Config.sRootKey);
                    string sRet = "";
                    if (rKey != null)
                    {
                        sRet = (string)rKey.GetValue("InstallPath");
                        rKey.Close();
                    }

                    return sRet;
                case "MyDocs":
                    string sPath = "C:";
                    try
                    {
                        sPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format("Failed to retrieve path to your My Documents folder.\nThis generally means you have a relative environment variable.\nDefaulting to C:\\\n\n{0}"
                            , e.Message));
                    }

                    return sPath;
                case "Pac":
                    return string.Format("{0}Scripts\\BrowserPAC.js", Config.sUserPath);
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Gets the registry path.
        /// </summary>
        /// <param name="sWhatPath">What path.</param>
        /// <returns></returns>
        public static string GetRegPath(string sWhatPath)
        {
            switch (sWhatPath)
            {
                case "Root":
                    return sRootKey;
                case "LMIsBeta":
                    return sRootKey;
                case "MenuExt":
                    return string.Format("{0}MenuExt\\", sRootKey);
                case "UI":
                    return string.Format("{0}UI\\", sRootKey);
                case "Dynamic":
                    return string.Format("{0}Dynamic\\", sRootKey);
                case "Prefs":
                    return string.Format("{0}Prefs\\", sRootKey);
                default:
                    break;
            }
            return sRootKey;
        }

        /// <summary>
        /// Determines whether [is app run] [the specified app name].
        /// </summary>
        /// <param name="name">The app name.</param>
        /// <returns>
        /// 	<c>true</c> if [is app run] [the specified name]; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsAppRun(string name)
        {
            Process[] plist = System.Diagnostics.Process.GetProcesses();
            foreach (Process p in plist)
            {
                try
                {
                    if (p.ProcessName.ToLower() + ".exe" == name.ToLower())
                    {
                        return true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // the process ended after the list was taken
                }
            }

            return false;
        }

        /// <summary>
        /// Kills the application run.
        /// </summary>
        /// <param name="name">The application name.</param>
        /// <returns></returns>
        internal static bool KillAppRun(string name)
        {
            Process[] plist = System.Diagnostics.Process.GetProcesses();
            foreach (Process p in plist)
            {
                if (p.ProcessName.ToLower() + ".exe" == name.ToLower())
                {
                    for (int i = 0; i < p.Threads.Count; i++)
                    {
                        p.Threads[i].Dispose();
                    }

                    p.Kill();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the dlls and scripts to where they need to be.
        /// </summary>
        /// <returns></returns>
        internal static string CopyFiles()
        {
            string sRun = Application.StartupPath;

            string sFiddlerFldr = Config.sFiddler;
            try
            {
                Copy(sRun + "\\Inspectors\\", sFiddlerFldr + "Inspectors\\", true, true);

                Copy(sRun + "\\Scripts\\", sFiddlerFldr + "Scripts\\", true, true);

                string[] files = Directory.GetFiles(sRun);
                string extension;
                foreach (string fileName in files)
                {
                    extension = Path.GetExtension(fileName).ToLower();
                    if ((extension == ".dll"))
                    {
                        File.Copy(fileName, sFiddlerFldr + "\\Scripts\\" + Path.GetFileName(fileName), true);
                    }
                }

                // create our folder in fiddler script directory
                if (!Directory.Exists(sFiddlerFldr + @"Scripts\Willow\"))
                {
                    Directory.CreateDirectory(sFiddlerFldr + @"Scripts\Willow\");
                }

                //only copy data if doesn't already exists.
                //user's data logins shouldn't be overrode.
                if (!File.Exists(sFiddlerFldr + @"Scripts\Willow\config.xml"))
                {
                    File.Copy(sRun + @"\Scripts\Willow\init\config.xml", sFiddlerFldr + @"Scripts\Willow\config.xml", false);
                }

                if (!File.Exists(sFiddlerFldr + @"Scripts\Willow\data.xml"))
                {
                    File.Copy(sRun + @"\Scripts\Willow\init\data.xml", sFiddlerFldr + @"Scripts\Willow\data.xml", false);
                }

                Directory.Delete(sFiddlerFldr + @"Scripts\Willow\init\", true);

            }
            catch (Exception e)
            {
                return e.Message;
            }

            return "";

        }

        /// <summary>
        /// Copies the specified files from directory to directory
        /// </summary>
        /// <param name="sourceDirName">Name of the source dir.</param>
        /// <param name="destDirName">Name of the dest dir.</param>
        /// <param name="overwrite">if set to <c>true</c> [overwrite].</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        internal static void Copy(string sourceDirName, string destDirName, bool overwrite, bool recursive)
        {
            if (sourceDirName.EndsWith(@"\") == false)
            {
                sourceDirName = sourceDirName + @"\";
            }

            if (destDirName.EndsWith(@"\") == false)
            {
                destDirName = destDirName + @"\";
            }

            if (Directory.Exists(sourceDirName))
            {
                DirectoryInfo dir = new DirectoryInfo(sourceDirName);
                string attributesWithoutHidden = dir.Attributes.ToString().Replace("Hidden", "");
                string extension = "";
                if (dir.Attributes.ToString().Length != attributesWithoutHidden.Length) { }
                else
                {
                    if (Directory.Exists(destDirName) == false)
                    {
                        Directory.CreateDirectory(destDirName);
                    }

                    string[] files = Directory.GetFiles(sourceDirName);
                    foreach (string fileName in files)
                    {
                        extension = Path.GetExtension(fileName).ToLower();

                        if ((extension == ".exe" && Path.GetFileName(fileName).ToLower() != "WillowSetup.exe".ToLower())
                            || extension == ".dll" || extension == ".xml" || extension == ".js")
                        {
                            File.Copy(fileName, destDirName + Path.GetFileName(fileName), overwrite);
                        }
                    }
                    if (recursive)
                    {
                        string[] folders = Directory.GetDirectories(sourceDirName);
                        foreach (string folder in folders)
                        {
                            Copy(folder, destDirName + folder.Substring(folder.LastIndexOf("\\") + 1), overwrite, recursive);
                        }
                    }
                }
            }

        }

    }
}
