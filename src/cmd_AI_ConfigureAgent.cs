/*
 * Asks through command links which of three agents to set up, finds that agent's config file under
 * the user's profile, and writes an "aquabim" server entry pointing at McpServerHost.Url. The
 * first two files are JSON, edited in place with their other keys kept; the third is TOML, edited
 * as text. JSON that does not parse is left untouched and the command fails; otherwise the file
 * and its folder are created when missing.
 */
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
        private static readonly string[] agents = { "Claude Desktop", "Claude Code", "Codex" };

        protected override Result Run(UIApplication app)
        {
            var dialog = new TaskDialog("AquaBIM") { TitleAutoPrefix = false, MainInstruction = "Which AI agent should work with AquaBIM?", CommonButtons = TaskDialogCommonButtons.Close };
            for (int i = 0; i < agents.Length; i++) dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1 + i, agents[i]);
            // Links are numbered from CommandLink1, so subtracting it gives the chosen index;
            // Close or Escape gives a value outside 0..2.
            int iAgent = dialog.Show() - TaskDialogResult.CommandLink1;
            if (iAgent < 0 || iAgent >= agents.Length) return Result.Cancelled;

            string sUrl = McpServerHost.Url, sProfile = Environment.GetEnvironmentVariable("USERPROFILE");
            string sFile = iAgent == 0 ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Claude", "claude_desktop_config.json")
                : iAgent == 1 ? Path.Combine(sProfile, ".claude.json") : Path.Combine(sProfile, ".codex", "config.toml");
            string sText = File.Exists(sFile) ? File.ReadAllText(sFile) : "";
            if (iAgent == 2)
            {
                // Removes any existing table from its header to the next line starting with "[" or
                // the end, then appends a fresh one: "a = 1\n[mcp_servers.aquabim]\nurl =
                // 2\n[b]\n" becomes "a = 1\n[b]" plus a blank line and the new table.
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
                // A missing or non-object mcpServers value is replaced by an empty object.
                if (!(config["mcpServers"] is JObject servers)) config["mcpServers"] = servers = new JObject();
                // Claude Desktop starts only local commands
                servers["aquabim"] = iAgent == 1 ? new JObject { ["type"] = "http", ["url"] = sUrl } : new JObject { ["command"] = "npx", ["args"] = new JArray("-y", "mcp-remote", sUrl) };
                // The JSON is written back indented, so the file's original spacing is not kept.
                sText = config.ToString();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(sFile));
            File.WriteAllText(sFile, sText);
            DMUtil.MessageBox("AquaBIM is added to " + agents[iAgent] + " (" + sFile + ").\n\nRestart " + agents[iAgent] + " to use it.");
            return Result.Succeeded;
        }
    }
}
