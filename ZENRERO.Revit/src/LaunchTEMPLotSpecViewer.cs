using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchTEMPLotSpecViewer : IExternalCommand
    {
        /// <summary>
        /// Shows the option sets and options of the lotspec.xml beside the model.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - LotSpec Viewer");
                Document doc = revit.Application.ActiveUIDocument.Document;
                // An unsaved model has no folder, so the file is looked for by its bare name, as
                // the other LotSpec windows do.
                string folder = string.IsNullOrWhiteSpace(doc.PathName) ? "" : Path.GetDirectoryName(doc.PathName);
                new Views.TEMPLotSpecViewer(Path.Combine(folder, "lotspec.xml")).ShowDialog();
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as a failed command instead of being rethrown.
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchTEMPLotSpecViewer", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
