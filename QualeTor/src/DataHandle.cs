/*
 * Holds the program's shared data state as static fields: the main data DataSet, the configuration
 * DataSet, the grid controls that show them, the current and previous user names, and the three
 * MatchShow rows used to colour sessions. RefreshData rebuilds both DataSets from the schema file
 * and the XML files, wires row events, binds the grid and then starts the other components, so the
 * GridControl and ProjectGrid properties must be set before the first load. Changing CurUserName
 * triggers a reload through LoadXml. SaveXml backs up the data file, stamps it and writes both
 * DataSets back to disk.
 */
namespace QualeTor
{
    #region Using directives

    using DevExpress.XtraGrid;
    using System;
    using System.Data;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;

    #endregion
    internal class DataHandle
    {
        public static DataSet DataDS
        {
            get
            {
                return m_ds;
            }
        }

        public static DataSet ConfigDS
        {
            get
            {
                return m_configDS;
            }
            set
            {
                if (m_configDS == value)
                    return;
                m_configDS = value;
            }
        }

        public static GridControl GridControl
        {
            get
            {
                return m_GridControl;
            }
            set
            {
                m_GridControl = value;
            }
        }

        public static ProjectGrid ProjectGrid
        {
            get
            {
                return m_projectGrid;
            }
            set
            {
                m_projectGrid = value;
            }
        }

        public static string DefUserName
        {
            get
            {
                return m_defUserName;
            }
        }

        /// <summary>
        /// Setting a user name records the old one in m_preUserName and reloads at once, so
        /// assignment has the side effect of reading files and rebinding the grid.
        /// </summary>
        public static string CurUserName
        {
            get
            {
                return m_curUserName;
            }
            set
            {
                m_preUserName = m_curUserName;
                m_curUserName = value;
                LoadXml();
            }
        }

        public static string PreUserName
        {
            get
            {
                return m_preUserName;
            }
        }

        public static bool IsLocal
        {
            get
            {
                return m_IsLocal;
            }
            set
            {
                m_IsLocal = value;
            }
        }

        public static DataRow DRHostSession
        {
            get
            {
                return m_drHostSession;
            }
            set
            {
                m_drHostSession = value;
            }
        }

        public static DataRow DRRuleSession
        {
            get
            {
                return m_drRuleSession;
            }
            set
            {
                m_drRuleSession = value;
            }
        }

        public static DataRow DRExtenSession
        {
            get
            {
                return m_drExtenSession;
            }
            set
            {
                m_drExtenSession = value;
            }
        }

        private static DataSet m_ds = null;
        private static DataSet m_configDS = null;
        private static GridControl m_GridControl = null;
        private static ProjectGrid m_projectGrid = null;
        private static string m_defUserName = "";
        /// <summary>
        /// Static initializers run in textual order, so m_defUserName is already "" here and both
        /// names start equal to the default.
        /// </summary>
        private static string m_curUserName = DataHandle.DefUserName;
        private static string m_preUserName = DataHandle.DefUserName;
        private static bool m_IsLocal = true;
        /// <summary>
        /// Rows of the AddRule config table, filled by InitAddRuleData and read by GetAddRuleData;
        /// null until the config is loaded.
        /// </summary>
        private static DataRow[] m_drAddURL = null;
        private static DataRow[] m_drAddFile = null;
        private static DataRow m_drHostSession = null;
        private static DataRow m_drRuleSession = null;
        private static DataRow m_drExtenSession = null;

        /// <summary>
        /// Returns the cached DataSet only when the user has not changed since the last load; a
        /// first call (m_ds null) or a new user forces a full RefreshData.
        /// </summary>
        internal static DataSet LoadXml()
        {
            if (m_curUserName == m_preUserName && m_ds != null)
            {
                return m_ds;
            }
            else
            {
                return RefreshData();
            }
        }

        internal static void RefreshView()
        {
            m_projectGrid.RefreshData();
        }

