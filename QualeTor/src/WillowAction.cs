using System;
using System.Windows.Forms;

namespace QualeTor
{
    /// <summary>
    /// 菜单和快捷键打开的窗口: 配置, 关于
    /// </summary>
    internal class WillowAction
    {
        internal static void ShowConfig()
        {
            using (EditConfig form = new EditConfig())
            {
                form.ShowDialog();
            }
        }

        internal static void ShowAbout()
        {
            MessageBox.Show(string.Format("Willow {0}\n\nProjects of response rules, host overrides and extension rules, applied to the sessions of the web debugging proxy.",
                typeof(WillowAction).Assembly.GetName().Version), "About Willow", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
