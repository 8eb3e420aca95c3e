/*
 * Command that opens the settings window modally for the active UI document and returns Succeeded
 * once it closes, or Failed after logging any exception as critical.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchSettings : IExternalCommand
    {
        /// <summary>
        /// Opens the settings window; it is modal, as it picks elements and starts transactions.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Settings");
                UIDocument uidoc = revit.Application.ActiveUIDocument;
                // uidoc is a local passed by ref; anything the window assigns to it is discarded
                // when the command returns.
                new Views.Settings(uidoc.Document, ref uidoc).ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchSettings", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
