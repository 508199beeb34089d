/*
 * Declares ribbon command classes and two registration hooks. Every command class derives from
 * DMPendingCommand, so running any of them shows that class's message and returns Cancelled, and
 * each carries only a static name string. The two PipeSizing classes expose Register methods whose
 * bodies are empty.
 */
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
    /// <summary>
    /// Carries the same name string as cmd_PipeSizing_3_FamilyEdit, so only the class tells the two
    /// apart.
    /// </summary>
    public class cmd_Family_1_FamilyEdit : DMPendingCommand { public static string name = "Family Edit"; }
    public class cmd_Customization_2_ProjectOptions : DMPendingCommand { public static string name = "Project Options"; }
    public class cmd_Customization_4_Export : DMPendingCommand { public static string name = "Export Customization"; }
    public class cmd_Customization_5_Import : DMPendingCommand { public static string name = "Import Customization"; }
}

namespace ZallaNix.PipeSizing
{
    // Not in this build yet: Register subscribes nothing.
    public class ConnectorLoadsTracker { public static void Register(UIControlledApplication application) { } }
    /// <summary>
    /// Like ConnectorLoadsTracker, Register here returns at once, so calling it at any point
    /// changes nothing.
    /// </summary>
    public class SizingTableDrawingsWatcher { public static void Register(UIControlledApplication application) { } }
}