        /// <summary>
        /// When the previous user was the default, the data loaded so far is saved first, because
        /// SaveXml writes to Config.sDataFile. A non-default user reads data.xml from the folder
        /// returned by UserData.GetUserDataPath instead.
        /// </summary>
        internal static DataSet RefreshData()
        {
            string xmlFile = Config.sSchemaFile;
            string dataFile = Config.sDataFile;
            if (m_preUserName == DataHandle.DefUserName)
            {
                SaveXml();
                m_preUserName = m_curUserName;
            }
            if (m_curUserName != DataHandle.DefUserName)
            {
                dataFile = string.Format("{0}data.xml", UserData.GetUserDataPath());
            }
            // A missing schema is only reported here; execution continues, and the failure from
            // the ReadXml call below lands in the catch block, which returns null.
            if (!File.Exists(xmlFile))
            {
                YUExceptionHandler.HandlerErr(new Exception(string.Format("数据架构文件{0}不存在，无法启用Willow", xmlFile)));
            }
            try
            {
                m_ds = new DataSet();
                m_ds.DataSetName = "FiddlerDS";
                m_ds.ReadXml(Config.sSchemaFile, XmlReadMode.ReadSchema);
                // With no data file the DataSet keeps only its schema, so the user starts from
                // empty tables that the next save writes out.
                if (!File.Exists(dataFile))
                {
                    YUExceptionHandler.HandlerErr(new Exception(string.Format("可能是您第一次使用Willow，所以数据文件{0}不存在。\n系统会自动生成初始文件", dataFile)));
                }
                else
                {
                    m_ds.ReadXml(dataFile, XmlReadMode.IgnoreSchema);
                }

                // Added and edited projects both go to ProjectData_RowChanged, which can open the
                // edit dialog for new rows; deleted projects only need the grid refresh that the
                // same handler performs.
                m_ds.Tables["Project"].RowChanged += new DataRowChangeEventHandler(DataHandle.ProjectData_RowChanged);
                m_ds.Tables["Project"].RowDeleted += new DataRowChangeEventHandler(DataHandle.ProjectData_RowChanged);

                m_ds.Tables["ResponseRule"].RowChanged += new DataRowChangeEventHandler(DataHandle.Data_RowChanged);
                m_ds.Tables["ResponseRule"].RowDeleted += new DataRowChangeEventHandler(DataHandle.Data_RowDeleted);
                m_ds.Tables["OverrideHost"].RowChanged += new DataRowChangeEventHandler(DataHandle.Data_RowChanged);
                m_ds.Tables["OverrideHost"].RowDeleted += new DataRowChangeEventHandler(DataHandle.Data_RowDeleted);
                m_ds.Tables["Extension"].RowChanged += new DataRowChangeEventHandler(DataHandle.Data_RowChanged);
                m_ds.Tables["Extension"].RowDeleted += new DataRowChangeEventHandler(DataHandle.Data_RowDeleted);

                // The config DataSet must be loaded before InitSessionData and InitAddRuleData
                // below, since both read its tables.
                DataHandle.InitConfigData();

                GridControl.DataSource = m_ds;

                Report.InitDataSet();
                UserData.InitPath();
                SessionControl.InitSessionConfig();
                InitSessionData();
                DataHandle.InitAddRuleData();

                m_projectGrid.RefreshData();
                return m_ds;
            }
            catch (Exception ex)
            {
                YUExceptionHandler.HandlerErr(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the config DataSet from the same schema file as the data, then fills it from
        /// Config.sConfigFile if that file exists; otherwise the tables stay empty and are written
        /// out on the next save.
        /// </summary>
        internal static void InitConfigData()
        {
            string configFile = Config.sConfigFile;
            m_configDS = new DataSet();
            m_configDS.DataSetName = "FiddlerDS";
            m_configDS.ReadXml(Config.sSchemaFile, XmlReadMode.ReadSchema);
            if (!File.Exists(configFile))
            {
                YUExceptionHandler.HandlerErr(new Exception(string.Format("可能是您第一次使用Willow，所以配置文件{0}不存在。\n系统会自动生成初始文件", configFile)));
            }
            else
            {
                m_configDS.ReadXml(configFile, XmlReadMode.IgnoreSchema);
            }
        }

        internal static void ProjectData_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            m_projectGrid.RefreshData();
            DataRow row = e.Row;
            // The edit dialog opens only for newly added rows, and only while
            // KeyControl.NeedChangedEvent is true.
            if (e.Action == DataRowAction.Add && KeyControl.NeedChangedEvent)
            {
                new EditProject(row).ShowDialog();
            }
        }

        /// <summary>
        /// When an enabled rule, host or extension row changes, its parent project is enabled as
        /// well. Writing that project row raises the Project RowChanged event, so
        /// ProjectData_RowChanged also runs. New rows then open the edit dialog that matches their
        /// table name.
        /// </summary>
        internal static void Data_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            DataRow row = e.Row;
            if (Convert.ToBoolean(row["Enabled"]))
            {
                int projectId = Convert.ToInt32(row["Project_Id"]);
                DataRow project = m_ds.Tables["Project"].Select("Project_Id = " + projectId)[0];
                project["Enabled"] = true;
            }

            m_projectGrid.RefreshData();
            string sType = row.Table.TableName;
            if (e.Action == DataRowAction.Add && KeyControl.NeedChangedEvent)
            {
                if (sType == LevelRelationType.OverrideHost.ToString())
                {
                    new EditHost(row).ShowDialog();
                }
                else if (sType == LevelRelationType.ResponseRule.ToString())
                {
                    new EditRule(row).ShowDialog();
                }
                else if (sType == LevelRelationType.Extension.ToString())
                {
                    new EditExten(row).ShowDialog();
                }
            }
        }

        internal static void Data_RowDeleted(object sender, DataRowChangeEventArgs e)
        {
            m_projectGrid.RefreshData();
        }

        /// <summary>
        /// IsLocal starts as true, so saving happens unless a caller has switched it off.
        /// </summary>
        internal static void SaveXmlIfLocal()
        {
            if (IsLocal)
            {
                SaveXml();
            }
        }

        /// <summary>
        /// The order is backup first, then overwrite: BackupData copies the file still on disk
        /// before WriteXml replaces it. The first dsProject row is stamped with the save time in
        /// round-trip XML form and the executing assembly's version.
        /// </summary>
        internal static void SaveXml()
        {
            if (m_ds == null)
            {
                return;
            }
            try
            {
                string xmlFile = Config.sDataFile;
                BackupData();
                DataRow dataRow = m_ds.Tables["dsProject"].Rows[0];
                dataRow["LastSave"] = XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind);
                dataRow["FiddlerVersion"] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                m_ds.WriteXml(xmlFile, XmlWriteMode.IgnoreSchema);
                SaveConfigData();
            }
            catch (Exception ex)
            {
                YUExceptionHandler.HandlerErr(ex);
            }
        }

