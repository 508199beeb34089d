using System;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace ZallaNix
{
    public class RevitWindowHandle : IWin32Window
    {
        private IntPtr _hwnd;

        public RevitWindowHandle(UIApplication application)
        {
            _hwnd = (application == null) ? IntPtr.Zero : application.MainWindowHandle;
        }

        public IntPtr Handle => _hwnd;
    }

    public class DMThread
    {
        public static Form currentForm = null;
        public static void Exception(object sender, ThreadExceptionEventArgs t)
        {
            if (currentForm != null)
            {
                if (t != null)
                {
                    DMCommand.HandleException("Thread", t.Exception);
                }
                else
                {
                    DMAnalytics.TrackError(false, "Thread", null, "thread_exception_args_null", null);
                    DMUtil.MessageBox("Unknown thread exception.\n\nException is null.");
                }
                currentForm.Close();
            }
        }
    }
}
