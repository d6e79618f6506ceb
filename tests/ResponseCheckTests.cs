using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Fiddler;
using QualeTor;
using Xunit;

namespace Tests
{
    /// <summary>Response checks: the BOM warning and the image optimisation (Check BOM, Optimize Image).</summary>
    public class ResponseCheckTests
    {
        // a 1x1 GIF of two frames
        private const string AnimatedGif = "47494638396101000100800000000000ffffff21f904000a0000002c000000000100010000020244010021f904000a0000002c00000000010001000002024c01003b";

        static ResponseCheckTests()
        {
            // as in the host: the tools in <host folder>/scripts (taken from the build's out/Fiddler:
            // copied under MONO_IOMAP, scripts/ and Scripts/ are one); a temp folder with a space, as
            // a user folder can hold
            TestHost.Willow.ToString();
            ImageOpt.m_path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../out/Fiddler/"));
            DataHandle.SetValueByName("TempPath", TestHost.Folder + "Temp dir");
            UserData.InitPath();
        }

        private static void Set(string name, bool on)
        {
            DataHandle.SetValueByName(name, on.ToString());
            SessionControl.InitSessionConfig();
        }

        private static Session OptImage(string url, string type, byte[] body, int status = 200)
        {
            Session s = new Session("GET", url, status, type, body);
            Set("OptImage", true);
            try { Host.Replay(s); } finally { Set("OptImage", false); }
            return s;
        }

        private static byte[] Picture(ImageFormat format)
        {
            using (Bitmap b = new Bitmap(40, 30))
            using (MemoryStream ms = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(Color.White);
                    g.FillEllipse(Brushes.Red, 5, 5, 20, 15);
                }
                b.Save(ms, format);
                return ms.ToArray();
            }
        }

        private static DataRow[] Rows(string url)
        {
            return Report.DS.Tables["Data"].Select("URL = '" + url + "'");
        }

        private static string Balloon()
        {
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.GetType().Name == "BalloonWindow");
            return f == null ? "" : f.Text;
        }

        [Fact]
        public void BomInTextResponseAlertsOnlyWhenChecked()
        {
            Set("CheckBOM", true);
            TestHost.Run("GET", "http://bom.example/a.js", 200, "text/javascript", "var a;\uFEFFvar b;");
            Assert.Equal("http://bom.example/a.js(pos:6) has BOM(EF BB BF)", Balloon());
            TestHost.Run("GET", "http://bom.example/c.js", 200, "application/javascript", "\uFEFFvar c;");
            Assert.Equal("http://bom.example/c.js(pos:0) has BOM(EF BB BF)", Balloon());
            Set("CheckBOM", false);
            TestHost.Run("GET", "http://bom.example/b.html", 200, "text/html", "\uFEFF<p>");
            Assert.DoesNotContain("b.html", Balloon());
            // as the host's unload does: a tray icon left to the finalizer hangs the runner's exit
            Notify.HideNotifyIcon();
        }

        [Fact]
        public void PngAndStillGifAreOptimisedAndServedAsPng()
        {
            foreach (ImageFormat format in new[] { ImageFormat.Png, ImageFormat.Gif })
            {
                string url = "http://img.example/still." + format.ToString().ToLower();
                byte[] body = Picture(format);
                Session s = OptImage(url, "image/" + format.ToString().ToLower(), body);
                DataRow row = Rows(url).Single();
                Assert.Equal("PngOptimizer", row["Soft"]);
                Assert.Equal("", row["Result"]);
                Assert.Equal(body, File.ReadAllBytes(row["OldFile"].ToString()));
                Assert.EndsWith(".png", row["NewFile"].ToString());
                Assert.Equal(File.ReadAllBytes(row["NewFile"].ToString()), s.responseBodyBytes);
                Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, s.responseBodyBytes.Take(4));
                Assert.NotEqual(body, s.responseBodyBytes);
            }
        }

        [Fact]
        public void AnimatedGifIsLeftAloneWithErrorRow()
        {
            byte[] body = Enumerable.Range(0, AnimatedGif.Length / 2).Select(i => Convert.ToByte(AnimatedGif.Substring(i * 2, 2), 16)).ToArray();
            Session s = OptImage("http://img.example/anim.gif", "image/gif", body);
            DataRow row = Rows("http://img.example/anim.gif").Single();
            Assert.Equal("Error", row["Result"]);
            Assert.Equal("Gif动画，未优化", row["Reason"]);
            Assert.Equal("", row["NewFile"]);
            Assert.Equal(body, s.responseBodyBytes);
        }

        [Fact]
        public void JpegIsRunThroughJpegtranAndReported()
        {
            byte[] body = Picture(ImageFormat.Jpeg);
            OptImage("http://img.example/photo.jpg", "image/jpeg", body);
            DataRow row = Rows("http://img.example/photo.jpg").Single();
            Assert.Equal("jpegtran", row["Soft"]);
            Assert.Equal(body, File.ReadAllBytes(row["OldFile"].ToString()));
            byte[] optimised = File.ReadAllBytes(row["NewFile"].ToString());
            Assert.True(optimised.Length < body.Length && optimised[0] == 0xFF && optimised[1] == 0xD8);
        }

        [Fact]
        public void NonImageAndFailedResponsesAreLeftAlone()
        {
            byte[] png = Picture(ImageFormat.Png);
            Assert.Equal(png, OptImage("http://img.example/gone.png", "image/png", png, 404).responseBodyBytes);
            Assert.Equal(png, OptImage("http://img.example/text.png", "text/plain", png).responseBodyBytes);
            Assert.Empty(Rows("http://img.example/gone.png").Concat(Rows("http://img.example/text.png")));
            // not an image after all: an error row, the response kept
            Assert.Equal(new byte[] { 1, 2 }, OptImage("http://img.example/bad.png", "image/png", new byte[] { 1, 2 }).responseBodyBytes);
            Assert.Equal("Error", Rows("http://img.example/bad.png").Single()["Result"]);
        }
    }
}
