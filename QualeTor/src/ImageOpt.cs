/*
 * Optimizes image responses captured by Fiddler. OptImage saves the decoded body through
 * SessionControl, keeps a .source backup, and runs a command-line optimizer from the scripts
 * folder on the saved file. The tool is chosen from the decoded image format, not the MIME type,
 * and each outcome is recorded through Report. For static GIF and PNG images the session response
 * is then reloaded from the .png path, so the client receives the optimized bytes.
 */
using System;
using Fiddler;
using System.IO;

namespace QualeTor {
    class ImageOpt {

        enum ImageType { PNG, GIF, JPG }
        /// <summary>
        /// Application startup folder; the tools are looked up in its scripts subfolder.
        /// </summary>
        internal static string m_path = System.Windows.Forms.Application.StartupPath;
        internal static void OptPng() {
        }
        internal static void OptImage(Session oSession) {
			// Only status 200 responses are processed. The body is decoded first, so the saved
			// file holds plain image bytes rather than compressed content.
			if (oSession.responseCode != 200) return;
			oSession.utilDecodeResponse();
			string mimeType = oSession.oResponse.MIMEType.ToLower();
			// The MIME type was lowered, so the match ignores case: "Image/PNG" passes.
			if (mimeType.IndexOf("image/") != -1) {
				bool isDel = false;
				string SavePath = string.Empty;
				string PreviewPath = string.Empty;
				System.Drawing.Image img;
				try {
					// SaveSession returns the written path, or an empty string when nothing was
					// saved. The backup path built next inserts .source before the extension in
					// the same folder, so a.png becomes a.source.png.
					SavePath = SessionControl.SaveSession(oSession, UserData.ImagePath);
					//备份原图
					PreviewPath = string.Format("{0}\\{1}.source{2}", Path.GetDirectoryName(SavePath), Path.GetFileNameWithoutExtension(SavePath), Path.GetExtension(SavePath));
					if (SavePath == string.Empty) return;
					// Reading the bytes into memory leaves the saved file closed, so the optimizer
					// can rewrite it while the Image object is still open.
					img = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(SavePath)));
				} catch (Exception err) {
					// A save or decode failure is reported with the exception message and ends
					// processing of this session.
					Report.AddImageErrorData(oSession.fullUrl, SavePath, err.Message, "");
					return;
				}
				// RawFormat reflects the decoded content, so a GIF served as image/png still takes
				// the GIF branch.
				System.Drawing.Imaging.ImageFormat imgFormat = img.RawFormat;
				string cmd;
				if (imgFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif)) {
					System.Drawing.Imaging.FrameDimension dimension = new System.Drawing.Imaging.FrameDimension(img.FrameDimensionsList[0]);
					// Frame count along the first frame dimension. More than one frame means an
					// animated GIF, which is reported as an error row and left unchanged.
					int ImageCount = img.GetFrameCount(dimension);
					img.Dispose();
					if (ImageCount == 1) {
						File.Copy(SavePath, PreviewPath, true);
						// PngOptimizerCL is given the saved file. The following ChangeExtension
						// expects its result beside the input with a .png extension, so a.gif
						// becomes a.png.
						RunTool(Path.Combine(m_path, "scripts"), "PngOptimizerCL.exe", string.Format(@"-file:""{0}""", SavePath));
						SavePath = System.IO.Path.ChangeExtension(SavePath, ".png");
						isDel = true;
						Report.AddImageData(oSession.fullUrl, PreviewPath, SavePath, "", "", "PngOptimizer");
					} else {
						Report.AddImageErrorData(oSession.fullUrl, SavePath, "Gif动画，未优化", "");
					}
				} else if (imgFormat.Equals(System.Drawing.Imaging.ImageFormat.Png)) {
					img.Dispose();
					File.Copy(SavePath, PreviewPath, true);
					RunTool(Path.Combine(m_path, "scripts"), "PngOptimizerCL.exe", string.Format(@"-file:""{0}""", SavePath));
					SavePath = System.IO.Path.ChangeExtension(SavePath, ".png");
					isDel = true;
					Report.AddImageData(oSession.fullUrl, PreviewPath, SavePath, "", "", "PngOptimizer");
				} else if (imgFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg)) {
					img.Dispose();
					File.Copy(SavePath, PreviewPath, true);
					// jpegtran reads and writes the same path, dropping metadata (-copy none) and
					// optimizing losslessly. isDel stays false, so the response body is not
					// reloaded in this branch.
					cmd = string.Format(@"-copy none -optimize -perfect ""{0}"" ""{1}""", SavePath, SavePath);
					RunTool(Path.Combine(m_path, "scripts"), "jpegtran.exe", cmd);
					Report.AddImageData(oSession.fullUrl, PreviewPath, SavePath, "", "", "jpegtran");
				} else {
					// Other formats, such as BMP, are only released; no report row is added.
					img.Dispose();
				}
				// Replaces the session response body with the optimized file, so the modified
				// image is what the client receives.
				if (isDel) {
					oSession.LoadResponseFromFile(SavePath);
				}
			}
        }

        /// <summary>
        /// 运行一个DOS命令，并返回结果
        /// </summary>
        /// <param name="command">DOS命令</param>
        /// <returns>执行的回显</returns>
        static string RunCmd(string command) {
            // Writes the command and then exit to cmd.exe's input. The exit line is what ends cmd,
            // which lets ReadToEnd return.
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();

            p.StandardInput.WriteLine(command);
            p.StandardInput.WriteLine("exit");

            return p.StandardOutput.ReadToEnd();
        }

        /// <summary>
        /// 直接运行一个程序，并返回结果
        /// </summary>
        static string RunTool(string workDir, string fileName, string arguments) {
            // Runs the executable from workDir, with that folder as the working directory.
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // block the child. OptImage ignores the returned text.
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = Path.Combine(workDir, fileName);
            p.StartInfo.Arguments = arguments;
            p.StartInfo.WorkingDirectory = workDir;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();

            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Dispose();
            return output;
        }
    }
}