        /// <summary>
        /// Color1 and BackColor1 are the Color-typed helper columns that InitSessionData adds at
        /// load time; they are dropped before writing so the config file keeps only the colour-name
        /// columns.
        /// </summary>
        internal static void SaveConfigData()
        {
            DataTable table = m_configDS.Tables["MatchShow"];
            if (table.Columns.Contains("Color1"))
            {
                table.Columns.Remove("Color1");
            }
            if (table.Columns.Contains("BackColor1"))
            {
                table.Columns.Remove("BackColor1");
            }

            m_configDS.WriteXml(Config.sConfigFile, XmlWriteMode.IgnoreSchema);
        }

        /// <summary>
        /// Keeps rotating copies named data_N.xml in the backup folder. The current data file is
        /// copied into the first free slot from 0 to 19. Once that slot is 10 or higher, every
        /// later slot is deleted. Example: with slots 0 to 9 present, the copy goes to data_10 and
        /// slots 11 to 19 are removed; with only 0 to 2 present, the copy goes to data_3 and
        /// nothing is deleted.
        /// </summary>
        internal static void BackupData()
        {
            bool isDel = false;
            string path = Config.sBackupPath;

            if (!File.Exists(Config.sDataFile))
                return;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            for (int i = 0; i < 20; i++)
            {
                if (File.Exists(string.Format("{0}data_{1}.xml", path, i)))
                {
                    continue;
                }

                File.Copy(Config.sDataFile, string.Format("{0}data_{1}.xml", path, i), true);
                isDel = true;
                i++;
                if (i >= 10)
                {
                    for (; i < 20; i++)
                    {
                        File.Delete(string.Format("{0}data_{1}.xml", path, i));
                    }
                }
                return;
            }

            // Control reaches this point only when all 20 slots existed, so slots 0 to 9 are
            // cleared and the new copy is written to data_0.
            if (!isDel)
            {
                for (int i = 0; i < 10; i++)
                {
                    File.Delete(string.Format("{0}data_{1}.xml", path, i));
                }
                File.Copy(Config.sDataFile, string.Format("{0}data_0.xml", path), true);
            }
        }

