/*
 * Adds a "Willow" tab to Fiddler that hosts a ProjectGrid, puts extra items in the Rules and
 * session context menus, adds a ServerIP column to the session list, and hands the request and
 * response tamper hooks to SessionControl. OnLoad builds all of this UI once, and RefreshIcon
 * depends on the two image indices that OnLoad records. The menu handlers act on the sessions
 * selected at click time and write their progress to the status bar. They call DoEvents so that
 * text repaints while long loops run. On unload the grid data is saved and SessionControl is told
 * to clean up.
 */
namespace QualeTor
{
    #region Using directives

    using Fiddler;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;

    #endregion

    public class Willow : Fiddler.IAutoTamper, Fiddler.IFiddlerExtension
    {
        /// <summary>
        /// Tab page that RefreshIcon reads and changes, so RefreshIcon must not run before OnLoad
        /// has assigned it.
        /// </summary>
        private TabPage m_Page;
        /// <summary>
        /// Grid that fills the tab; it also owns the folder dialog in saveMenu_Click and has its
        /// data saved in OnBeforeUnload.
        /// </summary>
        private ProjectGrid m_PG = null;

        /// <summary>
        /// Both indices point into Fiddler's shared tabsViews image list and stay 0 until OnLoad
        /// runs.
        /// </summary>
        private int m_IconDisabledIndex = 0;
        private int m_IconEnabledIndex = 0;

        #region IFiddlerExtension 成员
        public Willow()
        {
            FiddlerApplication.Log.LogString("Willow is Running... ");
        }

        public void OnLoad()
        {
            m_Page = new TabPage("Willow");
            m_Page.Name = "Willow";
            // Each index is read as Count - 1 right after its Add, which assumes nothing else adds
            // an image in between.
            FiddlerApplication.UI.tabsViews.ImageList.Images.Add("Willow", Config.GetResourceByName("Tree") as System.Drawing.Icon);
            m_IconEnabledIndex = FiddlerApplication.UI.tabsViews.ImageList.Images.Count - 1;
            FiddlerApplication.UI.tabsViews.ImageList.Images.Add("Willow_Disabled", Config.GetResourceByName("Tree_Disabled") as System.Drawing.Icon);
            m_IconDisabledIndex = FiddlerApplication.UI.tabsViews.ImageList.Images.Count - 1;
            // The tab starts with the disabled icon until RefreshIcon decides otherwise.
            m_Page.ImageIndex = m_IconDisabledIndex;

            m_PG = new ProjectGrid();
            m_PG.MyWillow = this;
            m_Page.Controls.Add(m_PG);
            m_PG.Dock = DockStyle.Fill;
            FiddlerApplication.UI.tabsViews.TabPages.Add(m_Page);
            QualeTor.WillowUI.InitMenu(FiddlerApplication.UI.mnuMain.MenuItems);
            InitColumn();

            MenuItem autoFormatMenu = new MenuItem("Formatter");
            // The check mark starts from the current SessionControl.IsAutoFormat value, so it
            // matches the flag from the start.
            autoFormatMenu.Checked = SessionControl.IsAutoFormat;
            autoFormatMenu.Click += new EventHandler(autoFormatMenu_Click);
            FiddlerApplication.UI.mnuRules.MenuItems.Add(autoFormatMenu);

            // Every item is inserted at position 0, so the menu ends up in reverse order: Open
            // this file, Save, Resume, Formatter, then the separator above the old items.
            FiddlerApplication.UI.mnuSessionContext.MenuItems.Add(0, new MenuItem("-"));
            MenuItem formatMenu = new MenuItem("Formatter", null, Shortcut.CtrlK);
            formatMenu.Click += new EventHandler(formatMenu_Click);
            FiddlerApplication.UI.mnuSessionContext.MenuItems.Add(0, formatMenu);

            MenuItem resume = new MenuItem("Resume Selected Sessions");
            resume.Click += new EventHandler(item_resume_Click);
            FiddlerApplication.UI.mnuSessionContext.MenuItems.Add(0, resume);

            MenuItem saveMenu = new MenuItem("Save Selected Sessions...");
            saveMenu.Click += new EventHandler(saveMenu_Click);
            FiddlerApplication.UI.mnuSessionContext.MenuItems.Add(0, saveMenu);

            MenuItem openMenu = new MenuItem("&Open this file", null, Shortcut.CtrlO);
            openMenu.Click += new EventHandler(Open_Click);
            FiddlerApplication.UI.mnuSessionContext.MenuItems.Add(0, openMenu);
        }

