/*
 * Carries out view requests when Revit raises the external event: Execute checks the request field
 * and the view state it needs, runs the matching work and always clears the view's WaitingForRevit
 * flag. Imports, with their configs, options, products and element ids, come from database manager
 * classes. Comparison groups and file-naming choices come from extensible storage on the
 * document's Project Information element. A comparison marks needed groups and their parents,
 * gives each its latest pending import, diffs products level by level and stores checked results
 * as new imports. Export loads missing products, writes Excel and Pipeline output, and may delete
 * the exported imports.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LotSpec.Common.Models;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.DeltaComparison;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using ExtensibleStorage = Autodesk.Revit.DB.ExtensibleStorage;

namespace ZENRERO.Revit.External_Event_Handlers
{
    using ZENRERO.Revit.PipelineAPI;
    using ZENRERO.Revit.Views;

    /// <summary>
    /// Revit external event handler used to process requests from the DeltaComparison view.
    /// </summary>
    /// <remarks>
    /// Executed on the Revit UI thread, this handler implements the IExternalEventHandler interface to provide the <see cref="Execute(UIApplication)"/> method and the
    /// GetName method, allowing Revit to execute and identify this handler in its external event queue.
    /// </remarks>
    public class DeltaComparisonHandler : IExternalEventHandler
    {
        /// <summary>
        /// The view whose selections and collections every request reads and replaces. Execute's
        /// finally block writes to it on every path, so it is expected to be set before the event
        /// is raised.
        /// </summary>
        public DeltaComparison vDeltaComparison;
        /// <summary>
        /// Chooses the branch Execute runs. A value that matches no branch does nothing except log
        /// the request and clear the waiting flag.
        /// </summary>
        public DeltaComparisonRequest request;

        /// <summary>
        /// Processes the pending request of the DeltaComparison view against the active document.
        /// </summary>
        public void Execute(Autodesk.Revit.UI.UIApplication app)
        {
            // The request is logged before any checks, so early returns for a missing document or
            // selection still leave a trace of what was asked.
            Logger.LogInfo(GetType().Name + "." + request.ToString());

            // Only NullReferenceException gets a dialog. Any other exception from a worker method
            // is logged as critical and the user sees no message.
            try
            {
                // Defensive programming: validate app state
                if (app?.ActiveUIDocument == null)
                {
                    System.Windows.MessageBox.Show(
                        "No active document found. Please open a document and try again.",
                        "No Active Document",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                    Logger.LogWarning("ActiveUIDocument is null in DeltaComparisonHandler.Execute");
                    return;
                }

                UIDocument uidoc = app.ActiveUIDocument;
                Document doc = uidoc.Document;

                if (doc == null)
                {
                    System.Windows.MessageBox.Show(
                        "Unable to access the document. Please ensure a valid document is open.",
                        "Document Access Error",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                    Logger.LogWarning("Document is null in DeltaComparisonHandler.Execute");
                    return;
                }

                // Selection and isolation both read the element ids of the view's selected display
                // product, so each branch stops with an information dialog before touching the
                // document when nothing is selected.
                if (request == DeltaComparisonRequest.SelectElements)
                {
                    if (vDeltaComparison?.SelDisplayProduct == null)
                    {
                        System.Windows.MessageBox.Show(
                            "No product selected. Please select a product to view its elements.",
                            "No Selection",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Information);
                        Logger.LogWarning("SelDisplayProduct is null for SelectElements request");
                        return;
                    }
                    SelectElements(doc, uidoc);
                }
                else if (request == DeltaComparisonRequest.IsolateElements)
                {
                    if (vDeltaComparison?.SelDisplayProduct == null)
                    {
                        System.Windows.MessageBox.Show(
                            "No product selected. Please select a product to isolate its elements.",
                            "No Selection",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Information);
                        Logger.LogWarning("SelDisplayProduct is null for IsolateElements request");
                        return;
                    }
                    IsolateElements(doc);
                }
                else if (request == DeltaComparisonRequest.ResetIsolate)
                {
                    // Turning off temporary hide/isolate goes through its own named transaction,
                    // the same mode that IsolateElements clears before it isolates.
                    using (Transaction trans = new Transaction(doc, "Reset Temporary Isolate"))
                    {
                        trans.Start();
                        doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                        trans.Commit();
                    }
                }
                else if (request == DeltaComparisonRequest.InitiateComparison)
                {
                    if (vDeltaComparison?.ComparisonGroups == null)
                    {
                        System.Windows.MessageBox.Show(
                            "Comparison groups not available. Please refresh and try again.",
                            "Data Not Available",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Warning);
                        Logger.LogWarning("ComparisonGroups is null for InitiateComparison request");
                        return;
                    }
                    InitiateComparison();
                }
                else if (request == DeltaComparisonRequest.RefreshBIMImportFiles)
                {
                    // Reloads the import list with type id 4, while RefreshAll and the post-delete
                    // refresh use 0. Which imports each id returns is decided by the database
                    // query in BIMImportManager.
                    RefreshBIMImportFiles(4);
                }
                else if (request == DeltaComparisonRequest.RefreshComparisonGroups)
                {
                    // Rebuilds the groups from the document's extensible storage and the
                    // lotspec.xml file beside the model.
                    RefreshComparisonGroups(doc);
                }
                else if (request == DeltaComparisonRequest.DeleteImportFiles)
                {
                    // Deletes the imports currently checked in the view, then reloads the list
                    // with type id 0.
                    DeleteComparisonResults();
                }
                else if (request == DeltaComparisonRequest.RefreshAll)
                {
                    // Imports are reloaded first and groups second. Each call replaces its own
                    // collection on the view, so neither depends on the other's result.
                    RefreshBIMImportFiles(0);
                    RefreshComparisonGroups(doc);
                }
                else if (request == DeltaComparisonRequest.GetComparisonFile)
                {
                    if (vDeltaComparison?.SelBIMImportFile == null)
                    {
                        System.Windows.MessageBox.Show(
                            "No import file selected. Please select a file to view its products.",
                            "No Selection",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Information);
                        Logger.LogWarning("SelBIMImportFile is null for GetComparisonFile request");
                        return;
                    }
                    // Fills the selected model's product list and wrapped products from the
                    // database, replacing any products it already held.
                    GetBIMImportFileProducts(vDeltaComparison.SelBIMImportFile);
                }
                else if (request == DeltaComparisonRequest.ExportFiles)
                {
                    ExportFiles(doc);
                }
            }
            catch (System.NullReferenceException)
            {
                // Reached when any worker dereferences a null, for example a group whose Option
                // was never matched, or a missing parent group in CompareProducts.
                System.Windows.MessageBox.Show(
                    "An unexpected error occurred due to missing data. Please refresh the view and try again.",
                    "Data Error",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                Logger.LogWarning($"NullReferenceException in {GetType().Name}.Execute - Request: {request}");
            }
            catch (System.Exception ex)
            {
                Logger.LogCritical("Error in DeltaComparisonHandler.Execute", ex);
            }
            finally
            {
                // Runs after every early return and after either catch, so the view stops waiting
                // for Revit even when the request failed.
                vDeltaComparison.WaitingForRevit = false;
            }
        }
        /// <summary>
        /// Loads products for selected files that have none yet, then shows the export dialog.
        /// Pipeline export is offered only when it is enabled and no config code or name exceeds
        /// the Pipeline limits. Deletion on export runs after both exports, and only when neither
        /// had failures.
        /// </summary>
        private void ExportFiles(Document doc)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);

            ObservableCollection<BIMImportFileModel> objBIMImportFileModels = new ObservableCollection<BIMImportFileModel>();
            List<BIMImportFileModel> selectedBIMImportFiles = vDeltaComparison.GetSelectedBIMImportFiles();
            // The length check runs before any products are loaded and may show its own warning. A
            // true result only hides the Pipeline choice in the dialog, and Excel export is still
            // offered.
            var restrictByLength = CheckPipelineExportLimit(selectedBIMImportFiles);
            foreach (BIMImportFileModel fileModel in selectedBIMImportFiles)
            {
                // Products are read from the database only when the model holds none, so lists
                // loaded earlier, such as those of freshly generated comparisons, are reused as
                // they are.
                if (fileModel.ImportFile.BIMImport.Products.Count <= 0)
                {
                    GetBIMImportFileProducts(fileModel);
                }

                // The dialog receives the same model objects, so products loaded in this loop are
                // exactly what both export methods read.
                objBIMImportFileModels.Add(fileModel);
            }

            bool isEnabledPipeline = vDeltaComparison.isPipelineEnabled && !restrictByLength;
            DeltaComparisonExport window = new DeltaComparisonExport(objBIMImportFileModels, isEnabledPipeline);
            bool? result = window.ShowDialog();

            // Only an explicit false skips exporting. Any other result of ShowDialog, including
            // null, goes on to the else branch.
            if (result == false)
            {
            }
            else
            {
                // Failure counts stay 0 when a target is not chosen in the dialog, so an unchosen
                // export counts as success for the delete check below.
                int failedPipelineExport = 0;
                int failedExcelExport = 0;
                if (window.PipelineExport)
                {
                    failedPipelineExport = ExportCheckedComparisonsToPipeline(objBIMImportFileModels);
                }

                if (window.XLSExport)
                {
                    failedExcelExport = ExportCheckedComparisonsToExcel(objBIMImportFileModels, doc, vDeltaComparison);
                }

                ShowExportResultMessage(failedPipelineExport, failedExcelExport);
                // Deletion reads the view's current selection again inside DeleteComparisonResults
                // rather than using the exported collection, and it runs only after the result
                // message has been dismissed.
                if (window.DeleteOnExport && failedPipelineExport == 0 && failedExcelExport == 0)
                {
                    DeleteComparisonResults();
                }
            }
        }
        /// <summary>
        /// Chooses one of four messages from the two failure counts. The counts only ever grow from
        /// 0, so every pair of values reaching here matches exactly one branch. For example, 2
        /// Pipeline failures and 0 Excel failures give a single Pipeline warning.
        /// </summary>
        private void ShowExportResultMessage(int failedPipelineExport, int failedExcelExport)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // Both counts are 0 also when neither export box was ticked, in which case the user is
            // still told that all files were exported.
            if (failedPipelineExport == 0 && failedExcelExport == 0)
            {
                string message = "All files have been exported.";
                System.Windows.MessageBox.Show(message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);             
            }
            else if (failedPipelineExport > 0 && failedExcelExport == 0)
            {
                string messageOne = $"( {failedPipelineExport} ) files were unable to be exported to Pipeline.";
                System.Windows.MessageBox.Show(messageOne, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (failedPipelineExport == 0 && failedExcelExport > 0)
            {
                string messageOne = $"( {failedExcelExport} ) files were unable to be exported to Excel.";
                System.Windows.MessageBox.Show(messageOne, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (failedPipelineExport > 0 && failedExcelExport > 0)
            {
                string messageOne = $"( {failedPipelineExport} ) files were unable to be exported to Pipeline.";
                string messageTwo = $"( {failedExcelExport} ) files were unable to be exported to Excel.";
                System.Windows.MessageBox.Show(messageOne + Environment.NewLine + messageTwo, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Exports the results from the checked comparisons to Excel. 
        /// </summary>
        private int ExportCheckedComparisonsToExcel(IEnumerable<BIMImportFileModel> checkedComparisons, Document doc, DeltaComparison vDeltaComparison)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);

            // Counts files, not rows. Each model that throws anywhere in its export adds one.
            int failedExcelExport = 0;

            foreach (BIMImportFileModel model in checkedComparisons)
            {
                // Each file is handled on its own, so an exception while building the table,
                // resolving the path or writing the workbook counts one failure and the loop goes
                // on with the next file.
                try
                {
                    // The table is rebuilt per file from the view's grid columns, so every
                    // workbook has the same column layout.
                    DataTable data = BuildProductDataTable(model, vDeltaComparison);

                    DataSet dataSet = new DataSet("Comparison");
                    dataSet.Tables.Add(data);

                    // Output goes to a Comparison Exports folder next to the path that GetPathName
                    // returns for the document.
                    string pathName = LotSpecCommon.LotSpecCommon.GetPathName(doc);
                    FileInfo fileInfo = new FileInfo(pathName);
                    string path = fileInfo.DirectoryName + "\\Comparison Exports";

                    if (!File.Exists(path))
                    {
                        // Directory.CreateDirectory leaves an existing folder unchanged, so
                        // repeated exports write into the same folder.
                        Directory.CreateDirectory(path);
                    }

                    // The file name depends on the model and on the option set code and name flags
                    // read from the document's storage on each call.
                    string fileName = GetFilePathComparisonExport(model, doc, path);
                    Business.Excel.CreateExcelFile.CreateExcelDocument(dataSet, fileName);
                }
                catch (Exception ex)
                {
                    failedExcelExport++;
                    Logger.LogWarning(ex);
                }
            }
            return failedExcelExport;
        }
        /// <summary>
        /// Builds the product Data Table with checked properties. 
        /// </summary>
        private DataTable BuildProductDataTable(BIMImportFileModel bifm, DeltaComparison vDeltaComparison)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // Columns are created untyped, one per grid column of dgProducts and named by its
            // header, in grid order, so the sheet mirrors the visible grid layout.
            DataTable data = new DataTable();
            for (int i = 0; i < vDeltaComparison.dgProducts.Columns.Count; i++)
            {
                data.Columns.Add(new DataColumn(vDeltaComparison.dgProducts.Columns[i].Header.ToString()));
            }

            // One row per product of the import, in list order. No rows are created when the
            // product list is empty, giving a sheet with headers only.
            for (int j = 0; j < bifm.ImportFile.BIMImport.Products.Count; j++)
            {
                DataRow row = data.NewRow();
                for (int k = 0; k < vDeltaComparison.dgProducts.Columns.Count; k++)
                {
                    // Only five header texts are mapped to product fields. Any other grid column,
                    // for example a status column, stays empty in every row. With headers Key
                    // Measure ID, Quantity and Status, a product gives its Name, its Quantity and
                    // a blank cell.
                    if (vDeltaComparison.dgProducts.Columns[k].Header.ToString() == "Key Measure ID")
                    {
                        row[vDeltaComparison.dgProducts.Columns[k].Header.ToString()] = bifm.ImportFile.BIMImport.Products[j].Name;
                    }
                    else if (vDeltaComparison.dgProducts.Columns[k].Header.ToString() == "Description")
                    {
                        row[vDeltaComparison.dgProducts.Columns[k].Header.ToString()] = bifm.ImportFile.BIMImport.Products[j].Description;
                    }
                    else if (vDeltaComparison.dgProducts.Columns[k].Header.ToString() == "Quantity")
                    {
                        row[vDeltaComparison.dgProducts.Columns[k].Header.ToString()] = bifm.ImportFile.BIMImport.Products[j].Quantity;
                    }
                    else if (vDeltaComparison.dgProducts.Columns[k].Header.ToString() == "Unit")
                    {
                        row[vDeltaComparison.dgProducts.Columns[k].Header.ToString()] = bifm.ImportFile.BIMImport.Products[j].Unit;
                    }
                    else if (vDeltaComparison.dgProducts.Columns[k].Header.ToString() == "Level")
                    {
                        row[vDeltaComparison.dgProducts.Columns[k].Header.ToString()] = bifm.ImportFile.BIMImport.Products[j].Level;
                    }
                }

                // Rows are added after all columns are filled, so a header that matches no field
                // still yields a row with that cell left unset.
                data.Rows.Add(row);
            }
            return data;
        }
        /// <summary>
        /// Exports the results from the checked comparisons to Pipeline. 
        /// </summary>
        private int ExportCheckedComparisonsToPipeline(IEnumerable<BIMImportFileModel> checkedComparisons)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // Counts files for which SendProductsToPipeline returned false.
            int failedPipelineExport = 0;
            foreach (BIMImportFileModel model in checkedComparisons)
            {
                // Set params
                int backupId = model.ImportFile.BIMImport.Id;
                // The database id is set to 0 only for the send and restored after it returns, so
                // the model keeps its id for later deletion or refresh.
                model.ImportFile.BIMImport.Id = 0;
                // ImportType and ImportSourceType are overwritten for the send and not restored,
                // so the model keeps these values after export.
                model.ImportFile.BIMImport.ImportType = "No Modifications";
                model.ImportFile.BIMImport.ImportSourceType = "API_Call";
                // Call Pipeline
                bool success = Pipeline.SendProductsToPipeline(model.ImportFile.BIMImport);
                // A false return counts one failure. Exceptions from the send are not caught here
                // and end the whole Pipeline export, surfacing in Execute.
                if (success == false) failedPipelineExport += 1;
                // Reset params
                model.ImportFile.BIMImport.Id = backupId;
            }
            return failedPipelineExport;
        }
        /// <summary>
        /// Initiates a comparison based on selected products and advanced settings.  
        /// </summary>
        private void InitiateComparison()
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // The dialog is given the view's own group collection. The needed-group query below
            // reads the dialog's ComparisonGroups after it closes.
            InitiateComparisons window = new InitiateComparisons(vDeltaComparison.ComparisonGroups);
            var result = window.ShowDialog();
            // Cancelling the dialog leaves every group untouched. Any other result starts
            // validation and comparison.
            if (result == false)
            {
            }
            else
            {
                ObservableCollection<BIMImportFileModel> PendingImports = new ObservableCollection<BIMImportFileModel>();
                // Pending imports are read with type id 4, the same id the RefreshBIMImportFiles
                // request uses. A null result leaves an empty collection, so every needed group is
                // later reported as missing its import.
                ObservableCollection<BIMImportFileModel>? tempPendingImports = GetPendingImports(4);

                if (tempPendingImports != null)
                    PendingImports = GetPendingImports(4)!;

                // Needed flags must be set before the query runs, because the query filters on
                // IsNeeded and is evaluated lazily each time qNeeded is enumerated.
                MarkNeededComparisonGroups();
                var qNeeded =
                            from lcgm in window.ComparisonGroups
                            where lcgm.IsNeeded == true
                            select lcgm;
                int countOfCompGroupsWithMismatchedMaterials = 0;
                // A needed group passes only when its OptionName equals the Code of some OptSel in
                // its OptSet. For example, a group with OptionName B and an OptSet holding codes A
                // and C counts as mismatched.
                foreach (LocalComparisonGroupModel lcgm in qNeeded)
                {
                    bool areMaterialsGenerated = false;
                    foreach (OptSel optSelMaterial in lcgm.OptSet.OptSels)
                    {
                        if (lcgm.OptionName == optSelMaterial.Code)
                        {
                            areMaterialsGenerated = true;
                            break;
                        }
                    }
                    if (areMaterialsGenerated == false) countOfCompGroupsWithMismatchedMaterials++;
                }
                
                // A single mismatched group blocks the whole run. Nothing is compared or inserted,
                // and the user sees how many groups failed.
                if (countOfCompGroupsWithMismatchedMaterials > 0)
                {
                    string message = $"( {countOfCompGroupsWithMismatchedMaterials} ) Comparison Groups have selected option that is not contained within Included Import Configuration. Please validate comparison groups prior to running comparisons.";
                    System.Windows.MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                     ProcessComparisonGroups(qNeeded, PendingImports, vDeltaComparison);
            }
        }
        /// <summary>
        /// Processes the comparison groups that are needed based on the selected products.
        /// </summary>
        private void ProcessComparisonGroups(IEnumerable<LocalComparisonGroupModel> qNeeded, ObservableCollection<BIMImportFileModel> PendingImports, DeltaComparison vDeltaComparison)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // Filled by AssignPendingImportsToComparisonGroups with only the needed groups that
            // found a pending import.
            ObservableCollection<LocalComparisonGroupModel> neededCompGroups = new ObservableCollection<LocalComparisonGroupModel>();
            // Set through ref to the highest LevelNum among all needed groups, including any whose
            // import was missing.
            int maxDepth = 0;

            int PendingImportsMissing = AssignPendingImportsToComparisonGroups(qNeeded, PendingImports, neededCompGroups, ref maxDepth);
            // Any needed group without a pending import aborts the run, although groups already
            // matched have had their products loaded.
            if (PendingImportsMissing > 0)
            {
                string message = "Pending material file(s) not found, please ensure that all selected option sets have been solved with materials.";
                System.Windows.MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // Levels are processed in ascending order, starting at 1, so every group's parent
                // one level lower already has its DeltaImport when deeper groups are compared.
                // Groups with a LevelNum below 1 are never processed.
                for (int i = 1; i <= maxDepth; i++)
                {
                    foreach (LocalComparisonGroupModel lcgm in neededCompGroups)
                    {
                        if (lcgm.LevelNum != i)
                            continue;
                        if (i > 1)
                        {
                            BIMImportFileModel deltaImport = new BIMImportFileModel();
                            CreateProcessedBIMImportFileModel(lcgm, deltaImport);
                            // Differences are computed against the parent's PendingImport
                            // products, because the last argument is false.
                            deltaImport.ImportFile.BIMImport.Products = CompareProducts(lcgm.PendingImport.ImportFile.BIMImport.Products, lcgm, neededCompGroups, false);
                            lcgm.DeltaImport = deltaImport;
                            // Only checked groups are stored in the database and added to the
                            // view. Unchecked needed groups still get a DeltaImport, because they
                            // exist to serve as parents for checked ones.
                            if (lcgm.IsChecked)
                            {
                                // The id returned by the insert replaces the model's id, so later
                                // exports and deletes act on the new database row.
                                lcgm.DeltaImport.ImportFile.BIMImport.Id = InsertPendingBIMImport(lcgm.DeltaImport);
                                vDeltaComparison.BIMImportFiles.Add(lcgm.DeltaImport);
                            }
                        }
                        else
                        {
                            BIMImportFileModel deltaImport = new BIMImportFileModel();
                            CreateProcessedBIMImportFileModel(lcgm, deltaImport);
                            deltaImport.ImportFile.BIMImport.Products = CompareProducts(lcgm.PendingImport.ImportFile.BIMImport.Products, lcgm, neededCompGroups, false);
                            lcgm.DeltaImport = deltaImport;
                            if (lcgm.IsChecked)
                            {
                                lcgm.DeltaImport.ImportFile.BIMImport.Id = InsertPendingBIMImport(lcgm.DeltaImport);
                                vDeltaComparison.BIMImportFiles.Add(lcgm.DeltaImport);
                            }
                        }
                    }
                }
                // Reloading with type id 0 replaces the BIMImportFiles collection, including the
                // models added in the loop above, with what the database now holds.
                RefreshBIMImportFiles(0);
                string message = "Comparison results have been generated and are ready for review.";
                System.Windows.MessageBox.Show(message, "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Assigns pending imports to comparison groups that are needed based on the selected products.
        /// </summary>
        private int AssignPendingImportsToComparisonGroups(IEnumerable<LocalComparisonGroupModel> qNeeded, ObservableCollection<BIMImportFileModel> PendingImports,
            ObservableCollection<LocalComparisonGroupModel> neededCompGroups, ref int maxDepth)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            int PendingImportsMissing = 0;

            // Every needed group is visited once. Each match adds the group to neededCompGroups
            // and loads its import's products from the database.
            foreach (var lcgm in qNeeded)
            {
                // Depth is raised before matching, so a group without an import still counts
                // toward maxDepth.
                if (lcgm.LevelNum > maxDepth)
                    maxDepth = lcgm.LevelNum;

                // Imports are matched when their first config code equals the group's option set
                // code. Every pending import carries at least one config, because
                // GetPendingBimImports skips imports without one.
                var pendingBIMImports = PendingImports
                    .Where(bifm => bifm.ImportFile.BIMImport.Configs[0].Code == lcgm.OptSet.Code).ToList();

                if (pendingBIMImports.Count == 1)
                {
                    lcgm.PendingImport = pendingBIMImports[0];
                    GetBIMImportFileProducts(lcgm.PendingImport);
                    neededCompGroups.Add(lcgm);
                }
                else if (pendingBIMImports.Count > 1)
                {
                    // With several matches, the import with the latest ImportDate is kept. Only a
                    // strictly later date replaces the current choice, so ties keep the earlier
                    // entry. For example, dates 1 May, 3 May and 3 May keep the second import.
                    for (int i = 0; i < pendingBIMImports.Count; i++)
                    {
                        if (i == 0)
                        {
                            lcgm.PendingImport = pendingBIMImports[i];
                        }
                        else
                        {
                            // DateTime.Parse uses the current culture. A date it cannot read
                            // throws, and the exception leaves this method and is logged by
                            // Execute.
                            DateTime currentDate = DateTime.Parse(lcgm.PendingImport.ImportFile.ImportDate);
                            DateTime candidateDate = DateTime.Parse(pendingBIMImports[i].ImportFile.ImportDate);
                            int dateComparison = DateTime.Compare(currentDate, candidateDate);
                            if (dateComparison < 0)
                            {
                                lcgm.PendingImport = pendingBIMImports[i];
                            }
                        }
                    }
                    GetBIMImportFileProducts(lcgm.PendingImport);
                    neededCompGroups.Add(lcgm);
                }
                else
                    PendingImportsMissing++;
            }
            return PendingImportsMissing;
        }
        private void IsolateElements(Document doc)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            List<ElementId> selectedElementIds = new List<ElementId>();
            // Each stored value is parsed as an id in the active document. A non-numeric value, or
            // an id with no element, throws inside the try and is logged, and that entry is
            // skipped.
            foreach (SharedBIMImportProductElementIds sharedBIEIs in vDeltaComparison.SelDisplayProduct.ElementIds)
            {
                try
                {
                    ElementId id = new ElementId(Convert.ToInt64(sharedBIEIs.Value));
                    // GetElement returns null for an id with no element, so the IsValidObject
                    // check throws a NullReferenceException that the catch below absorbs.
                    Element elem = doc.GetElement(id);
                    if (elem.IsValidObject)
                        selectedElementIds.Add(elem.Id);
                }
                catch (System.Exception ex)
                {
                    Logger.LogWarning(ex);
                }
            }

            if (selectedElementIds.Count > 0)
            {
                // The message compares found elements with all stored ids. For example, 7 of 10
                // ids resolving gives "7 Elements located out of : 10".
                vDeltaComparison.ElementCountMessage = selectedElementIds.Count.ToString() + " Elements located out of : " + vDeltaComparison.SelDisplayProduct.ElementIds.Count.ToString();
                using (Transaction trans = new Transaction(doc, "Isolate Key Measure Elements"))
                {
                    trans.Start();
                    // Any current temporary hide/isolate is cleared before the located elements
                    // are isolated. Both steps run in one transaction, so they form a single undo
                    // step.
                    doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                    doc.ActiveView.IsolateElementsTemporary(selectedElementIds);
                    trans.Commit();
                }
            }
            else
            {
                // Shown when no stored id resolved, including when the product has no element ids
                // at all.
                System.Windows.MessageBox.Show("Unable to locate elements. Please ensure the correct Pipeline house is linked to the project.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Selects the associated elements for the selected product.
        /// </summary>
        private void SelectElements(Document doc, UIDocument uidoc)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            List<ElementId> selectedElementIds = new List<ElementId>();
            // Ids are resolved exactly as in IsolateElements. Entries that fail to parse or
            // resolve are logged and skipped.
            foreach (SharedBIMImportProductElementIds sharedBIEIs in vDeltaComparison.SelDisplayProduct.ElementIds)
            {
                try
                {
                    ElementId id = new ElementId(Convert.ToInt64(sharedBIEIs.Value));
                    Element elem = doc.GetElement(id);
                    if (elem.IsValidObject)
                        selectedElementIds.Add(elem.Id);
                }
                catch (System.Exception ex)
                {
                    Logger.LogWarning(ex);
                }
            }

            if (selectedElementIds.Count > 0)
            {
                vDeltaComparison.ElementCountMessage = selectedElementIds.Count.ToString() + " Elements located out of : " + vDeltaComparison.SelDisplayProduct.ElementIds.Count.ToString();
                // Replaces the user's current selection with the located elements. The view's
                // visibility is left unchanged.
                uidoc.Selection.SetElementIds(selectedElementIds);
            }
            else
            {
                System.Windows.MessageBox.Show("Unable to locate elements. Please ensure the correct Pipeline house is linked to the project.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Returns true at the first file whose configs break a limit, after showing one warning.
        /// Later files are not checked. Codes are checked before names for each file.
        /// </summary>
        private bool CheckPipelineExportLimit(List<BIMImportFileModel> fileModels)
        {
            Logger.LogDebug(GetType().Name + "." + MethodBase.GetCurrentMethod()!.Name);
            foreach (BIMImportFileModel fileModel in fileModels)
            {
                // Captured by the lambdas. Because Any stops at the first true result, it holds
                // the offending code or name when a warning is logged.
                string str = "";
                if (fileModel.ImportFile.BIMImport.Configs.Any(c => 
                {
                    str = c.Code;
                    return Pipeline.CodeReachLimitationOfPipelineSite(c.Code);
                }))
                {
                    // The messages state the limits. The actual test is done by the Pipeline
                    // methods.
                    System.Windows.MessageBox.Show("One or more configuration codes exceed the character limit allowed for Pipeline export. Please ensure all codes are 50 characters or fewer.", "Export Limit Exceeded", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Logger.LogTrace("Configuration code - " + str + " - exceed the character limit allowed for Pipeline export.");
                    return true;
                }
                if (fileModel.ImportFile.BIMImport.Configs.Any(c => 
                {
                    str = c.Name;
                    return Pipeline.NameReachLimitationOfPipelineSite(c.Name);
                }))
                {
                    System.Windows.MessageBox.Show("One or more configuration names exceed the character limit allowed for Pipeline export. Please ensure all names are 100 characters or fewer.", "Export Limit Exceeded", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Logger.LogTrace("Configuration name - " + str + " - exceed the character limit allowed for Pipeline export.");
                    return true;
                }                
            }
            return false;
        }
        public string GetName()
        {
            return null;
        }

        /// <summary>
        /// Retrieves the local comparison groups from the Revit extensible-storage entity on Project Information of a document. 
        /// </summary>
        /// <remarks>The method retrieves specific information from the extensible-storage schema, validates its existence, and processes the data to construct a list of <see cref="LocalComparisonGroupModel"/> objects. 
        /// The caller must ensure that the provided lists are not null and contain valid data for the expected schema.</remarks>
        /// <param name="document"> The document object to query for the Single Element Entity and its associated comparison group data, i.e. Document.</param>
        /// <param name="options"> A collection of <see cref="LocalComparisonGroupOptionModel"/> objects representing the configuration options available to each comparison group. This parameter is required to properly initialize each local comparison group.</param>
        /// <param name="optSets"> A collection of available <see cref="OptSet"/> objects that define configuration options for comparison groups. Each option set is matched against the comparison groups to determine availability and selection state.</param>
        /// <returns>A read-only list of local comparison group models created from the Single Element Entity data. The list will be empty if no valid DataEntity is found in the document.</returns>
        public static IList<LocalComparisonGroupModel> GetLocalComparisonGroups(object document, ObservableCollection<LocalComparisonGroupOptionModel> options, ObservableCollection<OptSet> optSets)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);

            // Accepts an object and requires a Revit Document. Any other type, or null, throws
            // ArgumentException before storage is read.
            if (!(document is Document doc))
            {
                throw new ArgumentException("The provided document is not of the expected type.", nameof(document));
            }
            List<LocalComparisonGroupModel> lcgms = new List<LocalComparisonGroupModel>();

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            _ = collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Reads the first Project Information element. An empty collector throws here, outside
            // the try block, so the caller gets the exception.
            Element element = collector.ToList()[0]!;
            try
            {
                ExtensibleStorage.Entity dataEntity = element.GetEntity(Revit.MySchemas.ComparisonGroupsSchema());

                // A document with no entity for the schema yields an empty list, without any error
                // being logged.
                if (dataEntity.IsValid())
                {
                    IList<ExtensibleStorage.Entity> entitys = dataEntity.Get<IList<ExtensibleStorage.Entity>>("ComparisonGroups");

                    foreach (ExtensibleStorage.Entity entity in entitys)
                    {
                        LocalComparisonGroupModel lcgm = new LocalComparisonGroupModel();
                        // Each field name comes from the group schema. A lookup that fails throws,
                        // is logged by the catch, and leaves the groups already built in the
                        // returned list.
                        lcgm.Id = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupID"));
                        lcgm.CompareToId = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupCompareToId"));
                        lcgm.CompToOptName = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupCompareToOptName"));
                        lcgm.Condition = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupCondition"));
                        lcgm.OptionsId = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupOptionId"));
                        lcgm.OptionName = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupOptionName"));
                        string optSetCode = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupLSOptSetCode"));
                        lcgm.LevelNum = entity.Get<int>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupLevelNumber"));
                        lcgm.OptionSets = optSets;
                        // Every group shares the same passed option set objects. Matching marks
                        // the shared set itself as selected, so the flag stays set on the caller's
                        // collection.
                        foreach (OptSet optset in lcgm.OptionSets)
                        {
                            if (optset.Code == optSetCode)
                            {
                                lcgm.OptSet = optset;
                                lcgm.OptSet.IsSelected = true;
                                break;
                            }
                        }
                        // Options are set from the shared list, then the group's chosen option is
                        // found by comparing each option Code with the stored OptionName. With no
                        // match, Option stays unset.
                        lcgm.SetOptions(options);
                        foreach (LocalComparisonGroupOptionModel lcgmo in lcgm.Options)
                        {
                            if (lcgmo.Code == lcgm.OptionName)
                            {
                                lcgm.Option = lcgmo;
                                break;
                            }
                        }
                        lcgms.Add(lcgm);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning(ex);
            }

            // Exceptions are logged, not thrown, so a partial read returns every group built
            // before the failure.
            return lcgms;
        }
        private static string GetFilePathComparisonExport(BIMImportFileModel bifm, Document doc, string path)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            ComparisonExportServices comparisonExportServices = new ComparisonExportServices();
            // Each flag scans the document's file-naming storage separately. When no entry is
            // stored, the code is included and the name left out.
            bool includeOptCode = GetOptionSetCodeIsChecked(doc);
            bool includeOptName = GetOptionSetNameIsChecked(doc);
            return comparisonExportServices.GetFullNameOfComparisonExportFile(bifm, includeOptCode, includeOptName, path);
        }
        /// <summary>
        /// Refreshes the BIM Import Files (i.e. comparison files) after a change such as deleting.
        /// </summary>
        private void RefreshBIMImportFiles(int _typeId)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);

            // The display products and the products of the selected file are reset as well, so
            // nothing from the previous selection stays visible after the reload.
            vDeltaComparison.BIMImportFiles = new ObservableCollection<BIMImportFileModel>();
            vDeltaComparison.DisplayProducts = new ObservableCollection<IBIMImportProductAdapter>();
            vDeltaComparison.ProductsOfSelBIMImportFile = new List<IBIMImportProductAdapter>();

            // The collection is replaced again with the query result, so the view's last
            // collection is the one read from the database.
            vDeltaComparison.BIMImportFiles = GetPendingImports(_typeId);
        }
        /// <summary>
        /// Refreshes the comparison groups.
        /// </summary>
        private void RefreshComparisonGroups(Document _doc)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // A new empty collection is assigned first, so a failure further down leaves the view
            // with no groups rather than stale ones.
            vDeltaComparison.ComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();

            string lotSpecFolder = "";
            // An unsaved document, with an empty PathName, leaves the folder empty, and
            // Path.Combine then yields the bare relative name lotspec.xml.
            if(_doc is not null && !String.IsNullOrWhiteSpace(_doc.PathName))
            {
                if(_doc.IsModelInCloud)
                {
                    try
                    {
                        // Cloud models have no local folder beside the file, so the root path
                        // comes from LotSpecCommon. A failure there warns the user and leaves the
                        // folder empty.
                        lotSpecFolder = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(_doc);
                    }
                    catch (System.Exception ex)
                    {
                        System.Windows.MessageBox.Show("Unable to get root path with cloud model.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        Logger.LogWarning(ex);
                    }
                }
                else
                {
                    string pathNameLS = _doc.PathName;
                    FileInfo fileInfoLS = new FileInfo(pathNameLS);
                    lotSpecFolder = fileInfoLS.DirectoryName;
                }
            }
            string lotSpecXmlPath = Path.Combine(lotSpecFolder, "lotspec.xml");

            ObservableCollection<OptSel> optSelModels = new ObservableCollection<OptSel>();
            ObservableCollection<OptSel>? tempOptSelModels = LotSpecCommon.LotSpecCommon.GetLotSpecOptions(lotSpecXmlPath);

            // A null result from the XML reader is treated as an empty option list, so every group
            // ends with no options to choose from.
            if(tempOptSelModels != null)
                optSelModels = new ObservableCollection<OptSel>(tempOptSelModels);

            ObservableCollection<LocalComparisonGroupOptionModel> lcgmo = new ObservableCollection<LocalComparisonGroupOptionModel>();

            foreach (OptSel om in optSelModels)
            {
                LocalComparisonGroupOptionModel locGrpModel = new LocalComparisonGroupOptionModel(om);
                lcgmo.Add(locGrpModel);
            }

            FilteredElementCollector collector = new FilteredElementCollector(_doc);
            _ = collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Unlike the group parsing below, this lookup is outside the try, so a document
            // without a Project Information element throws to Execute.
            Element element = collector.ToList()[0]!;
            try
            {
                ExtensibleStorage.Entity dataEntity = element.GetEntity(Revit.MySchemas.ComparisonGroupsSchema());

                if (dataEntity.IsValid())
                {
                    IList<ExtensibleStorage.Entity> entitys = dataEntity.Get<IList<ExtensibleStorage.Entity>>("ComparisonGroups");

                    foreach (ExtensibleStorage.Entity entity in entitys)
                    {
                        LocalComparisonGroupModel lcgm = new LocalComparisonGroupModel();
                        lcgm.Id = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupID"));
                        lcgm.CompareToId = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupCompareToId"));
                        lcgm.CompToOptName = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupCompareToOptName"));
                        lcgm.Condition = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupCondition"));
                        lcgm.OptionsId = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupOptionId"));
                        lcgm.OptionName = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupOptionName"));
                        string optSetCode = entity.Get<string>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupLSOptSetCode"));
                        lcgm.LevelNum = entity.Get<int>(MySchemas.ComparisonGroupSchema().GetField("ComparisonGroupLevelNumber"));
                        // The option sets are read from lotspec.xml again for every group, so
                        // groups do not share OptSet objects. Unlike GetLocalComparisonGroups, the
                        // matched set is not marked as selected.
                        lcgm.OptionSets = LotSpecCommon.LotSpecCommon.GetLotSpecOptionSets(lotSpecXmlPath);
                        foreach (OptSet optset in lcgm.OptionSets)
                        {
                            if (optset.Code == optSetCode)
                            {
                                lcgm.OptSet = optset;
                                break;
                            }
                        }
                        lcgm.SetOptions(lcgmo);
                        foreach (LocalComparisonGroupOptionModel lcgmod in lcgm.Options)
                        {
                            if (lcgmod.Code == lcgm.OptionName)
                            {
                                lcgm.Option = lcgmod;
                                break;
                            }
                        }
                        // Groups always start unchecked after a refresh, whatever was ticked
                        // before.
                        lcgm.IsChecked = false;
                        vDeltaComparison.ComparisonGroups.Add(lcgm);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning(ex);
            }
        }
        /// <summary>
        /// Gets BIM imports (i.e. comparison files) that have not been compared to one another. 
        /// </summary>
        internal static ObservableCollection<BIMImportFileModel> GetPendingBimImports(int _typeId, string AssetName = "Not Set", string AssetNumber = "Not Set", int AssetId = -1)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);

            ObservableCollection<BIMImportFileModel> BimImports = new ObservableCollection<BIMImportFileModel>();
            // Each import row becomes one model. The asset fields come from the parameters, which
            // default to "Not Set" and -1, and ImportType is fixed to "Pending".
            foreach (DataRow row in BIMImportManager.GetBIMImportsByImportType(_typeId).Rows)
            {
                SharedBIMImport sharedBIMImport = new SharedBIMImport();

                sharedBIMImport.Id = Convert.ToInt32(row["BIMImport_Id"]);
                sharedBIMImport.ImportName = Convert.ToString(row["BIMImport_Name"])!;
                sharedBIMImport.ImportDate = Convert.ToString(row["BIMImport_ImportDate"])!;
                sharedBIMImport.AssetType = "House";
                sharedBIMImport.AssetName = AssetName; //from the document
                sharedBIMImport.AssetNumber = AssetNumber; //from the document
                sharedBIMImport.AssetId = AssetId; //from the document
                sharedBIMImport.SourceName = ZENRERO.Revit.Properties.Settings.Default.QtySrc;
                sharedBIMImport.ImportType = "Pending";
                

                var sharedBIMImportConfig = BIMImportConfigManager.GetBIMImportConfigByImportId(sharedBIMImport.Id);
                // Imports without a config row are logged and left out, which lets later code read
                // Configs[0] on every returned import.
                if (sharedBIMImportConfig.Rows.Count < 1)
                {
                    Logger.LogWarning($"No BIMImportConfig found for BIMImport Id={sharedBIMImport.Id}. Skipping.");
                    continue;
                }
                // Only the first config row is used, even when the query returns several.
                DataRow row1 = sharedBIMImportConfig.Rows[0];
                SharedBIMImportConfig config = new SharedBIMImportConfig();
                config.Name = Convert.ToString(row1["BIMImportConfig_Name"])!;
                config.Code = Convert.ToString(row1["BIMImportConfig_Code"])!;
                config.Description = Convert.ToString(row1["BIMImportConfig_Description"])!;
                config.Options = new List<SharedBIMImportOption>();
                sharedBIMImport.Configs = new List<SharedBIMImportConfig>();
                sharedBIMImport.Configs.Add(config);

                sharedBIMImport.Options = new List<SharedBIMImportOption>();
                foreach (DataRow row2 in BIMImportOptionManager.GetBIMImportOptionByImportId(sharedBIMImport.Id).Rows)
                {
                    SharedBIMImportOption option = new SharedBIMImportOption();
                    option.Abbreviation = Convert.ToString(row2["BIMImportOption_Abbreviation"])!;
                    option.Code = Convert.ToString(row2["BIMImportOption_Code"])!;
                    option.Description = Convert.ToString(row2["BIMImportOption_Description"])!;
                    option.Name = Convert.ToString(row2["BIMImportOption_Name"])!;
                    option.Condition = Convert.ToString(row2["BIMImportOption_Condition"])!;
                    sharedBIMImport.Options.Add(option);
                    // The same option object is added to both the import-level list and the
                    // config's list, so a change made through one list shows in the other.
                    sharedBIMImport.Configs[0].Options.Add(option);
                }

                // Products start empty and are loaded on demand by GetBIMImportFileProducts, which
                // keeps this listing query light.
                sharedBIMImport.Products = new List<SharedBIMImportProduct>();

                SharedBIMImportFile importFile = new SharedBIMImportFile();
                importFile.FileName = sharedBIMImport.ImportName;
                importFile.TypeName = sharedBIMImport.ImportType;
                importFile.ImportDate = sharedBIMImport.ImportDate;
                importFile.BIMImport = sharedBIMImport;

                BIMImportFileModel model = new BIMImportFileModel(importFile);
                BimImports.Add(model);
            }
            return BimImports;
        }
        private ObservableCollection<BIMImportFileModel> GetPendingImports(int _typeId)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);

            // Passes the view's asset name, code and id, so the models returned carry the current
            // document's asset data.
            return GetPendingBimImports(_typeId, vDeltaComparison.AssetName, vDeltaComparison.AssetCode, vDeltaComparison.AssetId);
        }
        public static bool GetOptionSetCodeIsChecked(Document doc)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            _ = collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Element element = collector.ToList()[0]!;
            // Defaults to true, so the option set code is included in export names when no naming
            // entity or matching entry is stored. If several entries match, the last one wins.
            bool OptSetCodeIsChecked = true;
            try
            {
                ExtensibleStorage.Entity dataEntity = element.GetEntity(Revit.MySchemas.FileNameGenerationTypesSchema());

                if (dataEntity.IsValid())
                {
                    IList<ExtensibleStorage.Entity> entitys = dataEntity.Get<IList<ExtensibleStorage.Entity>>("FileNamingTypes");

                    foreach (ExtensibleStorage.Entity entity in entitys)
                    {
                        string? optionName = entity.Get<string>(MySchemas.FileNamingTypeSchema().GetField("FileNamingType"));
                        if (optionName == "Option Set Code")
                        {
                            OptSetCodeIsChecked = entity.Get<bool>(MySchemas.FileNamingTypeSchema().GetField("IsChecked"));
                        }
                        else
                            continue;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning(ex);
            }
            return OptSetCodeIsChecked;
        }
        public static bool GetOptionSetNameIsChecked(Document doc)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            _ = collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Element element = collector.ToList()[0]!;

            // Defaults to false, unlike the code flag, so the option set name is left out of
            // export names unless storage says otherwise.
            bool OptSetNameIsChecked = false;
            try
            {
                ExtensibleStorage.Entity dataEntity = element.GetEntity(Revit.MySchemas.FileNameGenerationTypesSchema());

                if (dataEntity.IsValid())
                {
                    IList<ExtensibleStorage.Entity> entitys = dataEntity.Get<IList<ExtensibleStorage.Entity>>("FileNamingTypes");

                    foreach (ExtensibleStorage.Entity entity in entitys)
                    {
                        string? optionName = entity.Get<string>(MySchemas.FileNamingTypeSchema().GetField("FileNamingType"));
                        if (optionName == "Option Set Name")
                        {
                            OptSetNameIsChecked = entity.Get<bool>(MySchemas.FileNamingTypeSchema().GetField("IsChecked"));
                        }
                        else
                            continue;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning(ex);
            }
            return OptSetNameIsChecked;
        }
        public static void GetBIMImportFileProducts(BIMImportFileModel _bifm)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // Both lists are reset first, so repeated calls replace the products instead of
            // appending duplicates.
            _bifm.ImportFile.BIMImport.Products = new List<SharedBIMImportProduct>();
            _bifm.WrappedProducts.Clear();

            DataTable productTable = BIMImportProductManager.GetBIMImportProductsByImportId(_bifm.ImportFile.BIMImport.Id);

            List<int> productIds = productTable.AsEnumerable().Select(row => Convert.ToInt32(row["BIMImportProduct_Id"])).ToList();

            // Element ids for all products are fetched in one query and grouped by product id into
            // a dictionary, so the loop below does no further database calls.
            DataTable elementIdTable = BIMImportProductElementIdsManager.GetBIMImportElementIdsByProductIds(productIds);

            Dictionary<int, List<DataRow>> elementIdLookup =
                elementIdTable.AsEnumerable()
                .GroupBy(row => Convert.ToInt32(row["BIMImportProduct_Id"]))
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (DataRow row in productTable.Rows)
            {
                int productId = Convert.ToInt32(row["BIMImportProduct_Id"]);
                SharedBIMImportProduct product = new SharedBIMImportProduct();

                string temp = Convert.ToString(row["BIMImportProduct_Id"])!;

                product.Name = Convert.ToString(row["BIMImportProduct_Name"])!;
                product.Description = Convert.ToString(row["BIMImportProduct_Description"])!;
                product.Quantity = Convert.ToDecimal(row["BIMImportProduct_Quantity"]);
                product.Unit = Convert.ToString(row["BIMImportProduct_Unit"])!;
                product.Level = Convert.ToString(row["BIMImportProduct_Level"])!;
                product.Parameters = new List<SharedBIMImportParameter>();

                // A LEVEL parameter is added only when the level text is not blank.
                if (!string.IsNullOrWhiteSpace(product.Level))
                {
                    SharedBIMImportParameter sharedParameter = new SharedBIMImportParameter();
                    sharedParameter.Name = "LEVEL";
                    sharedParameter.Value = product.Level;
                    product.Parameters.Add(sharedParameter);
                }

                product.ElementIds = new List<SharedBIMImportProductElementIds>();
                // Products with no element id rows get an empty list rather than null, so later
                // loops over ElementIds are safe.
                if (elementIdLookup.TryGetValue(productId, out var elementRows))
                {
                    foreach (DataRow InnerRow in elementRows)
                    {
                        SharedBIMImportProductElementIds SharedBIEI = new SharedBIMImportProductElementIds();
                        SharedBIEI.Value = Convert.ToString(InnerRow["BIMImportProductElementIds_Value"])!;
                        product.ElementIds.Add(SharedBIEI);
                    }
                }

                _bifm.ImportFile.BIMImport.Products.Add(product);
                int bimImportId = _bifm.ImportFile.BIMImport.Id;
                BIMImportProductAdapter bipa = new BIMImportProductAdapter(product);
                // The adapter is tagged with the import id and this product's database id, parsed
                // from the same id column read above.
                bipa.SetBIMImportProductProperties(bimImportId, int.Parse(temp));
                _bifm.WrappedProducts.Add(bipa);
            }

        }
        private int InsertPendingBIMImport(BIMImportFileModel _bifm)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // Fixed type, asset and source values for every inserted comparison result. Only the
            // file name and the timestamp vary between inserts.
            int typeId = 1;
            int assetTypeId = 2;
            int sourceId = 0;
            int assetId = 0;
            int sourceTypeId = 2;
            string strSourceTypeId = sourceTypeId.ToString();

            // The import date is the current local date and time as short strings, so its format
            // follows the machine's culture.
            int bimImportId = BIMImportManager.InsertBIMImport(typeId, assetTypeId, sourceId, assetId, _bifm.ImportFile.FileName, System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString(), strSourceTypeId);
            int bimImportConfigId = 0;
            // Holds the id of the last inserted config. Every product below is linked to that id.
            foreach (SharedBIMImportConfig config in _bifm.ImportFile.BIMImport.Configs)
            {
                bimImportConfigId = BIMImportConfigManager.InsertBIMImportConfig(bimImportId, config.Name, config.Code, config.Description);
                // Config options are written only when the import-level Options contain one with
                // the same code. Processed models carry at most the group's matched option, so
                // normally only that single option is written.
                if (config.Options.Count > 0 && _bifm.ImportFile.BIMImport.Options.Any())
                {
                    foreach (SharedBIMImportOption configOption in config.Options)
                    {
                        var option = from opt
                                     in _bifm.ImportFile.BIMImport.Options
                                     where opt.Code == configOption.Code
                                     select opt;

                        if (!option.Any())
                            continue;

                        BIMImportOptionManager.InsertBIMImportOption(bimImportId, configOption.Name, configOption.Abbreviation, configOption.Code, configOption.Condition, bimImportConfigId, "0", "");
                    }
                }
            }
            foreach (SharedBIMImportProduct product in _bifm.ImportFile.BIMImport.Products)
            {
                // Each product is inserted with its element ids, so selection and isolation work
                // on the stored comparison result.
                int productId = BIMImportProductManager.InsertBIMImportProduct(bimImportId, product.Name, product.Description, product.Level, product.SKU, product.Unit, product.Quantity, product.Use, product.Phase, product.Style, bimImportConfigId, 0, product.Manufacturer);

                if (product.ElementIds.Count > 0)
                {
                    foreach (SharedBIMImportProductElementIds sbiei in product.ElementIds)
                    {
                        BIMImportProductElementIdsManager.InsertBIMImportElementIds(productId, sbiei.Value);
                    }
                }
            }
            // Returns the new import id, which the caller stores on the model.
            return bimImportId;
        }
        private static void CreateProcessedBIMImportFileModel(LocalComparisonGroupModel cg, BIMImportFileModel deltaBIFM)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            deltaBIFM.IsChecked = cg.PendingImport.IsChecked;
            // Names the result after the pending import's first config, for example "Kitchen -
            // Processed -" followed by the current date and time.
            deltaBIFM.ImportFile.FileName = cg.PendingImport.ImportFile.BIMImport.Configs[0].Name + " - Processed -" + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
            deltaBIFM.ImportFile.SourceName = cg.PendingImport.ImportFile.SourceName;
            deltaBIFM.ImportFile.ImportDate = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
            deltaBIFM.ImportFile.TypeName = "Processed Data";
            deltaBIFM.ImportFile.BIMImport = new SharedBIMImport();
            deltaBIFM.ImportFile.BIMImport.ImportName = cg.PendingImport.ImportFile.BIMImport.ImportName;
            deltaBIFM.ImportFile.BIMImport.ImportDate = deltaBIFM.ImportFile.ImportDate;
            deltaBIFM.ImportFile.BIMImport.AssetType = cg.PendingImport.ImportFile.BIMImport.AssetType;
            deltaBIFM.ImportFile.BIMImport.ImportSourceType = cg.PendingImport.ImportFile.BIMImport.ImportSourceType;
            deltaBIFM.ImportFile.BIMImport.ImportType = cg.PendingImport.ImportFile.BIMImport.ImportType;
            deltaBIFM.ImportFile.BIMImport.SourceName = cg.PendingImport.ImportFile.BIMImport.SourceName;
            deltaBIFM.ImportFile.BIMImport.AssetId = cg.PendingImport.ImportFile.BIMImport.AssetId;
            deltaBIFM.ImportFile.BIMImport.AssetNumber = cg.PendingImport.ImportFile.BIMImport.AssetNumber;
            deltaBIFM.ImportFile.BIMImport.AssetName = cg.PendingImport.ImportFile.BIMImport.AssetName;
            // The Configs list is the pending import's own list object, not a copy, so the result
            // and the pending import share configs.
            deltaBIFM.ImportFile.BIMImport.Configs = cg.PendingImport.ImportFile.BIMImport.Configs;
            deltaBIFM.ImportFile.BIMImport.Options = new List<SharedBIMImportOption>();
            foreach (SharedBIMImportOption option in cg.PendingImport.ImportFile.BIMImport.Options)
            {
                // The group's option object is taken from the pending import and its Condition
                // overwritten with the group's condition. Since it is the same object, the pending
                // import sees the new condition too.
                if (option.Code == cg.Option.Code)
                {
                    option.Condition = cg.Condition;
                    deltaBIFM.ImportFile.BIMImport.Options.Add(option);
                    break;
                }
            }
        }
        /// <summary>
        /// Compares the products of the current option set with the products of the compared option set.
        /// If no compared option set exists, compares the products of the current option set with a pending option set (the assumed parent option set).
        /// </summary>
        private List<SharedBIMImportProduct> CompareProducts(List<SharedBIMImportProduct> _optProducts, LocalComparisonGroupModel _compGroup, ObservableCollection<LocalComparisonGroupModel> _checkedCompGroups, bool _useDelta)
        {
            List<SharedBIMImportProduct> products = new List<SharedBIMImportProduct>();
            List<SharedBIMImportProduct> tempParentProducts = new List<SharedBIMImportProduct>();               
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // The parent is a needed group one level lower whose Id equals this group's
            // CompareToId. Without exactly one match, the parent list stays empty and every
            // product of the option counts as extra.
            var sharedProducts = from clcgm
                                   in _checkedCompGroups
                                 where clcgm.LevelNum + 1 == _compGroup.LevelNum &&
                                 clcgm.Id == _compGroup.CompareToId
                                 select clcgm;
            if (sharedProducts.Count() == 1)
            {
                if (_useDelta)
                {
                    tempParentProducts = sharedProducts.ToList()[0].DeltaImport.ImportFile.BIMImport.Products;
                }
                else
                {
                    tempParentProducts = sharedProducts.ToList()[0].PendingImport.ImportFile.BIMImport.Products;
                }
            }

            // Products match when Name, Unit, Level and Description are all equal. These lists
            // split the data into products found in both, products found only in the option, and
            // parent products missing from the option.
            List<SharedBIMImportProduct> sharedParentProductsByName = _optProducts.Where(p => tempParentProducts.Any(pp => pp.Name == p.Name && pp.Unit == p.Unit && pp.Level == p.Level 
            && pp.Description == p.Description
            )).ToList();

            List<SharedBIMImportProduct> optionalProducts = _optProducts.Where(p => !tempParentProducts.Any(pp => pp.Name == p.Name && pp.Unit == p.Unit && pp.Level == p.Level 
            && pp.Description == p.Description
            )).ToList();

            List<SharedBIMImportProduct> missingParentProducts = tempParentProducts.Where(p => !_optProducts.Any(pp => pp.Name == p.Name && pp.Unit == p.Unit && pp.Level == p.Level 
            && pp.Description == p.Description
            )).ToList();

            List<SharedBIMImportProduct> calculatedParentProducts = new List<SharedBIMImportProduct>();

            // For each shared product, the option quantities are summed and the matching parent
            // quantities subtracted. For example, option rows A 3 and A 2 against a parent row A 4
            // give one row A with quantity 1.
            foreach (SharedBIMImportProduct p in sharedParentProductsByName)
            {
                var priorCalculations = from spp in calculatedParentProducts
                                        where spp.Name == p.Name &&
                                               spp.Unit == p.Unit &&
                                               spp.Level == p.Level &&
                                               spp.Description == p.Description
                                        select spp;


                // A product is recorded only when it has duplicates, which is enough to stop the
                // same key from being summed twice. A product that appears once can never come up
                // again.
                if (priorCalculations.Count() >= 1)
                    continue;

                var sameOptionProducts = from pp in _optProducts
                                        where pp.Name == p.Name &&
                                              pp.Unit == p.Unit &&
                                              pp.Level == p.Level &&
                                              pp.Description == p.Description
                                        select pp;

                var sameParentProducts = from pp in tempParentProducts
                                         where pp.Name == p.Name &&
                                               pp.Unit == p.Unit &&
                                               pp.Level == p.Level &&
                                               pp.Description == p.Description
                                         select pp;

                SharedBIMImportProduct calcOptionProduct = new SharedBIMImportProduct();
                if (sameOptionProducts.Count() > 1)
                {
                    calcOptionProduct.Quantity = 0;
                    foreach (SharedBIMImportProduct sp in sameOptionProducts)
                    {
                        calcOptionProduct.Quantity += sp.Quantity;
                    }
                    calculatedParentProducts.Add(p);
                }
                else
                {
                    calcOptionProduct.Quantity = p.Quantity;
                }

                // The result row takes its name, unit, level and parameters from the option
                // product, but its element ids from the matching parent products.
                SharedBIMImportProduct calcParentProduct = new SharedBIMImportProduct();
                calcParentProduct.Name = p.Name;
                calcParentProduct.Description = p.Description;
                if (sameParentProducts.Count() >= 1)
                {
                    decimal calculatedQuantity = 0;
                    foreach (SharedBIMImportProduct sbip in sameParentProducts)
                    {
                        calculatedQuantity += sbip.Quantity;
                    }
                    calcParentProduct.Quantity = calcOptionProduct.Quantity - calculatedQuantity;
                }
                else
                {
                    calcParentProduct.Quantity = calcOptionProduct.Quantity;
                }
                calcParentProduct.Unit = p.Unit;
                calcParentProduct.Level = p.Level;
                calcParentProduct.Parameters = new List<SharedBIMImportParameter>();
                foreach (SharedBIMImportParameter sisbip in p.Parameters)
                {
                    calcParentProduct.Parameters.Add(sisbip);
                }
                calcParentProduct.ElementIds = new List<SharedBIMImportProductElementIds>();
                foreach (SharedBIMImportProduct parentProduct in sameParentProducts)
                {
                    foreach (SharedBIMImportProductElementIds siEIds in parentProduct.ElementIds)
                    {
                        calcParentProduct.ElementIds.Add(siEIds);
                    }
                }
                // Products whose quantity is unchanged from the parent are left out, so the result
                // holds only differences.
                if (calcParentProduct.Quantity != 0)
                {
                    products.Add(calcParentProduct);
                }
            }
            if (optionalProducts.Count > 0)
            {
                // Products found only in the option are summed by key and kept with positive
                // quantities.
                List<SharedBIMImportProduct> sumOptionalProducts = SumLikeProducts(optionalProducts, false);
                foreach (SharedBIMImportProduct sop in sumOptionalProducts)
                {
                    products.Add(sop);
                }
            }
            if (missingParentProducts.Count > 0)
            {
                // Parent products missing from the option are summed and negated. For example, a
                // parent row B 2 with no B in the option gives B -2.
                List<SharedBIMImportProduct> sumMissingParentProducts = SumLikeProducts(missingParentProducts, true);
                foreach (SharedBIMImportProduct smpp in sumMissingParentProducts)
                {
                    products.Add(smpp);
                }
            }
            if (_compGroup.LevelNum > 2)
            {
                CompareProducts(products, sharedProducts.ToList()[0], _checkedCompGroups, true);
            }
            return products;
        }
        private void DeleteComparisonResults()
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            ObservableCollection<int> dlBIMImportIds = new ObservableCollection<int>();
            // Counts imports whose delete affected no rows. Such imports stay in the database and
            // are reported in one message.
            int error = 0;
            List<BIMImportFileModel> selectedFiles = vDeltaComparison.GetSelectedBIMImportFiles();
            foreach (BIMImportFileModel model in selectedFiles)
            {
                int rowsAffected = BIMImportManager.DeleteBIMImport(model.ImportFile.BIMImport.Id);
                if (rowsAffected == 0)
                {
                    error++;
                }
                else
                {
                    dlBIMImportIds.Add(model.ImportFile.BIMImport.Id);
                }
            }
            if (error > 0)
            {
                string message = $"Unable to delete ({error}) checked comparison files.";
                System.Windows.MessageBox.Show(message, "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // The list is reloaded with type id 0 even when some deletes failed, so the view
            // reflects what the database now holds.
            RefreshBIMImportFiles(0);
        }
        private void MarkNeededComparisonGroups()
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // Walks from the last group to the first. A checked or needed group marks the group
            // named by its CompareToId as needed, while "0" means it has no parent. With [A, B→A,
            // C→B] and C checked, C marks B, then B marks A, all in one pass. A parent listed
            // after its child is marked, but does not pass the mark further. This method never
            // clears IsNeeded.
            for (int i = vDeltaComparison.ComparisonGroups.Count - 1; i >= 0; i--)
            {
                if (vDeltaComparison.ComparisonGroups[i].IsChecked || vDeltaComparison.ComparisonGroups[i].IsNeeded == true)
                {
                    vDeltaComparison.ComparisonGroups[i].IsNeeded = true;
                    if (vDeltaComparison.ComparisonGroups[i].CompareToId != "0")
                    {
                        foreach (LocalComparisonGroupModel lcgm in vDeltaComparison.ComparisonGroups)
                        {
                            if (lcgm.Id == vDeltaComparison.ComparisonGroups[i].CompareToId)
                            {
                                lcgm.IsNeeded = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
        private List<SharedBIMImportProduct> SumLikeProducts(List<SharedBIMImportProduct> products, bool isMissingParentProducts = false)
        {
            List<SharedBIMImportProduct> calculatedProducts = new List<SharedBIMImportProduct>();
            List<SharedBIMImportProduct> seenProducts = new List<SharedBIMImportProduct>();
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // Groups products by Name, Unit, Level and Description, summing quantities and
            // gathering all element ids. For example, A 2, A 3 and B 0 give A 5, and B is dropped
            // because its total is 0.
            foreach (SharedBIMImportProduct p in products)
            {
                var priorComparisons = from pp in seenProducts
                                       where pp.Name == p.Name &&
                                            pp.Unit == p.Unit &&
                                            pp.Level == p.Level &&
                                            pp.Description == p.Description
                                       select pp;

                if (priorComparisons.Count() >= 1)
                    continue;

                var sameProducts = from pp in products
                                   where pp.Name == p.Name &&
                                         pp.Unit == p.Unit &&
                                         pp.Level == p.Level &&
                                         pp.Description == p.Description
                                   select pp;
                SharedBIMImportProduct sbip = new SharedBIMImportProduct();
                sbip.ElementIds = new List<SharedBIMImportProductElementIds>();
                if (sameProducts.Count() > 1)
                {
                    sbip.Quantity = 0;
                    foreach (SharedBIMImportProduct sp in sameProducts)
                    {
                        sbip.Quantity += sp.Quantity;
                        foreach (SharedBIMImportProductElementIds sbiei in sp.ElementIds)
                        {
                            sbip.ElementIds.Add(sbiei);
                        }
                    }
                    // Only keys with duplicates are recorded as seen, which is enough because a
                    // key that appears once is never met again.
                    seenProducts.Add(p);
                }
                else
                {
                    sbip.Quantity = p.Quantity;
                    foreach (SharedBIMImportProductElementIds sbiei in p.ElementIds)
                    {
                        sbip.ElementIds.Add(sbiei);
                    }
                }
                sbip.Name = p.Name;
                sbip.Description = p.Description;
                sbip.Unit = p.Unit;
                sbip.Level = p.Level;
                sbip.Parameters = new List<SharedBIMImportParameter>();
                foreach (SharedBIMImportParameter sisbip in p.Parameters)
                {
                    sbip.Parameters.Add(sisbip);
                }
                if (isMissingParentProducts)
                {
                    // Negation marks parent products that are absent from the option as removals
                    // in the comparison result.
                    sbip.Quantity = sbip.Quantity * -1;
                }
                if (sbip.Quantity != 0)
                {
                    calculatedProducts.Add(sbip);
                }
            }
            return calculatedProducts;
        }
        internal void SaveKeyMeasureStatusesAndNotes(List<IBIMImportReview> productsOfSelBIMImportFile)
        {
            Logger.LogDebug(MethodBase.GetCurrentMethod()!.DeclaringType!.Name + "." + MethodBase.GetCurrentMethod()!.Name);
            // A null or empty list does nothing.
            if ((productsOfSelBIMImportFile == null) || (productsOfSelBIMImportFile.Any() == false))
                return;

            foreach (IBIMImportReview product in productsOfSelBIMImportFile)
            {
                // if the product has no Status row yet then insert one else update the existing Status row
                int importId = int.Parse(product.BIMImport_Id);
                // Both ids are parsed with int.Parse, so a non-numeric id throws to the caller.
                // Products saved before that point stay saved.
                int productId = int.Parse(product.BIMImportProduct_Id);
                ReviewStatus status = product.Status;
                string? notes = product.Notes;

                // Looks up the review row for this import and product pair, updating it when it
                // exists and inserting a new one otherwise.
                DataRow? existing = BIMImportReviewManager.GetByImportIdAndProductId(importId, productId);
                if (existing == null)
                    BIMImportReviewManager.Insert(productId, importId, status, notes);
                else
                {
                    string? id = Convert.ToString(existing["BIMImportReview_Id"]);
                    BIMImportReviewManager.Update(int.Parse(id!), productId, importId, status, notes);
                }
            }

        }
    }
}
