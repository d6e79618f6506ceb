using System;
using System.Windows.Forms;

namespace WillowSetup
{
    static class Program
    {
        /// <summary>
        /// 安装Willow：Fiddler在运行时先征得同意关闭它，再复制文件
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (Config.IsAppRun("Fiddler.exe"))
            {
                if (MessageBox.Show("Fiddler is running. Close it and install Willow?", "Willow Setup", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
                Config.KillAppRun("Fiddler.exe");
            }
            string sErr = Config.CopyFiles();
            MessageBox.Show(sErr == "" ? "Willow was installed." : sErr, "Willow Setup");
        }
    }
}
