/*
 * Edits the routing preferences of a pipe or duct type. Arguments are checked first, then the work
 * runs through RevitDispatcher inside a single McpWriteScope write. When newTypeName is given, the
 * type is duplicated first and every change goes to the copy. Otherwise the type is edited in
 * place and its earlier state is captured for the reply. Entries in changes are applied in array
 * order to one RoutingPreferenceManager, so each entry sees the rules left by the ones before it.
 * The reply gives the created type id, the before description when editing in place, and the after
 * description.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using ZallaNix.Utilities.Extensions;

namespace ZallaNix.MCP.Tools
{
    /// <summary>
    /// <para>The pipe/duct type's routing preferences, in ONE call.</para>
    /// <para>Fitting parts are checked by CATEGORY, not by family or by name, so a user with a
    /// customised family still gets their part.</para>
    /// <para>changes: {group, action:add|remove|clear, partId?, index?, description?, minSize?, maxSize?}; omitted sizes cover
    /// every size. remove takes index (in the group) OR partId (every rule of that part).</para>
    /// <para>preferredJunction: 'tee' or 'tap'.</para>
    /// <para>newTypeName: set this and the changes land on a **duplicate** of the type, the original untouched; omitted → IN
    /// PLACE on curveTypeId. Transactional.</para>
    /// </summary>
    internal static class EditRoutingPreferencesTool
    {
        public static System.Threading.Tasks.Task<JToken> ExecuteAsync(JObject args)
        {
            if (args == null) throw new McpException(ErrorCodes.InvalidParams, "request is required.");
            long? curveTypeId = args.Value<long?>("curveTypeId");
            if (!curveTypeId.HasValue) throw new McpException(ErrorCodes.InvalidParams, "curveTypeId is required.");
            long id = curveTypeId.Value;
            string newTypeName = args.Value<string>("newTypeName");
            string junction = args.Value<string>("preferredJunction");
            // A null junction leaves the preferred junction unchanged; any other value must match
            // 'tee' or 'tap' exactly, so 'Tee' is rejected.
            if (junction != null && junction != "tee" && junction != "tap") throw new McpException(ErrorCodes.InvalidParams, "preferredJunction must be 'tee' or 'tap'.");
            // A missing "changes" key, or one holding a non-array value, counts as an empty list.
            var changes = args["changes"] as JArray ?? new JArray();
            // newTypeName alone is enough: it produces a plain duplicate with no rule edits.
            if (changes.Count == 0 && junction == null && string.IsNullOrWhiteSpace(newTypeName)) throw new McpException(ErrorCodes.InvalidParams, "Nothing to change: pass changes, preferredJunction and/or newTypeName.");
            return RevitDispatcher.RunAsync(uiapp =>
            {
                Document doc = DocumentTarget.Resolve(uiapp, args).Document;
                MEPCurveType source = RoutingShared.RequireCurveType(doc, id);
                return McpWriteScope.Write(uiapp, doc, "Edit routing preferences", () =>
                {
                    MEPCurveType t = source;
                    JObject before = null;
                    if (!string.IsNullOrWhiteSpace(newTypeName))
                    {
                        // A name Revit refuses, such as one already in use, surfaces as an
                        // ArgumentException, which is rethrown with kind NameRejected.
                        try { t = (MEPCurveType)source.Duplicate(newTypeName.Trim()); }
                        catch (Autodesk.Revit.Exceptions.ArgumentException ex)
                        { throw new McpException(-32003, "Revit would not create a type named '" + newTypeName.Trim() + "': " + ex.Message, new JObject { ["kind"] = "NameRejected" }); }
                    }
                    else before = RoutingShared.Describe(doc, t);
                    // The manager comes from t rather than source, so after a duplicate every edit
                    // below lands on the copy.
                    RoutingPreferenceManager m = t.RoutingPreferenceManager;
                    if (junction != null) m.PreferredJunctionType = junction == "tap" ? PreferredJunctionType.Tap : PreferredJunctionType.Tee;
                    // Fitting parts are matched by category: pipe types take pipe fittings, and
                    // every other type takes duct fittings.
                    BuiltInCategory want = t is PipeType ? BuiltInCategory.OST_PipeFitting : BuiltInCategory.OST_DuctFitting;
                    ForgeTypeId sizeSpec = t is PipeType ? SpecTypeId.PipeSize : SpecTypeId.DuctSize;

                    for (int i = 0; i < changes.Count; i++)
                    {
                        if (!(changes[i] is JObject ch)) throw new McpException(ErrorCodes.InvalidParams, "changes[" + i + "] must be an object.");
                        string at = "changes[" + i + "]";
                        RoutingPreferenceRuleGroupType g = RoutingShared.Group(ch.Value<string>("group") ?? throw new McpException(ErrorCodes.InvalidParams, at + ".group is required."));
                        string action = (ch.Value<string>("action") ?? "").Trim();
                        // The count is read again for each change, so indices refer to the group
                        // as earlier changes left it.
                        int count = m.GetNumberOfRules(g);
                        switch (action)
                        {
                            // Removing from the last index down keeps each remaining index valid
                            // as later rules shift.
                            case "clear": for (int k = count - 1; k >= 0; k--) m.RemoveRule(g, k); break;
                            case "remove":
                            {
                                int? index = ch.Value<int?>("index"); long? partId = ch.Value<long?>("partId");
                                // Exactly one of index and partId must be present; passing both,
                                // or neither, is rejected.
                                if (index.HasValue == partId.HasValue) throw new McpException(ErrorCodes.InvalidParams, at + ": remove takes index OR partId.");
                                if (index.HasValue)
                                {
                                    if (index < 0 || index >= count) throw new McpException(ErrorCodes.InvalidParams, at + ": index " + index + " is out of range (the group has " + count + " rules).");
                                    m.RemoveRule(g, index.Value);
                                }
                                else
                                {
                                    bool any = false;
                                    // The loop also runs backwards, so removing a match never
                                    // shifts an index still to be checked. For example, with
                                    // matches at 1 and 3, removing 3 first leaves 1 where it was.
                                    for (int k = count - 1; k >= 0; k--) if (m.GetRule(g, k).MEPPartId.GetIdValue() == partId.Value) { m.RemoveRule(g, k); any = true; }
                                    if (!any) throw new McpException(ErrorCodes.InvalidParams, at + ": no rule in that group uses part " + partId + ".", new JObject { ["kind"] = "NotFound" });
                                }
                                break;
                            }
                            case "add":
                            {
                                long? partArg = ch.Value<long?>("partId");
                                if (!partArg.HasValue) throw new McpException(ErrorCodes.InvalidParams, at + ": add needs partId.");
                                long part = partArg.Value;
                                Element pe = doc.GetElement(part.MakeElementId());
                                // The Segments group accepts only a Segment, and only on a pipe
                                // type. Every other group needs a FamilySymbol whose category
                                // equals want. An id with no element fails both checks.
                                bool ok = g == RoutingPreferenceRuleGroupType.Segments
                                    ? pe is Segment && t is PipeType
                                    : pe is FamilySymbol fs && fs.Category is Category pc && pc.GetBuiltInCategory() == want;
                                if (!ok) throw new McpException(ErrorCodes.InvalidParams, at + ": partId " + part + " is not a " + (g == RoutingPreferenceRuleGroupType.Segments ? "pipe segment (list_pipe_segments)" : (t is PipeType ? "pipe" : "duct") + " fitting family type (got " + AnnotationShared.Describe(doc, part) + "); list_family_symbols with category " + want + " lists them") + ".", new JObject { ["kind"] = "WrongPartType" });
                                var rule = new RoutingPreferenceRule(pe.Id, ch.Value<string>("description") ?? "");
                                double? lo = MepCurveShared.ReadLengthFeet(ch, "minSize", 400, sizeSpec), hi = MepCurveShared.ReadLengthFeet(ch, "maxSize", 400, sizeSpec);
                                // A missing bound is filled in. With minSize alone, the rule
                                // covers that size up to the All() maximum; with maxSize alone, it
                                // covers 0 up to that size. With neither, the rule covers all
                                // sizes.
                                rule.AddCriterion(lo.HasValue || hi.HasValue ? new PrimarySizeCriterion(lo ?? 0, hi ?? PrimarySizeCriterion.All().MaximumSize) : PrimarySizeCriterion.All());
                                // With no index the rule is appended. Index may equal count, which
                                // inserts after the last rule.
                                int insertAt = ch.Value<int?>("index") ?? count;
                                if (insertAt < 0 || insertAt > count) throw new McpException(ErrorCodes.InvalidParams, at + ": index " + insertAt + " is out of range (0–" + count + ").");
                                m.AddRule(g, rule, insertAt);
                                break;
                            }
                            default: throw new McpException(ErrorCodes.InvalidParams, at + ".action must be 'add', 'remove' or 'clear'.");
                        }
                    }
                    // createdTypeId is null when the type was edited in place, since t is then
                    // still source.
                    var res = new JObject
                    {
                        ["createdTypeId"] = t.Id != source.Id ? (JToken)t.Id.GetIdValue() : JValue.CreateNull(),
                    };
                    // "before" exists only for in-place edits; a new type has no earlier state to
                    // report.
                    if (before != null) res["before"] = before;
                    res["after"] = RoutingShared.Describe(doc, t);
                    return res;
                });
            });
        }
    }
}
