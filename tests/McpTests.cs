using System.Linq;
using System.Net;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZallaNix.MCP;
using ZallaNix.Utilities;
using static Autodesk.Revit.DB.RoutingPreferenceRuleGroupType;

namespace ZallaNix.Tests
{
    public class McpTests : Session
    {
        static McpTests()
        {
            DMExternalEventHandlerSingleton.Instance();
            McpServerHost.Start();
        }

        readonly Document doc;
        readonly PipeType pipe;

        // The stand-in numbers elements in order: 1 the pipe type, 2 an elbow, 3 a tee, 4 a duct elbow, 5 a pipe segment.
        public McpTests()
        {
            doc = app.ActiveUIDocument.Document;
            pipe = doc.Add(new PipeType { Name = "Copper" });
            doc.Add(new FamilySymbol { Name = "Elbow", Category = new Category { BuiltInCategory = BuiltInCategory.OST_PipeFitting } });
            doc.Add(new FamilySymbol { Name = "Tee", Category = new Category { BuiltInCategory = BuiltInCategory.OST_PipeFitting } });
            doc.Add(new FamilySymbol { Name = "Duct Elbow", Category = new Category { BuiltInCategory = BuiltInCategory.OST_DuctFitting } });
            doc.Add(new Segment { Name = "Copper - L" });
            pipe.RoutingPreferenceManager.AddRule(Elbows, new RoutingPreferenceRule(new ElementId(2), ""), 0);
            pipe.RoutingPreferenceManager.AddRule(Junctions, new RoutingPreferenceRule(new ElementId(3), ""), 0);
            pipe.RoutingPreferenceManager.AddRule(Segments, new RoutingPreferenceRule(new ElementId(5), ""), 0);
        }

        static JObject Post(string request)
        {
            using (var client = new WebClient()) return JObject.Parse(client.UploadString(McpServerHost.Url, JObject.Parse(request).ToString()));
        }

        static JObject Call(string arguments)
        {
            return Post("{jsonrpc: '2.0', id: 1, method: 'tools/call', params: {name: 'edit_routing_preferences', arguments: " + arguments + "}}");
        }

        static JToken Edit(string arguments) { return JObject.Parse((string)Call(arguments)["result"]["content"][0]["text"]); }

        [Fact]
        public void ToolsListNamesTheTool()
        {
            Assert.Equal("edit_routing_preferences", (string)Post("{jsonrpc: '2.0', id: 1, method: 'tools/list'}")["result"]["tools"].Single()["name"]);
        }

        [Fact]
        public void EditChangesTheRoutingPreferencesInPlace()
        {
            JToken result = Edit("{curveTypeId: 1, preferredJunction: 'tap', changes: [" +
                "{group: 'Elbows', action: 'add', partId: 3, index: 0, minSize: 0.5, maxSize: 2, description: 'small'}, {group: 'Elbows', action: 'remove', index: 1}," +
                "{group: 'Junctions', action: 'remove', partId: 3}, {group: 'Junctions', action: 'add', partId: 2}, {group: 'Segments', action: 'clear'}]}");
            JToken after = result["after"];
            Assert.Equal("tap", (string)after["preferredJunction"]);
            Assert.Equal("{'index':0,'partId':3,'partName':'Tee','description':'small','minSize':0.5,'maxSize':2.0}".Replace('\'', '"'), after["groups"]["Elbows"].Single().ToString(Formatting.None));
            Assert.Equal("Elbow", (string)after["groups"]["Junctions"].Single()["partName"]);
            Assert.Empty(after["groups"]["Segments"]);
            Assert.Single(result["before"]["groups"]["Segments"]);

            RoutingPreferenceManager m = pipe.RoutingPreferenceManager;
            Assert.Equal(PreferredJunctionType.Tap, m.PreferredJunctionType);
            Assert.Equal(2.0 / 12, m.GetRule(Elbows, 0).GetCriterion(0).MaximumSize, 9);
            Assert.Equal(0, m.GetNumberOfRules(Segments));
        }

        [Fact]
        public void NewTypeNameChangesADuplicateAndLeavesTheOriginal()
        {
            JToken result = Edit("{curveTypeId: 1, newTypeName: 'Copper 2', changes: [{group: 'Segments', action: 'clear'}]}");
            var copy = (PipeType)doc.GetElement(new ElementId((long)result["createdTypeId"]));
            Assert.Equal("Copper 2", copy.Name);
            Assert.Equal(0, copy.RoutingPreferenceManager.GetNumberOfRules(Segments));
            Assert.Equal(1, pipe.RoutingPreferenceManager.GetNumberOfRules(Segments));
        }

        [Fact]
        public void ErrorsAreAnsweredAsJsonRpcErrors()
        {
            Assert.Equal(-32602, (int)Call("{changes: []}")["error"]["code"]);
            Assert.Contains("Nothing to change", (string)Call("{curveTypeId: 1}")["error"]["message"]);
            Assert.Equal("WrongPartType", (string)Call("{curveTypeId: 1, changes: [{group: 'Elbows', action: 'add', partId: 4}]}")["error"]["data"]["kind"]);
            Assert.Contains("out of range", (string)Call("{curveTypeId: 1, changes: [{group: 'Elbows', action: 'remove', index: 1}]}")["error"]["message"]);
            JToken taken = Call("{curveTypeId: 1, newTypeName: 'Copper'}")["error"];
            Assert.Equal(-32003, (int)taken["code"]);
            Assert.Equal("NameRejected", (string)taken["data"]["kind"]);
            Assert.Equal(-32601, (int)Post("{jsonrpc: '2.0', id: 2, method: 'resources/list'}")["error"]["code"]);
            using (var client = new WebClient()) Assert.Equal(-32700, (int)JObject.Parse(client.UploadString(McpServerHost.Url, "{not json"))["error"]["code"]);
        }
    }
}
