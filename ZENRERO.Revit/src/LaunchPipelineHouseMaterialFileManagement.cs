/*
 * Command that logs its use and has the running App instance show the house material file
 * management window for this Revit session.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchPipelineHouseMaterialFileManagement : IExternalCommand
    {
        /// <summary>
        /// Opens the house material file window through the running application instance.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - House Material Files");
                // ShowPipelineHouseMaterialFileManagement gets the UIApplication, not a document;
                // an exception from it is logged as critical and the command returns Failed.
                App.thisApp.ShowPipelineHouseMaterialFileManagement(revit.Application);
            }
            catch (Exception ex)
            {
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchPipelineHouseMaterialFileManagement", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
