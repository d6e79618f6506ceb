using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Grid;
using Fiddler;
using QualeTor;
using Xunit;

namespace Tests
{
    /// <summary>The Willow tab: the project grid, its keys and context menu, the dialogs and the session menu.</summary>
    public class WillowTabTests
    {
        static WillowTabTests()
        {
            TestHost.Willow.ToString();
            FiddlerApplication.UI.Show();
            Application.DoEvents();
        }

        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        private static GridControl Grid { get { return KeyControl.GridControl; } }
        private static GridView Main { get { return (GridView)Grid.MainView; } }
        private static DataTable Table(string name) { return DataHandle.DataDS.Tables[name]; }

        // 按键交给表格, 如用户所按
        private static void Key(Keys keys)
        {
            typeof(Control).GetMethod("OnKeyDown", Hidden).Invoke(Grid, new object[] { new KeyEventArgs(keys) });
        }

        // 右键菜单: 点 caption 开头的一项, 返回它当时是否可用
        private static bool Menu(DDType type, string caption)
        {
            CustomMenu menu = new CustomMenu((GridView)Grid.FocusedView, type);
            menu.Show(Point.Empty);
            ContextMenuStrip strip = (ContextMenuStrip)typeof(GridViewMenu).GetField("m_strip", Hidden).GetValue(menu);
            ToolStripMenuItem item = strip.Items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(caption));
            bool enabled = item.Enabled;
            item.PerformClick();
            strip.Close();
            return enabled;
        }

