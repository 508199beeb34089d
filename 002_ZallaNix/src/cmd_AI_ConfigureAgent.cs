using System;
using System.IO;
using System.Text.RegularExpressions;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZallaNix.MCP;

namespace ZallaNix
{
    // Adds the AquaBIM MCP server to an AI agent's own config file, keeping all that the file holds.
    public class cmd_AI_ConfigureAgent : DMCommand
    {
        public static string name = "Configure AI Agent";

        protected override Result Run(UIApplication app)
        {
            var dialog = new TaskDialog("AquaBIM") { TitleAutoPrefix = false, MainInstruction = "Which AI agent should work with AquaBIM?", CommonButtons = TaskDialogCommonButtons.Close };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Claude Desktop");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Claude Code");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Codex");
            TaskDialogResult choice = dialog.Show();
            string sUrl = McpServerHost.Url, sProfile = Environment.GetEnvironmentVariable("USERPROFILE"), sAgent, sFile;
            if (choice == TaskDialogResult.CommandLink1)
            {
                sAgent = "Claude Desktop";
                sFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Claude", "claude_desktop_config.json");
            }
            else if (choice == TaskDialogResult.CommandLink2)
            {
                sAgent = "Claude Code";
                sFile = Path.Combine(sProfile, ".claude.json");
            }
            else if (choice == TaskDialogResult.CommandLink3)
            {
                sAgent = "Codex";
                sFile = Path.Combine(sProfile, ".codex", "config.toml");
            }
            else return Result.Cancelled;

            string sText = File.Exists(sFile) ? File.ReadAllText(sFile) : "";
            if (sAgent == "Codex")
            {
                sText = Regex.Replace(sText, @"(?ms)^\[mcp_servers\.aquabim\].*?(?=^\[|\z)", "").TrimEnd() + "\n\n[mcp_servers.aquabim]\nurl = \"" + sUrl + "\"\n";
            }
            else
            {
                JObject config;
                try { config = sText == "" ? new JObject() : JObject.Parse(sText); }
                catch (JsonReaderException ex)
                {
                    DMUtil.MessageBoxWarning(sFile + " can't be read as JSON, so AquaBIM left it as it is.\n\n" + ex.Message);
                    return Result.Failed;
                }
                if (!(config["mcpServers"] is JObject servers)) config["mcpServers"] = servers = new JObject();
                // Claude Desktop starts only local commands
                servers["aquabim"] = sAgent == "Claude Code" ? new JObject { ["type"] = "http", ["url"] = sUrl }
                    : new JObject { ["command"] = "npx", ["args"] = new JArray("-y", "mcp-remote", sUrl) };
                sText = config.ToString();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(sFile));
            File.WriteAllText(sFile, sText);
            DMUtil.MessageBox("AquaBIM is added to " + sAgent + " (" + sFile + ").\n\nRestart " + sAgent + " to use it.");
            return Result.Succeeded;
        }
    }
}
