/*
 * Tells the user something through a balloon from a tray icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fiddler;

namespace QualeTor
{
    class Notify
    {
        private static NotifyIcon m_NotifyIcon = null;

        /// <summary>
        /// 在托盘图标上弹出提示
        /// </summary>
        internal static void AlertUser(int timeout, string title, string text, ToolTipIcon icon)
        {
            // 会话线程上调用时转到界面线程
            Form ui = FiddlerApplication.UI;
            if (ui != null && ui.IsHandleCreated && ui.InvokeRequired)
            {
                ui.BeginInvoke(new MethodInvoker(delegate { AlertUser(timeout, title, text, icon); }));
                return;
            }
            if (m_NotifyIcon == null)
            {
                m_NotifyIcon = new NotifyIcon();
                m_NotifyIcon.Icon = Config.GetResourceByName("Tree") as Icon;
                m_NotifyIcon.Text = "Willow";
            }
            m_NotifyIcon.Visible = true;
            m_NotifyIcon.ShowBalloonTip(timeout, title, text, icon);
        }

        /// <summary>
        /// 去掉托盘图标
        /// </summary>
        internal static void HideNotifyIcon()
        {
            if (m_NotifyIcon != null)
            {
                m_NotifyIcon.Visible = false;
                m_NotifyIcon.Dispose();
                m_NotifyIcon = null;
            }
        }
    }
}
