/*
 * Shows an error's message to the user (callers pass user-facing texts) and logs it in the host.
 */
using System;
using System.Windows.Forms;
using Fiddler;

namespace QualeTor
{
    class YUExceptionHandler
    {
        internal static void HandlerErr(Exception ex)
        {
            Notify.AlertUser(3000, "Willow", ex.Message, ToolTipIcon.Error);
            FiddlerApplication.Log.LogString(string.Format("Willow: {0}", ex.Message));
        }
    }
}
