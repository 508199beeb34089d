/*
 * Helpers for the MCP tools. They convert element ids, take the active document, and run a tool's
 * change inside one named transaction that commits on success and rolls back on any exception.
 * They also describe elements for error texts and convert the tool's inch sizes to Revit's
 * internal feet and back. For routing preferences they find a pipe or duct type, parse rule-group
 * names and build a JSON snapshot of every group's rules. Bad input is raised as McpException with
 * InvalidParams, so the agent receives it as a JSON-RPC error.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using ZallaNix.Utilities.Extensions;

namespace ZallaNix.Utilities.Extensions
{
    public static class Extensions
    {
        public static long GetIdValue(this ElementId id) => id.Value;
        public static ElementId MakeElementId(this long id) => new ElementId(id);
        public static BuiltInCategory GetBuiltInCategory(this Category category) => category.BuiltInCategory;
    }
}

namespace ZallaNix.MCP
{
    internal static class DocumentTarget
    {
        public static UIDocument Resolve(UIApplication uiapp, JObject args)
            => uiapp.ActiveUIDocument ?? throw new McpException(ErrorCodes.InvalidParams, "No document is open in Revit.");
    }

    internal static class McpWriteScope
    {
        public static JToken Write(UIApplication uiapp, Document doc, string name, Func<JToken> body)
        {
            using (var t = new Transaction(doc, name))
            {
                t.Start();
                try
                {
                    // Commits only when body returns; on any exception the transaction is rolled
                    // back before the exception goes on, so a failed call leaves the document
                    // unchanged.
                    JToken result = body();
                    t.Commit();
                    return result;
                }
                catch
                {
                    t.RollBack();
                    throw;
                }
            }
        }
    }

    internal static class AnnotationShared
    {
        public static string Describe(Document doc, long id)
        {
            Element e = doc.GetElement(id.MakeElementId());
            // Gives e.g. "no element has id 5"; for an element without a category the text starts
            // with a space.
            return e == null ? "no element has id " + id : e.Category?.Name + " '" + e.Name + "' (id " + id + ")";
        }
    }

    internal static class MepCurveShared
    {
        // sizes are in inches, the unit of the tool's inputSchema
        public static double? ReadLengthFeet(JObject obj, string key, double max, ForgeTypeId spec)
        {
            JToken v = obj[key];
            if (v == null) return null;
            // Only JSON numbers count: a string such as "2" becomes 0 and is rejected, while 2
            // returns 2 / 12 ≈ 0.1667 feet.
            double inches = v.Type == JTokenType.Integer || v.Type == JTokenType.Float ? (double)v : 0;
            if (!(inches > 0 && inches <= max)) throw new McpException(ErrorCodes.InvalidParams, key + " must be a number of inches above 0, at most " + max + ".");
            return inches / 12;
        }

        /// <summary>
        /// Inches(0.5) is 6; rounding to six places hides floating-point noise from the
        /// feet-to-inches conversion.
        /// </summary>
        public static double Inches(double feet) => Math.Round(feet * 12, 6);
    }

    internal static class RoutingShared
    {
        public static MEPCurveType RequireCurveType(Document doc, long id)
            => doc.GetElement(id.MakeElementId()) as MEPCurveType ?? throw new McpException(ErrorCodes.InvalidParams,
                "curveTypeId " + id + " is not a pipe or duct type: " + AnnotationShared.Describe(doc, id) + ".", new JObject { ["kind"] = "NotFound" });

        private static RoutingPreferenceRuleGroupType[] Groups()
            => Enum.GetValues(typeof(RoutingPreferenceRuleGroupType)).Cast<RoutingPreferenceRuleGroupType>().Where(g => g >= 0).ToArray();

        public static RoutingPreferenceRuleGroupType Group(string name)
        {
            foreach (RoutingPreferenceRuleGroupType g in Groups())
                if (g.ToString().Equals(name, StringComparison.OrdinalIgnoreCase)) return g;
            throw new McpException(ErrorCodes.InvalidParams, "group must be one of " + string.Join(", ", Groups()) + ".");
        }

        public static JObject Describe(Document doc, MEPCurveType type)
        {
            RoutingPreferenceManager m = type.RoutingPreferenceManager;
            return new JObject
            {
                ["id"] = type.Id.GetIdValue(),
                ["name"] = type.Name,
                ["preferredJunction"] = m.PreferredJunctionType == PreferredJunctionType.Tap ? "tap" : "tee",
                ["groups"] = new JObject(Groups().Select(g => new JProperty(g.ToString(), Enumerable.Range(0, m.GetNumberOfRules(g)).Select(i =>
                {
                    RoutingPreferenceRule r = m.GetRule(g, i);
                    // Sizes come only from a first criterion that is a PrimarySizeCriterion;
                    // otherwise minSize and maxSize are null.
                    PrimarySizeCriterion size = r.NumberOfCriteria > 0 ? r.GetCriterion(0) as PrimarySizeCriterion : null;
                    return new JObject
                    {
                        ["index"] = i,
                        ["partId"] = r.MEPPartId.GetIdValue(),
                        ["partName"] = doc.GetElement(r.MEPPartId)?.Name,
                        ["description"] = r.Description,
                        ["minSize"] = size == null ? null : (double?)MepCurveShared.Inches(size.MinimumSize),
                        ["maxSize"] = size == null ? null : (double?)MepCurveShared.Inches(size.MaximumSize),
                    };
                })))),
            };
        }
    }
}
