/*
 * Resolves the plugin's folder and file locations from the registry, the user's documents folder
 * and stored settings, and serves named settings with built-in defaults. Static fields initialize
 * in declaration order, so sRootKey is set before GetPath("Fiddler") reads it, and every Willow
 * path is built from the resulting sFiddler or sUserPath. The static constructor then seeds the
 * defaults table and calls DataHandle.InitConfigData. GetValue checks the in-memory table, then
 * DataHandle, then the defaults; SaveValue writes to both the table and DataHandle. SetItemData
 * fills combo boxes either from a shared item collection or from response folders on disk.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace QualeTor
{
    class Config
    {
        internal static string sRootKey = @"SOFTWARE\Microsoft\Fiddler2\";
        //Fiddler的程序目录
        internal static string sFiddler = Config.GetPath("Fiddler");
        //User路径
        internal static string sUserPath = string.Format(@"{0}\Fiddler2\", Config.GetPath("MyDocs"));
        //数据结构定义文件
        internal static string sSchemaFile = sFiddler + @"Scripts\Willow\schema.xml";
        //统计报表数据文件
        internal static string sReportFile = sFiddler + @"Scripts\Willow\report.xml";
        //配置文件
        internal static string sConfigFile = sFiddler + @"Scripts\Willow\config.xml";
        //数据文件
        internal static string sDataFile = sFiddler + @"Scripts\Willow\data.xml";
        //自动备份data.xml的文件夹,数据丢失可用于还源
        internal static string sBackupPath = sFiddler + @"Scripts\Willow\Backup\";
        //解压缩JS文件时使用的格式化
        internal static string sFormatterPath = sFiddler + @"Scripts\Willow\formatter\";
        //AR自动加载的文件
        internal static string sDefXmlPath = sUserPath + @"AutoResponder.xml";

        //计算机名
        internal static string sLocalUserName = Environment.MachineName.ToLower();

        /// <summary>
        /// Shared item collection; while it stays null, SetItemData(ComboBox) scans the response
        /// folders instead.
        /// </summary>
        static System.Windows.Forms.ComboBox.ObjectCollection m_ActionList = null;
        /// <summary>
        /// 设置如果存在全局的下拉提供数据，以此为准
        /// </summary>
        public static void SetItemData(System.Windows.Forms.ComboBox.ObjectCollection list) {
            m_ActionList = list;
        }

        /// <summary>
        /// 设置在ComboBox中选择替代的下拉提供数据
        /// </summary>
        /// <param name="cbo"></param>
        public static void SetItemData(ComboBox cbo)
        {
            // Items are appended to whatever the combo box already holds, since nothing is cleared
            // first. When the shared collection is set it replaces the folder scan entirely, and
            // no "Find a file..." entry is added.
            if(m_ActionList!=null){
                for(int i=0;i< m_ActionList.Count;i++){
                    cbo.Items.Add(m_ActionList[i]);
                }
            }else{
                // Any I/O error during the scan is swallowed, so the list may be partial, but the
                // trailing "Find a file..." entry is still added.
                try
                {
                    //查找response文件夹的内容，加载进去
                    if (Directory.Exists(Config.GetPath("ResponseTemplates")))
                    {
                        foreach (FileInfo fileInfo in new DirectoryInfo(Config.GetPath("ResponseTemplates")).GetFiles())
                        {
                            // Files whose names begin with an underscore are skipped, and only
                            // bare file names are added, not full paths.
                            if (!fileInfo.Name.StartsWith("_"))
                            {
                                cbo.Items.Add(fileInfo.Name);
                            }
                        }
                    }

                    if (Directory.Exists(Config.GetPath("Responses")))
                    {
                        foreach (FileInfo fileInfo in new DirectoryInfo(Config.GetPath("Responses")).GetFiles())
                        {
                            if (!fileInfo.Name.StartsWith("_"))
                            {
                                cbo.Items.Add(fileInfo.Name);
                            }
                        }
                    }
                }
                catch
                { }

                cbo.Items.Add("Find a file...");
            }
        }

        public static object GetResourceByName(string name) {
            // Looks the name up in the resources of the Resource type; ResourceManager.GetObject
            // returns null when no resource has that name.
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(Resource));
            if (rm != null) {
                return rm.GetObject(name);
            }
            return null;
        }

        
        //返回文件
        internal static string GetPath(string key)
        {
            Microsoft.Win32.RegistryKey rk;
            string filepath;
            // Maps a key to a path; an unmatched key, or a NetPath key whose stored value is
            // empty, falls through to string.Empty.
            switch (key)
            {
                case "Fiddler":
                    rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sRootKey);
                    // Used when the registry key under HKEY_LOCAL_MACHINE is missing, and a
                    // message box tells the user about the fallback.
                    filepath = @"C:\";

                    if (rk != null)
                    {
                        filepath = (string)rk.GetValue("InstallPath");
                        rk.Close();
                    }
                    else
                    {
                        MessageBox.Show("Failed to retrieve path to your Fiddler folder.\nDefaulting to C:\\\n");
                    }
                    return filepath;
                case "MyDocs":
                    // Fallback if the documents folder cannot be resolved; the error text is shown
                    // to the user.
                    string strMyDocs = "C:";
                    try
                    {
                        strMyDocs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show("Failed to retrieve path to your My Documents folder.\nThis generally means you have a relative environment variable.\nDefaulting to C:\\\n\n" + err.Message);
                    }

                    return strMyDocs;
                case "Data":
                    return sFiddler + @"Scripts\Willow\";
                case "ResponseTemplates":
                    return sFiddler + "ResponseTemplates";
                case "Responses":
                    return sUserPath + "Responses";
                case "AutoFiddlers_Machine":
                    return Path.GetDirectoryName(Application.ExecutablePath) + @"\Scripts\";
                case "NetPath":
                    // A stored network path gets a trailing backslash so callers can append file
                    // names, e.g. D:\share becomes D:\share\.
                    filepath = DataHandle.GetValueByName("NetPath");
                    if (filepath != string.Empty) {
                        bool hasSlash = filepath.EndsWith("\\");
                        if (!hasSlash) {
                            filepath = string.Format(@"{0}\", filepath);
                        }
                        return filepath;
                    }
                    break;
                case "TempPath":
                    // An empty stored temp path falls back to Willow\Temp\ under sUserPath, and a
                    // stored path without a trailing backslash gets one.
                    filepath = DataHandle.GetValueByName("TempPath");
                    if (filepath == string.Empty) {
                        filepath = sUserPath + @"Willow\Temp\";
                    }
                    if (filepath != string.Empty && filepath.EndsWith(@"\")==false) {
                        filepath = filepath + @"\";
                    }
                    return filepath;
            }

            return string.Empty;
        }

        /// <summary>
        /// Creates the Willow data folder under the Fiddler directory if it is absent; a failure is
        /// reported in a message box rather than thrown.
        /// </summary>
        internal static void EnsureFoldersExist() {
            try {
                if (!Directory.Exists(Config.GetPath("Data"))) {
                    Directory.CreateDirectory(Config.GetPath("Data"));
                }
            } catch (Exception e) {
                MessageBox.Show(e.ToString(), "Folder Creation Failed");
            }
        }

        /// <summary>   
        /// 未被检测到的需要进行转义的字符都转义   
        /// </summary>   
        /// <param name="sString"></param>   
        /// <param name="bAddPrefixCaret"></param>   
        /// <param name="bAddSuffixDollarSign"></param>   
        /// <returns></returns>   
        public static string RegExEscape(string sString, bool bAddPrefixCaret, bool bAddSuffixDollarSign) {
            System.Text.StringBuilder sbRegEx = new System.Text.StringBuilder();
            //加入起始位置标记“^”   
            if (bAddPrefixCaret) {
                sbRegEx.Append("^");
            }
            // Turns a wildcard pattern into a regular expression: '*' becomes ".*" because the dot
            // is written before the character itself, and each listed metacharacter gets a
            // backslash in front. Example: "a*.js" with both flags gives "^a.*\.js$".
            foreach (char c in sString) {
                switch (c) {
                    case '*':
                        sbRegEx.Append(".");
                        break;
                    //需要进行转义的字符   
                    case '#':
                    case '{':
                    case '[':
                    case '^':
                    case '$':
                    case '(':
                    case ')':
                    case '?':
                    case '.':
                    case '|':
                    case '+':
                    case '\\':
                        sbRegEx.Append("\\");
                        break;
                    default:
                        break;
                }
                // Every input character is kept; the switch only decides what is written before
                // it.
                sbRegEx.Append(c);
            }
            //加入结束位置标记“$”   
            if (bAddSuffixDollarSign) {
                sbRegEx.Append("$");
            }
            return sbRegEx.ToString();
        }

        /// <summary>
        /// Settings saved during this run, keyed by name. Only SaveValue fills it, so GetValue
        /// falls through to DataHandle for anything not saved since startup.
        /// </summary>
        static System.Collections.Hashtable keyHT = new System.Collections.Hashtable();
        /// <summary>
        /// Built-in defaults, keyed by ConfigKeyType names and seeded by the static constructor.
        /// </summary>
        static System.Collections.Hashtable defKeyHT = new System.Collections.Hashtable();

        /// <summary>
        /// Default output-name templates and encoding returned by GetDefValue when no value is
        /// stored.
        /// </summary>
        static string DEF_MINNAME = "{filename}.min.js";
        static string DEF_FORMATNAME = "{filename}.format.js";
        static string DEF_ENCODER = "utf-8";

        /// <summary>
        /// Runs after every static field initializer above, so the paths and both tables exist
        /// before DataHandle.InitConfigData is called.
        /// </summary>
        static Config() {
            defKeyHT[ConfigKeyType.FormatName.ToString()] = DEF_FORMATNAME;
            defKeyHT[ConfigKeyType.MinName.ToString()] = DEF_MINNAME;
            defKeyHT[ConfigKeyType.Encoder.ToString()] = DEF_ENCODER;


            DataHandle.InitConfigData();
        }


        public static string GetValue(string key) {
            string value;
            if (keyHT.Contains(key)) {
                value = keyHT[key].ToString();
            } else {
                value = DataHandle.GetValueByName(key);
            }

            // Null or empty values from either source are replaced by the default. For example,
            // GetValue("MinName") with nothing stored yields "{filename}.min.js", and a key with
            // no default yields string.Empty.
            value = string.IsNullOrEmpty(value) ? GetDefValue(key) : value;
            return value;
        }


        public static string GetDefValue(string key) {
            string value;
            if (defKeyHT.Contains(key)) {
                value = defKeyHT[key].ToString();
            } else {
                value = string.Empty;
            }
            return value;
        }


        public static void SaveValue(string key, string value) {
            // Updating the in-memory table means later GetValue calls in this run return this
            // value without consulting DataHandle.
            keyHT[key] = value;
            DataHandle.SetValueByName(key, value);
        }
    }
}
