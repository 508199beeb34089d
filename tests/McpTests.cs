/*
 * Tests the MCP endpoint over real HTTP. A static constructor creates the external event handler
 * and starts the server once. Each test instance fills its document with a copper pipe type whose
 * routing rules point at fitting and segment elements. Call posts a JSON-RPC request, Edit wraps
 * it as a tools/call of edit_routing_preferences, and Edited parses the JSON text the tool returns
 * in its first content item. The tests check both the reply and the pipe type the tool changed.
 */
using System.Linq;
using System.Net;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Newtonsoft.Json.Linq;
using Xunit;
using ZallaNix.MCP;
using ZallaNix.Utilities;
using static Autodesk.Revit.DB.RoutingPreferenceRuleGroupType;

namespace ZallaNix.Tests
{
    public class McpTests : Session
    {
        /// <summary>
        /// Runs once for the class, before any test instance exists; the handler singleton is
        /// created before the server starts.
        /// </summary>
        static McpTests()
        {
            DMExternalEventHandlerSingleton.Instance();
            McpServerHost.Start();
        }

        /// <summary>
        /// Kept as a field so the assertions can read the same routing preference manager the tool
        /// edits.
        /// </summary>
        readonly PipeType pipe = new PipeType { Name = "Copper" };

        // ids in order: 1 the pipe type, 2 an elbow, 3 a tee, 4 a duct elbow, 5 a pipe segment
        public McpTests()
        {
            doc.Add(pipe);
            foreach (var (name, category) in new[] { ("Elbow", BuiltInCategory.OST_PipeFitting), ("Tee", BuiltInCategory.OST_PipeFitting), ("Duct Elbow", BuiltInCategory.OST_DuctFitting) })
                doc.Add(new FamilySymbol { Name = name, Category = new Category { BuiltInCategory = category } });
            doc.Add(new Segment());
            // Each group starts with one rule at position 0: Elbows holds the elbow (id 2),
            // Junctions the tee (id 3) and Segments the segment (id 5). The duct elbow (id 4) is
            // in no group; the error test adds it to Elbows to get WrongPartType.
            foreach (var (group, part) in new[] { (Elbows, 2), (Junctions, 3), (Segments, 5) })
                pipe.RoutingPreferenceManager.AddRule(group, new RoutingPreferenceRule(new ElementId(part), ""), 0);
        }

        /// <summary>
        /// Parsing parameters first turns relaxed JSON, with unquoted names and single quotes, into
        /// strict JSON before it is embedded in the envelope. Origin is sent only when given. A
        /// non-success HTTP status comes back as a WebException from UploadString.
        /// </summary>
        static JObject Call(string method, string parameters, string origin = null)
        {
            using (var client = new WebClient())
            {
                if (origin != null) client.Headers["Origin"] = origin;
                return JObject.Parse(client.UploadString(McpServerHost.Url, "{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"" + method + "\",\"params\":" + JObject.Parse(parameters) + "}"));
            }
        }

        static JToken Edit(string arguments) => Call("tools/call", "{name: 'edit_routing_preferences', arguments: " + arguments + "}");

        /// <summary>
        /// The tool's result is a string of JSON, so it is parsed again; this fails when the reply
        /// carries an error instead of a result.
        /// </summary>
        static JToken Edited(string arguments) => JObject.Parse((string)Edit(arguments)["result"]["content"][0]["text"]);

        [Fact]
        public void ToolsListNamesTheTool()
        {
            // A localhost origin is answered with exactly one listed tool; an outside origin is
            // refused with HTTP 403.
            Assert.Equal("edit_routing_preferences", (string)Call("tools/list", "{}", "http://localhost:6274")["result"]["tools"].Single()["name"]);
            var refused = Assert.Throws<WebException>(() => Call("tools/list", "{}", "https://example.com"));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void EditChangesTheRoutingPreferencesInPlace()
        {
            // Elbows starts as [elbow]. Adding the tee at index 0 gives [tee, elbow], and removing
            // index 1 leaves only the tee. Junctions loses the tee and gains the elbow. Segments
            // is emptied.
            JToken after = Edited("{curveTypeId: 1, preferredJunction: 'tap', changes: [" +
                "{group: 'Elbows', action: 'add', partId: 3, index: 0, minSize: 0.5, maxSize: 2, description: 'small'}, {group: 'Elbows', action: 'remove', index: 1}," +
                "{group: 'Junctions', action: 'remove', partId: 3}, {group: 'Junctions', action: 'add', partId: 2}, {group: 'Segments', action: 'clear'}]}")["after"];
            Assert.Equal("tap", (string)after["preferredJunction"]);
            // ToString(0) gives compact JSON, and double quotes are swapped for single ones to
            // match the expected text.
            Assert.Equal("{'index':0,'partId':3,'partName':'Tee','description':'small','minSize':0.5,'maxSize':2.0}", after["groups"]["Elbows"].Single().ToString(0).Replace('"', '\''));
            Assert.Equal("Elbow", (string)after["groups"]["Junctions"].Single()["partName"]);
            Assert.Empty(after["groups"]["Segments"]);
            Assert.Equal(PreferredJunctionType.Tap, pipe.RoutingPreferenceManager.PreferredJunctionType);
            // The stored maximum is 2/12 of the maxSize sent, compared to 9 decimal places.
            Assert.Equal(2.0 / 12, pipe.RoutingPreferenceManager.GetRule(Elbows, 0).GetCriterion(0).MaximumSize, 9);
        }

        [Fact]
        public void NewTypeNameChangesADuplicateAndLeavesTheOriginal()
        {
            // With newTypeName, the copy gets the change and its id comes back as createdTypeId,
            // while the original keeps its one Segments rule.
            JToken result = Edited("{curveTypeId: 1, newTypeName: 'Copper 2', changes: [{group: 'Segments', action: 'clear'}]}");
            var copy = (PipeType)doc.GetElement(new ElementId((long)result["createdTypeId"]));
            Assert.Equal("Copper 2", copy.Name);
            Assert.Equal(0, copy.RoutingPreferenceManager.GetNumberOfRules(Segments));
            Assert.Equal(1, pipe.RoutingPreferenceManager.GetNumberOfRules(Segments));
        }

        [Fact]
        public void ErrorsAreAnsweredAsJsonRpcErrors()
        {
            // Missing curveTypeId gives the JSON-RPC invalid params code. Having neither changes
            // nor a new name is rejected. Part 4 is a duct fitting, so Elbows refuses it. Elbows
            // holds only index 0, so removing index 1 is out of range.
            Assert.Equal(-32602, (int)Edit("{changes: []}")["error"]["code"]);
            Assert.Contains("Nothing to change", (string)Edit("{curveTypeId: 1}")["error"]["message"]);
            Assert.Equal("WrongPartType", (string)Edit("{curveTypeId: 1, changes: [{group: 'Elbows', action: 'add', partId: 4}]}")["error"]["data"]["kind"]);
            Assert.Contains("out of range", (string)Edit("{curveTypeId: 1, changes: [{group: 'Elbows', action: 'remove', index: 1}]}")["error"]["message"]);
            // Copper is already the type's name, so a duplicate under that name is refused.
            JToken taken = Edit("{curveTypeId: 1, newTypeName: 'Copper'}")["error"];
            Assert.Equal(-32003, (int)taken["code"]);
            Assert.Equal("NameRejected", (string)taken["data"]["kind"]);
        }
    }
}
