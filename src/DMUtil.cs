/*
 * Small helpers shared by the commands: task dialogs with a fixed title, string settings under one
 * current-user registry key, parsers that fall back to 0, opening a URL through the shell, and
 * downloading into the temp folder.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace ZallaNix.Resources { }

namespace ZallaNix
{
    public class DMUtil
    {
        private const string sRegKey = @"HKEY_CURRENT_USER\Software\DorleRa\AquaBIM";

        public static void MessageBox(string s) => Show(s, TaskDialogIcon.TaskDialogIconNone);

        public static void MessageBoxWarning(string s) => Show(s, TaskDialogIcon.TaskDialogIconWarning);

        private static void Show(string s, TaskDialogIcon icon) => new TaskDialog("AquaBIM") { TitleAutoPrefix = false, MainInstruction = s, MainIcon = icon }.Show();

        // a file installed beside ZallaNix.dll
        public static string InstallFilePath(string sFile) => Path.Combine(Path.GetDirectoryName(typeof(DMUtil).Assembly.Location), sFile);

        public static int atoi(string s)
        {
            // TryParse sets i to 0 on failure, so null, "abc" or a value beyond int's range all
            // give 0.
            int.TryParse(s, out int i);
            return i;
        }

        /// <summary>
        /// Registry.GetValue returns the default "" for a missing value but null for a missing key;
        /// ?? turns both into "".
        /// </summary>
        public static string RegGetStr(string sName) => (Registry.GetValue(sRegKey, sName, "") ?? "").ToString();

        public static long RegGetLong(string sName)
        {
            long.TryParse(RegGetStr(sName), out long i);
            return i;
        }

        public static void RegPut(string sName, object value) => Registry.SetValue(sRegKey, sName, value.ToString());

        public static void Browse(string sUrl) => Process.Start(sUrl);

        // the downloaded file's path, or "" when the download fails
        public static string DownloadFile(string sUrl, string sName)
        {
            // An empty sName gets a new unique temp file; any other name reuses that fixed path in
            // the temp folder.
            string sFile = sName == "" ? Path.GetTempFileName() : Path.Combine(Path.GetTempPath(), sName);
            try
            {
                using (var client = new WebClient()) client.DownloadFile(sUrl, sFile);
                return sFile;
            }
            catch (WebException ex)
            {
                DMCommand.LogHandledException("DownloadFile " + sUrl, ex);
                return "";
            }
        }
    }
}
