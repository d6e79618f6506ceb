// Stand-in for Fiddler (a web debugging proxy host program, not available): the application
// object that extensions reach, its log, and the two interfaces an extension implements.
using System;

namespace Fiddler
{
    public static class FiddlerApplication
    {
        public static frmViewer UI;
        public static Logger Log = new Logger();
    }

    public class Logger
    {
        // 日志写到标准输出
        public void LogString(string sMessage)
        {
            Console.WriteLine(sMessage);
        }
    }

    public interface IFiddlerExtension
    {
        void OnLoad();
        void OnBeforeUnload();
    }

    public interface IAutoTamper : IFiddlerExtension
    {
        void AutoTamperRequestBefore(Session oSession);
        void AutoTamperRequestAfter(Session oSession);
        void AutoTamperResponseBefore(Session oSession);
        void AutoTamperResponseAfter(Session oSession);
        void OnBeforeReturningError(Session oSession);
    }
}
