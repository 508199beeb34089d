using Autodesk.Revit.UI;

namespace ZallaNix
{
    // The pipe sizing, family and customization commands: not in this build yet.
    public class cmd_PipeSizing_1_Calculate : DMPendingCommand { public static string name = "Calculate"; }
    public class cmd_PipeSizing_2_ElementEdit : DMPendingCommand { public static string name = "Element Edit"; }
    public class cmd_PipeSizing_3_FamilyEdit : DMPendingCommand { public static string name = "Family Edit"; }
    public class cmd_PipeSizing_4_PlaceSizingTable : DMPendingCommand { public static string name = "Place Sizing Table"; }
    public class cmd_PipeSizing_5_FormatSizingTable : DMPendingCommand { public static string name = "Format Sizing Table"; }
    public class cmd_PipeSizing_6_Settings : DMPendingCommand { public static string name = "Settings"; }
    public class cmd_Family_1_FamilyEdit : DMPendingCommand { public static string name = "Family Edit"; }
    public class cmd_Customization_2_ProjectOptions : DMPendingCommand { public static string name = "Project Options"; }
    public class cmd_Customization_4_Export : DMPendingCommand { public static string name = "Export Customization"; }
    public class cmd_Customization_5_Import : DMPendingCommand { public static string name = "Import Customization"; }
    public class cmd_AI_ConfigureAgent : DMPendingCommand { public static string name = "Configure AI Agent"; }
    public class cmd_Z_01_Help_Help : DMPendingCommand { public static string name = "Help"; }
    public class cmd_Z_02_Help_RemoteSupport : DMPendingCommand { public static string name = "Remote Support"; }
    public class cmd_Z_03_Help_EmailSupport : DMPendingCommand { public static string name = "Email Support"; }
    public class cmd_Z_04_Help_SendProject : DMPendingCommand { public static string name = "Send Project"; }
    public class cmd_Z_05_Help_UL : DMPendingCommand { public static string name = "Update License"; }
    public class cmd_Z_06_Help_CheckInLicense : DMPendingCommand { public static string name = "Check In License"; }
    public class cmd_Z_07_Help_CheckForUpdates : DMPendingCommand { public static string name = "Check for Updates"; }
    public class cmd_Z_09_Help_About : DMPendingCommand { public static string name = "About"; }
}

namespace ZallaNix.PipeSizing
{
    // Not in this build yet: Register subscribes nothing.
    public class ConnectorLoadsTracker { public static void Register(UIControlledApplication application) { } }
    public class SizingTableDrawingsWatcher { public static void Register(UIControlledApplication application) { } }
}
