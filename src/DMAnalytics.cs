// No analytics server: the events are kept here and Flush appends them to %APPDATA%\AquaBIM\analytics.log.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.ApplicationServices;

namespace ZallaNix
{
    public class DMAnalytics
    {
        /// <summary>
        /// The in-memory buffer shared by Track and Flush; every access locks the list itself, and
        /// entries stay until Flush writes them out.
        /// </summary>
        private static readonly List<string> events = new List<string>();

        public static void Init(ControlledApplication app) => Track("start", "Revit " + app.VersionNumber + ", " + Version.Build);

        /// <summary>
        /// Builds one tab-separated line of place, code, detail and exception, with the exception's
        /// line breaks turned into " | " so each event stays on one log line; a null exception adds
        /// nothing after the last tab.
        /// </summary>
        public static void TrackError(bool bFatal, string sWhere, Exception ex, string sCode, string sDetail)
            => Track(bFatal ? "fatal" : "error", sWhere + "\t" + sCode + "\t" + sDetail + "\t" + ex?.ToString().Replace(Environment.NewLine, " | "));

        private static void Track(string sEvent, string s)
        {
            lock (events) events.Add(DateTime.UtcNow.ToString("o") + "\t" + sEvent + "\t" + s);
        }

        public static void Flush()
        {
            string sDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AquaBIM");
            Directory.CreateDirectory(sDir);
            lock (events)
            {
                // Appending and clearing under one lock keeps events tracked meanwhile from being
                // dropped; if the append throws, Clear is skipped and the events wait for the next
                // Flush.
                File.AppendAllLines(Path.Combine(sDir, "analytics.log"), events);
                events.Clear();
            }
        }
    }

    public class ComObjectCleanup
    {
        // releases the COM wrappers left when Revit exits
        public static void Install() => AppDomain.CurrentDomain.ProcessExit += (s, e) => { GC.Collect(); GC.WaitForPendingFinalizers(); };
    }
}