        private void item_resume_Click(object sender, EventArgs e)
        {
            Session oSession;
            Session[] arrSessions = FiddlerApplication.UI.GetSelectedSessions();
            for (int i = 0; i < arrSessions.Length; i++)
            {
                oSession = arrSessions[i];
                if (oSession != null)
                {
                    // Null entries are skipped; every other selected session is resumed, whatever
                    // its state.
                    oSession.ThreadResume();
                }
            }
        }

        private void autoFormatMenu_Click(object sender, EventArgs e)
        {
            (sender as MenuItem).Checked = !(sender as MenuItem).Checked;
            // The flag always takes the new check state, so the menu and SessionControl stay in
            // step.
            SessionControl.IsAutoFormat = (sender as MenuItem).Checked;
        }

        private void formatMenu_Click(object sender, EventArgs e)
        {
            bool bDidSomething = false;
            Session[] arrSessions = FiddlerApplication.UI.GetSelectedSessions();
            Stopwatch oSW = Stopwatch.StartNew();
            
            foreach (Session session in arrSessions)
            {
                // Only sessions that pass the "200" response check are formatted; the rest are
                // skipped without any message.
                if (!SessionControl.IsTheStateResponse(session, "200"))
                {
                    continue;
                }
                try
                {
                    FiddlerApplication.UI.sbpInfo.Text = String.Format("Formating in Session #{0}", session.id);
                    System.Windows.Forms.Application.DoEvents();
                    // A false result or an exception only updates the status bar, and the loop
                    // goes on to the next session.
                    if (SessionControl.MakeSessionPretty(session))
                        bDidSomething = true;
                    else
                        FiddlerApplication.UI.sbpInfo.Text = String.Format("Failure Formating in Session #{0}", session.id);
                }
                catch (Exception eX)
                {
                    FiddlerApplication.UI.sbpInfo.Text = String.Format("Failure Formating Javascript: {0}", eX.Message);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            oSW.Stop();
            // The timing message appears only if at least one session was formatted; otherwise the
            // last failure text stays visible.
            if (bDidSomething)
            {
                FiddlerApplication.UI.sbpInfo.Text = String.Format("This is ready to go on a date! {0}ms.", oSW.ElapsedMilliseconds);
            }
            System.Windows.Forms.Application.DoEvents();
        }

        private void Open_Click(object sender, EventArgs e)
        {
            string filePath;
            Session[] arrSessions = FiddlerApplication.UI.GetSelectedSessions();
            foreach (Session session in arrSessions)
            {
                try
                {
                    // Sessions without the x-repliedwithfile flag report a failure and are
                    // skipped; an empty path or a file that does not exist is skipped silently.
                    if (session["x-repliedwithfile"] != null)
                        filePath = session["x-repliedwithfile"].ToString();
                    else
                    {
                        FiddlerApplication.UI.sbpInfo.Text = String.Format("Open Session Fail: #{0}", session.id);
                        continue;
                    }
                    if (filePath != string.Empty && File.Exists(filePath))
                    {
                        FiddlerApplication.UI.sbpInfo.Text = String.Format("Open File: {0}", filePath);
                        // Process.Start with a bare file path asks the shell to open the file with
                        // its associated program.
                        ProcessStartInfo procinfo = new ProcessStartInfo(filePath);
                        Process.Start(procinfo);
                    }
                }
                catch (Exception eX)
                {
                    FiddlerApplication.UI.sbpInfo.Text = String.Format("Open File Fail: {0}", eX.Message);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        public void RefreshIcon()
        {

            // The icon shows as disabled when Willow is turned off or WillowData.IsEmptyChecked()
            // returns true; in all other cases it shows as enabled.
            if (!SessionControl.IsEnabledWillow || WillowData.IsEmptyChecked())
            {
                // The index is assigned only when it differs, which avoids needless tab redraws.
                if (m_Page.ImageIndex != m_IconDisabledIndex)
                {
                    m_Page.ImageIndex = m_IconDisabledIndex;
                }
            }
            else if (m_Page.ImageIndex != m_IconEnabledIndex)
            {
                m_Page.ImageIndex = m_IconEnabledIndex;
            }
        }

        private void saveMenu_Click(object sender, EventArgs e)
        {
            // Returns before any dialog opens if nothing is selected; the selection is read again
            // after the dialog closes.
            if (FiddlerApplication.UI.GetSelectedSessions().Length == 0)
                return;
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.ShowNewFolderButton = true;
            if (DialogResult.OK == folderDialog.ShowDialog(this.m_PG))
            {
                bool bDidSomething = false;
                Session[] arrSessions = FiddlerApplication.UI.GetSelectedSessions();

                // Called once for each confirmed save, before the loop, even if no selected
                // session passes the "200" check.
                TempProject.AddProject();

                Stopwatch oSW = Stopwatch.StartNew();

                foreach (Session session in arrSessions)
                {
                    if (!SessionControl.IsTheStateResponse(session, "200"))
                    {
                        continue;
                    }
                    try
                    {
                        FiddlerApplication.UI.sbpInfo.Text = String.Format("Save Session #{0}", session.id);
                        System.Windows.Forms.Application.DoEvents();
                        // Each session that passes is written under the chosen folder; one failure
                        // does not stop the rest.
                        SessionControl.SaveSession(session, folderDialog.SelectedPath);
                        bDidSomething = true;
                    }
                    catch (Exception eX)
                    {
                        FiddlerApplication.UI.sbpInfo.Text = String.Format("Save Session: {0}", eX.Message);
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                oSW.Stop();
                if (bDidSomething)
                {
                    FiddlerApplication.UI.sbpInfo.Text = String.Format("Save All Selected Session! {0}ms.", oSW.ElapsedMilliseconds);
                }
            }
            // Runs whether the dialog returned OK or was cancelled.
            folderDialog.Dispose();
        }

        /// <summary>
        /// Adds a session column bound to the x-hostIP flag with width 0x5e (94), only when no
        /// column already has the ServerIP label, so repeated loads do not duplicate it.
        /// </summary>
        private void InitColumn()
        {
            ColumnHeader serverIPColumn = this.GetColumn("ServerIP");
            if (serverIPColumn == null)
            {
                FiddlerApplication.UI.lvSessions.AddBoundColumn("ServerIP", 0x5e, "x-hostIP");
                serverIPColumn = this.GetColumn("ServerIP");
                ColumnHeader hostColumn = this.GetColumn("Host");
                if ((serverIPColumn != null) && (hostColumn != null))
                {
                    // Moving DisplayIndex places ServerIP just right of Host on screen without
                    // changing its position in the column collection.
                    serverIPColumn.DisplayIndex = hostColumn.DisplayIndex + 1;
                }
            }
        }

        /// <summary>
        /// Linear search by exact header text; returns the first match, or null when no header
        /// matches.
        /// </summary>
        private ColumnHeader GetColumn(string label)
        {
            ListView.ColumnHeaderCollection columns = FiddlerApplication.UI.lvSessions.Columns;
            foreach (ColumnHeader header in columns)
            {
                if (header.Text == label)
                {
                    return header;
                }
            }
            return null;
        }

        public void OnBeforeUnload()
        {
            try
            {
                // The steps run in order inside one try, so an exception in an earlier step skips
                // the later ones, including the grid save, and is passed to YUExceptionHandler.
                Notify.HideNotifyIcon();
                if (m_PG != null)
                {
                    m_PG.SaveData();
                }
                SessionControl.OnBeforeUnload();
            }
            catch (Exception ex)
            {
                YUExceptionHandler.HandlerErr(ex);
            }
        }
        #endregion

        #region IAutoTamper 成员

        /// <summary>
        /// Only the Before hooks pass work on to SessionControl; the After hooks and the error hook
        /// are left empty.
        /// </summary>
        public void AutoTamperRequestBefore(Fiddler.Session oSession)
        {
            SessionControl.AutoTamperRequestBefore(oSession);
        }
        public void AutoTamperRequestAfter(Fiddler.Session oSession) {}
        public void AutoTamperResponseBefore(Fiddler.Session oSession)
        {
            SessionControl.AutoTamperResponseBefore(oSession);
        }
        public void AutoTamperResponseAfter(Fiddler.Session oSession) { }
        public void OnBeforeReturningError(Fiddler.Session oSession) { }
        #endregion
    }
}
