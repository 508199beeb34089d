using System;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.UI;


namespace ZallaNix
{
    /// <summary>
    /// Wraps the Revit main window handle so it can be used as a dialog owner.
    /// </summary>
    public class RevitWindowHandle : IWin32Window
    {
        private IntPtr _hwnd;

        public RevitWindowHandle(UIApplication application)
        {
            // A null application yields IntPtr.Zero rather than throwing, so the wrapper can still
            // be constructed.
            _hwnd = application == null ? IntPtr.Zero : application.MainWindowHandle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }

    public class DMThread
    {
        /// <summary>
        /// The form that Exception closes after reporting a thread error.
        /// </summary>
        public static Form currentForm;


        /// <summary>
        /// Matches the ThreadExceptionEventHandler signature so it can be attached to
        /// Application.ThreadException. Exceptions arriving while currentForm is null are neither
        /// logged nor shown.
        /// </summary>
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
                    // An exception occurred without an exception parameter; log and notify this.
                    DMAnalytics.TrackError(false, "Thread", null, "thread_exception_args_null", null);
                    DMUtil.MessageBox("Unknown thread exception.\n\nException is null.");
                }

                // Close the form.
                currentForm.Close();
            }
        }
    }
}
