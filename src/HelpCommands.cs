/*
 * Help commands: each Run opens a page or mail draft through Browse, starts Version.Check, or
 * shows version and license text, and returns Succeeded once the action has started; any exception
 * goes to DMCommand.Execute.
 */
using System;
using Autodesk.Revit.UI;

namespace ZallaNix
{
    public class cmd_Z_01_Help_Help : DMCommand
    {
        public static string name = "Help";
        protected override Result Run(UIApplication app) => Browse(Main.sDocBase);
    }

    public class cmd_Z_02_Help_RemoteSupport : DMCommand
    {
        public static string name = "Remote Support";
        protected override Result Run(UIApplication app) => Browse("https://download.teamviewer.com/download/TeamViewerQS.exe");
    }

    public class cmd_Z_03_Help_EmailSupport : DMCommand
    {
        public static string name = "Email Support";
        protected override Result Run(UIApplication app) => Browse("mailto:support@dorlera.biz?subject=AquaBIM%20support&body="
            + Uri.EscapeDataString(Version.Name + "\n" + Version.Build + "\nRevit Version: " + app.Application.VersionNumber + "\n\n"));
    }

    public class cmd_Z_04_Help_SendProject : DMCommand
    {
        public static string name = "Send Project";
        protected override Result Run(UIApplication app) => Browse("https://www.dorlera.biz/help/aquabim/send-project/");
    }

    public class cmd_Z_07_Help_CheckForUpdates : DMCommand
    {
        public static string name = "Check for Updates";
        protected override Result Run(UIApplication app)
        {
            // Passes true where DMCommand.Execute passes false.
            Version.Check(true, app.Application);
            return Result.Succeeded;
        }
    }

    public class cmd_Z_09_Help_About : DMCommand
    {
        public static string name = "About";
        protected override Result Run(UIApplication app)
        {
            // HelpTests compares this exact layout, with DMLicense.State on the last line.
            DMUtil.MessageBox("AquaBIM\n\n" + Version.Name + "\n" + Version.Build + "\nRevit Version: " + app.Application.VersionNumber + "\n\n" + DMLicense.State);
            return Result.Succeeded;
        }
    }
}
