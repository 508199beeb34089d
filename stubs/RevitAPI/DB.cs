// A stand-in for Revit's API (RevitAPI.dll), which runs only inside Revit: the members the add-in calls, storing what they are given.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }
    public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { } }
}

namespace Autodesk.Revit.Exceptions { public class ArgumentException : System.ArgumentException { public ArgumentException(string message) : base(message) { } } }

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// VersionNumber is a fixed field holding "2026" in this stub, while in Revit it is a read-only
    /// property that reports the version actually running.
    /// </summary>
    public class ControlledApplication { public string VersionNumber = "2026"; }
    public class Application { public string VersionNumber = "2026"; }
}

namespace Autodesk.Revit.DB.Events { public enum RevitAPIEventStatus { Succeeded } }
namespace Autodesk.Revit.DB.Electrical { public class Wire { } }
namespace Autodesk.Revit.DB.Visual { public class Asset { } }
namespace Autodesk.Revit.DB.Plumbing { public class PipeType : Autodesk.Revit.DB.MEPCurveType { } }

namespace Autodesk.Revit.DB
{
    public class ElementSet { }
    public class CategorySet { }
    public class ElementId { public readonly long Value; public ElementId(long value) { Value = value; } }
    public enum BuiltInCategory { OST_DuctFitting = -2008010, OST_PipeFitting = -2008049 }
    public class Category { public string Name; public BuiltInCategory BuiltInCategory; }
    public class Element { public Document Document; public ElementId Id; public string Name; public Category Category; }
    public class FamilySymbol : ElementType { }
    public class Segment : Element { }
    public class MEPCurveType : ElementType { public RoutingPreferenceManager RoutingPreferenceManager = new RoutingPreferenceManager(); }

    public class ElementType : Element
    {
        public ElementType Duplicate(string name)
        {
            if (name == "" || Document.elements.Values.Any(e => e is ElementType && e.Name == name))
                throw new Exceptions.ArgumentException("The name '" + name + "' is empty or already in use.");
            var copy = (ElementType)MemberwiseClone();
            copy.Name = name;
            if (copy is MEPCurveType c) c.RoutingPreferenceManager = c.RoutingPreferenceManager.Copy();
            return Document.Add(copy);
        }
    }

    public class Document
    {
        public bool IsFamilyDocument;
        internal readonly Dictionary<long, Element> elements = new Dictionary<long, Element>();
        public T Add<T>(T e) where T : Element
        {
            e.Document = this;
            e.Id = new ElementId(elements.Count + 1);
            elements[e.Id.Value] = e;
            return e;
        }
        public Element GetElement(ElementId id) { elements.TryGetValue(id.Value, out Element e); return e; }
    }

    public class Transaction : IDisposable
    {
        public Transaction(Document doc, string name) { }
        /// <summary>
        /// Start, Commit and RollBack do nothing here and return nothing. In Revit they return a
        /// TransactionStatus, and changing a document without a started transaction throws.
        /// </summary>
        public void Start() { }
        public void Commit() { }
        public void RollBack() { }
        public void Dispose() { }
    }

    public class ForgeTypeId { }
    public static class SpecTypeId { public static readonly ForgeTypeId PipeSize = new ForgeTypeId(), DuctSize = new ForgeTypeId(); }
    public enum PreferredJunctionType { Tee, Tap }
    public enum RoutingPreferenceRuleGroupType { Segments, Elbows, Junctions, Crosses, Transitions, Unions, MechanicalJoints, Caps }

    public class PrimarySizeCriterion
    {
        public double MinimumSize, MaximumSize;
        public PrimarySizeCriterion(double min, double max) { MinimumSize = min; MaximumSize = max; }
        public static PrimarySizeCriterion All() => new PrimarySizeCriterion(0, 1000);
    }

    public class RoutingPreferenceRule
    {
        public ElementId MEPPartId;
        public string Description;
        readonly List<PrimarySizeCriterion> criteria = new List<PrimarySizeCriterion>();
        public RoutingPreferenceRule(ElementId partId, string description) { MEPPartId = partId; Description = description; }
        public void AddCriterion(PrimarySizeCriterion criterion) => criteria.Add(criterion);
        public int NumberOfCriteria => criteria.Count;
        public PrimarySizeCriterion GetCriterion(int index) => criteria[index];
    }

    // keeps each group's rules in order
    public class RoutingPreferenceManager
    {
        public PreferredJunctionType PreferredJunctionType;
        Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>> rules = new Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>>();
        List<RoutingPreferenceRule> Rules(RoutingPreferenceRuleGroupType g) => rules.TryGetValue(g, out var list) ? list : rules[g] = new List<RoutingPreferenceRule>();
        public int GetNumberOfRules(RoutingPreferenceRuleGroupType g) => Rules(g).Count;
        public RoutingPreferenceRule GetRule(RoutingPreferenceRuleGroupType g, int index) => Rules(g)[index];
        public void AddRule(RoutingPreferenceRuleGroupType g, RoutingPreferenceRule rule, int index) => Rules(g).Insert(index, rule);
        public void RemoveRule(RoutingPreferenceRuleGroupType g, int index) => Rules(g).RemoveAt(index);
        internal RoutingPreferenceManager Copy()
        {
            var m = (RoutingPreferenceManager)MemberwiseClone();
            m.rules = rules.ToDictionary(p => p.Key, p => p.Value.ToList());
            return m;
        }
    }
}
