/*
 * Runs export-panel requests inside Revit's API context. The Export view sets request and raises
 * the external event, and Execute dispatches on it. RefreshAll fills the view's category and
 * condition-group lists from the open model and the local database. The preview request collects
 * quantities into an ElementCollector, binds them to the view's report viewer and stores that
 * collector in the view. The XML and Pipeline requests reuse the stored collector, so a preview
 * must run before them. Linking an asset writes Pipeline identifiers into an extensible-storage
 * entity on the project information element, and every request ends by releasing the view's wait
 * flag.
 */
using System;
using System.IO.Compression;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using Microsoft.Reporting.WinForms;

using ZENRERO.Revit.Views;
using ZENRERO.Revit.DataAccess.Tools;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.ScanningEngine;
using ZENRERO.Revit.Properties;
using ZENRERO.Revit.API.Models;
using ZENRERO.Revit.PipelineAPI;
using System.Linq;

namespace ZENRERO.Revit.External_Event_Handlers
{
    /// <summary>
    /// Revit calls Execute once the external event is raised and the API is available; vExport must
    /// be set before then, since Execute and every helper read it with no null check.
    /// </summary>
    public class ExportHandler : IExternalEventHandler
    {
        /// <summary>
        /// The export view shared with the UI: it supplies the user's choices (checked categories
        /// and condition groups, report flags, asset identity) and receives lists, report data and
        /// the collector.
        /// </summary>
        public Export vExport;
        /// <summary>
        /// Chooses the action for the next Execute; it is read once per call.
        /// </summary>
        public ExportRequest request;

