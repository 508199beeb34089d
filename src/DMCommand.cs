/*
 * Base classes for the ribbon commands. Revit calls Execute, which runs Version.Check with false
 * and then the subclass's Run; any exception from either is traced, recorded as a fatal error in
 * DMAnalytics, shown in a message box and turned into Result.Failed. DMPendingCommand's Run only
 * shows a message and returns Cancelled, and AlwaysAvailable reports a command usable in every
 * state.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ZallaNix
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so any Run that changes a
    /// document must open its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public abstract class DMCommand : IExternalCommand
    {
        protected abstract Result Run(UIApplication app);

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Version.Check(false, commandData.Application.Application);
                return Run(commandData.Application);
            }
            catch (Exception ex)
            {
                HandleException(GetType().Name, ex);
                return Result.Failed;
            }
        }

        protected static Result Browse(string sUrl)
        {
            DMUtil.Browse(sUrl);
            return Result.Succeeded;
        }

        public static void HandleException(string sWhere, Exception ex) => HandleException(sWhere, null, ex);

        public static void HandleException(string sWhere, ControlledApplication app, Exception ex)
        {
            Trace.WriteLine("AquaBIM " + sWhere + ": " + ex);
            DMAnalytics.TrackError(true, sWhere, ex, "exception", app?.VersionNumber);
            DMUtil.MessageBox("AquaBIM ran into an error (" + sWhere + ").\n\n" + ex.Message);
        }

        /// <summary>
        /// Records a non-fatal error and shows nothing to the user.
        /// </summary>
        public static void LogHandledException(string sWhere, Exception ex)
        {
            Trace.WriteLine("AquaBIM " + sWhere + ": " + ex);
            DMAnalytics.TrackError(false, sWhere, ex, "handled", null);
        }
    }

    public abstract class DMPendingCommand : DMCommand
    {
        protected override Result Run(UIApplication app)
        {
            DMUtil.MessageBox("This command is not in this build of AquaBIM yet.");
            return Result.Cancelled;
        }
    }

    public class AlwaysAvailable : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) => true;
    }
}