        /// <summary>
        /// Takes the first MatchShow row of each type (host, rule, exten) as the row that holds
        /// that session colour, and appends a default row with a named back colour for any type
        /// that is missing. The three fields are not cleared beforehand, so rows found on an
        /// earlier load stay in place unless a match replaces them.
        /// </summary>
        internal static void InitSessionData()
        {
            DataTable table = m_configDS.Tables["MatchShow"];
            DataRow[] rows = null;

            if (table != null && table.Rows.Count > 0)
            {
                rows = table.Select("Type = 'host'");
                if (rows.Length > 0)
                {
                    m_drHostSession = rows[0];
                }
                rows = table.Select("Type = 'rule'");
                if (rows.Length > 0)
                {
                    m_drRuleSession = rows[0];
                }
                rows = table.Select("Type = 'exten'");
                if (rows.Length > 0)
                {
                    m_drExtenSession = rows[0];
                }
            }
            if (m_drHostSession == null)
            {
                DataRow row = table.NewRow();
                row["Type"] = "host";
                row["BackColor"] = "LightGreen";
                m_drHostSession = row;
                table.Rows.Add(row);
            }
            if (m_drRuleSession == null)
            {
                DataRow row = table.NewRow();
                row["Type"] = "rule";
                row["BackColor"] = "PaleTurquoise";
                m_drRuleSession = row;
                table.Rows.Add(row);
            }
            if (m_drExtenSession == null)
            {
                DataRow row = table.NewRow();
                row["Type"] = "exten";
                row["BackColor"] = "Cyan";
                m_drExtenSession = row;
                table.Rows.Add(row);
            }

            // 转换一次，如果没有此列则创建，有则不添加此列
            if (!table.Columns.Contains("Color1"))
            {
                DataColumn col = new DataColumn();
                col.DataType = typeof(System.Drawing.Color);
                col.Caption = "Color1";
                col.ColumnName = "Color1";
                table.Columns.Add(col);

                col = new DataColumn();
                col.DataType = typeof(System.Drawing.Color);
                col.Caption = "BackColor1";
                col.ColumnName = "BackColor1";
                table.Columns.Add(col);

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    table.Rows[i]["Color1"] = System.Drawing.Color.FromName(table.Rows[i]["Color"].ToString());
                    table.Rows[i]["BackColor1"] = System.Drawing.Color.FromName(table.Rows[i]["BackColor"].ToString());
                }
            }
        }

        /// <summary>
        /// Rows whose Type is '*' land in both arrays, so they serve mapping in both directions.
        /// </summary>
        internal static void InitAddRuleData()
        {
            DataTable table = m_configDS.Tables["AddRule"];
            if (table != null)
            {
                m_drAddFile = table.Select("Type = 'file' or Type = '*'");
                m_drAddURL = table.Select("Type = 'url' or Type = '*'");
            }
        }

