/*
 * Holds the add-in's version label and build number and checks a downloaded text file for a newer
 * build. Check reads the file's first line as the newest build and its third line as that build's
 * version label. When the build is higher, a dialog offers to open the update page or to store a
 * reminder date and an ignored build in the registry. Silent checks run once per session and
 * respect those stored values; an explicit check always runs and reports its outcome.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using System;
using System.IO;

namespace ZallaNix
{
    public class Version
    {
        /// <summary>
        /// Compared with the first line of the downloaded file; only a higher number there counts
        /// as an update.
        /// </summary>
        private static int iCurrentVersion = 33716;

        public static string Name
        {
            get
            {
                return "Version: 1.1 Beta 1";
            }
        }

        public static string Build
        {
            get
            {
                return "Build: " + iCurrentVersion;
            }
        }

        private static bool bChecked = false;
        /// <summary>
        /// Without bDisplayError the check runs at most once per session. With it, the check runs
        /// every time and reports a failure or an up-to-date result.
        /// </summary>
        public static void Check(bool bDisplayError, Autodesk.Revit.ApplicationServices.Application app)
        {
            if (bChecked && !bDisplayError) return;
            bChecked = true;

            string f = DownloadVersionFile();
            // An empty path means the download failed; a silent check gives up without a message.
            if (f == "")
            {
                if (bDisplayError)
                {
                    DMUtil.MessageBoxWarning("Could not check for updates. The update server could not be reached.\n\nCheck your internet connection and try again.");
                }
                return;
            }

            StreamReader reader = File.OpenText(f);
            string sNewBuild = reader.ReadLine();
            // For example, a downloaded build of 33800 is above 33716 and offers the update, while
            // 33716 or lower falls to the up-to-date branch.
            if (DMUtil.atoi(sNewBuild) > iCurrentVersion)
            {
                long iNextUpdateCheckDate = DMUtil.RegGetLong("iNextUpdateCheckDate");
                string sBuildToIgnore = DMUtil.RegGetStr("sBuildToIgnore");
                // A silent check prompts only when the stored reminder date is earlier than today
                // in UTC ticks and the new build is not the one the user chose to ignore.
                if (bDisplayError || (iNextUpdateCheckDate < DateTime.Today.ToUniversalTime().Ticks && sBuildToIgnore != sNewBuild))
                {
                    // Skips the second line; the third line holds the new version label.
                    reader.ReadLine();
                    string sNewVersion = reader.ReadLine();

                    TaskDialog dialog = new TaskDialog("AquaBIM");
                    dialog.TitleAutoPrefix = false;
                    dialog.MainInstruction = "A newer version of AquaBIM is available.";
                    dialog.MainContent = "Current Version: " + NameOnly + " (Build " + iCurrentVersion + ")\n\nNew Version: " + sNewVersion + " (Build " + sNewBuild + ")";
                    dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Visit the update page on our website");
                    dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Remind me tomorrow");
                    dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Remind me in a week");
                    dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink4, "Don't remind me again");
                    dialog.CommonButtons = TaskDialogCommonButtons.Close;
                    dialog.DefaultButton = TaskDialogResult.Close;
                    TaskDialogResult tResult = dialog.Show();

                    if (TaskDialogResult.CommandLink1 == tResult)
                    {
                        DMUtil.Browse("https://www.dorlera.biz/help/aquabim/installation/update-beta/");
                    }
                    else if (TaskDialogResult.CommandLink2 == tResult)
                    {
                        DMUtil.RegPut("iNextUpdateCheckDate", DateTime.Today.AddDays(1).ToUniversalTime().Ticks);
                    }
                    else if (TaskDialogResult.CommandLink3 == tResult)
                    {
                        DMUtil.RegPut("iNextUpdateCheckDate", DateTime.Today.AddDays(7).ToUniversalTime().Ticks);
                    }
                    else if (TaskDialogResult.CommandLink4 == tResult)
                    {
                        // Besides recording this build as ignored, pushes the next check one day
                        // out.
                        DMUtil.RegPut("iNextUpdateCheckDate", DateTime.Today.AddDays(1).ToUniversalTime().Ticks);
                        DMUtil.RegPut("sBuildToIgnore", sNewBuild);
                    }
                }
            }
            else
            {
                if (bDisplayError)
                {
                    DMUtil.MessageBox("You are running the latest version of AquaBIM.\n\n" + Name + "\n" + Build + "\nRevit Version: " + app.VersionNumber + "\n\nWebsite Build: " + sNewBuild);
                }
            }
            reader.Close();
        }

        private static string DownloadVersionFile()
        {
            return DMUtil.DownloadFile("https://files.dorlera.biz/aquabim-beta.txt", "");
        }

        public static string NameOnly
        {
            get
            {
                // Drops the 9-character "Version: " prefix, so "Version: 1.1 Beta 1" becomes "1.1
                // Beta 1".
                return Name.Substring(9);
            }
        }
    }
}
