/*
 * Turns the collector's scanned products into final per-option quantities and sends them on,
 * either as an Excel report near the model, to the Pipeline service, or to a local SQLite batch
 * database. GetOptionInformation tags each product with the name of any generic annotation whose
 * bounding box overlaps the product's element. SumProducts then merges products per condition
 * using that condition's rounding rule, merges again across conditions, and replaces Products with
 * the totals. Tagging compares a product's UniqueId with a single element id, while SumProducts
 * groups on the option fields and rewrites UniqueId as a semicolon list, so tagging only shapes
 * the totals when it runs before summing. Output folders come from the model's folder, with a
 * cloud root path used instead when the folder cut at a "SOLVED" marker lies under a
 * LotSpec.CloudProcessing tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using ZENRERO.Revit.Business;
using System.Data;
using Microsoft.Reporting.WinForms;
using Autodesk.Revit.DB.ExtensibleStorage;
using ZENRERO.Revit.API.Models;
using System.IO;
using static ZENRERO.Revit.Helpers.Utils;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using ZENRERO.Revit.LotSpecCommon;

namespace ZENRERO.Revit.ScanningEngine
{
    public partial class ElementCollector
    {
        #region Private Methods

        /// <summary>
        /// Renders _products through the embedded LotSpecific report definition as an Excel
        /// workbook and writes it as the document title plus ".xls". FileMode.Create below
        /// overwrites any existing file of that name.
        /// </summary>
        private void _sendProductsToJobXLSTextWriter(ref Autodesk.Revit.DB.Document _doc)
        {
            Logger.LogDebug("ElementCollector._sendProductsToJobXLSTextWriter", null);
            ReportDataSource rds = new ReportDataSource();
            // A LocalReport binds data by data source name, so this name must match the dataset
            // named in the embedded .rdlc.
            rds.Name = "DataSet1";
            rds.Value = _products;

            ReportViewer rv = new ReportViewer();
            Warning[] warnings;
            string[] streamIds;
            string mimeType = string.Empty;
            string encoding = string.Empty;
            string extension = string.Empty;
            LocalReport report = new LocalReport();
            report.DataSources.Clear();
            report.DataSources.Add(rds);
            report.ReportEmbeddedResource = "ZENRERO.Revit.Reports.LotSpecific.rdlc";
            report.Refresh();

            // The "EXCEL" renderer produces the binary .xls format, which matches the extension
            // used for the output file.
            byte[] array = report.Render("EXCEL", null, out mimeType, out encoding, out extension, out streamIds, out warnings);
            // Adding root path to the excel file name

            string modelPathName = _doc.PathName;

            FileInfo fi = new FileInfo(modelPathName);
            string fileDirectory = fi.DirectoryName;
            // Keeps only the text before the first "\SOLVED" segment, e.g. ...\J1\SOLVED becomes
            // ...\J1. Without the marker the whole directory is kept.
            string[] directoryWithoutSolved = fileDirectory.Split(new string[] { "\\SOLVED" }, StringSplitOptions.None);
            string path = directoryWithoutSolved[0];
            string rootPathWhenCloudModel = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(_doc);

            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            bool ifDirectoryExists = directoryInfo.Exists;
            string excelPath = "";

            // The cloud root is used only when the trimmed folder differs from it, exists on disk
            // and contains LotSpec.CloudProcessing. In every other case the workbook goes into the
            // model's own folder.
            if (path != rootPathWhenCloudModel && ifDirectoryExists == true && path.Contains("LotSpec.CloudProcessing"))
            {
                try
                {
                    excelPath = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(_doc);
                    // In the cloud case the workbook goes into a SOLVED subfolder of the cloud
                    // root.
                    excelPath = Path.Combine(excelPath, "SOLVED");
                }
                catch(Exception ex)
                {
                    // After this failure excelPath stays empty, so Path.Combine below yields only
                    // the file name and the workbook lands in the process's current directory.
                    Logger.LogWarning(ex);
                    System.Windows.MessageBox.Show("Unable to get root path with cloud model.", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
            else
            {
                string documentPathName = _doc.PathName;

                FileInfo documentFi = new FileInfo(documentPathName);
                excelPath = documentFi.DirectoryName;
            }

            // The document title supplies the file name.
            string fullPathToXls = Path.Combine(excelPath, _doc.Title.ToString() + ".xls");

            using (FileStream stream = new FileStream(fullPathToXls, FileMode.Create))
            {
                stream.Write(array, 0, array.Length);
                stream.Close();
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Merges products in two stages. Stage one works per condition and applies that
        /// condition's rounding to each group's sum. Stage two adds the rounded lines across
        /// conditions.
        /// </summary>
        public void SumProducts(ref Autodesk.Revit.DB.Document _doc)
        {
            Logger.LogDebug("ElementCollector.SumProducts", null);
            // Distinct conditions by Id, in first-seen order. For each Id, the Condition object
            // kept is the one on the first product that carries it.
            List<Condition> vc = new List<Condition>();
            foreach (Product prd in Products)
            {
                var currentCond = from cnd in vc
                                  where prd.ProductCondition.Id == cnd.Id
                                  select prd;
                if (currentCond.Count() < 1)
                {
                    vc.Add(prd.ProductCondition);
                }
            }
            // Read once here. It applies only to conditions whose own Round and whose component's
            // Round are both 0.
            int globalRounding = Properties.Settings.Default.GlobalRoundingValue;
            List<Product> results1 = new List<Product>();
            foreach (Condition cnd in vc)
            {
                int conditionRounding = cnd.Round;
                int componentRounding = 0;
                int componentKey = 0;


                // The first active-conditions row whose Conditions_Id matches gives the component.
                // Ids are compared as strings on both sides.
                foreach (System.Data.DataRow rwCndCom in App.thisApp.dtActiveConditions.Rows)
                {
                    if (rwCndCom["Conditions_Id"].ToString() == cnd.Id.ToString())
                    {
                        componentKey = Convert.ToInt32(rwCndCom["Components_Id"]);
                        break;
                    }
                }
                // When the component is not found, componentRounding stays 0 and the global rounding
                // applies.
                foreach (System.Data.DataRow rwDrv in App.thisApp.dtComponents.Rows)
                {
                    if (rwDrv["Components_Id"].ToString() == componentKey.ToString())
                    {
                        componentRounding = Convert.ToInt32(rwDrv["Components_Round"]);
                        break;
                    }
                }
                // Groups only this condition's products on eight descriptive fields, so products
                // that differ in any one of them, e.g. only in ParameterValue, stay as separate
                // lines.
                var script1 = Products.ToList().Where(prd => prd.ProductCondition.Id == cnd.Id).GroupBy(prd =>
                    new { Category = prd.Category, Name = prd.Name, Desc = prd.Desc, Unit = prd.Unit, ParameterName = prd.ParameterName, ParameterValue = prd.ParameterValue, OptionGroup = prd.OptionGroup, OptionName = prd.OptionName });

                foreach (var item in script1)
                {
                    double Sum = item.Select(prdTmp => Convert.ToDouble(prdTmp.Quantity)).Sum();
                    // The first product of each group becomes the merged line and is changed in
                    // place, not copied.
                    Product aProduct = item.ToList()[0];
                    aProduct.Quantity = Convert.ToString(Sum);
                    // Rounding precedence is the condition's Round, then the component's Round,
                    // then the global setting. For condition and component, 1 means round up to a
                    // whole number and any other n means n-1 decimals. For example, Round 3 turns
                    // 2.4567 into 2.46, and Round 1 turns 2.1 into 3.
                    if (conditionRounding != 0)
                    {
                        if (conditionRounding == 1)
                        {
                            aProduct.Quantity = Formatting.myCStr(Math.Ceiling(Convert.ToDouble(aProduct.Quantity)));
                        }
                        else
                        {
                            // Math.Round on a double with no MidpointRounding argument rounds
                            // exact halves to the even neighbour.
                            aProduct.Quantity = Formatting.myCStr(Math.Round(Convert.ToDouble(aProduct.Quantity), conditionRounding - 1));
                        }
                    }
                    else if (componentRounding != 0)
                    {
                        if (componentRounding == 1)
                        {
                            aProduct.Quantity = Formatting.myCStr(Math.Ceiling(Formatting.myCDec(Convert.ToDouble(aProduct.Quantity))));
                        }
                        else
                        {
                            aProduct.Quantity = Formatting.myCStr(Math.Round(Formatting.myCDec(Convert.ToDouble(aProduct.Quantity)), componentRounding - 1));
                        }

                    }
                    else
                    {
                        // The global setting uses a different scale. Here 0 means round up to a
                        // whole number, and any other value is the number of decimals itself, so 2
                        // turns 2.4567 into 2.46.
                        if (globalRounding == 0)
                        {
                            aProduct.Quantity = Formatting.myCStr(Math.Ceiling(Formatting.myCDec(Convert.ToDouble(aProduct.Quantity))));
                        }
                        else
                        {
                            aProduct.Quantity = Formatting.myCStr(Math.Round(Formatting.myCDec(Convert.ToDouble(aProduct.Quantity)), globalRounding));
                        }

                    }
                    // Every member's id, the kept product's own included, is added to whatever the
                    // kept product's UniqueIds list already holds.
                    foreach (Product product in item)
                    {
                        aProduct.UniqueIds.Add(product.UniqueId);


                    }

                    // Builds "id1;id2;id3" from the group members in group order.
                    var temp  = item.Select(prdTmp => prdTmp.UniqueId).ToList();
                    string returnString = "";
                    foreach (string tempString in temp)
                    {
                        returnString += tempString;
                        returnString += ";";
                    }
                    // Drops the trailing separator. The string is never empty here because a group
                    // always has at least one member.
                    returnString = returnString.Substring(0, returnString.Length - 1);
                    aProduct.UniqueId = returnString;
                    results1.Add(aProduct);
                }
            }

            List<Product> results = new List<Product>();
            // Lines from different conditions that share all eight fields are merged by adding
            // their already rounded quantities. For example, 1.2 under two round-up conditions
            // gives 2 + 2 = 4, not the round-up of 2.4, which would be 3.
            var scriptFinal = results1.GroupBy(prd =>
                   new { Category = prd.Category, Name = prd.Name, Desc = prd.Desc, Unit = prd.Unit, ParameterName = prd.ParameterName, ParameterValue = prd.ParameterValue, OptionGroup = prd.OptionGroup, OptionName = prd.OptionName });

            foreach (var item in scriptFinal)
            {
                // Summed as decimal, so the rounded values from stage one are added without binary
                // fraction error.
                decimal Sum = item.Select(prdTmp => Convert.ToDecimal(prdTmp.Quantity)).Sum();
                // The merged line keeps only the first line's UniqueId and UniqueIds.
                Product aProduct = item.ToList()[0];
                aProduct.Quantity = Convert.ToString(Sum);
                results.Add(aProduct);

            }

            // Products is replaced by the merged lines. FullProducts is appended to and keeps
            // whatever it already held.
            Products = new Products();
            foreach (Product prd in results)
            {
                Products.Add(prd);
                FullProducts.Add(prd);
            }
        }

        /// <summary>
        /// For every generic annotation, finds the elements whose bounding boxes intersect the
        /// annotation's box. It then sets OptionGroup and OptionName of matching products to the
        /// annotation's name. Where annotations overlap the same element, the annotation visited
        /// last decides. Each annotation runs a document-wide collector and compares every product
        /// with every hit.
        /// </summary>
        public void GetOptionInformation(ref Autodesk.Revit.DB.Document _doc)
        {
            Logger.LogDebug("ElementCollector.GetOptionInformation", null);
            FilteredElementCollector collector = new FilteredElementCollector(_doc);
            IList<Element> optElements = collector.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_GenericAnnotation).ToElements();
            foreach (Element element in optElements)
            {
                // Passing null requests the model bounding box. Annotations without one are
                // skipped.
                BoundingBoxXYZ box = element.get_BoundingBox(null);
                if (box == null)
                {
                    continue;
                }
                Outline outline = new Outline(box.Min, box.Max);
                // The test uses bounding boxes only, so an element counts as inside when its box
                // overlaps the annotation's box, whatever its actual geometry.
                BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(outline);
                FilteredElementCollector collector1 = new FilteredElementCollector(_doc);

                IList<Element> intersectingElements = collector1.WherePasses(filter).ToElements();
                foreach (Product item in Products)
                {
                    foreach (Element element2 in intersectingElements.ToList())
                    {
                        if (item.UniqueId == element2.UniqueId)
                        {
                            item.OptionGroup = element.Name;
                            item.OptionName = element.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves which Pipeline asset this export belongs to, then either uploads directly or
        /// queues the export in a local SQLite database, depending on the AutoUploadPipeline
        /// setting. streamOut must be a FileStream, because its folder is where ErrorLog.txt is
        /// written when submission returns false or anything here throws.
        /// </summary>
        public static void PipelineExport(ref Autodesk.Revit.DB.Document doc, Configuration configuration, ElementCollector scanningEngineMain, Stream streamOut, string _exportType)
        {
            Logger.LogDebug("ElementCollector.PipelineExport", null);
            //Start Pipeline PreExport Code
            FilteredElementCollector projectInfoCollector = new FilteredElementCollector(doc);
            projectInfoCollector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Takes the first project information element, whose extensible storage holds the
            // asset data read below.
            Element elem = projectInfoCollector.ToElements().ToList()[0];
            try
            {
                // GetEntity returns an entity whose IsValid is false when the element stores
                // nothing for that schema. Multi-house data is checked first, so it wins when both
                // are present.
                Entity entityAsset = elem.GetEntity(MySchemas.PipelineAssetSchema());
                Entity entityMultiHouses = elem.GetEntity(MySchemas.PipelineMultiHousesSchema());

                string assetType = "";
                int assetId = 0;
                string assetCode = "";
                string assetName = "";

                //Check if this model is a multi-house model and has a matching option set
                if (entityMultiHouses.IsValid())
                {
                    // Same folder resolution as the Excel export, except the marker is "\SOLVED
                    // SETS" and the cloud root is used without a subfolder.
                    string modelPathName = doc.PathName;


                    FileInfo fi = new FileInfo(modelPathName);
                    string fileDirectory = fi.DirectoryName;
                    string[] directoryWithoutSolved = fileDirectory.Split(new string[] { "\\SOLVED SETS" }, StringSplitOptions.None);
                    string path = directoryWithoutSolved[0];
                    string rootPathWhenCloudModel = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(doc);

                    DirectoryInfo directoryInfo = new DirectoryInfo(path);
                    bool ifDirectoryExists = directoryInfo.Exists;
                    string fileOutputDirectory = "";

                    if (path != rootPathWhenCloudModel && ifDirectoryExists == true && path.Contains("LotSpec.CloudProcessing"))
                    {
                        try
                        {
                            fileOutputDirectory = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(doc);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogWarning(ex);
                            System.Windows.MessageBox.Show("Unable to get root path with cloud model.", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        string documentPathName = doc.PathName;

                        FileInfo documentFi = new FileInfo(documentPathName);
                        string documentFileDirectory = documentFi.DirectoryName;
                        string[] documentDirectoryWithoutSolvedSets = documentFileDirectory.Split(new string[] { "\\SOLVED SETS" }, StringSplitOptions.None);
                        fileOutputDirectory = documentDirectoryWithoutSolvedSets[0];
                    }

                    // Option-set definitions are looked up in lotspec.xml inside the resolved
                    // folder.
                    string optSetXmlPath = Path.Combine(fileOutputDirectory, "lotspec.xml");

                    // Houses are walked in stored order. The walk stops at the first house whose
                    // distinguishing option is selected in this configuration.
                    IList<Entity> entityMultiHousesArray = entityMultiHouses.Get<IList<Entity>>("PipelineMultiHouses");
                    int i = 0;
                    while (i <= entityMultiHousesArray.Count() - 1)
                    {
                        string multiHouseOptSetCodes = entityMultiHousesArray[i].Get<string>(MySchemas.PipelineMultiHouseSchema().GetField("LotSpecOptSetCode"));
                        LotSpec.Common.Models.OptSet optionSetMultiHouse = LotSpecCommon.LotSpecCommon.GetOptSetByCode(optSetXmlPath, multiHouseOptSetCodes);

                        LotSpec.Common.Models.OptSet osHouse2;
                        // Each house is compared with one other house: house 0 with house 1, and
                        // every later house with house 0. This indexing needs at least two stored
                        // houses.
                        if (i == 0)
                        {
                            osHouse2 = LotSpecCommon.LotSpecCommon.GetOptSetByCode(optSetXmlPath, entityMultiHousesArray[1].Get<string>(MySchemas.PipelineMultiHouseSchema().GetField("LotSpecOptSetCode")));
                        }
                        else
                        {
                            osHouse2 = LotSpecCommon.LotSpecCommon.GetOptSetByCode(optSetXmlPath, entityMultiHousesArray[0].Get<string>(MySchemas.PipelineMultiHouseSchema().GetField("LotSpecOptSetCode")));
                        }

                        // Options in this house's set whose Code is absent from the other house's
                        // set; for example, sets {A,B,C} and {A,B} leave [C].
                        List<LotSpec.Common.Models.OptSel> baseOpt = optionSetMultiHouse.OptSels.Where(x => !osHouse2.OptSels.Any(y => y.Code == x.Code)).ToList();

                        bool ifIsBase = true;

                        // Only the first distinguishing option is tested. If there is none, or the
                        // configuration has no option with that code, this house is skipped.
                        var tempOption = configuration.options.Where(option => baseOpt.Count > 0 && option.code == baseOpt[0].Code);
                        if (tempOption.Count() == 0)
                        {
                            i++;
                            continue;
                        }

                        if (ifIsBase)
                        {
                            // Type is fixed to "House", and id, code and name come from the chosen
                            // house's entry. If no house matches, all four keep their defaults,
                            // with assetId 0.
                            assetType = "House";
                            assetId = entityMultiHousesArray[i].Get<Int32>(MySchemas.PipelineMultiHouseSchema().GetField("PipelineAssetID"));
                            assetCode = entityMultiHousesArray[i].Get<string>(MySchemas.PipelineMultiHouseSchema().GetField("PipelineAssetCode"));
                            assetName = entityMultiHousesArray[i].Get<string>(MySchemas.PipelineMultiHouseSchema().GetField("PipelineAssetName"));
                            break;
                        }
                        i++;
                    }
                }
                else if (entityAsset.IsValid())
                {
                    // Single-asset model: all four values come straight from the one stored
                    // entity.
                    assetType = entityAsset.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                    assetId = entityAsset.Get<Int32>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                    assetCode = entityAsset.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
                    assetName = entityAsset.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                }

                //End Pipeline PreExport Code

                bool success;

                if (Properties.Settings.Default.AutoUploadPipeline)
                {
                    // do normal Pipeline export thing
                    if (assetId > 0)
                    {
                        // A direct upload happens only for a positive asset id. Otherwise the
                        // export counts as failed and is logged below.
                        success = PipelineAPI.Pipeline.CreateBIMImportToPipeline(scanningEngineMain, assetType, assetName, assetCode, assetId, configuration, _exportType);
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    // do local export thing, writing to SQLite instead of the API

                    // find the path to where I want SQLite to live
                    string modelPathName = doc.PathName;

                    // Same folder resolution again, this time choosing where the pending-upload
                    // database file lives.
                    FileInfo fi = new FileInfo(modelPathName);
                    string fileDirectory = fi.DirectoryName;
                    string[] directoryWithoutSolved = fileDirectory.Split(new string[] { "\\SOLVED SETS" }, StringSplitOptions.None);
                    string path = directoryWithoutSolved[0];
                    string rootPathWhenCloudModel = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(doc);

                    DirectoryInfo directoryInfo = new DirectoryInfo(path);
                    bool ifDirectoryExists = directoryInfo.Exists;
                    string fileOutputDirectory = "";
                    if (doc != null && !String.IsNullOrWhiteSpace(doc.PathName))
                    {

                        if (path != rootPathWhenCloudModel && ifDirectoryExists == true && path.Contains("LotSpec.CloudProcessing"))
                        {
                            try
                            {
                                fileOutputDirectory = LotSpecCommon.LotSpecCommon.GetRootPathWhenCloudModel(doc);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogWarning(ex);
                                System.Windows.MessageBox.Show("Unable to get root path with cloud model.", "Warning", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                            }
                        }
                        else
                        {
                            string documentPathName = doc.PathName;

                            FileInfo documentFi = new FileInfo(documentPathName);
                            string documentFileDirectory = documentFi.DirectoryName;
                            string[] documentDirectoryWithoutSolvedSets = documentFileDirectory.Split(new string[] { "\\SOLVED SETS" }, StringSplitOptions.None);
                            fileOutputDirectory = documentDirectoryWithoutSolvedSets[0];
                        }
                    }

                    // The database path is the resolved folder joined with the configured file
                    // name.
                    var batchUploadDBDirectoryFileName = Properties.Settings.Default.PendingDatabaseName;
                    var batchUploadDBDirectoryFullPath = Path.Combine(fileOutputDirectory, batchUploadDBDirectoryFileName);

                    // Stored in the settings, which are saved below, so the chosen location
                    // carries over to later runs.
                    Properties.Settings.Default.BatchUploadDBDirectory = batchUploadDBDirectoryFullPath;
                    // A missing database is created by running the schema script from the data
                    // folder beside the executing assembly. An existing file is used as it is.
                    if (!File.Exists(batchUploadDBDirectoryFullPath))
                    {
                        var connectionString = "Data Source=" + batchUploadDBDirectoryFullPath;
                        var dir = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Directory;
                        StreamReader streamReaderCreateDb = new StreamReader(dir.FullName + "\\data\\batchupload_2021.2.sql");
                        string create_db_string = streamReaderCreateDb.ReadToEnd();

                        using (var connection = new Microsoft.Data.Sqlite.SqliteConnection(connectionString))
                        using (var command = new Microsoft.Data.Sqlite.SqliteCommand(create_db_string, connection))
                        {
                            try
                            {
                                connection.Open();
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // A failing script is only logged, so the export goes on and the
                                // local write below runs against whatever the database file holds.
                                Logger.LogWarning(ex);
                            }
                            finally
                            {
                                connection.Close();
                            }
                        }

                        streamReaderCreateDb.Dispose();
                    }

                    Properties.Settings.Default.Save();

                    // Unlike the upload branch, this call is made even when assetId is 0.
                    success = PipelineAPI.Pipeline.CreateBIMImportToLocal(scanningEngineMain, assetType, assetName, assetCode, assetId, configuration, _exportType);
                }

                // A false result adds a dated "Error submitting materials" line naming this
                // configuration.
                if (!success)
                {
                    // The log location comes from the output stream's file.
                    FileStream exportLog = streamOut as FileStream;
                    string fileName = "ErrorLog";
                    FileInfo fi = new FileInfo(exportLog.Name.ToString());
                    DirectoryInfo directoryInfo = new DirectoryInfo(fi.DirectoryName);
                    // The log sits beside streamOut's file, e.g. a stream on ...\Out\export.txt
                    // gives ...\Out\ErrorLog.txt.
                    string fullPath = directoryInfo.FullName + @"\" + fileName + ".txt";
                    // An existing log is appended to. Otherwise the log is created with this first
                    // line.
                    if (File.Exists(fullPath))
                    {
                        using (StreamWriter sw = new StreamWriter(fullPath, true))
                        {
                            // In this format "/" becomes the culture's date separator, and hh with
                            // tt gives a 12-hour clock with AM/PM.
                            sw.WriteLine("Date : " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt") + " - Error submitting materials for option set : " + configuration.name);
                            sw.Close();
                        }
                    }
                    else
                    {
                        using (FileStream outFileStream = new FileStream(fullPath, FileMode.Create))
                        {
                            var info = new UTF8Encoding(true).GetBytes("Date : " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt") + " - Error submitting materials for option set : " + configuration.name + Environment.NewLine);
                            outFileStream.Write(info, 0, info.Length);
                            outFileStream.Close();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from asset lookup, folder resolution, database creation or
                // submission ends here. It is logged, and a dated line about the Pipeline
                // connection is added to the same ErrorLog.txt.
                Logger.LogWarning(ex);
                FileStream exportLog = streamOut as FileStream;
                string fileName = "ErrorLog";
                // This again needs streamOut to be a FileStream, because the log folder is taken
                // from its file name.
                FileInfo fi = new FileInfo(exportLog.Name.ToString());
                DirectoryInfo directoryInfo = new DirectoryInfo(fi.DirectoryName);
                string fullPath = directoryInfo.FullName + @"\" + fileName + ".txt";
                if (File.Exists(fullPath))
                {
                    using (StreamWriter sw = new StreamWriter(fullPath, true))
                    {
                        sw.WriteLine("Date : " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt") + " - Error connectiong to Pipeline for option set : " + configuration.name);
                        sw.Close();
                    }
                }
                else
                {
                    using (FileStream outFileStream = new FileStream(fullPath, FileMode.Create))
                    {
                        var info = new UTF8Encoding(true).GetBytes("Date : " + DateTime.Now.ToString("MM/dd/yyyy hh:mm tt") + " - Error connectiong to Pipeline for option set : " + configuration.name + Environment.NewLine);
                        outFileStream.Write(info, 0, info.Length);
                        outFileStream.Close();
                    }
                }
            }
        }
        #endregion Public Methods


    }
}
