/*
 * Ribbon command that records its use, then asks the running App instance to show the delta
 * comparison window for the current Revit session.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchDeltaComparison : IExternalCommand
    {
        /// <summary>
        /// Opens the delta comparison window through the running application instance.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Delta Comparison");
                App.thisApp.ShowDeltaComparison(revit.Application);
            }
            catch (Exception ex)
            {
                // Any exception, including one raised by the window, is logged as critical and
                // turned into Result.Failed instead of reaching Revit.
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchDeltaComparison", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
