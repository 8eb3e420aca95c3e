/*
 * Command that logs its use and then shows a dockable pane found by a fixed GUID. Any exception is
 * logged as critical and reported to Revit as Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchConditions : IExternalCommand
    {
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Condition Browser");
                // This GUID must match the one the pane was registered under, or no pane is found
                // to show.
                DockablePaneId cbId = new DockablePaneId(new Guid("{23170DBA-ED61-4192-81DD-37BF9F3B30CE}"));
                DockablePane pane = revit.Application.GetDockablePane(cbId);
                pane.Show();
            }
            catch (Exception ex)
            {
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchConditions", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
