using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fiddler;
using Xunit;

namespace Tests
{
    /// <summary>Willow loaded by the stand-in host: what OnLoad adds, and a session replayed through it.</summary>
    public class HostTests
    {
        [Fact]
        public void OnLoadAddsTabMenusAndServerIPColumn()
        {
            TestHost.Willow.ToString();
            frmViewer ui = FiddlerApplication.UI;

            Assert.True(ui.tabsViews.TabPages.ContainsKey("Willow"));
            Menu.MenuItemCollection main = ui.mnuMain.MenuItems;
            Assert.Equal("&Help", main[main.Count - 1].Text);
            Assert.Equal("&Willow", main[main.Count - 2].Text);
            Assert.Equal(Shortcut.CtrlW, main[main.Count - 2].MenuItems[0].Shortcut);
            Assert.Contains(ui.mnuRules.MenuItems.Cast<MenuItem>(), m => m.Text == "Formatter");
            Assert.Equal(new[] { "&Open this file", "Save Selected Sessions...", "Resume Selected Sessions", "Formatter", "-" },
                ui.mnuSessionContext.MenuItems.Cast<MenuItem>().Take(5).Select(m => m.Text));
            ColumnHeader host = ui.lvSessions.Columns.Cast<ColumnHeader>().First(c => c.Text == "Host");
            ColumnHeader ip = ui.lvSessions.Columns.Cast<ColumnHeader>().First(c => c.Text == "ServerIP");
            Assert.Equal(host.DisplayIndex + 1, ip.DisplayIndex);
        }

        [Fact]
        public void ReplayedSampleLineGoesThroughWillowIntoTheList()
        {
            TestHost.Willow.ToString();
            File.WriteAllText(TestHost.Folder + "body.css", "a{}");
            Session session = Host.ParseLine("GET http://static.willow.example/s.css 200 text/css body.css", TestHost.Folder);

            Host.Replay(session);

            // The sample project of init/data.xml: a host override and an extension rule.
            Assert.Equal("127.0.0.1:8080", session["x-overrideHost"]);
            Assert.Equal("Red", session["ui-color"]);
            ListViewItem item = FiddlerApplication.UI.lvSessions.Items.Cast<ListViewItem>().Single(i => i.Tag == session);
            Assert.Equal(Color.Red.ToArgb(), item.ForeColor.ToArgb());
            Assert.Equal(3, session.responseBodyBytes.Length);
        }
    }
}
