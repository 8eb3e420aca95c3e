/*
 * Command that opens the Pipeline comparison group setup window for the active document and waits
 * for it to close. Its result is ignored, so nothing is saved here, and the command succeeds
 * unless the window throws, which is logged as critical and returns Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchPipelineComparisonGroupSetup : IExternalCommand
    {
        /// <summary>
        /// Opens the Pipeline comparison groups of the linked house; edits go straight to Pipeline.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Pipeline Comparison Groups");
                new Views.PipelineComparisonGroupSetup(revit.Application.ActiveUIDocument.Document).ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchPipelineComparisonGroupSetup", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