        internal static RuleData GetAddRuleData(AddRuleType type, string sMatch)
        {
            DataRow[] rows = null;
            DataRow row = null;
            RuleData data = new RuleData();
            string sResult = "";
            int i;
            if (type == AddRuleType.URL)
            {
                rows = m_drAddURL;

                if (rows == null)
                {
                    return null;
                }
                for (i = 0; i < rows.Length; i++)
                {
                    row = rows[i];
                    if (sMatch.IndexOf(row["URL"].ToString()) == -1)
                        continue;
                    if (row["FileType"].ToString() != "*" && !sMatch.EndsWith(string.Format(".{0}", row["FileType"])))
                        continue;

                    // Replace swaps every occurrence of the row's URL in the remaining text, not
                    // only the leading one.
                    sResult = (sMatch.Substring(sMatch.IndexOf(row["URL"].ToString()))).Replace(row["URL"].ToString(), row["Path"].ToString()).Replace("/", @"\");
                    data.Action = sResult;
                    return data;
                }
            }
            else
            {
                // File mode reverses the mapping: a path that starts with the row's Path has that
                // prefix replaced by the URL and its backslashes turned into slashes, e.g.
                // "D:\site\x.js" becomes "a.com/js/x.js", stored in Match.
                rows = m_drAddFile;
                if (rows == null)
                {
                    return null;
                }
                for (i = 0; i < rows.Length; i++)
                {
                    row = rows[i];
                    if (!sMatch.StartsWith(row["Path"].ToString()))
                        continue;
                    if (row["FileType"].ToString() != "*" && !sMatch.EndsWith(string.Format(".{0}", row["FileType"])))
                        continue;

                    sResult = sMatch.Replace(row["Path"].ToString(), row["URL"].ToString()).Replace(@"\", "/");
                    data.Match = sResult;
                    return data;
                }
            }


            return null;
        }

        /// <summary>
        /// Collects the enabled rule, host and extension rows of enabled projects and passes them
        /// to WillowData.InitData. With projects 1 and 2 enabled, the filter is "Enabled = True
        /// And( Project_Id = 1 Or Project_Id = 2 )". With no enabled project, all three arrays stay
        /// null.
        /// </summary>
        internal static void GetCheckedData()
        {
            DataSet ds = DataDS;
            DataRow[] drProject = ds.Tables["Project"].Select("Enabled = True");
            DataRow[] HostRows = null;
            DataRow[] RuleRows = null;
            DataRow[] ExtenRows = null;
            string sFilter = "";
            string sRelation = "";
            for (int i = 0; i < drProject.Length; i++)
            {
                sFilter += string.Format("{1} Project_Id = {0} ", drProject[i]["Project_Id"], sRelation);
                sRelation = "Or";
            }
            if (sFilter.Length > 0)
            {
                sFilter = string.Format("Enabled = True And({0})", sFilter);
                RuleRows = ds.Tables["ResponseRule"].Select(sFilter);
                HostRows = ds.Tables["OverrideHost"].Select(sFilter);
                ExtenRows = ds.Tables["Extension"].Select(sFilter);
            }

            WillowData.InitData(RuleRows, HostRows, ExtenRows);
        }

        /// <summary>
        /// Reads a value from the config table Other by name, and returns an empty string for an
        /// empty name, a missing table or no matching row. Single quotes are doubled for the Select
        /// expression, so "it's" is searched as 'it''s'.
        /// </summary>
        internal static string GetValueByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            DataTable table = m_configDS.Tables["Other"];
            if (table != null)
            {
                DataRow[] row = table.Select(string.Format("Name = '{0}'", name.Replace("'", "''")));
                if (row != null && row.Length > 0)
                    return row[0]["Value"].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// The result tells whether the name already existed, not whether the write worked: an
        /// existing row is updated and true is returned; otherwise a new row is appended and false
        /// is returned. A null or empty name changes nothing.
        /// </summary>
        internal static bool SetValueByName(string name, string value)
        {
            if (name == null || name == "")
                return false;
            DataTable table = ConfigDS.Tables["Other"];
            DataRow[] rows = table.Select(string.Format("Name = '{0}'", name.Replace("'", "''")));
            if (rows != null && rows.Length > 0)
            {
                rows[0]["Value"] = value;
                return true;
            }

            DataRow r = table.NewRow();
            r["Name"] = name;
            r["Value"] = value;
            table.Rows.Add(r);

            return false;
        }
    }
}
