using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Fiddler;
using QualeTor;
using Xunit;

namespace Tests
{
    /// <summary>The request path: the enabled projects' hosts, rules and extensions applied to each session.</summary>
    public class RequestPathTests
    {
        static RequestPathTests()
        {
            TestHost.Willow.ToString();
        }

        // 如粘贴时一样不弹编辑窗口：KeyControl 加一个 Project，再加它的行（表名, 启用, 两列值）
        private static DataRow Project(bool enabled, params object[] rows)
        {
            KeyControl.NeedChangedEvent = false;
            try
            {
                DataRow project = KeyControl.AddProject();
                project["Name"] = "test";
                for (int i = 0; i < rows.Length; i += 4)
                {
                    DataHandle.DataDS.Tables[(string)rows[i]].Rows.Add(project["Project_Id"], rows[i + 1], rows[i + 2], rows[i + 3]);
                }
                project["Enabled"] = enabled;
                return project;
            }
            finally
            {
                KeyControl.NeedChangedEvent = true;
            }
        }

        private static void Set(string name, string value)
        {
            DataHandle.SetValueByName(name, value);
            SessionControl.InitSessionConfig();
        }

        [Fact]
        public void EnabledHostOverridesHostAndBypassesGateway()
        {
            DataRow p = Project(true, "OverrideHost", true, "127.0.0.1:8080", "*.a.example b.example");
            try
            {
                foreach (string url in new[] { "http://x.a.example/", "http://b.example/p" })
                {
                    Session s = TestHost.Run("GET", url);
                    Assert.Equal("127.0.0.1:8080", s["x-overrideHost"]);
                    Assert.True(s.bypassGateway);
                    Assert.Null(s["x-overrideCertCN"]);
                }
                Assert.Null(TestHost.Run("GET", "http://a.example/")["x-overrideHost"]);
            }
            finally { p.Delete(); }
        }

        [Fact]
        public void RuleWithTemplateNameFromActionListAnswersWithTheTemplate()
        {
            DataRow p = Project(true, "ResponseRule", true, "EXACT:http://t.test/gone", "404_Plain.dat");
            try
            {
                Session s = TestHost.Run("GET", "http://t.test/gone", 200, "text/plain");
                Assert.Equal(404, s.responseCode);
                Assert.Equal("404 Not Found: the file for this rule was not found.\n", Encoding.UTF8.GetString(s.responseBodyBytes));
            }
            finally { p.Delete(); }
        }

        [Fact]
        public void ResponseRuleMatchesPlainRegexAndExact()
        {
            DataRow p = Project(true, "ResponseRule", true, "plain.example/p", "A1",
                "ResponseRule", true, @"REGEX:^http://re\.example/\d+$", "A2",
                "ResponseRule", true, "EXACT:http://exact.example/e", "A3");
            try
            {
                Assert.Equal("A1", TestHost.Run("GET", "http://PLAIN.example/p?q=1")["x-replywithfile"]);
                Assert.Equal("A2", TestHost.Run("GET", "http://re.example/42")["x-replywithfile"]);
                Assert.Null(TestHost.Run("GET", "http://re.example/4x")["x-replywithfile"]);
                Assert.Equal("A3", TestHost.Run("POST", "http://exact.example/e")["x-replywithfile"]);
                Assert.Null(TestHost.Run("GET", "http://exact.example/e?x")["x-replywithfile"]);
            }
            finally { p.Delete(); }
        }

        [Fact]
        public void ExtensionRuleSetsItsFlags()
        {
            DataRow p = Project(true, "Extension", true, "exten.example", "x-overrideHost=127.0.0.1|response-trickle-delay=10|ui-color=red");
            try
            {
                Session s = TestHost.Run("GET", "http://exten.example:81/a.js");
                Assert.Equal("127.0.0.1:81", s["x-overrideHost"]);
                Assert.True(s.bypassGateway);
                Assert.Equal("100", s["response-trickle-delay"]);
                Assert.Equal("red", s["ui-color"]);
            }
            finally { p.Delete(); }
        }

        [Fact]
        public void NetSpeedDelaysEverySession()
        {
            Set("NetSpeed", "20");
            try
            {
                Assert.Equal("50", TestHost.Run("GET", "http://speed.example/")["response-trickle-delay"]);
            }
            finally { Set("NetSpeed", "0"); }
            Assert.Null(TestHost.Run("GET", "http://speed.example/")["response-trickle-delay"]);
        }

        [Fact]
        public void MatchedSessionsGetTheirStyleAndOnlyShowHidesTheRest()
        {
            DataRow p = Project(true, "ResponseRule", true, "style.example", "S1",
                "OverrideHost", true, "127.0.0.1", "host.style2.example");
            Set("OnlyShow", "True");
            try
            {
                Session rule = TestHost.Run("GET", "http://style.example/a");
                Session host = TestHost.Run("GET", "http://host.style2.example/");
                Session other = TestHost.Run("GET", "http://unmatched.example/");
                Assert.Equal("PaleTurquoise", rule["ui-backcolor"]);
                Assert.Equal("LightGreen", host["ui-backcolor"]);
                Assert.Null(rule["ui-hide"]);
                Assert.Null(host["ui-hide"]);
                Assert.Equal("True", other["ui-hide"]);
                Assert.Null(other["ui-backcolor"]);
            }
            finally
            {
                Set("OnlyShow", "False");
                p.Delete();
            }
            Assert.Null(TestHost.Run("GET", "http://unmatched.example/")["ui-hide"]);
        }

