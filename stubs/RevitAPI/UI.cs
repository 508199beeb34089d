// A stand-in for Revit's API (RevitAPIUI.dll, AdWindows.dll), which runs only inside Revit: the members the add-in calls.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Windows { public class RibbonControl { } }
namespace Autodesk.Revit.UI.Selection { public class Selection { } }

namespace Autodesk.Revit.UI.Events
{
    public class ThemeChangedEventArgs : EventArgs { }
    public class ViewActivatedEventArgs : EventArgs { public RevitAPIEventStatus Status; }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.UI.Events;

    public enum Result { Failed = -1, Succeeded, Cancelled }
    public interface IExternalApplication { Result OnStartup(UIControlledApplication a); Result OnShutdown(UIControlledApplication a); }
    public interface IExternalCommand { Result Execute(ExternalCommandData data, ref string message, ElementSet elements); }
    public interface IExternalCommandAvailability { bool IsCommandAvailable(UIApplication app, CategorySet categories); }
    public interface IExternalEventHandler { void Execute(UIApplication app); string GetName(); }

    public class ExternalEvent
    {
        IExternalEventHandler handler;
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent { handler = handler };
        // Revit calls the handler at its next idle moment, with the running session
        public void Raise() { lock (handler) handler.Execute(UIApplication.session); }
    }

    public class ExternalCommandData { public UIApplication Application; }
    public class UIDocument { public Document Document; }
    public class UIApplication
    {
        internal static UIApplication session;
        public UIApplication() { session = this; }
        public Application Application = new Application();
        public UIDocument ActiveUIDocument;
        public IntPtr MainWindowHandle;
    }

    public enum UITheme { Light, Dark }
    public static class UIThemeManager { public static UITheme CurrentTheme; }

    public class UIControlledApplication
    {
        public ControlledApplication ControlledApplication = new ControlledApplication();
        /// <summary>
        /// Nothing in this stub ever raises ThemeChanged or ViewActivated. Revit raises them when
        /// the UI theme changes or a view becomes active.
        /// </summary>
        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;
        /// <summary>
        /// CreateRibbonTab keeps nothing, and CreateRibbonPanel accepts any tab name. In Revit the
        /// tab is created and the panel is placed on it.
        /// </summary>
        public void CreateRibbonTab(string tab) { }
        public RibbonPanel CreateRibbonPanel(string tab, string name) => new RibbonPanel { Name = name };
    }

    public enum ContextualHelpType { Url }
    public class ContextualHelp { public ContextualHelp(ContextualHelpType type, string url) { } }
    public class ButtonData
    {
        public string Name, ToolTip, AvailabilityClassName;
        public void SetContextualHelp(ContextualHelp help) { }
    }
    public class PulldownButtonData : ButtonData { public PulldownButtonData(string name, string text) { Name = name; } }
    /// <summary>
    /// The text, assembly path and class name are dropped here. Revit's button data keeps them, and
    /// clicking a push button runs the named command class.
    /// </summary>
    public class PushButtonData : ButtonData { public PushButtonData(string name, string text, string assembly, string className) { Name = name; } }

    public class RibbonItem { public string Name; public bool Visible = true; }
    public class RibbonButton : RibbonItem { public object LargeImage, Image; }
    public class PushButton : RibbonButton { }
    public class PulldownButton : RibbonButton
    {
        public PushButton AddPushButton(PushButtonData data) => new PushButton { Name = data.Name };
        public void AddSeparator() { }
    }

    public class RibbonPanel
    {
        public string Name, Title;
        public bool Visible = true;
        readonly List<RibbonItem> items = new List<RibbonItem>();
        public RibbonItem AddItem(ButtonData data)
        {
            RibbonItem item = data is PulldownButtonData ? new PulldownButton() : (RibbonItem)new PushButton();
            item.Name = data.Name;
            items.Add(item);
            return item;
        }
        public IList<RibbonItem> GetItems() => items;
    }

    public enum TaskDialogResult { Close = 8, CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }
    public enum TaskDialogCommonButtons { Close = 32 }
    public enum TaskDialogIcon { TaskDialogIconNone, TaskDialogIconWarning }

    public class TaskDialog
    {
        public string Title, MainInstruction, MainContent;
        public bool TitleAutoPrefix;
        public TaskDialogIcon MainIcon;
        public TaskDialogCommonButtons CommonButtons;
        public TaskDialogResult DefaultButton = TaskDialogResult.Close;
        readonly SortedDictionary<int, string> links = new SortedDictionary<int, string>();
        public TaskDialog(string title) { Title = title; }
        public void AddCommandLink(TaskDialogCommandLinkId id, string text) => links[id - TaskDialogCommandLinkId.CommandLink1 + 1] = text;

        // prints itself and reads a command link's number; anything else takes the default button
        public TaskDialogResult Show()
        {
            Console.WriteLine("== " + Title + " " + MainIcon + " ==\n" + MainInstruction + "\n" + MainContent);
            foreach (var link in links) Console.WriteLine(link.Key + ". " + link.Value);
            int.TryParse(Console.ReadLine(), out int n);
            return links.ContainsKey(n) ? TaskDialogResult.CommandLink1 + n - 1 : DefaultButton;
        }

        public static TaskDialogResult Show(string title, string instruction) => new TaskDialog(title) { MainInstruction = instruction }.Show();
    }
}
