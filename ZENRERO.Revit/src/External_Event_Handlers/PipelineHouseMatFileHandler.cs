/*
 * Runs key-measure requests from the Pipeline house material file view inside Revit. It turns the
 * element ids stored on the selected product back into Revit elements, then either selects them or
 * temporarily isolates them in the active view; a third request clears that isolation. The view
 * sets request and raises the event, and Execute always clears the view's WaitingForRevit flag at
 * the end, even after an error.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.ScanningEngine;
using ZENRERO.Revit.Views;

namespace ZENRERO.Revit.External_Event_Handlers
{
    /// <summary>
    /// vPipelineHouseMaterialFileManagement must be set before the event is raised; Execute reads
    /// it and its SelDisplayProduct with no null check, so a missing value ends in the outer catch.
    /// </summary>
    public class PipelineHouseMatFileHandler : IExternalEventHandler
    {
        public PipelineHouseMaterialFileManagement vPipelineHouseMaterialFileManagement;
        public PipelineHouseMatFileRequest request;

        public void Execute(UIApplication app)
        {
            Logger.LogInfo("PipelineHouseMatFileHandler." + request.ToString());

            try
            {
                UIDocument uidoc = app.ActiveUIDocument;
                Document doc = uidoc.Document;

                if (request == PipelineHouseMatFileRequest.SelectElements)
                {
                    List<ElementId> elementIds = new List<ElementId>();

                    // Each stored id is converted to a 64-bit integer; an id that fails to convert
                    // or resolve throws inside the try, is logged as a warning and skipped, so one
                    // bad id does not stop the rest.
                    foreach (var sharedBIMImportProductElementId in vPipelineHouseMaterialFileManagement.SelDisplayProduct.ElementIds)
                    {
                        try
                        {
                            ElementId elementId = new ElementId(Convert.ToInt64(sharedBIMImportProductElementId.Value));
                            Element element = doc.GetElement(elementId);

                            if (element.IsValidObject) elementIds.Add(element.Id);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex);
                        }

                    }

                    if (elementIds.Count > 0)
                    {
                        // Example: 3 of 5 stored ids found gives "3 Elements located out of : 5".
                        vPipelineHouseMaterialFileManagement.ElementCountMessage = 
                            elementIds.Count.ToString() + " Elements located out of : " +
                            vPipelineHouseMaterialFileManagement.SelDisplayProduct.ElementIds.Count.ToString();
                        // Replaces the current selection with the found elements.
                        uidoc.Selection.SetElementIds(elementIds);
                    }
                    else
                    {
                        // With no element found the selection is left as it was and the user is
                        // warned.
                        System.Windows.MessageBox.Show("Unable to locate elements. Please ensure the correct Pipeline house is linked to the project.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    
                }

                else if (request == PipelineHouseMatFileRequest.IsolateElements)
                {
                    List<ElementId> elementIds = new List<ElementId>();

                    foreach (var sharedBIMImportProductElementId in vPipelineHouseMaterialFileManagement.SelDisplayProduct.ElementIds)
                    {
                        try
                        {
                            // Same lookup as for selection: failures are logged and skipped one id
                            // at a time.
                            ElementId elementId = new ElementId(Convert.ToInt64(sharedBIMImportProductElementId.Value));
                            Element element = doc.GetElement(elementId);

                            if (element.IsValidObject) elementIds.Add(element.Id);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex);
                        }

                    }

                    if (elementIds.Count > 0)
                    {
                        vPipelineHouseMaterialFileManagement.ElementCountMessage =
                            elementIds.Count.ToString() + " Elements located out of : " +
                            vPipelineHouseMaterialFileManagement.SelDisplayProduct.ElementIds.Count.ToString();

                        // The view change runs inside a transaction; any temporary hide/isolate
                        // already active is cleared first, so only these elements remain isolated.
                        using (var t = new Transaction(doc, "Isolate Key Measure Elements"))
                        {
                            t.Start();
                            doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                            doc.ActiveView.IsolateElementsTemporary(elementIds);
                            t.Commit();
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Unable to locate elements. Please ensure the correct Pipeline house is linked to the project.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }

                else if (request == PipelineHouseMatFileRequest.ResetIsolate)
                {
                    // Clears temporary hide/isolate in the active view and changes nothing else.
                    using (var t = new Transaction(doc, "Reset Temporary Isolate"))
                    {
                        t.Start();
                        doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                        t.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here; no dialog is shown to the user.
                Logger.LogCritical("Error in PipelineHouseMatFileHandler.Execute", ex);
            }

            // Always released so the view can send its next request.
            vPipelineHouseMaterialFileManagement.WaitingForRevit = false;
        }

        public string GetName()
        {
            return null;
        }
    }
}
