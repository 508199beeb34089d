/*
 * Sets up the add-in when Revit starts and tears it down when Revit closes. OnStartup claims a
 * named mutex, initializes analytics and COM cleanup, builds the ribbon, subscribes to theme and
 * view activation events, registers two trackers and starts an MCP server host. The ribbon is
 * built twice, once per UI theme, as panels whose names end in -light or -dark. The event handlers
 * then pass the current theme suffix, and whether the active document is a family, to
 * DMRibbon.ApplyVisibility. Each command button names its command class as ZallaNix plus a command
 * name inside this assembly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Security.Cryptography;
using Autodesk.Revit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System.Linq;
using System.Threading;
using ZallaNix;
using ZallaNix.PipeSizing;
using ZallaNix.Resources;
using ZallaNix.Utilities;
using AdWindows = Autodesk.Windows;
using WinForms = System.Windows.Forms;
using DataGrid = System.Windows.Controls.DataGrid;
using ToolTip = System.Windows.Controls.ToolTip;
using RibbonControl = Autodesk.Windows.RibbonControl;
using System.Windows.Media.Animation;

namespace ZallaNix
{
    /// <summary>
    /// Revit creates this class as the add-in's external application, calls OnStartup once when
    /// loading it and calls OnShutdown when Revit closes.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class Main : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Requests initial ownership of a named mutex; if another process already holds
                // that name, the constructor does not throw, but this thread does not own it.
                // Keeping the object in a static field keeps its handle open for the whole
                // session.
                installerMutex = new Mutex(true, "AquaBIM");

                DMAnalytics.Init(application.ControlledApplication);
                ComObjectCleanup.Install();
                CreateRibbon(application);

                // Both handlers call UpdateRibbonVisibility, so the visible panel set follows a
                // theme switch as well as a switch between project and family documents.
                application.ThemeChanged += new EventHandler<ThemeChangedEventArgs>(this.application_ThemeChanged);
                application.ViewActivated += new EventHandler<ViewActivatedEventArgs>(this.application_ViewActivated);

                ConnectorLoadsTracker.Register(application);
                SizingTableDrawingsWatcher.Register(application);

                // Set only after the ribbon, event handlers and trackers are in place; if any of
                // them throws, the catch below runs and the flag stays false.
                bStartupComplete = true;

                ZallaNix.Utilities.DMExternalEventHandlerSingleton.Instance();
                // Has its own try, so a failing MCP server is logged but does not stop the add-in
                // from loading.
                try { MCP.McpServerHost.Start(); } catch (Exception ex) { DMCommand.HandleException("MCP server startup", application.ControlledApplication, ex); }
                return Result.Succeeded;
            }
            catch (Exception a)
            {
                // Any other startup exception is reported and Failed is returned to Revit.
                DMCommand.HandleException("Startup", application.ControlledApplication, a);
                return Result.Failed;
            }
        }

        #region EventHandlers

        void application_ThemeChanged(object sender, ThemeChangedEventArgs e)
        {
            UpdateRibbonVisibility(sender);
        }

        void application_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Only a successful activation updates the ribbon; failed or cancelled ones leave it
            // as it was.
            if (e.Status != RevitAPIEventStatus.Succeeded)
                return;

            UpdateRibbonVisibility(sender);
        }

        /// <summary>
        /// Works out the theme suffix and the document kind and hands them to
        /// DMRibbon.ApplyVisibility. The suffix is the same -light or -dark that CreateRibbon
        /// appends to each panel name.
        /// </summary>
        private void UpdateRibbonVisibility(object sender)
        {
            UIApplication app = sender as UIApplication;
            // Returns without change when the sender is not a UIApplication.
            if (app == null)
                return;

            // With no active document, for example after the last one is closed, the state counts
            // as a project rather than a family.
            bool bIsFamilyDoc = app.ActiveUIDocument?.Document.IsFamilyDocument ?? false;
            string sTheme = "-light";
            if (UIThemeManager.CurrentTheme == Autodesk.Revit.UI.UITheme.Dark)
            {
                sTheme = "-dark";
            }
            DMRibbon.ApplyVisibility(sTabName, sTheme, bIsFamilyDoc);
        }

        #endregion

        #region Ribbon

        /// <summary>
        /// Builds button data for the command class ZallaNix.&lt;sCommand&gt; in this assembly. For
        /// example, cmd_PipeSizing_1_Calculate gives ZallaNix.cmd_PipeSizing_1_Calculate, so the
        /// class must exist under that name for the button to run.
        /// </summary>
        private Autodesk.Revit.UI.PushButtonData CreatePushButton(string sInternalName, string sLabel, string sCommand, string sTooltip, string sHelpUrl, bool bAvailable)
        {
            PushButtonData buttonData = new PushButtonData(sInternalName, sLabel, System.Reflection.Assembly.GetExecutingAssembly().Location, "ZallaNix."+ sCommand);
            buttonData.ToolTip = sTooltip;
            buttonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, sHelpUrl));
            // When bAvailable is true, Revit asks ZallaNix.AlwaysAvailable whether the button is
            // enabled; otherwise Revit's default availability rule applies.
            if (bAvailable)
            {
                buttonData.AvailabilityClassName = "ZallaNix.AlwaysAvailable";
            }
            return buttonData;
        }

        /// <summary>
        /// Loads the large and small icons from the Images folder under the install path; an empty
        /// name skips that icon. Each icon has its own try, so a missing large icon still lets the
        /// small one load. Only missing file and missing folder errors are logged; any other
        /// exception reaches the caller.
        /// </summary>
        private void AddImages(Autodesk.Revit.UI.RibbonButton button, string sLargeImage, string sSmallImage)
        {
            try
            {
                if (sLargeImage != "") { button.LargeImage = new BitmapImage(new Uri(DMUtil.InstallFilePath("Images\\" + sLargeImage))); }
            }
            catch (FileNotFoundException fnfex)
            {
                DMCommand.LogHandledException("AddImages FileNotFound", fnfex);
            }
            catch (DirectoryNotFoundException dnfex)
            {
                DMCommand.LogHandledException("AddImages DirectoryNotFound", dnfex);
            }
            try
            {
                if (sSmallImage != "") { button.Image = new BitmapImage(new Uri(DMUtil.InstallFilePath("Images\\" + sSmallImage))); }
            }
            catch (FileNotFoundException fnfex)
            {
                DMCommand.LogHandledException("AddImages FileNotFound", fnfex);
            }
            catch (DirectoryNotFoundException dnfex)
            {
                DMCommand.LogHandledException("AddImages DirectoryNotFound", dnfex);
            }
        }

        /// <summary>
        /// Adds a pulldown to the panel and sets its icons; the caller adds the items later through
        /// the returned button.
        /// </summary>
        private PulldownButton CreatePulldown(RibbonPanel panel,
            string sInternalNamePulldown, string sLabelPulldown, string sTooltipPulldown, string sHelpUrlPulldown,
            string sLargeImage, string sSmallImage
            )
        {
            PulldownButtonData pulldownData = new PulldownButtonData(sInternalNamePulldown, sLabelPulldown);
            pulldownData.ToolTip = sTooltipPulldown;
            pulldownData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, sHelpUrlPulldown));

            PulldownButton pulldown = panel.AddItem(pulldownData) as PulldownButton;
            AddImages(pulldown, sLargeImage, sSmallImage);
            return pulldown;
        }

        /// <summary>
        /// Adds the command as its own panel button and, when pulldown is given, adds a second
        /// button for the same command to that pulldown. The panel button uses sRibbonLabel, which
        /// may hold a line break such as Element\nEdit, while the pulldown item is labelled with
        /// sName.
        /// </summary>
        private PushButton CreateButtons(RibbonPanel panel,
            PulldownButton pulldown, 
            string sName, string sRibbonLabel, string sCommand,
            string sTooltip, string sHelpUrl,
            string sLargeImage, string sSmallImage
            )
        {
            // Create a push button to trigger a command add it to the ribbon panel:
            PushButtonData buttonData = CreatePushButton(sName, sRibbonLabel, sCommand, sTooltip, sHelpUrl, false);

            PushButton button = panel.AddItem(buttonData) as PushButton;
            AddImages(button, sLargeImage, sSmallImage);

            if (pulldown != null)
            {
                PushButton pulldownItem = pulldown.AddPushButton(CreatePushButton(sName, sName, sCommand, sTooltip, sHelpUrl, false));
                AddImages(pulldownItem, sLargeImage, sSmallImage);
            }

            return button;
        }

        /// <summary>
        /// Adds the command to the given pulldown and, when general is not null, also to general,
        /// so these commands appear in the combined AquaBIM pulldown as well.
        /// </summary>
        private void CreatePulldownButtons(PulldownButton pulldown, PulldownButton general, 
            string sName, string sCommand, 
            string sTooltip, string sHelpUrl)
        {
            pulldown.AddPushButton(CreatePushButton(sName, sName, sCommand, sTooltip, sHelpUrl, false));
            if (general != null)
            {
                general.AddPushButton(CreatePushButton(sName, sName, sCommand, sTooltip, sHelpUrl, false));
            }
        }

        /// <summary>
        /// Builds one tab and, under it, two complete sets of seven panels, one set for each theme.
        /// </summary>
        void CreateRibbon(UIControlledApplication application)
        {
            DMRibbon.CreateTab(application, sTabName);

            List<bool> themes = new List<bool> { false, true };

            // The first pass builds the light panels and the second the dark ones. Panel names get
            // the suffix, for example Pulldown-light and Pulldown-dark, which keeps the two sets'
            // names distinct within the tab.
            foreach (bool bDarkTheme in themes)
            {
                string sTheme = "-light";
                if (bDarkTheme)
                {
                    sTheme = "-dark";
                }

                // create ribbon panels
                RibbonPanel panelPulldown = DMRibbon.CreatePanel(application, sTabName, "Pulldown" + sTheme);
                RibbonPanel panelProject = DMRibbon.CreatePanel(application, sTabName, "Project" + sTheme);
                RibbonPanel panelPipeSizing = DMRibbon.CreatePanel(application, sTabName, "Pipe Sizing" + sTheme);
                RibbonPanel panelFamily = DMRibbon.CreatePanel(application, sTabName, "Family" + sTheme);
                RibbonPanel panelAI = DMRibbon.CreatePanel(application, sTabName, "AI" + sTheme);
                RibbonPanel panelCustomization = DMRibbon.CreatePanel(application, sTabName, "Customization" + sTheme);
                RibbonPanel panelHelp = DMRibbon.CreatePanel(application, sTabName, "Help" + sTheme);

                // Titles carry no suffix, so both sets show the same captions.
                panelPulldown.Title = "Pulldown";
                panelProject.Title = "Project";
                panelPipeSizing.Title = "Pipe Sizing";
                panelFamily.Title = "Family";
                panelAI.Title = "AI";
                panelCustomization.Title = "Customization";
                panelHelp.Title = "Help";

                // Light icon files have no suffix while dark ones end in -dark, for example
                // dmert-aqua-a-32.png and dmert-aqua-a-32-dark.png. The suffix is therefore
                // cleared for the image names only, after the panels have been named.
                if (sTheme == "-light")
                {
                    sTheme = "";
                }

                CreatePipeSizingButtons(panelPulldown, panelProject, panelPipeSizing, sTheme);
                CreateFamilyButtons(panelFamily, sTheme);
                CreateAIButton(panelAI, sTheme);
                CreateCustomizationPulldown(panelCustomization, sTheme);
                CreateHelpPulldown(panelHelp, sTheme);
            }
        }

        public static DateTime releaseDate = new DateTime(2026, 11, 30);

        public static string sDocBase = "https://www.dorlera.biz/help/aquabim/command-reference";
        /// <summary>
        /// Depends on sDocBase being declared above it. Static fields initialize in text order, so
        /// moving this line above sDocBase would leave sUrlBase as a lone slash.
        /// </summary>
        private static string sUrlBase = Main.sDocBase + "/";

        /// <summary>
        /// Holds the mutex claimed in OnStartup for as long as the add-in is loaded.
        /// </summary>
        private static Mutex installerMutex = null;
        /// <summary>
        /// Set at the end of a successful OnStartup; it stays false if startup throws first.
        /// </summary>
        public static bool bStartupComplete = false;

        /// <summary>
        /// Shared by tab creation in CreateRibbon and by UpdateRibbonVisibility.
        /// </summary>
        private static string sTabName = "AquaBIM";
        /// <summary>
        /// Adds the family edit command to the family panel and passes it through
        /// DMRibbon.MarkFamily; a null result skips the icons. If an icon file or its folder is
        /// missing, the failure is logged and the button is left without that icon.
        /// </summary>
        private void CreateFamilyButtons(RibbonPanel panelFamily, string suffix)
        {
            PushButtonData p = CreatePushButton(cmd_Family_1_FamilyEdit.name, cmd_Family_1_FamilyEdit.name, "cmd_Family_1_FamilyEdit",
                   "Edits the fixture units and flow on the family's pipe connectors, per type.",
                   sUrlBase + "design/family/family-edit", false);

            PushButton button = DMRibbon.MarkFamily(panelFamily.AddItem(p) as PushButton);
            if (button != null)
            {
                // this icon is not the same as a standalone button
                try
                {
                    button.LargeImage = new BitmapImage(new Uri(DMUtil.InstallFilePath("Images\\dmert-aqua-f-32" + suffix + ".png")));
                    button.Image = new BitmapImage(new Uri(DMUtil.InstallFilePath("Images\\dmert-aqua-f-16" + suffix + ".png")));
                }
                catch (System.Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                {
                    DMCommand.LogHandledException("CreateFamilyButtons images", ex);
                }
            }
        }

        /// <summary>
        /// Builds the general AquaBIM pulldown first, so each pipe sizing command added after it
        /// can be copied into it. Element Edit and Family Edit go to the project panel; Settings,
        /// Calculate and the Sizing Table pulldown go to the pipe sizing panel.
        /// </summary>
        private void CreatePipeSizingButtons(RibbonPanel panelPulldown, RibbonPanel panelProject, RibbonPanel panelPipeSizing, string suffix)
        {
            PulldownButton general = CreatePulldown(panelPulldown, "AquaBIM", "AquaBIM",
                "Provides the commands on the AquaBIM tab in a single menu.\n\nIntended for use on the Quick Access Toolbar.",
                sUrlBase + "design/design-pulldown",
                "dmert-aqua-a-32" + suffix + ".png", "dmert-aqua-a-16" + suffix + ".png");

            CreateButtons(panelProject, general, cmd_PipeSizing_2_ElementEdit.name, "Element\nEdit", "cmd_PipeSizing_2_ElementEdit",
                "Edits the selected pipes or fixtures: the sizing table and size lock of pipes, or the fixture units and flow of fixtures.",
                sUrlBase + "design/pipe-sizing/element-edit",
                "dmert-aqua-e-32" + suffix + ".png", "dmert-aqua-e-16" + suffix + ".png");

            CreateButtons(panelProject, general, cmd_PipeSizing_3_FamilyEdit.name, "Family\nEdit", "cmd_PipeSizing_3_FamilyEdit",
                "Edits the fixture units and flow on the pipe connectors of a placed fixture's family, and loads it back into the project.",
                sUrlBase + "design/pipe-sizing/edit-family",
                "dmert-aqua-f-32" + suffix + ".png", "dmert-aqua-f-16" + suffix + ".png");

            CreateButtons(panelPipeSizing, general, cmd_PipeSizing_6_Settings.name, "Settings", "cmd_PipeSizing_6_Settings",
                "Edits the sizing tables, load categories and demand curves of each piping system type.",
                sUrlBase + "design/pipe-sizing/settings",
                "dmert-blue-s-32" + suffix + ".png", "dmert-blue-s-16" + suffix + ".png");

            CreateButtons(panelPipeSizing, general, cmd_PipeSizing_1_Calculate.name, "Calculate", "cmd_PipeSizing_1_Calculate",
                "Adds up the load on every pipe of a run and sizes each one from its sizing table.",
                sUrlBase + "design/pipe-sizing/calculate",
                "dmert-blue-c-32" + suffix + ".png", "dmert-blue-c-16" + suffix + ".png");

            // Sizing table commands have no panel button of their own; they appear only in this
            // pulldown and in general.
            PulldownButton pulldown = CreatePulldown(panelPipeSizing, "Sizing Table", "Sizing\nTable",
                "Places a sizing table in a view, and changes how a placed one looks.",
                sUrlBase + "design/pipe-sizing/sizing-table",
                "dmert-blue-t-32" + suffix + ".png", "dmert-blue-t-16" + suffix + ".png");

                CreatePulldownButtons(pulldown, general, cmd_PipeSizing_4_PlaceSizingTable.name, "cmd_PipeSizing_4_PlaceSizingTable",
                    "Places a sizing table in the active view.",
                    sUrlBase + "design/pipe-sizing/place-sizing-table");

                CreatePulldownButtons(pulldown, general, cmd_PipeSizing_5_FormatSizingTable.name, "cmd_PipeSizing_5_FormatSizingTable",
                    "Changes the title, column headings and widths of a placed sizing table. Every placed copy of the table is redrawn.",
                    sUrlBase + "design/pipe-sizing/format-sizing-table");
        }

        /// <summary>
        /// Project options sit above a separator, with export and import below it; none of these
        /// commands are added to the general pulldown.
        /// </summary>
        private void CreateCustomizationPulldown(RibbonPanel panelCustomization, string suffix)
        {
            PulldownButton customization = CreatePulldown(panelCustomization, "Customization", "Customization",
                "Commands for customizing the settings used by AquaBIM.",
                sUrlBase + "design/customization/",
                "dmert-grey-c-32" + suffix + ".png", "dmert-grey-c-16" + suffix + ".png");

            customization.AddPushButton(CreatePushButton(cmd_Customization_2_ProjectOptions.name, cmd_Customization_2_ProjectOptions.name, "cmd_Customization_2_ProjectOptions",
                "Sets options for the current project: how pipe sizing tables are drawn.",
                sUrlBase + "design/customization/project-options", false));

            customization.AddSeparator();

            customization.AddPushButton(CreatePushButton(cmd_Customization_4_Export.name, cmd_Customization_4_Export.name, "cmd_Customization_4_Export",
                "Saves customization settings for the project as an ABIMC file.",
                sUrlBase + "design/customization/export-customization", false));
            customization.AddPushButton(CreatePushButton(cmd_Customization_5_Import.name, cmd_Customization_5_Import.name, "cmd_Customization_5_Import",
                "Loads customization settings from an ABIMC file created with the Export command.",
                sUrlBase + "design/customization/import-customization", false));

        }

        /// <summary>
        /// The only panel push button created with bAvailable true, so it is the only one given the
        /// AlwaysAvailable class.
        /// </summary>
        private void CreateAIButton(RibbonPanel panelAI, string suffix)
        {
            PushButton b =  panelAI.AddItem(CreatePushButton(cmd_AI_ConfigureAgent.name, "Configure\nAI Agent", "cmd_AI_ConfigureAgent",
                 "Sets up Claude Desktop, Claude Code, or Codex to work with AquaBIM.",
                sUrlBase + "ai/configure-ai",
                true)) as PushButton;
            AddImages(b, "dmert-purple-ai-32" + suffix + ".png", "dmert-purple-ai-16" + suffix + ".png");
        }

        /// <summary>
        /// Every help item is created with bAvailable true. Separators split the items into
        /// support, licensing, updates and about groups, and the pulldown goes through
        /// DMRibbon.MarkHelp before any items are added.
        /// </summary>
        private void CreateHelpPulldown(RibbonPanel panelHelp, string suffix)
        {
            PulldownButton help = DMRibbon.MarkHelp(CreatePulldown(panelHelp, "Help", "Help",
                "Commands for obtaining help and managing your AquaBIM installation.",
                sUrlBase + "help-ribbon/",
                "dmert-grey-h-32" + suffix + ".png","dmert-grey-h-16" + suffix + ".png"));

            help.AddPushButton(CreatePushButton(cmd_Z_01_Help_Help.name, cmd_Z_01_Help_Help.name, "cmd_Z_01_Help_Help",
                "Opens the AquaBIM command reference in a web browser.",
                  sUrlBase + "help-ribbon/help", true));

            help.AddPushButton(CreatePushButton(cmd_Z_02_Help_RemoteSupport.name, cmd_Z_02_Help_RemoteSupport.name, "cmd_Z_02_Help_RemoteSupport",
                "Opens a TeamViewer instance that allows DorleRa support to remotely access your machine.",
                sUrlBase + "help-ribbon/remote-support", true));

            help.AddPushButton(CreatePushButton(cmd_Z_03_Help_EmailSupport.name, cmd_Z_03_Help_EmailSupport.name, "cmd_Z_03_Help_EmailSupport",
                "Drafts an email addressed to support@dorlera.biz.",
                sUrlBase + "help-ribbon/send-email-to-support", true));

            help.AddPushButton(CreatePushButton(cmd_Z_04_Help_SendProject.name, cmd_Z_04_Help_SendProject.name, "cmd_Z_04_Help_SendProject",
                "Opens a webpage you can use to send project files to DorleRa support.",
                sUrlBase + "help-ribbon/send-project", true));

            help.AddSeparator();

            help.AddPushButton(CreatePushButton(cmd_Z_05_Help_UL.name, cmd_Z_05_Help_UL.name, "cmd_Z_05_Help_UL",
                "Activates or updates your AquaBIM license.",
                sUrlBase + "help-ribbon/update-license", true));

            help.AddPushButton(CreatePushButton(cmd_Z_06_Help_CheckInLicense.name, cmd_Z_06_Help_CheckInLicense.name, "cmd_Z_06_Help_CheckInLicense",
                "Checks in your floating license immediately so another user can check it out.",
                sUrlBase + "help-ribbon/check-in-floating-license", true));

            help.AddSeparator();

            help.AddPushButton(CreatePushButton(cmd_Z_07_Help_CheckForUpdates.name, cmd_Z_07_Help_CheckForUpdates.name, "cmd_Z_07_Help_CheckForUpdates",
                "Checks for a newer version of AquaBIM.",
                sUrlBase + "help-ribbon/check-for-updates", true));

            help.AddSeparator();

            help.AddPushButton(CreatePushButton(cmd_Z_09_Help_About.name, cmd_Z_09_Help_About.name, "cmd_Z_09_Help_About",
                "Displays version and license information for AquaBIM.",
                sUrlBase + "help-ribbon/about", true));
        }
        #endregion

        /// <summary>
        /// Stopping the MCP server can throw; the empty catch lets the analytics flush run and
        /// shutdown report success regardless.
        /// </summary>
        public Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication application)
        {
            try { MCP.McpServerHost.Stop(); } catch { }
            DMAnalytics.Flush();
            return Result.Succeeded;
        }
    }
}
