/*
 * Sets up the test window: the constructor builds the designer controls, loads the "Tree" icon,
 * parses a fixed host line and runs the script engine's JS and CSS beautifiers on sample text. If
 * any of that throws, it adds report rows instead. The button handler reads a .qzmin file,
 * converts its JSON to XML and runs a whole-word host regex.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;

namespace QualeTor
{
    public partial class Form1 : Form
    {
        Willow m_Willow = new Willow();
        public Form1()
        {
            InitializeComponent();
            // The `as` cast yields null rather than throwing when the "Tree" resource is not an
            // Icon.
            this.Icon = Config.GetResourceByName("Tree") as Icon;
            HostData.Parse("127.0.0.1 *.space.corp.example corp.example");

            // Any failure in readiness or in either beautify call drops to the catch, which writes
            // sample report rows; errors from that step go to YUExceptionHandler.
            try
            {
                SessionControl.EnsureReady();
                string result = ""; string js = "var a=1; b=2";
                string css = ".menu_t_s .bg_menu_t{background-image:url(/ac/space_v5/skin_img/151/bg_title_tops.png);} .mini_mode{background-image:url(/ac/space_v5/skin_img/151/mini_bg.jpg?090909.jpg) !important;}";
                SessionControl.JSEngine.DoMethod((int)General.ProcessOnly.CompilerThread, "BeautifyJS", new object[] { js }, out result);
                SessionControl.JSEngine.DoMethod((int)General.ProcessOnly.CompilerThread, "BeautifyCSS", new object[] { css }, out result);
            }
            catch
            {
                // 数据 测试
                try
                {
                    DataRow dr = Report.AddImageData();
                    //test
                    Report.AddImageErrorData("url", "file", "ex.Message", "");
                }
                catch (Exception ex) { YUExceptionHandler.HandlerErr(ex); }
            }
        }
        #region ResponseRule async
        /// <summary>
        /// Static initializer, so the Encoder setting is read once, before the class is first used.
        /// </summary>
        static string str = Config.GetValue(ConfigKeyType.Encoder.ToString());

        #endregion

       
        private void button1_Click(object sender, EventArgs e)
        {
            string file = @"E:\_svn\yunidoc\fiddler\QualeTor\QualeTor\test\makeLib.qzmin";
            string c = File.ReadAllText(file,Encoding.ASCII);
            // DeserializeXmlNode wraps the JSON under a root element named "WillowMerge".
            XmlDocument xml = (XmlDocument)JsonConvert.DeserializeXmlNode(c, "WillowMerge");
            string relaPath = SessionControl.ChangeToUserPath("", file);

            // The \b anchors make this whole-word: in the sample input the first host matches, so
            // isMatch is true, while "imgcache1…" alone would not match.
            string pattern = string.Format(@"\b{0}\b", "imgcache.corp.example");
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            bool isMatch = regex.IsMatch("imgcache.corp.example imgcache1.corp.example imgcache2.corp.example");
        }
    }
}
