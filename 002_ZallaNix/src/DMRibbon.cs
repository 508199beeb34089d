using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace ZallaNix
{
    public class DMRibbon
    {
        private static readonly List<(string sTab, RibbonPanel panel)> panels = new List<(string, RibbonPanel)>();
        private static readonly HashSet<RibbonItem> familyItems = new HashSet<RibbonItem>(), helpItems = new HashSet<RibbonItem>();

        public static void CreateTab(UIControlledApplication application, string sTab) => application.CreateRibbonTab(sTab);

        public static RibbonPanel CreatePanel(UIControlledApplication application, string sTab, string sName)
        {
            RibbonPanel panel = application.CreateRibbonPanel(sTab, sName);
            panels.Add((sTab, panel));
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

        // sTheme: "-light" or "-dark"; a panel with no item to show is hidden
        public static void ApplyVisibility(string sTab, string sTheme, bool bIsFamilyDoc)
        {
            foreach (var (sPanelTab, panel) in panels)
            {
                if (sPanelTab != sTab) continue;
                bool bAny = false;
                foreach (RibbonItem item in panel.GetItems())
                {
                    item.Visible = bIsFamilyDoc ? familyItems.Contains(item) || helpItems.Contains(item) : !familyItems.Contains(item);
                    bAny |= item.Visible;
                }
                panel.Visible = bAny && panel.Name.EndsWith(sTheme);
            }
        }
    }
}
