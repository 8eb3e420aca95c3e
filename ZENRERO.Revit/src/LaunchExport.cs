/*
 * Command that logs its use and then hands the UIApplication to the shared App instance to show
 * the export. Any exception is logged as critical and returned as Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchExport : IExternalCommand
    {
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Export");
                // Succeeded is returned only once ShowExport comes back without throwing.
                App.thisApp.ShowExport(revit.Application);
            }
            catch (Exception ex)
            {
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchExport", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
