/*
 * xUnit tests that run Help and agent commands through the Session base and check the text left in
 * output, the registry and the files written. A LicenseServer started once on port 48734 answers
 * every request with 403 and a reason naming the path, and each test points sLicenseServer at it
 * with no stored key.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Xunit;
using ZallaNix.MCP;

namespace ZallaNix.Tests
{
    public class HelpTests : Session
    {
        /// <summary>
        /// A static constructor runs once, so one server serves every test in the class.
        /// </summary>
        static HelpTests() => LicenseServer.Start("http://127.0.0.1:48734/");

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with the local server set
        /// and no stored key.
        /// </summary>
        public HelpTests()
        {
            DMUtil.RegPut("sLicenseServer", "http://127.0.0.1:48734/");
            DMUtil.RegPut("sLicenseKey", "");
        }

        [Fact]
        public void CheckForUpdatesWithNoUpdateServerWarns()
        {
            Run(new cmd_Z_07_Help_CheckForUpdates());
            Assert.Contains("Could not check for updates", output.ToString());
        }

        [Fact]
        public void AboutShowsVersionBuildAndLicense()
        {
            Run(new cmd_Z_09_Help_About());
            Assert.Contains(Version.Name + "\n" + Version.Build + "\nRevit Version: 2026\n\nNo license is activated.", output.ToString());
        }

        string Configure(string agent, string file, string text)
        {
            // Creates the folder, writes the starting text and keeps the full path for reading
            // back; the test names show "2" picking the second agent and "3" the third.
            File.WriteAllText(file = Path.Combine(Directory.CreateDirectory(Path.GetDirectoryName(file)).FullName, Path.GetFileName(file)), text);
            Answer(agent);
            Run(new cmd_AI_ConfigureAgent());
            return File.ReadAllText(file).Replace('"', '\'');
        }

        [Fact]
        public void ConfigureClaudeCodeKeepsTheConfigAndLeavesAFileThatIsNotJson()
        {
            Assert.Equal("{'a':1,'mcpServers':{'aquabim':{'type':'http','url':'" + McpServerHost.Url + "'}}}",
                Configure("2", home + "/.claude.json", "{'a': 1}").Replace(" ", "").Replace("\n", ""));
            // Unparsable JSON must come back exactly as written.
            Assert.Equal("{'a': ", Configure("2", home + "/.claude.json", "{'a': "));
        }

        [Fact]
        public void ConfigureCodexReplacesItsTable()
        {
            Assert.Equal("a = 1\n[b]\n\n[mcp_servers.aquabim]\nurl = '" + McpServerHost.Url + "'\n",
                Configure("3", home + "/.codex/config.toml", "a = 1\n[mcp_servers.aquabim]\nurl = 2\n[b]\n"));
        }

        // The person types the key into the Update License dialog and presses OK, then Cancel if it is still open.
        static void Enter(string key)
        {
            EventHandler idle = null;
            // Runs once, on the first Idle while the modal dialog is open, then unhooks itself; a
            // blank key leaves the dialog open, so Cancel then closes it.
            Application.Idle += idle = (s, e) =>
            {
                Application.Idle -= idle;
                Form form = DMThread.currentForm;
                form.Controls.OfType<TextBox>().Single().Text = key;
                ((Button)form.AcceptButton).PerformClick();
                if (form.DialogResult != DialogResult.OK) ((Button)form.CancelButton).PerformClick();
            };
        }

        [Fact]
        public void UpdateLicenseIsRefusedAndStoresNoKey()
        {
            Enter("AQUA-1234");
            Assert.Equal(Result.Failed, Run(new cmd_Z_05_Help_UL()));
            // The /activate path shows the action resolved against the server's base URL.
            Assert.Contains("refuses every request (/activate)", output.ToString());
            Assert.Equal("", DMUtil.RegGetStr("sLicenseKey"));
        }

        [Fact]
        public void UpdateLicenseWithAnEmptyKeySendsNothing()
        {
            // " " trims to empty, so OK only warns, Cancel closes the dialog, and the server's
            // request count must stay the same.
            int requests = LicenseServer.Requests;
            Enter(" ");
            Assert.Equal(Result.Cancelled, Run(new cmd_Z_05_Help_UL()));
            Assert.Equal(requests, LicenseServer.Requests);
        }

        [Fact]
        public void CheckInLicenseIsRefused()
        {
            Run(new cmd_Z_06_Help_CheckInLicense());
            Assert.Contains("refuses every request (/checkin)", output.ToString());
        }
    }
}
