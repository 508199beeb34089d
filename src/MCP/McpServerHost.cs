/*
 * Serves MCP over HTTP on a loopback port. Start opens the listener, and Listen hands each request
 * to Answer without waiting, so several requests can be answered at once; Stop closes the
 * listener, which ends Listen. Answer checks the Origin header, parses the JSON-RPC body, answers
 * notifications with 202, and otherwise sends Call's result or any exception as one JSON-RPC
 * response. Call handles initialize, ping and tools/list itself and passes calls of its single
 * tool to EditRoutingPreferencesTool.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZallaNix.MCP.Tools;

namespace ZallaNix.MCP
{
    // The MCP server that AI agents connect to: Streamable HTTP with plain JSON responses.
    public static class McpServerHost
    {
        public const int Port = 48733;
        public static readonly string Url = "http://127.0.0.1:" + Port + "/mcp";
        private static HttpListener listener;

        public static void Start()
        {
            listener = new HttpListener();
            // HttpListener prefixes must end in a slash; this one also takes paths below /mcp.
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Listen(listener);
        }

        public static void Stop() => listener?.Close();

        private static async void Listen(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { return; } // stopped
                _ = Answer(ctx.Request, ctx.Response);
            }
        }

        private static async Task Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            // a browser names the page's site in Origin: only pages on this machine may call
            string origin = request.Headers["Origin"];
            if (origin != null && !Regex.IsMatch(origin, @"^https?://(localhost|127\.0\.0\.1|\[::1\])(:\d+)?$"))
            {
                response.StatusCode = 403;
                response.Close();
                return;
            }
            JToken id = null;
            JProperty outcome;
            try
            {
                JObject message;
                try { message = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd()); }
                catch (JsonException ex) { throw new McpException(ErrorCodes.ParseError, ex.Message); }
                id = message["id"];
                // A present "id": null is a JSON null token rather than a missing key, so such a
                // message is still answered as a request.
                if (id == null) // a notification
                {
                    response.StatusCode = 202;
                    response.Close();
                    return;
                }
                outcome = new JProperty("result", await Call((string)message["method"], message["params"] as JObject));
            }
            catch (Exception ex)
            {
                // Exceptions other than McpException, including ones from the tool, become
                // InternalError with their own message.
                var error = new JObject { ["code"] = (ex as McpException)?.Code ?? ErrorCodes.InternalError, ["message"] = ex.Message };
                if (ex is McpException m && m.ErrorData != null) error["data"] = m.ErrorData;
                outcome = new JProperty("error", error);
            }
            response.ContentType = "application/json";
            // The id goes back as received, so string and number ids both round-trip; after a
            // parse error it is null.
            response.Close(Encoding.UTF8.GetBytes(new JObject(new JProperty("jsonrpc", "2.0"), new JProperty("id", id), outcome).ToString(Formatting.None)), false);
        }

        private static async Task<JToken> Call(string method, JObject p)
        {
            switch (method)
            {
                case "initialize":
                    return new JObject
                    {
                        ["protocolVersion"] = p?["protocolVersion"] ?? "2025-06-18",
                        ["capabilities"] = new JObject { ["tools"] = new JObject() },
                        ["serverInfo"] = new JObject { ["name"] = "AquaBIM", ["version"] = Version.NameOnly },
                    };
                case "ping":
                    return new JObject();
                case "tools/list":
                    // Built anew on every list call: the tool description joins the text of the
                    // summary's child elements with single spaces, so text sitting directly in
                    // summary is left out, and a missing XML file or member makes the call fail
                    // with InternalError.
                    return new JObject { ["tools"] = new JArray(EditRoutingPreferences()) };
                case "tools/call":
                    if ((string)p?["name"] != "edit_routing_preferences") throw new McpException(ErrorCodes.InvalidParams, "Unknown tool: " + p?["name"]);
                    // Arguments that are absent or not an object reach the tool as null.
                    JToken result = await EditRoutingPreferencesTool.ExecuteAsync(p["arguments"] as JObject);
                    return new JObject { ["content"] = new JArray(new JObject { ["type"] = "text", ["text"] = result.ToString(Formatting.None) }) };
                default:
                    throw new McpException(ErrorCodes.MethodNotFound, "Method not found: " + method);
            }
        }

        // described by its doc comment, in ZallaNix.xml beside ZallaNix.dll
        private static JObject EditRoutingPreferences() => new JObject
        {
            ["name"] = "edit_routing_preferences",
            ["description"] = Regex.Replace(string.Join(" ", XDocument.Load(Path.ChangeExtension(typeof(McpServerHost).Assembly.Location, "xml")).Descendants("member")
                .First(m => (string)m.Attribute("name") == "T:" + typeof(EditRoutingPreferencesTool).FullName).Element("summary").Elements().Select(p => p.Value)), @"\s+", " "),
            ["inputSchema"] = JObject.Parse(@"{type: 'object', required: ['curveTypeId'], properties: {curveTypeId: {type: 'integer'}, newTypeName: {type: 'string'},
                preferredJunction: {enum: ['tee', 'tap']}, changes: {type: 'array', items: {type: 'object', required: ['group', 'action'], properties: {
                group: {type: 'string'}, action: {enum: ['add', 'remove', 'clear']}, partId: {type: 'integer'}, index: {type: 'integer'}, description: {type: 'string'},
                minSize: {type: 'number', description: 'inches'}, maxSize: {type: 'number', description: 'inches'}}}}}}"),
        };
    }
}
