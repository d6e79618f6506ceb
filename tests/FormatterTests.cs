using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Fiddler;
using QualeTor;
using Xunit;

namespace Tests
{
    /// <summary>The formatter (context menu, Rules > Formatter) and the merge rules (.qzmin, .willow).</summary>
    public class FormatterTests
    {
        private const string MinJS = "var a=1;if(a){a++}";
        private const string PrettyJS = "var a = 1;\r\nif (a) {\r\n    a++\r\n}";

        private static string Body(Session s)
        {
            return Encoding.UTF8.GetString(s.responseBodyBytes);
        }

        private static MenuItem Item(Menu menu, string text)
        {
            return menu.MenuItems.Cast<MenuItem>().First(m => m.Text == text);
        }

        [Fact]
        public void ContextMenuFormatsSelectedSessions()
        {
            Session js = TestHost.Run("GET", "http://fmt.example/a.js", 200, "text/plain", MinJS);
            Session css = TestHost.Run("GET", "http://fmt.example/a.css", 200, "text/css", ".a{color:red}");
            Session html = TestHost.Run("GET", "http://fmt.example/a.html", 200, "text/html", "<div><p>hi</p></div>");
            Session gone = TestHost.Run("GET", "http://fmt.example/b.js", 404, "application/javascript", MinJS);
            FiddlerApplication.UI.lvSessions.SelectedItems.Clear();
            foreach (Session s in new[] { js, css, html, gone })
            {
                s.m_Item.Selected = true;
            }

            Item(FiddlerApplication.UI.mnuSessionContext, "Formatter").PerformClick();

            Assert.Equal(PrettyJS, Body(js));
            Assert.Equal(".a {\r\n    color: red\r\n}", Body(css));
            Assert.Equal("<div>\r\n    <p>hi</p>\r\n</div>", Body(html));
            Assert.All(new[] { js, css, html }, s => Assert.Equal("TRUE", s.oResponse["X-FIDDLER-JS-FORMAT"]));
            Assert.Equal(PrettyJS.Length.ToString(), js.oResponse["Content-Length"]);
            Assert.Equal(MinJS, Body(gone));
            Assert.Equal("", gone.oResponse["X-FIDDLER-JS-FORMAT"]);
        }

        [Fact]
        public void RulesFormatterTogglesAutoFormatOnTheResponsePath()
        {
            MenuItem toggle = Item(FiddlerApplication.UI.mnuRules, "Formatter");
            Assert.True(toggle.Checked);
            Session on = TestHost.Run("GET", "http://fmt.example/d.js", 200, "application/ecmascript; charset=utf-8", MinJS);
            Session css = TestHost.Run("GET", "http://fmt.example/d.css", 200, "text/css", ".a{color:red}");
            toggle.PerformClick();
            Session off = TestHost.Run("GET", "http://fmt.example/e.js", 200, "text/javascript", MinJS);
            toggle.PerformClick();

            Assert.True(SessionControl.IsAutoFormat);
            Assert.Equal(PrettyJS, Body(on));
            Assert.Equal(".a{color:red}", Body(css));
            Assert.Equal(MinJS, Body(off));
        }

        #region merge rules
        private static DataRow m_Rule;

        // 一条规则 merge.example/ -> willowData，经主程序回放
        private static Session Merge(string willowData)
        {
            DataSet ds = DataHandle.DataDS;
            KeyControl.NeedChangedEvent = false;
            if (m_Rule == null)
            {
                DataRow project = ds.Tables["Project"].NewRow();
                project["Name"] = "merge";
                project["Enabled"] = true;
                ds.Tables["Project"].Rows.Add(project);
                m_Rule = ds.Tables["ResponseRule"].NewRow();
                m_Rule["Project_Id"] = project["Project_Id"];
                m_Rule["Enabled"] = true;
                m_Rule["Match"] = "merge.example/";
                ds.Tables["ResponseRule"].Rows.Add(m_Rule);
            }
            m_Rule["Action"] = willowData;
            m_Rule["WillowData"] = willowData;
            KeyControl.NeedChangedEvent = true;
            DataHandle.GetCheckedData();
            return TestHost.Run("GET", "http://merge.example/all.js");
        }

        private static string NewDir()
        {
            TestHost.Willow.ToString();
            string dir = Path.Combine(TestHost.Folder, "merge-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "a.js", "var a;");
            File.WriteAllText(dir + "b.js", "var b;");
            return dir;
        }

        [Fact]
        public void MergeRuleAnswersTheJoinedTarget()
        {
            string dir = NewDir();
            File.WriteAllText(dir + "m.qzmin", "{ // lib\n\"projects\": [ /* one */ { \"target\": \"all.js\", \"include\": [\"a.js\", \"b.js\"] } ] }");
            File.WriteAllText(dir + "m.willow", "<WillowMerge><projects><target>both.js</target><include>b.js</include><include>a.js</include></projects></WillowMerge>");

            Session qzmin = Merge(dir + "m.qzmin");
            Session willow = Merge(dir + "m.willow");

            Assert.Equal(Path.GetFullPath(dir + "all.js"), qzmin["x-repliedwithfile"]);
            Assert.Equal(Path.GetFullPath(dir + "both.js"), willow["x-repliedwithfile"]);
            Assert.Equal("var a;\r\nvar b;\r\n", File.ReadAllText(dir + "all.js"));
            Assert.Equal("var b;\r\nvar a;\r\n", File.ReadAllText(dir + "both.js"));
            Assert.Equal(200, willow.responseCode);
        }

        [Fact]
        public void MissingIncludeOrMalformedFileAnswers404()
        {
            string dir = NewDir();
            File.WriteAllText(dir + "missing.qzmin", "{\"projects\": [{\"target\": \"all.js\", \"include\": [\"a.js\", \"none.js\"]}]}");
            File.WriteAllText(dir + "bad.qzmin", "{\"projects\": [{\"target\": ");
            File.WriteAllText(dir + "bad.willow", "<WillowMerge><projects>");

            foreach (string file in new[] { "missing.qzmin", "bad.qzmin", "bad.willow", "absent.willow" })
            {
                Session s = Merge(dir + file);
                Assert.EndsWith("ResponseTemplates/404_Plain.dat", s["x-repliedwithfile"]);
                Assert.Equal(404, s.responseCode);
            }
            Assert.False(File.Exists(dir + "all.js"));
        }
        #endregion

        [Fact]
        public void RemoveCommentKeepsStrings()
        {
            string text = "{\"u\": \"http://a.example/*x*/\", // c\r\n 'q': \"a\\\"//b\" /* d\n */}";
            Assert.Equal("{\"u\": \"http://a.example/*x*/\", \r\n 'q': \"a\\\"//b\"  }", JavaScriptTools.RemoveComment(text));
        }

        [Fact]
        public void TargetIsRebuiltOnlyWhenOlderThanAnInclude()
        {
            string dir = NewDir();
            File.WriteAllText(dir + "m.willow", "<WillowMerge><projects><target>all.js</target><include>a.js</include></projects></WillowMerge>");
            Merge(dir + "m.willow");
            File.WriteAllText(dir + "all.js", "kept");
            Assert.Equal("kept", Body(Merge(dir + "m.willow")));

            File.WriteAllText(dir + "a.js", "var a2;");
            File.SetLastWriteTime(dir + "a.js", DateTime.Now.AddMinutes(1));
            Merge(dir + "m.willow");
            Assert.Equal("var a2;\r\n", File.ReadAllText(dir + "all.js"));
        }
    }
}
