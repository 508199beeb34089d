using System.IO;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;
using ZallaNix.MCP;

namespace ZallaNix.Tests
{
    public class HelpTests : Session
    {
        [Fact]
        public void CheckForUpdatesWithNoUpdateServerWarns()
        {
            Run(new cmd_Z_07_Help_CheckForUpdates());
            Assert.Contains("Could not check for updates", output.ToString());
        }

        [Fact]
        public void AboutShowsVersionAndBuild()
        {
            Assert.Equal(Result.Succeeded, Run(new cmd_Z_09_Help_About()));
            Assert.Contains(Version.Name + "\n" + Version.Build, output.ToString());
        }

        [Fact]
        public void ConfigureClaudeCodeKeepsTheConfigAndLeavesAFileThatIsNotJson()
        {
            string file = Path.Combine(home, ".claude.json");
            File.WriteAllText(file, "{\"theme\": \"dark\"}");
            Answer("2");
            Assert.Equal(Result.Succeeded, Run(new cmd_AI_ConfigureAgent()));
            JObject config = JObject.Parse(File.ReadAllText(file));
            Assert.Equal("dark", (string)config["theme"]);
            Assert.Equal(McpServerHost.Url, (string)config["mcpServers"]["aquabim"]["url"]);

            File.WriteAllText(file, "{\"theme\": ");
            Answer("2");
            Assert.Equal(Result.Failed, Run(new cmd_AI_ConfigureAgent()));
            Assert.Equal("{\"theme\": ", File.ReadAllText(file));
        }

        [Fact]
        public void ConfigureCodexReplacesItsTable()
        {
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(home, ".codex")).FullName, "config.toml");
            File.WriteAllText(file, "model = \"o3\"\n[mcp_servers.aquabim]\nurl = \"http://old\"\n[mcp_servers.other]\ncommand = \"x\"\n");
            Answer("3");
            Assert.Equal(Result.Succeeded, Run(new cmd_AI_ConfigureAgent()));
            Assert.Equal("model = \"o3\"\n[mcp_servers.other]\ncommand = \"x\"\n\n[mcp_servers.aquabim]\nurl = \"" + McpServerHost.Url + "\"\n", File.ReadAllText(file));
        }
    }
}
