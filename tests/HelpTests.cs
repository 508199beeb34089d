using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;
using ZallaNix.MCP;

namespace ZallaNix.Tests
{
    public class HelpTests : Session
    {
        static HelpTests() => LicenseServer.Start("http://127.0.0.1:48734/");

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

        [Fact]
        public void ConfigureClaudeCodeKeepsTheConfigAndLeavesAFileThatIsNotJson()
        {
            string file = Path.Combine(home, ".claude.json");
            File.WriteAllText(file, "{\"theme\": \"dark\"}");
            Answer("2");
            Run(new cmd_AI_ConfigureAgent());
            Assert.Equal("{'theme':'dark','mcpServers':{'aquabim':{'type':'http','url':'" + McpServerHost.Url + "'}}}", JObject.Parse(File.ReadAllText(file)).ToString(0).Replace('"', '\''));
            File.WriteAllText(file, "{\"theme\": ");
            Answer("2");
            Assert.Equal(Result.Failed, Run(new cmd_AI_ConfigureAgent()));
            Assert.Equal("{\"theme\": ", File.ReadAllText(file));
        }

        [Fact]
        public void ConfigureCodexReplacesItsTable()
        {
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(home, ".codex")).FullName, "config.toml");
            File.WriteAllText(file, "model = 1\n[mcp_servers.aquabim]\nurl = 2\n[x]\n");
            Answer("3");
            Run(new cmd_AI_ConfigureAgent());
            Assert.Equal("model = 1\n[x]\n\n[mcp_servers.aquabim]\nurl = \"" + McpServerHost.Url + "\"\n", File.ReadAllText(file));
        }

        // The person types the key into the Update License dialog and presses OK, then Cancel if it is still open.
        static void Enter(string key)
        {
            EventHandler idle = null;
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
            Assert.Contains("refuses every request (/activate)", output.ToString());
            Assert.Equal("", DMUtil.RegGetStr("sLicenseKey"));
        }

        [Fact]
        public void UpdateLicenseWithAnEmptyKeySendsNothing()
        {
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
