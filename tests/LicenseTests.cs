using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Xunit;

namespace ZallaNix.Tests
{
    public class LicenseTests : Session
    {
        static LicenseTests() { LicenseServer.Start("http://127.0.0.1:48734/"); }

        public LicenseTests()
        {
            DMUtil.RegPut("sLicenseServer", "http://127.0.0.1:48734/");
            DMUtil.RegPut("sLicenseKey", "");
        }

        // The person types the key into the Update License dialog and presses OK, then Cancel if it is still open.
        static void Enter(string key)
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Application.Idle -= idle;
                Form form = DMThread.currentForm;
                form.Controls.OfType<TextBox>().Single().Text = key;
                ((Button)form.AcceptButton).PerformClick();
                if (form.DialogResult != DialogResult.OK) ((Button)form.CancelButton).PerformClick();
            };
            Application.Idle += idle;
        }

        [Fact]
        public void UpdateLicenseIsRefusedAndStoresNoKey()
        {
            Enter("AQUA-1234");
            Assert.Equal(Result.Failed, Run(new cmd_Z_05_Help_UL()));
            Assert.Contains("refuses every request (/activate)", output.ToString());
            Assert.Equal("", DMUtil.RegGetStr("sLicenseKey"));
        }

        [Fact]
        public void UpdateLicenseWithAnEmptyKeySendsNothing()
        {
            int requests = LicenseServer.Requests;
            Enter(" ");
            Assert.Equal(Result.Cancelled, Run(new cmd_Z_05_Help_UL()));
            Assert.Contains("Enter your license key", output.ToString());
            Assert.Equal(requests, LicenseServer.Requests);
        }

        [Fact]
        public void CheckInLicenseIsRefused()
        {
            Assert.Equal(Result.Failed, Run(new cmd_Z_06_Help_CheckInLicense()));
            Assert.Contains("refuses every request (/checkin)", output.ToString());
        }
    }
}
