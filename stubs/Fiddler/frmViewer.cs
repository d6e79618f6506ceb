// Stand-in for Fiddler (a web debugging proxy host program, not available): the host's main window,
// with the session list, the view tabs, the menus and the status bar that extensions use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Fiddler
{
    public class frmViewer : Form
    {
        public TabControl tabsViews;
        public MainMenu mnuMain;
        public MenuItem mnuRules;
        public ContextMenu mnuSessionContext;
        public SessionListView lvSessions;
        public StatusBarPanel sbpInfo;

        public frmViewer()
        {
            Text = "Fiddler";
            Size = new Size(1000, 650);

            MenuItem mnuFile = new MenuItem("&File");
            mnuFile.MenuItems.Add("E&xit", delegate { Close(); });
            mnuRules = new MenuItem("&Rules");
            mnuMain = new MainMenu(new MenuItem[] { mnuFile, mnuRules, new MenuItem("&Help") });
            Menu = mnuMain;

            mnuSessionContext = new ContextMenu();
            lvSessions = new SessionListView();
            lvSessions.Dock = DockStyle.Fill;
            lvSessions.ContextMenu = mnuSessionContext;

            tabsViews = new TabControl();
            tabsViews.Dock = DockStyle.Fill;
            tabsViews.ImageList = new ImageList();
            tabsViews.ImageList.ColorDepth = ColorDepth.Depth32Bit;

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(lvSessions);
            split.Panel2.Controls.Add(tabsViews);

            sbpInfo = new StatusBarPanel();
            sbpInfo.AutoSize = StatusBarPanelAutoSize.Spring;
            StatusBar sb = new StatusBar();
            sb.ShowPanels = true;
            sb.Panels.Add(sbpInfo);

            Controls.Add(split);
            Controls.Add(sb);
            split.SplitterDistance = 450;
        }

        public Session[] GetSelectedSessions()
        {
            List<Session> list = new List<Session>();
            // Mono 的 SelectedItems 在控件未建句柄时为空，逐行看 Selected
            foreach (ListViewItem item in lvSessions.Items)
            {
                if (item.Selected)
                    list.Add((Session)item.Tag);
            }
            return list.ToArray();
        }
    }

    public class SessionListView : ListView
    {
        // 列序号 -> 该列显示的会话标记
        private Dictionary<int, string> m_BoundFlags = new Dictionary<int, string>();

        public SessionListView()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
            AllowColumnReorder = true;
            Columns.Add("#", 45);
            Columns.Add("Result", 55);
            Columns.Add("Host", 140);
            Columns.Add("URL", 250);
        }

        public void AddBoundColumn(string title, int width, string flag)
        {
            Columns.Add(title, width);
            m_BoundFlags[Columns.Count - 1] = flag;
        }

        // 加入或刷新会话的行；ui-hide 时不显示，ui-backcolor/ui-color 上色
        internal void ShowSession(Session oSession)
        {
            if (oSession[@"ui-hide"] != null)
            {
                if (oSession.m_Item != null)
                    Items.Remove(oSession.m_Item);
                oSession.m_Item = null;
                return;
            }
            ListViewItem item = oSession.m_Item ?? new ListViewItem();
            while (item.SubItems.Count < Columns.Count)
                item.SubItems.Add("");
            item.SubItems[0].Text = oSession.id.ToString();
            item.SubItems[1].Text = oSession.m_Held ? "..." : oSession.responseCode.ToString();
            item.SubItems[2].Text = oSession.hostname;
            item.SubItems[3].Text = oSession.isTunnel ? oSession.fullUrl : oSession.PathAndQuery;
            foreach (KeyValuePair<int, string> bound in m_BoundFlags)
            {
                item.SubItems[bound.Key].Text = oSession[bound.Value] ?? "";
            }
            item.BackColor = ColorOf(oSession[@"ui-backcolor"], BackColor);
            item.ForeColor = ColorOf(oSession[@"ui-color"], ForeColor);
            if (oSession.m_Item == null)
            {
                item.Tag = oSession;
                Items.Add(item);
                oSession.m_Item = item;
            }
        }

        private static Color ColorOf(string name, Color defaultColor)
        {
            try
            {
                return String.IsNullOrEmpty(name) ? defaultColor : ColorTranslator.FromHtml(name);
            }
            catch (Exception)
            {
                return defaultColor;
            }
        }
    }
}
