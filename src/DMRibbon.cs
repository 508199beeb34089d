/*
 * Records every panel made through CreatePanel and two sets of marked items, then lets
 * ApplyVisibility set each recorded panel's and item's visibility for the active document. Panels
 * and marks must exist before ApplyVisibility runs, since it touches only what has been recorded.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace ZallaNix
{
    public class DMRibbon
    {
        private static readonly List<RibbonPanel> panels = new List<RibbonPanel>();
        private static readonly HashSet<RibbonItem> familyItems = new HashSet<RibbonItem>(), helpItems = new HashSet<RibbonItem>();

        public static void CreateTab(UIControlledApplication application, string sTab) => application.CreateRibbonTab(sTab);

        public static RibbonPanel CreatePanel(UIControlledApplication application, string sTab, string sName)
        {
            RibbonPanel panel = application.CreateRibbonPanel(sTab, sName);
            panels.Add(panel);
            return panel;
        }

        // shown in family documents only
        public static T MarkFamily<T>(T item) where T : RibbonItem
        {
            familyItems.Add(item);
            return item;
        }

        // shown in every document
        public static T MarkHelp<T>(T item) where T : RibbonItem
        {
            helpItems.Add(item);
            return item;
        }

        // shows the panels of the theme ("-light" or "-dark") that hold an item for the document
        public static void ApplyVisibility(string sTab, string sTheme, bool bIsFamilyDoc)
        {
            foreach (RibbonPanel panel in panels)
            {
                panel.Visible = false;
                foreach (RibbonItem item in panel.GetItems())
                {
                    // In a family document only family or help items show; in any other document
                    // every item shows except family items.
                    item.Visible = bIsFamilyDoc ? familyItems.Contains(item) || helpItems.Contains(item) : !familyItems.Contains(item);
                    // A panel ends up visible only if its name ends with the theme suffix and at
                    // least one of its items is visible.
                    panel.Visible |= item.Visible && panel.Name.EndsWith(sTheme);
                }
            }
        }
    }
}