        public void Execute(UIApplication app)
        {
            Logger.LogInfo("ExportHandler." + request.ToString());

            // One catch covers every request, so any failure shows a general error dialog and is
            // logged as critical instead of escaping into Revit.
            try
            {           

                UIDocument uidoc = app.ActiveUIDocument;
                Document doc = uidoc.Document;

                if (request == ExportRequest.RefreshAll)
                {
                    RefreshAll(doc);
                }
                else if (request == ExportRequest.PreviewQtyReport)
                {
                    // Preview: UpdateHanding runs on the model before collection, then quantities
                    // are collected and shown in the report viewer.
                    Utils.UpdateHanding(doc);
                    DoExport(doc);
                }
                else if (request == ExportRequest.GenerateQtyReport)
                {
                    // The folder is asked for first; cancelling the dialog skips everything below,
                    // including the handing update.
                    FolderSelectDialog fsd = new FolderSelectDialog();
                    fsd.Title = "Select Folder";
                    fsd.InitialDirectory = Properties.Settings.Default.DefaultExportPath;

                    if (fsd.ShowDialog(IntPtr.Zero))
                    {
                        // The chosen folder becomes the next default and is persisted right away.
                        Properties.Settings.Default.DefaultExportPath = fsd.FileName;
                        Properties.Settings.Default.Save();

                        Utils.UpdateHanding(doc);
                        // Writes XML from the collector built by the last preview; fileName is
                        // whatever the last writer that ran reported.
                        DoExport(fsd, out string path, out string fileName, doc);
     
                        // Folder and file name are joined with a backslash, e.g. folder Out and
                        // file Bom.xml give Out\Bom.xml.
                        var fullPath = path + @"\" + fileName;
                        string msg = string.Format("The XML file has been saved to {0}.\nDo you want to open it?", fullPath);
                        string title = "BOM Generated";
                        TaskDialogResult result = TaskDialog.Show(title, msg, TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No, TaskDialogResult.Yes);
                        if (result == TaskDialogResult.Yes)
                        {
                            // Failure to open the saved file has its own catch, so the export
                            // still counts as done and only a short notice is shown.
                            try
                            {
                                BackwardCompatibleFactory.ProcessStart(fullPath);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("GenerateQtyReport", ex);
                                TaskDialog.Show("Error", "Sorry the file could not be opened automatically.");
                            }     
                        }
                    }
                }
                else if (request == ExportRequest.SendQtyReportToPipeline)
                {
                    Utils.UpdateHanding(doc);
                    // Sends the collector from the last preview to Pipeline without collecting
                    // again.
                    DoExport(doc, 1);
                }
                else if (request == ExportRequest.LinkPipelineAsset)
                {
                    // Authentication must return exactly "successful"; any other reply stops
                    // linking before the form opens.
                    if (PipelineAPI.Pipeline.AuthenticatePipeline() != "successful")
                    {
                        MessageBox.Show("Unable to reach Pipeline site. Please check Pipeline api site path.", "Attention");
                    }
                    else
                    {
                        var selPipelineAssetForm = new LinkPipelineAsset(doc, false);
                        // ShowDialog returns a nullable bool, so only an explicit true proceeds;
                        // cancelling or closing leaves the project untouched.
                        if (selPipelineAssetForm.ShowDialog() == true)
                        {
                            // Save asset data to pipeline revit schema
                            string pipelineAssetType = "";
                            int pipelineAssetId = 0;
                            string pipelineAssetCode = "";
                            string pipelineAssetName = "";

                            // Any asset type other than "House" is treated as a Job, taking id,
                            // number and house name from the selected job.
                            if (selPipelineAssetForm.PipelineAssetType == "House")
                            {
                                pipelineAssetType = "House";
                                pipelineAssetId = selPipelineAssetForm.SelPipelineHouse.HouseId;
                                pipelineAssetCode = selPipelineAssetForm.SelPipelineHouse.PipelineHouse.PlanNo;
                                pipelineAssetName = selPipelineAssetForm.SelPipelineHouse.Name;
                            }
                            else
                            {
                                pipelineAssetType = "Job";
                                pipelineAssetId = selPipelineAssetForm.SelPipelineJob.Id;
                                pipelineAssetCode = selPipelineAssetForm.SelPipelineJob.Number;
                                pipelineAssetName = selPipelineAssetForm.SelPipelineJob.House.Name;
                            }

                            // The field names set below must match those defined by
                            // PipelineAssetSchema.
                            var entity = new Entity(MySchemas.PipelineAssetSchema());

                            entity.Set("PipelineAssetType", pipelineAssetType);
                            entity.Set("PipelineAssetID", pipelineAssetId);
                            entity.Set("PipelineAssetCode", pipelineAssetCode);
                            entity.Set("PipelineAssetName", pipelineAssetName);

                            FilteredElementCollector collector = new FilteredElementCollector(doc);
                            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
                            // The first project-information element carries the entity; SetEntity
                            // overwrites any earlier entity of the same schema on it, so relinking
                            // replaces the old asset.
                            Element el = collector.ToList()[0];

                            try
                            {
                                // Writing storage modifies the document and needs an open
                                // transaction; the project is not saved here, hence the reminder
                                // to the user.
                                using (Transaction trans = new Transaction(doc, "Link Pipeline Asset"))
                                {
                                    trans.Start();

                                    el.SetEntity(entity);

                                    trans.Commit();

                                    MessageBox.Show("Pipeline asset linked to project. Please save the project.", "Attention");
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Unable to link Pipeline asset to project.", "Attention");
                                Logger.LogError("LinkPipelineAsset", ex);
                            }

                            // Runs whether or not linking succeeded, so the view re-reads asset
                            // and report info from the model.
                            vExport.InvokeGetPipelineAssetInfo.Invoke();
                            vExport.InvokeGetReportByInfo.Invoke();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.messageLogProvider.ShowErrorDialogForGeneralError();
                Logger.LogCritical("Error in ExportHandler.Execute", ex);
            }

            // Reached after success or a caught error, clearing the view's wait flag and letting
            // it re-evaluate its commands.
            vExport.WaitingForRevit = false;
            vExport.EvalCommands();
        }
        
        public string GetName()
        {
            return null;
        }

        /// <summary>
        /// Rebuilds the view's Categories and ConditionGroups. Categories keeps only database
        /// components whose name matches, ignoring case, a category used by some non-type element
        /// in the model.
        /// </summary>
        private void RefreshAll(Document doc)
        {
            #region Collect Categories

            // Only instances are scanned; element types are excluded, so types alone do not make a
            // category appear.
            FilteredElementCollector collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            #region Collecting Categories
            // Keyed and compared ignoring case, so "Walls" and "walls" count once; each key equals
            // its value.
            Dictionary<string, string> dictCat = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Element e in collector)
            {          
                if (e.Category != null)
                {
                    string cat = e.Category.Name;
                    if (!dictCat.TryGetValue(cat, out string val))
                    {
                        val = cat;
                        dictCat.Add(val, val);
                    }

                    if (e.GetTypeId() != ElementId.InvalidElementId)
                    {
                        Element type = doc.GetElement(e.GetTypeId());
                        if (type != null)
                        {
                            cat = e.Category.Name;
                            if (!dictCat.TryGetValue(cat, out val))
                            {
                                val = cat;
                                dictCat.Add(val, val);
                            }
                        }
                    }
                    else
                    {                          
                        // Untyped elements are matched on their runtime class name; these five
                        // kinds of model curve also register the name "Model Lines", so a
                        // component of that name can match.
                        switch (e.GetType().Name)
                        {
                            case "ModelLine":
                            case "ModelArc":
                            case "ModelEllipse":
                            case "ModelHermiteSpline":
                            case "ModelNurbSpline":
                                cat = "Model Lines";
                                if (!dictCat.TryGetValue(cat, out val))
                                {
                                    val = cat;
                                    dictCat.Add(val, val);
                                }
                                break;
                        }
                    }
                }
            }
            #endregion
            // An empty database setting skips both lists, leaving the view's previous Categories
            // and ConditionGroups in place.
            string connectionString = Properties.Settings.Default.SQLiteDbDirectory;

            if (connectionString != "")
            {
                    // With no component rows Categories is also left unchanged.
                    DataTable dbCategories = ComponentsManager.GetComponents();
                    if (dbCategories.Rows.Count > 0)
                {
                    List<Component> componentsFound = new List<Component>();
                    List<Component> componentsNotFound = new List<Component>();
                    foreach (DataRow catDr in dbCategories.Rows)
                    {
                        Component tmpC = new Component(catDr);

                        bool inDictCat = false;

                        // A database name of "roof" in any case is renamed to Revit's "Roofs"
                        // before comparing.
                        if (tmpC.Name.ToLower() == "roof") tmpC.Name = "Roofs";
                        foreach (KeyValuePair<string, string> kvp in dictCat)
                        {
                            string nameInDict = kvp.Value;
                            // Lower-casing both sides makes this match case-insensitive, like the
                            // dictionary itself.
                            if (nameInDict.ToLower() == tmpC.Name.ToLower())
                            {
                                inDictCat = true;
                                break;
                            }
                        }
                        if (inDictCat)
                            componentsFound.Add(tmpC);
                        else
                            componentsNotFound.Add(tmpC);
                    }
                    // The view receives new Component instances made by the copy constructor,
                    // ordered by Name.
                    List<Component> clone = new List<Component>();
                    foreach (Component c in componentsFound)
                    {
                        clone.Add(new Component(c));
                    }

                    var sorted = clone.OrderBy(cmp => cmp.Name);
                    vExport.Categories = new ObservableCollection<Component>(sorted);
                }

                // A condition group is listed only if at least one active condition refers to it;
                // with no active conditions the old list stays.
                DataTable dbConditions = ConditionsManager.GetActiveConditions();

                if (dbConditions.Rows.Count > 0)
                {
                    List<ConditionGroup> conditionGroups = new List<ConditionGroup>();
                    List<ConditionGroup> allConditionGroups = new List<ConditionGroup>();

                    DataTable dtCGs = ConditionGroupsManager.GetAll();
                    foreach (DataRow cgDr in dtCGs.Rows)
                    {
                        ConditionGroup cg = new ConditionGroup(cgDr);
                        allConditionGroups.Add(cg);
                    }
                    // A synthetic "Unassigned" group made by the default constructor joins the
                    // candidates and is listed only if some condition carries a group with its Id.
                    ConditionGroup unassignedConditionGroup = new ConditionGroup();
                    unassignedConditionGroup.AlternateName = "Unassigned";
                    allConditionGroups.Add(unassignedConditionGroup);

                    foreach (DataRow condDr in dbConditions.Rows)
                    {
                        Condition cond = new Condition(condDr);
                        ConditionGroup foundCondGroup = new ConditionGroup();
                        bool found = false;
                        // Example: a condition in groups 2 and 5, candidates 1, 2, 5 and
                        // Unassigned: 1 misses, 2 and 5 match and are added; on the Unassigned
                        // pass found is still true from 5, already listed, so nothing more is
                        // added.
                        foreach (ConditionGroup tempcg in allConditionGroups)
                        {
                            var cgs = cond.ConditionGroups.Where(tmpCG => tempcg.Id == tmpCG.Id);

                            if (cgs.Count() > 0)
                            {
                                found = true;
                                foundCondGroup = tempcg;
                            }

                            // Duplicates are kept out by Id, so a group shared by several
                            // conditions appears once.
                            var exists = conditionGroups.Where(tmpCG => tmpCG.Id == foundCondGroup.Id);

                            if (found && exists.Count() == 0)
                                conditionGroups.Add(foundCondGroup);
                        }
                    }

                    // Ordered by Name, not AlternateName.
                    var preSorted = conditionGroups.OrderBy(cg => cg.Name);
                    vExport.ConditionGroups = new ObservableCollection<ConditionGroup>(preSorted);
                }
            }

            #endregion
        }

        /// <summary>
        /// Preview export: fills a new ElementCollector from the chosen scope, binds its Products
        /// to the report viewer and stores it in vExport.ElemCollector for the XML and Pipeline
        /// requests.
        /// </summary>
        private void DoExport(Document doc)
        {
            UIDocument uidoc = new UIDocument(doc);

            ElementCollector elemCollector = new ElementCollector();
            elemCollector.CollectConditionedData = true;

            #region (RDO or LS for both House Lvl and Job Lvl) AND Base RDO
            // Equivalent to any of job RDO, job LS or base RDO checked; then the collector's Job
            // flag is set before collecting.
            if (!(vExport.IsJobRDOChecked == false && vExport.IsJobLSChecked == false) || vExport.IsBaseRDOChecked)
            {
                elemCollector.Job = true;
            }
            #endregion

            // The three scopes are exclusive: category wins over selection, which wins over view;
            // if none is set, nothing is collected before SumProducts.
            if (vExport.ExportByCategory)
            {
                #region Export By Category

                // Linked models are collected before the host, and only for links whose type
                // reports Loaded.
                if (vExport.ExportLinkedModels)
                {
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    IList<Element> list = collector.OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkInstance)).ToElements();
                    FilteredElementCollector linkedDocsCollector = new FilteredElementCollector(doc);
                    List<Document> linkedDocs = new List<Document>();
                    foreach (Element element in list)
                    {
                        RevitLinkInstance rli = element as RevitLinkInstance;

                        RevitLinkType type = doc.GetElement(rli.GetTypeId()) as RevitLinkType;
                        if (type.GetLinkedFileStatus() == LinkedFileStatus.Loaded)
                            linkedDocs.Add(rli.GetLinkDocument());
                    }
                    List<Component> activeComponents = new List<Component>();
                    // Every row of the Components table is used for linked documents, whether
                    // checked in the view or not, and without condition-group filtering.
                    foreach (DataRow dr in EasyData.FillTable("SELECT * FROM Components").Rows)
                        activeComponents.Add(new Component(dr));
                    foreach (Document linkedDoc in linkedDocs)
                    {
                        foreach (Component localComponent in activeComponents)
                        {
                            // Collection happens only when the OptionsSupport setting is exactly
                            // "Revit"; the same holds for the host loop below.
                            if (Properties.Settings.Default.OptionsSupport == "Revit")
                                elemCollector.CollectTheConditionedData(localComponent, linkedDoc);
                        }
                    }
                }

                foreach (Component c in vExport.Categories)
                {
                    // Only checked condition groups are passed, and only checked categories are
                    // collected.
                    IEnumerable<ConditionGroup> ConditionGroups = vExport.ConditionGroups.Where(cg => cg.IsChecked);
                    if (Properties.Settings.Default.OptionsSupport == "Revit" && c.IsChecked)
                        elemCollector.CollectTheConditionedData(c, doc, ConditionGroups.ToList());
                }
                #endregion
            }
            else if (vExport.ExportBySelectedObjects)
            {
                #region Export By Selected Objects

                // The current Revit selection is converted to a list and collected as it is.
                IEnumerable<Element> selElemList = Utils.Conversion.SelElementsSetToIList(uidoc).Select(item => item);
                elemCollector.CollectTheConditionedData(selElemList.ToArray(), doc);
                #endregion
            }
            else if (vExport.ExportByView)
            {
                #region Export By View

                // The collector is limited to the active view, and elements without a category are
                // dropped.
                FilteredElementCollector collector = new FilteredElementCollector(doc, doc.ActiveView.Id);
                IEnumerable<Element> elemList = collector.Where(item => item.Category != null);
                MessageBox.Show(elemList.Count().ToString());
                elemCollector.CollectTheConditionedData(elemList.ToArray(), doc);
                MessageBox.Show("Test text");

                #endregion
            }

            // Products are built after all collection; each report block below reads
            // elemCollector.Products.
            elemCollector.SumProducts(ref doc);
            // Each checked flag rebinds the same binding source and viewer: sources are cleared,
            // one DataSet1 source is added and the embedded report set, so with several flags the
            // last block wins, e.g. house RDO plus base LS ends on LotSpecific.
            if (vExport.IsHouseRDOChecked)
            {
                ((System.ComponentModel.ISupportInitialize)vExport.bs).BeginInit();
                vExport.bs.DataSource = elemCollector.Products;
                ((System.ComponentModel.ISupportInitialize)vExport.bs).EndInit();
                // The name must match the dataset name in the .rdlc definition for the report to
                // find its data.
                ReportDataSource reportDataSource = new ReportDataSource
                {
                    Name = "DataSet1",
                    Value = vExport.bs
                };
                vExport.rv.LocalReport.DataSources.Clear();
                vExport.rv.LocalReport.DataSources.Add(reportDataSource);
                // House RDO uses the Master report; the job and base flags below all use
                // LotSpecific.
                vExport.rv.LocalReport.ReportEmbeddedResource = "ZENRERO.Revit.Reports.Master.rdlc";
                vExport.rv.RefreshReport();
            }
            #region (RDO or LS for both House Lvl and Job Lvl) AND Base RDO
            if (vExport.IsJobRDOChecked || vExport.IsJobLSChecked)
            {
                ((System.ComponentModel.ISupportInitialize)vExport.bs).BeginInit();
                vExport.bs.DataSource = elemCollector.Products;
                ((System.ComponentModel.ISupportInitialize)vExport.bs).EndInit();
                ReportDataSource reportDataSource = new ReportDataSource
                {
                    Name = "DataSet1",
                    Value = vExport.bs
                };
                vExport.rv.LocalReport.DataSources.Clear();
                vExport.rv.LocalReport.DataSources.Add(reportDataSource);
                vExport.rv.LocalReport.ReportEmbeddedResource = "ZENRERO.Revit.Reports.LotSpecific.rdlc";
                vExport.rv.RefreshReport();
            }
            if (vExport.IsBaseRDOChecked)
            {
                ((System.ComponentModel.ISupportInitialize)vExport.bs).BeginInit();
                vExport.bs.DataSource = elemCollector.Products;
                ((System.ComponentModel.ISupportInitialize)vExport.bs).EndInit();
                ReportDataSource reportDataSource = new ReportDataSource
                {
                    Name = "DataSet1",
                    Value = vExport.bs
                };
                vExport.rv.LocalReport.DataSources.Clear();
                vExport.rv.LocalReport.DataSources.Add(reportDataSource);
                vExport.rv.LocalReport.ReportEmbeddedResource = "ZENRERO.Revit.Reports.LotSpecific.rdlc";
                vExport.rv.RefreshReport();
            }
            if (vExport.IsBaseLSChecked)
            {
                ((System.ComponentModel.ISupportInitialize)vExport.bs).BeginInit();
                vExport.bs.DataSource = elemCollector.Products;
                ((System.ComponentModel.ISupportInitialize)vExport.bs).EndInit();
                ReportDataSource reportDataSource = new ReportDataSource
                {
                    Name = "DataSet1",
                    Value = vExport.bs
                };
                vExport.rv.LocalReport.DataSources.Clear();
                vExport.rv.LocalReport.DataSources.Add(reportDataSource);
                vExport.rv.LocalReport.ReportEmbeddedResource = "ZENRERO.Revit.Reports.LotSpecific.rdlc";
                vExport.rv.RefreshReport();
            }
            #endregion

            // Kept for the GenerateQtyReport and SendQtyReportToPipeline requests, which do not
            // collect again.
            vExport.ElemCollector = elemCollector;
        }
        /// <summary>
        /// Writes one XML per checked group of flags into the chosen folder, in the order house,
        /// job, base; fileName ends as the last writer's name, so base wins if checked, or stays
        /// empty if no flag is.
        /// </summary>
        private void DoExport(FolderSelectDialog fsd, out string path, out string fileName, Document _doc)
        {
            fileName = "";

            string _path = fsd.FileName;
            // Reuses the collector from the last preview instead of collecting again.
            ElementCollector elemCollector = vExport.ElemCollector;
            if (vExport.IsHouseRDOChecked)
            {
                // The MainModelKeyword setting goes to the house and base writers, not to the job
                // writer.
                elemCollector.ToXML(_path, Properties.Settings.Default.MainModelKeyword, out fileName, ref _doc);
            }
            #region (RDO or LS) AND (Job Lvl)
            if (vExport.IsJobRDOChecked || vExport.IsJobLSChecked)
            {
                elemCollector.JobToXML(_path, out fileName, ref _doc);
            }
            #endregion
            #region (LS) AND (House Lvl) OR Base Lvl AND BaseLS
            if (vExport.IsBaseRDOChecked || vExport.IsBaseLSChecked)
            {
                elemCollector.BaseToXML(_path, Properties.Settings.Default.MainModelKeyword, out fileName, ref _doc);
            }
            #endregion

            path = _path;
        }

        /// <summary>
        /// Sends the stored collector to Pipeline with the asset type, name, code and id held in
        /// the view, and reports the outcome in a message box.
        /// </summary>
        private void DoExport(Document _doc, int AssetId)
        {
            ElementCollector elemCollector = vExport.ElemCollector;

            Configuration configuration = default(Configuration);
            // No option information is sent: the options list is empty.
            configuration.options = new List<OptionInformation>();

            string reportType = "";
            // reportType is "No Modifications" for base reports, overridden by "PlusMinus" when
            // house RDO is checked; with only job flags it stays empty.
            if (vExport.IsBaseRDOChecked || vExport.IsBaseLSChecked)
            {
                reportType = "No Modifications";
            }
            if (vExport.IsHouseRDOChecked)
            {
                reportType = "PlusMinus";
            }

            // A true result shows the success box; false shows the error box.
            bool returnVal = PipelineAPI.Pipeline.CreateBIMImportToPipeline(elemCollector, vExport.AssetType, vExport.AssetName, 
                vExport.AssetCode, vExport.AssetId, configuration, reportType);

            if (returnVal)
            {
                MessageBox.Show("Materials successfully sent to Pipeline", "Attention", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Materials unsuccessfully sent to Pipeline", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
