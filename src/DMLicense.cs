/*
 * Activate and CheckIn both go through Send, which posts the key and the machine name to the
 * configured server's URL for the action. On success the key and the server's reply are stored in
 * the registry and the reply is shown; on a web error a warning is shown and the registry is left
 * as it was. State reads those stored values, and the two commands call Activate with a typed key
 * and CheckIn with the stored one.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace ZallaNix
{
    // The licence server's client: the server decides, and AquaBIM keeps what it accepts.
    public class DMLicense
    {
        public static bool Activate(string sKey) => Send("activate", sKey, "activated");

        public static bool CheckIn() => Send("checkin", DMUtil.RegGetStr("sLicenseKey"), "checked in");

        public static string State => DMUtil.RegGetStr("sLicenseKey") == "" ? "No license is activated." : "License: " + DMUtil.RegGetStr("sLicenseState");

        private static bool Send(string sAction, string sKey, string sDone)
        {
            string sServer = DMUtil.RegGetStr("sLicenseServer"), sAnswer;
            try
            {
                using (var client = new WebClient())
                    sAnswer = Encoding.UTF8.GetString(client.UploadValues(new Uri(new Uri(sServer == "" ? "https://license.dorlera.biz/" : sServer), sAction),
                        new NameValueCollection { { "key", sKey }, { "machine", Environment.MachineName } }));
            }
            catch (WebException ex)
            {
                // An HTTP error such as 403 carries the server's reason in its body; a failure
                // with no response, such as a refused connection, falls back to the exception
                // message. Exceptions other than WebException go on to DMCommand.Execute.
                string sWhy = ex.Response == null ? ex.Message : new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                DMUtil.MessageBoxWarning("Your AquaBIM license could not be " + sDone + ".\n\n" + sWhy);
                return false;
            }
            // Reached only after the server accepted, so a refused key never replaces the stored
            // key or state.
            DMUtil.RegPut("sLicenseKey", sKey);
            DMUtil.RegPut("sLicenseState", sAnswer);
            DMUtil.MessageBox("Your AquaBIM license is " + sDone + ".\n\n" + sAnswer);
            return true;
        }
    }

    public class cmd_Z_05_Help_UL : DMCommand
    {
        public static string name = "Update License";

        protected override Result Run(UIApplication app)
        {
            var key = new TextBox { Dock = DockStyle.Top };
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            var form = new Form { Text = "AquaBIM: enter your license key", AcceptButton = ok, CancelButton = cancel, Height = 130 };
            form.Controls.AddRange(new Control[] { key, ok, cancel });
            // OK has no DialogResult of its own, so this handler decides: a blank or all-space key
            // only warns and keeps the dialog open, anything else closes it with OK.
            ok.Click += (s, e) =>
            {
                if (key.Text.Trim() == "") DMUtil.MessageBoxWarning("Enter your license key.");
                else form.DialogResult = DialogResult.OK;
            };
            DMThread.currentForm = form;
            Application.ThreadException += DMThread.Exception;
            DialogResult result = form.ShowDialog(new RevitWindowHandle(app));
            Application.ThreadException -= DMThread.Exception;
            DMThread.currentForm = null;
            // Cancel or the close box ends here without sending anything.
            if (result != DialogResult.OK) return Result.Cancelled;
            return DMLicense.Activate(key.Text.Trim()) ? Result.Succeeded : Result.Failed;
        }
    }

    public class cmd_Z_06_Help_CheckInLicense : DMCommand
    {
        public static string name = "Check In License";
        protected override Result Run(UIApplication app) => DMLicense.CheckIn() ? Result.Succeeded : Result.Failed;
    }
}