        private static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))); }

        private static Control Find(Form f, string name) { return All(f).First(c => c.Name == name); }

        // 做 act 时弹出的模态窗口 title: 填写后按 button
        private static void Answer(string title, Action<Form> fill, string button, Action act)
        {
            bool answered = false;
            EventHandler idle = null;
            idle = delegate
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.Text == title);
                if (f == null)
                    return;
                Application.Idle -= idle;
                answered = true;
                fill?.Invoke(f);
                All(f).OfType<Button>().First(b => b.Text == button).PerformClick();
            };
            Application.Idle += idle;
            try { act(); } finally { Application.Idle -= idle; }
            Assert.True(answered, title);
        }

        // 移开焦点, 触发 Leave
        private static void Leave(Form f, string from, string to)
        {
            f.ActiveControl = Find(f, from);
            f.ActiveControl = Find(f, to);
        }

        private static DataRow NewProject(string name)
        {
            KeyControl.NeedChangedEvent = false;
            try
            {
                DataRow p = KeyControl.AddProject();
                p["Name"] = name;
                return p;
            }
            finally { KeyControl.NeedChangedEvent = true; }
        }

        private static void Focus(DataRow project)
        {
            Grid.FocusedView = Main;
            for (int i = 0; Main.GetDataRow(i) != null; i++)
                if (Main.GetDataRow(i) == project)
                    Main.FocusedRowHandle = i;
        }

        private static DataRow[] Rows(string table, DataRow project) { return Table(table).Select("Project_Id = " + project["Project_Id"]); }

        [Fact]
        public void TabShowsGridCtrlWSelectsItIconFollowsEnabledRows()
        {
            TabControl tabs = FiddlerApplication.UI.tabsViews;
            TabPage page = tabs.TabPages["Willow"];
            Assert.Same(DataHandle.ProjectGrid, page.Controls[0]);
            tabs.TabPages.Add(new TabPage("Other"));
            tabs.SelectedIndex = tabs.TabPages.Count - 1;
            MenuItem willow = FiddlerApplication.UI.mnuMain.MenuItems.Cast<MenuItem>().First(m => m.Text == "&Willow");
            Assert.Equal(Shortcut.CtrlW, willow.MenuItems[0].Shortcut);
            willow.MenuItems[0].PerformClick();
            Assert.Same(page, tabs.SelectedTab);

            DataRow[] on = Table("Project").Select("Enabled = True");
            DataRow p = NewProject("icon");
            try
            {
                foreach (DataRow r in on) { r["Enabled"] = false; }
                Assert.Equal(tabs.ImageList.Images.IndexOfKey("Willow_Disabled"), page.ImageIndex);
                KeyControl.NeedChangedEvent = false;
                Table("OverrideHost").Rows.Add(p["Project_Id"], true, "127.0.0.1", "icon.example");
                Assert.Equal(tabs.ImageList.Images.IndexOfKey("Willow"), page.ImageIndex);
            }
            finally
            {
                KeyControl.NeedChangedEvent = true;
                p.Delete();
                foreach (DataRow r in on) { r["Enabled"] = true; }
            }
        }

        [Fact]
        public void ProjectKeysAndMenuAddEditCopyPasteToggleExpandDelete()
        {
            Answer("Edit Project", f => Find(f, "Name").Text = "keys", "OK", () => Key(Keys.Control | Keys.P));
            DataRow p = Table("Project").Select("Name = 'keys'").Single();
            KeyControl.NeedChangedEvent = false;
            Table("ResponseRule").Rows.Add(p["Project_Id"], true, "keys.example", "a.txt", "");
            KeyControl.NeedChangedEvent = true;
            Focus(p);
            Answer("Edit Project", f => Find(f, "Name").Text = "changed", "Cancel", () => Key(Keys.Control | Keys.D));
            Assert.Equal("keys", p["Name"]);
            Key(Keys.Space);
            Assert.Equal(false, p["Enabled"]);
            Key(Keys.Return);
            Assert.True(Main.GetMasterRowExpanded(Main.FocusedRowHandle));
            Key(Keys.Return);
            Assert.False(Main.GetMasterRowExpanded(Main.FocusedRowHandle));

            Key(Keys.Control | Keys.C);
            Key(Keys.Control | Keys.V);
            DataRow copy = Table("Project").Select("Name = 'keys Copy'").Single();
            Assert.Equal("keys.example", Rows("ResponseRule", copy).Single()["Match"]);
            Focus(copy);
            Key(Keys.Delete);
            Assert.Equal(DataRowState.Detached, copy.RowState);

            // 同样的事从右键菜单做
            Focus(p);
            Assert.False(Menu(DDType.DDProject, "Paste Project"));
            Assert.True(Menu(DDType.DDProject, "Copy Project"));
            Assert.True(Menu(DDType.DDProject, "Paste Project"));
            copy = Table("Project").Select("Name = 'keys Copy'").Single();
            Focus(copy);
            Menu(DDType.DDProject, "Delete Project");
            Assert.Equal(DataRowState.Detached, copy.RowState);
            p.Delete();
        }

        // 按键如 X 送到 View 的表格: KeyDown, KeyPress, KeyUp 三条消息, 焦点在 field 单元格
        private static DataGridView Press(GridView view, string field, Keys key, char c)
        {
            DataGridView grid = (DataGridView)typeof(GridView).GetField("m_grid", Hidden).GetValue(view);
            grid.CurrentCell = grid.Rows[view.FocusedRowHandle].Cells.Cast<DataGridViewCell>().First(x => x.OwningColumn.DataPropertyName == field);
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", Hidden);
            foreach (int msg in new[] { 0x100, 0x102, 0x101 })
            {
                wndProc.Invoke(grid, new object[] { Message.Create(grid.Handle, msg, (IntPtr)(msg == 0x102 ? c : (int)key), IntPtr.Zero) });
            }
            return grid;
        }

        [Fact]
        public void SpaceSwitchesEnabledOnceAndEditsNoCellInMasterAndDetail()
        {
            DataRow p = NewProject("space");
            try
            {
                KeyControl.NeedChangedEvent = false;
                DataRow rule = Table("ResponseRule").Rows.Add(p["Project_Id"], true, "space.example", "a.txt", "");
                KeyControl.NeedChangedEvent = true;
                Focus(p);
                Assert.False(Press(Main, "Name", Keys.Space, ' ').IsCurrentCellInEditMode);
                Assert.Equal(new object[] { false, "space" }, new[] { p["Enabled"], p["Name"] });
                Press(Main, "Enabled", Keys.Space, ' ');
                Assert.Equal(true, p["Enabled"]);
                DataGridView grid = Press(Main, "Name", Keys.X, 'x');
                Assert.True(grid.IsCurrentCellInEditMode);
                grid.CancelEdit();
                grid.EndEdit();

                KeyControl.ShowTable(LevelRelationType.ResponseRule);
                GridView rules = (GridView)Grid.LevelTree.Nodes[0].LevelTemplate;
                Grid.FocusedView = rules;
                Assert.False(Press(rules, "Match", Keys.Space, ' ').IsCurrentCellInEditMode);
                Assert.Equal(new object[] { false, "space.example" }, new[] { rule["Enabled"], rule["Match"] });
            }
            finally { p.Delete(); }
        }

        [Fact]
        public void ChildRowsAddCopyIntoOtherProjectDeleteAndManageHost()
        {
            DataRow a = NewProject("a"), b = NewProject("b");
            try
            {
                Focus(a);
                // EditRule: 输入 URL 后按 AddRule 表补全 Action
                Answer("Edit Rule", f => { Find(f, "Match").Text = "http://www.example.com/js/app.js"; Leave(f, "Match", "WillowData"); }, "OK", () => Key(Keys.Control | Keys.U));
                Assert.Equal(@"D:\web\js\app.js", Rows("ResponseRule", a).Single()["Action"]);
                Answer("Edit Host", f => { Find(f, "IP").Text = "10.0.0.1"; Find(f, "Name").Text = "h.example"; }, "OK", () => Key(Keys.Control | Keys.O));
                Answer("Edit Extension", f => Find(f, "Match").Text = "x.example", "OK", () => Key(Keys.Control | Keys.N));
                Assert.Equal("h.example", Rows("OverrideHost", a).Single()["Name"]);
                Assert.Equal("x.example", Rows("Extension", a).Single()["Match"]);

                // 明细 View: 复制规则, 粘贴到另一个 Project 并展开它的规则
                GridView rules = (GridView)Grid.LevelTree.Nodes[0].LevelTemplate;
                KeyControl.ShowTable(LevelRelationType.ResponseRule);
                Grid.FocusedView = rules;
                Assert.True(Menu(DDType.DDRule, "Copy Rule"));
                Focus(b);
                Key(Keys.Control | Keys.V);
                Assert.Equal(@"D:\web\js\app.js", Rows("ResponseRule", b).Single()["Action"]);
                Assert.True(Main.GetMasterRowExpanded(Main.FocusedRowHandle));
                Grid.FocusedView = rules;
                Assert.Same(b, Main.GetFocusedDataRow());
                Key(Keys.Delete);
                Assert.Empty(Rows("ResponseRule", b));

                // Manage Host: hosts 文件的行, OK 时替换; 解析不了的行跳过
                Focus(a);
                string shown = null;
                Answer("Manage Host", f => { shown = Find(f, "Hosts").Text; Find(f, "Hosts").Text = "1.2.3.4 x.example\r\n# 5.6.7.8 y.example z.example\r\nbad"; }, "OK", () => Menu(DDType.DDProject, "Manage Host"));
                Assert.Equal("10.0.0.1 h.example", shown);
                Assert.Equal(new object[] { "1.2.3.4", true, "5.6.7.8", false }, Rows("OverrideHost", a).SelectMany(h => new[] { h["IP"], h["Enabled"] }).ToArray());
                KeyControl.ShowTable(LevelRelationType.OverrideHost);
                Grid.FocusedView = Grid.LevelTree.Nodes[1].LevelTemplate;
                Answer("Manage Host", f => shown = Find(f, "Hosts").Text, "Cancel", () => Menu(DDType.DDHost, "Manage Host"));
                Assert.Equal("1.2.3.4 x.example\r\n# 5.6.7.8 y.example z.example", shown.Replace(Environment.NewLine, "\r\n"));
            }
            finally { a.Delete(); b.Delete(); }
        }

        [Fact]
        public void ConfigOkSavesAndTakesEffectCancelRollsBackNamesNeedFilename()
        {
            DataRow style = DataHandle.ConfigDS.Tables["MatchShow"].Rows[0];
            object back = style["BackColor"];
            Answer("Config Editor", f => style["BackColor"] = "Red", "Cancel", () => Key(Keys.Control | Keys.G));
            Assert.Equal(back, style["BackColor"]);

            string net = Path.Combine(TestHost.Folder, "net");
            try
            {
                Answer("Config Editor", f =>
                {
                    PathEdit path = new PathEdit("NetPath", "", (EditConfig)f);
                    path.Show();
                    Find(path, "NetPath").Text = net;
                    ((Button)Find(path, "btnOK")).PerformClick();
                    Assert.Equal(net + @"\", Find(f, "netPathEdit").Text);
                    Find(f, "txtMinName").Text = "app.js";
                    Leave(f, "txtMinName", "txtFormatName");
                    Find(f, "txtFormatName").Text = "{filename}.pretty.js";
                }, "OK", () => Menu(DDType.None, "Config Willow"));
                Assert.Equal("{filename}.min.js", Config.GetValue("MinName"));
                Assert.Equal("{filename}.pretty.js", Config.GetValue("FormatName"));
                string saved = File.ReadAllText(Config.sConfigFile);
                Assert.Contains("{filename}.pretty.js", saved);
                Assert.Contains(net, saved);
            }
            finally
            {
                Config.SaveValue("FormatName", Config.GetDefValue("FormatName"));
                DataHandle.SetValueByName("NetPath", "");
            }
        }

        [Fact]
        public void AboutShowsWhatWillowIsAndItsVersion()
        {
            string text = null;
            Answer("About Willow", f => text = (string)f.GetType().GetField("msgbox_text", Hidden).GetValue(f), "OK", () => Menu(DDType.None, "About Willow"));
            Assert.Contains(typeof(Willow).Assembly.GetName().Version.ToString(), text);
        }

        [Fact]
        public void SessionMenuSavesSelectedOpensRepliedFileAndResumes()
        {
            ContextMenu menu = FiddlerApplication.UI.mnuSessionContext;
            Func<string, MenuItem> item = t => menu.MenuItems.Cast<MenuItem>().First(m => m.Text == t);
            Action<Session[]> select = s => { foreach (ListViewItem i in FiddlerApplication.UI.lvSessions.Items) { i.Selected = s.Contains(i.Tag); } };
            string dir = Path.Combine(TestHost.Folder, "saved-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Session ok = TestHost.Run("GET", "http://save.example/d/a.html?x", 200, "text/html", "<p>s</p>");
            Session gone = TestHost.Run("GET", "http://save.example/d/b.html", 404);
            select(new[] { ok, gone });
            int projects = Table("Project").Rows.Count;
            Answer("Browse For Folder", f =>
            {
                Control tree = All(f).First(c => c.GetType().Name == "FolderBrowserTreeView");
                ((FolderBrowserDialog)tree.GetType().GetField("parentDialog", Hidden).GetValue(tree)).SelectedPath = dir;
            }, "OK", () => item("Save Selected Sessions...").PerformClick());
            string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            Assert.Equal("<p>s</p>", File.ReadAllText(files.Single()));
            Assert.StartsWith(dir + "/save.example/d/", files[0]);
            DataRow p = Table("Project").Rows[projects];
            try
            {
                DataRow rule = Rows("ResponseRule", p).Single();
                Assert.Equal("EXACT:http://save.example/d/a.html?x", rule["Match"]);
                Assert.Equal(files[0], ((string)rule["Action"]).Replace('\\', '/'));
            }
            finally { p.Delete(); }

            // Open this file: only a session answered with a file has one to open
            Session plain = TestHost.Run("GET", "http://open.example/b.html");
            select(new[] { plain });
            item("&Open this file").PerformClick();
            Assert.Equal("Open Session Fail: #" + plain.id, FiddlerApplication.UI.sbpInfo.Text);
            Session replied = TestHost.Run("GET", "http://open.example/a.html");
            replied["x-repliedwithfile"] = files[0];
            select(new[] { replied });
            item("&Open this file").PerformClick();
            Assert.StartsWith("Open File", FiddlerApplication.UI.sbpInfo.Text);

            Session held = new Session("GET", "http://held.example/", 200, "text/html", new byte[0]);
            held["x-breakrequest"] = "1";
            Host.Replay(held);
            Assert.Equal("...", held.m_Item.SubItems[1].Text);
            select(new[] { held });
            item("Resume Selected Sessions").PerformClick();
            Assert.Equal("200", held.m_Item.SubItems[1].Text);
        }
    }
}