        [Fact]
        public void GridDataIsSavedOnUnloadAndReadBack()
        {
            string before = File.ReadAllText(Config.sDataFile);
            Project(true, "OverrideHost", true, "10.0.0.1", "rt.example",
                "ResponseRule", false, "rt.example", "R1")["Name"] = "RoundTrip";
            TestHost.Willow.OnBeforeUnload();
            SessionControl.JSEngine = null;// 卸载清掉了脚本；后面的测试重新加载
            Assert.Contains("rt.example", File.ReadAllText(Config.sDataFile));
            Assert.Contains(Directory.GetFiles(Config.sBackupPath, "data_*.xml"), f => File.ReadAllText(f) == before);

            DataHandle.RefreshData();// 下次启动时读回
            DataRow p = DataHandle.DataDS.Tables["Project"].Select("Name = 'RoundTrip'").Single();
            try
            {
                Assert.Equal(2, p.GetChildRows("Project_OverrideHost").Length + p.GetChildRows("Project_ResponseRule").Length);
                Assert.Contains(WillowData.HostList, h => h.Host == "rt.example" && h.IP == "10.0.0.1");
                Assert.DoesNotContain(WillowData.RuleRow, r => r["Action"].ToString() == "R1");
                Assert.Equal("10.0.0.1:80", TestHost.Run("GET", "http://rt.example/")["x-overrideHost"]);
            }
            finally { p.Delete(); }
        }

        [Fact]
        public void SavedSessionsBecomeRulesOnceARecordingStarts()
        {
            Session s = TestHost.Run("GET", "http://rec.example/a/b.js", 200, "text/javascript", "var r;");
            SessionControl.SaveSession(s, TestHost.Folder + "rec");
            Assert.Null(TestHost.Run("GET", "http://rec.example/a/b.js")["x-replywithfile"]);

            TempProject.AddProject();// 如 Save Selected Sessions
            string file = SessionControl.SaveSession(s, TestHost.Folder + "rec");
            DataRow p = DataHandle.DataDS.Tables["Project"].Rows.Cast<DataRow>().Last();
            try
            {
                Session again = TestHost.Run("GET", "http://rec.example/a/b.js");
                Assert.Equal(file, again["x-replywithfile"]);
                Assert.Equal("var r;", Encoding.UTF8.GetString(again.responseBodyBytes));
                Assert.Null(TestHost.Run("GET", "http://rec.example/a/b.js?v=1")["x-replywithfile"]);
            }
            finally { p.Delete(); }
        }

        #region host rows
        [Fact]
        public void DisabledHostOrProjectChangesNothing()
        {
            DataRow off = Project(false, "OverrideHost", true, "127.0.0.1", "off1.example");
            DataRow on = Project(true, "OverrideHost", false, "127.0.0.1", "off2.example");
            try
            {
                foreach (string url in new[] { "http://off1.example/", "http://off2.example/" })
                {
                    Session s = TestHost.Run("GET", url);
                    Assert.Null(s["x-overrideHost"]);
                    Assert.False(s.bypassGateway);
                }
            }
            finally
            {
                off.Delete();
                on.Delete();
            }
        }

        [Fact]
        public void TunnelAlsoGetsCertName()
        {
            DataRow p = Project(true, "OverrideHost", true, "127.0.0.1:8443", "secure.example");
            try
            {
                Session s = TestHost.Run("CONNECT", "secure.example:443");
                Assert.Equal("127.0.0.1:8443", s["x-overrideHost"]);
                Assert.Equal("secure.example", s["x-overrideCertCN"]);
            }
            finally { p.Delete(); }
        }
        #endregion

        #region response rules
        [Fact]
        public void HeadAndConnectSkipRulesAndExtensions()
        {
            DataRow p = Project(true, "ResponseRule", true, "skip.example", "K1", "Extension", true, "skip.example", "ui-bold=true");
            try
            {
                foreach (Session s in new[] { TestHost.Run("HEAD", "http://skip.example/"), TestHost.Run("CONNECT", "skip.example:443") })
                {
                    Assert.Null(s["x-replywithfile"]);
                    Assert.Null(s["ui-bold"]);
                }
                Assert.Equal("K1", TestHost.Run("GET", "http://skip.example/a")["x-replywithfile"]);
            }
            finally { p.Delete(); }
        }

        [Fact]
        public void BrokenRegexIsPassedOver()
        {
            DataRow p = Project(true, "ResponseRule", true, "REGEX:([", "B1", "ResponseRule", true, "broken.example", "B2",
                "Extension", true, "REGEX:([", "ui-bold=true");
            try
            {
                Session s = TestHost.Run("GET", "http://broken.example/([");
                Assert.Equal("B2", s["x-replywithfile"]);
                Assert.Null(s["ui-bold"]);
            }
            finally { p.Delete(); }
        }

        [Fact]
        public void FolderRuleMapsTheRestOfTheUrl()
        {
            string web = TestHost.Folder + "web/js/a";
            Directory.CreateDirectory(web);
            File.WriteAllText(web + "/b.js", "var b;");
            DataRow p = Project(true, "ResponseRule", true, "http://folder.example/js/", TestHost.Folder + @"web\js\");
            try
            {
                Session s = TestHost.Run("GET", "http://folder.example/js/a/b.js?v=2#top");
                Assert.Equal((TestHost.Folder + @"web\js\a\b.js").Replace("/", "\\"), s["x-replywithfile"]);
                Assert.Equal(200, s.responseCode);
                Assert.Equal("var b;", Encoding.UTF8.GetString(s.responseBodyBytes));
            }
            finally { p.Delete(); }
        }
        #endregion
    }
}
