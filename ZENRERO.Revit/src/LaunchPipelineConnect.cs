/*
 * Command that shows the Pipeline connection window modally for the active document, ignoring how
 * it is closed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchPipelineConnect : IExternalCommand
    {
        /// <summary>
        /// Opens the Pipeline connection window; it is modal, as linking an asset starts a transaction.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Pipeline Connect");
                new Views.PipelineConnect(revit.Application.ActiveUIDocument.Document).ShowDialog();
            }
            catch (Exception ex)
            {
                // A failure while creating or showing the window is logged as a critical exception
                // and reported to Revit as Result.Failed; otherwise the command returns Succeeded.
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchPipelineConnect", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
