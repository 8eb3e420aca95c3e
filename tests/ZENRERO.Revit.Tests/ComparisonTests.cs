/*
 * Drives the add-in's comparison jobs against a fresh model folder and pending-upload database per
 * test, calling the same handlers, services and private methods its windows call, in the same
 * order. NewModelFolder writes lotspec.xml and a JSON master model, builds the database and points
 * the shared settings at it; the helpers then insert or export results into that database and read
 * them back as BIMImportFileModel objects. Private handler methods are reached through Call by
 * reflection. Because the database path is a static setting, each test must call NewModelFolder
 * before any manager call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using LotSpec.Common.Models;
using Xunit;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.DeltaComparison;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.DeltaComparison.ViewModels;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// The comparison jobs: local comparison groups, the delta comparison of pending as-built files,
    /// the review (delta check, statuses, notes), the export, the solved option-set preview and the
    /// multi-house setup. The windows are WPF, so each test makes the calls beneath a window in the
    /// order the window makes them.
    /// </summary>
    public class ComparisonTests
    {
        /// <summary>
        /// Two option groups and six option sets; SITE is the only set with ForMaterials='false',
        /// and the groups test expects it to be dropped from the sets the services return.
        /// </summary>
        private const string LotSpecXml = @"<LotSpec>
  <OptGroup Name='Elevation' RequireSel='true' MultiSel='false'><OptSel Code='A' Name='Elevation A' IsDefault='true'/><OptSel Code='B' Name='Elevation B'/></OptGroup>
  <OptGroup Name='Extras' MultiSel='true'><OptSel Code='PAT' Name='Patio'/><OptSel Code='FP' Name='Fireplace'/></OptGroup>
  <OptSet Code='EA' Name='Elev A'><Sel Code='A'/></OptSet>
  <OptSet Code='EB' Name='Elev B'><Sel Code='B'/></OptSet>
  <OptSet Code='EA-PAT' Name='Elev A patio'><Sel Code='A'/><Sel Code='PAT'/></OptSet>
  <OptSet Code='EB-PAT' Name='Elev B patio'><Sel Code='B'/><Sel Code='PAT'/></OptSet>
  <OptSet Code='EA-FP' Name='Elev A fireplace'><Sel Code='A'/><Sel Code='FP'/></OptSet>
  <OptSet Code='SITE' Name='Site plan' ForMaterials='false'><Sel Code='A'/><Sel Code='FP'/><Sel Code='PAT'/></OptSet>
</LotSpec>";

        /// <summary>
        /// Wall 100, floor 101 and wall 102 sit on level 10; element 5 is the solid fill pattern,
        /// and view 21 is a template beside the one floor plan 20.
        /// </summary>
        private const string ModelJson = @"{ ""elements"": [
  { ""id"": 1, ""class"": ""ProjectInfo"", ""category"": ""OST_ProjectInformation"", ""name"": ""Project Information"" },
  { ""id"": 10, ""class"": ""Level"", ""category"": ""OST_Levels"", ""name"": ""Level 1"" },
  { ""id"": 5, ""class"": ""FillPatternElement"", ""name"": ""<Solid fill>"", ""isSolidFill"": true },
  { ""id"": 20, ""class"": ""View"", ""category"": ""OST_Views"", ""name"": ""Level 1"", ""viewType"": ""FloorPlan"",
    ""parameters"": [ { ""name"": ""Family"", ""builtIn"": ""VIEW_FAMILY"", ""value"": ""Floor Plan"" } ] },
  { ""id"": 21, ""class"": ""View"", ""category"": ""OST_Views"", ""name"": ""Template"", ""viewType"": ""FloorPlan"", ""isTemplate"": true },
  { ""id"": 100, ""class"": ""Wall"", ""category"": ""OST_Walls"", ""name"": ""Generic"", ""levelId"": 10 },
  { ""id"": 101, ""class"": ""Floor"", ""category"": ""OST_Floors"", ""name"": ""Patio slab"", ""levelId"": 10 },
  { ""id"": 102, ""class"": ""Wall"", ""category"": ""OST_Walls"", ""name"": ""Generic"", ""levelId"": 10 } ] }";

        /// <summary>
        /// A model folder with lotspec.xml, the master model, SOLVED SETS for the models solved for
        /// option sets, and the pending-upload database the add-in reads.
        /// </summary>
        private static Document NewModelFolder(string name, out string folder)
        {
            // Every test gets its own folder, so results and files from one test never reach
            // another.
            folder = TestEnvironment.NewFolder(name);
            File.WriteAllText(Path.Combine(folder, "lotspec.xml"), LotSpecXml);
            File.WriteAllText(Path.Combine(folder, "House.json"), ModelJson);
            Directory.CreateDirectory(Path.Combine(folder, "SOLVED SETS"));
            // PipelineExport puts the pending database beside the model, above "\\SOLVED SETS"; on
            // this system the split on a backslash leaves it in SOLVED SETS.
            string pending = Path.Combine(folder, "SOLVED SETS", Properties.Settings.Default.PendingDatabaseName);
            // The SQL script builds the pending database that every manager call in the test then
            // reads and writes.
            TestEnvironment.RunScript(pending, Path.Combine(TestEnvironment.DataFolder, "batchupload_2021.2.sql"));
            // This setting is static and shared, so it is reset here for each test before any
            // manager call.
            Properties.Settings.Default.BatchUploadDBDirectory = pending;
            // The JSON model opens as the master Document; its folder is what the handlers use to
            // find lotspec.xml and SOLVED SETS.
            return new Application().OpenDocumentFile(Path.Combine(folder, "House.json"));
        }

        /// <summary>
        /// Reaches non-public handler methods; pass a Type to call a static method or an object for
        /// an instance one.
        /// </summary>
        private static object Call(object target, string method, params object[] args)
        {
            // A Type argument is taken as the class itself, so static methods need no instance.
            Type type = target as Type ?? target.GetType();
            // The lookup is by name only, so an overloaded name throws AmbiguousMatchException and
            // an unknown one gives null and a NullReferenceException; ref and out values come back
            // in the args array.
            return type.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target is Type ? null : target, args);
        }

        /// <summary>
        /// A processed (type 0) comparison result, written as InsertPendingBIMImport writes one.
        /// </summary>
        private static int InsertProcessed(string code, DateTime date, params (string name, decimal quantity)[] products)
        {
            // The file name is the code plus " - Processed", so the export test's default file
            // name "EA-PAT - Processed.xlsx" comes from here.
            int id = BIMImportManager.InsertBIMImport(1, 2, 0, 0, code + " - Processed", date.ToShortDateString() + " " + date.ToShortTimeString(), "2");
            // Code and name are both stored as the code; tests that need a readable name overwrite
            // Configs[0].Name afterwards.
            int config = BIMImportConfigManager.InsertBIMImportConfig(id, code, code, "");
            foreach ((string name, decimal quantity) in products)
            {
                // Each product is named by the tuple, described as "Wall " plus that name, on
                // Level 1 in SF, so KM1 gives "Wall KM1".
                int product = BIMImportProductManager.InsertBIMImportProduct(id, name, "Wall " + name, "Level 1", null, "SF", quantity, null, null, null, config, 0, null);
                // Each product starts with element 100 only; the preview test adds 101 on top.
                BIMImportProductElementIdsManager.InsertBIMImportElementIds(product, "100");
            }
            return id;
        }

        private static BIMImportFileModel LoadImport(int type, int id)
        {
            // Single throws if the id is absent from the results of that type or appears twice.
            BIMImportFileModel file = DeltaComparisonHandler.GetPendingBimImports(type).Single(f => f.ImportFile.BIMImport.Id == id);
            // Fills the file's products; WrappedProducts is what the review, preview and export
            // code use afterwards.
            DeltaComparisonHandler.GetBIMImportFileProducts(file);
            return file;
        }

        private static IBIMImportProductAdapter Product(BIMImportFileModel file, string name)
        {
            // Product names are unique within one inserted result, so Single finds exactly one.
            return file.WrappedProducts.Single(p => p.Name == name);
        }

        [Fact]
        public void DeltaCheckClassifiesKeyMeasuresAgainstThePreviousResultAndSavesStatusesAndNotes()
        {
            // Only the database matters here; the folder and document are not used.
            NewModelFolder("delta-check", out _);
            // The earlier result has KM3 and lacks KM5; KM2 is 12 here and 15 in the current one.
            int previousId = InsertProcessed("EA-PAT", new DateTime(2023, 12, 30, 9, 0, 0), ("KM1", 10m), ("KM2", 12m), ("KM3", 5m), ("KM4", 7m), ("KM6", 4m));
            // Against the earlier one, KM1, KM4 and KM6 keep their quantities, KM2 grows, KM3 is
            // gone and KM5 is new.
            int currentId = InsertProcessed("EA-PAT", new DateTime(2024, 1, 2, 9, 0, 0), ("KM1", 10m), ("KM2", 15m), ("KM4", 7m), ("KM5", 3m), ("KM6", 4m));
            var handler = new DeltaComparisonHandler();

            // The earlier result was reviewed and saved (Save).
            BIMImportFileModel previous = LoadImport(0, previousId);
            // KM4 is left without a status, which is why it later comes out NotCategorized though
            // unchanged.
            Product(previous, "KM1").Status = ReviewStatus.Verified;
            Product(previous, "KM2").Status = ReviewStatus.Verified;
            Product(previous, "KM6").Status = ReviewStatus.RecheckRequired;
            // The note holds single quotes; it is read back unchanged after reloading.
            Product(previous, "KM6").Notes = "Patio 'slab' edge";
            // Saves a review row for each product of the earlier result.
            handler.SaveKeyMeasureStatusesAndNotes(previous.WrappedProducts.OfType<IBIMImportReview>().ToList());
            // Only the newest result of an option set asks for its set to be solved again.
            Assert.Empty(ComparisonExportServices.GetRecheckRequiredBIMImports());

            // Delta Check on the current result: the previous result with its saved statuses is
            // the historical set.
            BIMImportFileModel current = LoadImport(0, currentId);
            // Reloaded so the saved statuses and notes are read from the database, not kept from
            // the objects above.
            previous = LoadImport(0, previousId);
            Assert.Equal("Patio 'slab' edge", Product(previous, "KM6").Notes);
            var historical = new HistoricalDataSetViewModel();
            historical.InitializeHistoricalData(previous);
            // Compares the current quantities with the earlier ones and sets each current
            // product's Classification, carrying statuses over where the quantity held.
            historical.CategorizeKeyMeasures(current.WrappedProducts);

            // KM1 is 10 in both results, so it is unchanged and inherits Verified.
            Assert.Equal(ReportClassification.UnchangedComparedToOriginalReport, Product(current, "KM1").Classification);
            Assert.Equal(ReviewStatus.Verified, Product(current, "KM1").Status);
            // KM2 went from 12 to 15.
            Assert.Equal(ReportClassification.ChangedComparedToOriginalReport, Product(current, "KM2").Classification);
            // KM4 is 7 in both but had no saved status, so it stays NotCategorized.
            Assert.Equal(ReportClassification.NotCategorized, Product(current, "KM4").Classification);
            Assert.Equal(ReportClassification.NewKeyMeasures, Product(current, "KM5").Classification);
            // KM6 is 4 in both and was saved as RecheckRequired.
            Assert.Equal(ReportClassification.UnchangedOriginallyMarkedAsRecheckedRequired, Product(current, "KM6").Classification);
            // KM3 exists only in the earlier result, so it is listed among the display products as
            // missing.
            Assert.Equal("KM3", historical.DisplayProducts[0].Name);
            Assert.Equal(ReportClassification.MissingKeyMeasures, historical.DisplayProducts[0].Classification);

            // Save on the current result keeps the inherited status, and a second Save updates.
            Product(current, "KM2").Notes = "Larger patio";
            // First save of the current result creates its review rows with the inherited
            // statuses.
            handler.SaveKeyMeasureStatusesAndNotes(current.WrappedProducts.OfType<IBIMImportReview>().ToList());
            Product(current, "KM2").Notes = "Larger patio, recheck";
            Product(current, "KM2").Status = ReviewStatus.RecheckRequired;
            // Second save must update the same rows, not add new ones.
            handler.SaveKeyMeasureStatusesAndNotes(current.WrappedProducts.OfType<IBIMImportReview>().ToList());
            current = LoadImport(0, currentId);
            Assert.Equal(ReviewStatus.Verified, Product(current, "KM1").Status);
            Assert.Equal("Larger patio, recheck", Product(current, "KM2").Notes);
            Assert.Equal(ReviewStatus.RecheckRequired, Product(current, "KM2").Status);
            // One review row per product after two saves shows the second save updated rather than
            // inserted.
            Assert.Equal(current.WrappedProducts.Count, BIMImportReviewManager.GetByImportId(currentId).Rows.Count);
            // KM2 is now RecheckRequired on the newest EA-PAT result, so that result is the one
            // listed.
            Assert.Equal(currentId, ComparisonExportServices.GetRecheckRequiredBIMImports().Single().ImportFile.BIMImport.Id);
        }

        /// <summary>
        /// The file naming the Settings window stores in the model (SaveFileNamingSettings).
        /// </summary>
        private static void SaveFileNaming(Document doc, bool code, bool name)
        {
            // One entity per naming choice, in the order code then name.
            var entities = new List<Entity>();
            foreach ((string type, bool isChecked) in new[] { ("Option Set Code", code), ("Option Set Name", name) })
            {
                var entity = new Entity(MySchemas.FileNamingTypeSchema());
                entity.Set("FileNamingType", type);
                entity.Set("IsChecked", isChecked);
                entities.Add(entity);
            }
            // The naming is stored on the project information element, id 1 in the model.
            Element projectInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList()[0];
            // Setting an entity changes the document, so it must happen inside a started
            // transaction.
            using (var t = new Transaction(doc, "Save file generation types"))
            {
                t.Start();
                var naming = new Entity(MySchemas.FileNameGenerationTypesSchema());
                // The two naming entities are stored as a list under one entity of the
                // generation-types schema.
                naming.Set<IList<Entity>>("FileNamingTypes", entities);
                projectInfo.SetEntity(naming);
                t.Commit();
            }
        }

        [Fact]
        public void ExportNamesTheFileFromTheOptionSetAndWritesTheProductRowsToExcel()
        {
            // The returned document gives the model path the export folder is built from.
            Document doc = NewModelFolder("export", out string folder);
            int id = InsertProcessed("EA-PAT", new DateTime(2024, 3, 2, 9, 0, 0), ("KM1", 10.5m), ("KM2", -3m));
            BIMImportFileModel file = LoadImport(0, id);
            // InsertProcessed stored the code as the config name; a real name is needed to tell
            // the naming choices apart.
            file.ImportFile.BIMImport.Configs[0].Name = "Elev A patio";

            // Excel export (ExportCheckedComparisonsToExcel): the naming stored in the model, the
            // "Comparison Exports" folder beside the model, and the grid's columns.
            string exports = new FileInfo(doc.PathName).DirectoryName + "\\Comparison Exports";
            // The export folder must exist before the workbook can be written into it.
            Directory.CreateDirectory(exports);
            // With no naming saved in the model, the name is the import's file name, "EA-PAT -
            // Processed".
            Assert.Equal(Path.Combine(exports, "EA-PAT - Processed.xlsx"), Call(typeof(DeltaComparisonHandler), "GetFilePathComparisonExport", file, doc, exports));
            SaveFileNaming(doc, true, true);
            string fileName = (string)Call(typeof(DeltaComparisonHandler), "GetFilePathComparisonExport", file, doc, exports);
            // Code and name both ticked give the code, a dash and the name ahead of " -
            // Processed".
            Assert.Equal(Path.Combine(exports, "EA-PAT-Elev A patio - Processed.xlsx"), fileName);
            SaveFileNaming(doc, false, true);
            // Name alone drops the code, giving "Elev A patio - Processed.xlsx".
            Assert.Equal(Path.Combine(exports, "Elev A patio - Processed.xlsx"), Call(typeof(DeltaComparisonHandler), "GetFilePathComparisonExport", file, doc, exports));

            // BuildProductDataTable: one column per grid header, the product values under theirs.
            var data = new DataTable();
            string[] headers = { "Key Measure ID", "Description", "Quantity", "Unit", "Level", "Status", "Notes" };
            headers.ToList().ForEach(h => data.Columns.Add(new DataColumn(h)));
            foreach (SharedBIMImportProduct p in file.ImportFile.BIMImport.Products)
            {
                // Only the first five columns get values; Status and Notes stay empty.
                data.Rows.Add(p.Name, p.Description, p.Quantity, p.Unit, p.Level);
            }
            var dataSet = new DataSet("Comparison");
            dataSet.Tables.Add(data);
            // Writes the data set to the path chosen by the name-only naming.
            Business.Excel.CreateExcelFile.CreateExcelDocument(dataSet, fileName);

            using (var workbook = new ClosedXML.Excel.XLWorkbook(fileName))
            {
                var sheet = workbook.Worksheet(1);
                // Row 1 holds the headers, so Quantity is in column 3.
                Assert.Equal("Quantity", sheet.Cell(1, 3).GetString());
                // The first product lands in row 2, its 10.5 kept as text "10.5".
                Assert.Equal(new[] { "KM1", "Wall KM1", "10.5", "SF", "Level 1" }, Enumerable.Range(1, 5).Select(c => sheet.Cell(2, c).GetString()));
                // The negative quantity of KM2 is written as is in row 3.
                Assert.Equal("-3", sheet.Cell(3, 3).GetString());
                // Two products give rows 2 and 3 only, so row 4 is empty.
                Assert.True(sheet.Cell(4, 1).IsEmpty());
            }

            // Delete on export (DeleteComparisonResults): the result goes with its reviews.
            new DeltaComparisonHandler().SaveKeyMeasureStatusesAndNotes(file.WrappedProducts.OfType<IBIMImportReview>().ToList());
            // The test expects one import row deleted.
            Assert.Equal(1, BIMImportManager.DeleteBIMImport(id));
            Assert.Empty(DeltaComparisonHandler.GetPendingBimImports(0));
            Assert.Empty(BIMImportReviewManager.GetByImportId(id).Rows);
            Assert.Empty(BIMImportProductManager.GetBIMImportProductsByImportId(id).Rows);

            // A path over 250 characters keeps " - Processed.xlsx" and shortens the option-set part.
            string longName = new ComparisonExportServices().GetFullNameOfComparisonExportFile(exports, new string('N', 260) + " - Processed.xlsx", new string('N', 260));
            // The result is exactly 250 characters, folder path included.
            Assert.Equal(250, longName.Length);
            Assert.EndsWith("N - Processed.xlsx", longName);
        }

        [Fact]
        public void PreviewHighlightsAndIsolatesTheKeyMeasureElementsOnTheSolvedOptionSet()
        {
            Document master = NewModelFolder("preview", out string folder);
            // KM1 already points at element 100 from InsertProcessed.
            int id = InsertProcessed("EA-PAT", new DateTime(2024, 3, 2, 9, 0, 0), ("KM1", 10m));
            BIMImportFileModel file = LoadImport(0, id);
            IBIMImportProductAdapter product = Product(file, "KM1");
            // Adds floor 101, so the product now covers wall 100 and floor 101 but not wall 102.
            product.ElementIds.Add(new SharedBIMImportProductElementIds { Value = "101" });

            // PreviewControlHandler.Execute opens the solved model of the file's option set; the
            // PreviewSolvedOptionSet window then lists its views and highlights the product.
            File.WriteAllText(Path.Combine(folder, "SOLVED SETS", "EA-PAT.json"), ModelJson);
            // Finds the solved model by the config code, EA-PAT.
            Document solved = LotSpecCommon.LotSpecCommon.GetSolvedOptionSetDocument(master.Application, master, file.ImportFile.BIMImport.Configs[0].Code);
            Assert.Equal(Path.Combine(folder, "SOLVED SETS", "EA-PAT.json"), solved.PathName);
            var services = new PreviewControlServices(solved);
            var viewModel = new PreviewSolvedOptionSetViewModel(product);
            List<ElementId> elementIds = product.ElementIds.Select(e => Helpers.BackwardCompatibleFactory.ConvertToElementId(e.Value)).ToList();
            // View 21 is a template, so the floor plan 20 is the only view the test expects.
            View view = services.GetViews().Single();
            // The expected text is the Family parameter value "Floor Plan", with its space.
            Assert.Equal("Floor Plan", new RevitView(view).ViewType);
            // Select resets isolation and graphics before highlighting, so earlier highlights do
            // not pile up.
            viewModel.selectAction = () => { services.ResetIsolation(view); services.ResetGraphicSettings(view); services.HiglightElements(elementIds, view); };
            viewModel.isolateAction = () => services.IsolateElements(elementIds, view);
            viewModel.resetAction = () => { services.ResetIsolation(view); services.ResetGraphicSettings(view); };
            // Reset runs first, as the window does on opening, then Select highlights.
            viewModel.ResetCommand.Execute(null);
            viewModel.SelectCommand.Execute(null);

            foreach (long highlighted in new long[] { 100, 101 })
            {
                OverrideGraphicSettings overrides = view.GetElementOverrides(new ElementId(highlighted));
                // Each product element gets the same line weight, colour and fill pattern.
                Assert.Equal(5, overrides.ProjectionLineWeight);
                Assert.Equal(191, overrides.ProjectionLineColor.Green);
                // Pattern 5 is the "<Solid fill>" element of the model.
                Assert.Equal(5, overrides.SurfaceBackgroundPatternId.Value);
            }
            // Wall 102 is not in the product, so it keeps the default -1, no override.
            Assert.Equal(-1, view.GetElementOverrides(new ElementId(102)).ProjectionLineWeight);

            viewModel.IsolateCommand.Execute(null);
            Assert.True(viewModel.IsIsolated);
            // Only the product's elements 100 and 101 stay visible in temporary isolation.
            Assert.Equal(new long[] { 100, 101 }, view.TemporaryIsolatedElementIds.Select(e => e.Value));

            viewModel.ResetCommand.Execute(null);
            // Reset ends the temporary hide/isolate mode and clears the overrides.
            Assert.False(view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate));
            Assert.Equal(-1, view.GetElementOverrides(new ElementId(100)).ProjectionLineWeight);
            // The solved document is opened in the test, so the test closes it.
            solved.Dispose();
        }

        /// <summary>
        /// The model LotSpec solves for an option set, under SOLVED SETS: walls whose type's "Z10 Key"
        /// names their key measure, with an area.
        /// </summary>
        private static Document Solved(string folder, string code, params (int id, string key, double area)[] walls)
        {
            // The base elements every solved model needs: project info, level 10 and a primary
            // design option named after the set.
            var elements = new List<object>
            {
                new { id = 1, @class = "ProjectInfo", category = "OST_ProjectInformation", name = "Project Information" },
                new { id = 10, @class = "Level", category = "OST_Levels", name = "Level 1" },
                // The solve leaves the set's design options primary.
                new { id = 60, @class = "DesignOption", category = "OST_DesignOptions", name = "Options : " + code + " (primary)", isPrimary = true },
            };
            // One wall type per key; a wall's type id is 30 plus its key's index, so W is 30, F
            // 31, T 32 and P 33.
            string[] keys = { "W", "F", "T", "P" };
            // Each type carries its key in "Z10 Key", which the key measure condition reads to
            // build names such as KM-W.
            elements.AddRange(keys.Select((key, i) => new { id = 30 + i, @class = "ElementType", category = "OST_Walls", name = "Z10 " + key, parameters = new[] { TestModels.P("Z10 Key", key) } }));
            // Each wall is a 10 ft line on level 10 with the given area and "Level 1" as base
            // constraint, from which the key measure takes its level.
            elements.AddRange(walls.Select(w => new
            {
                w.id, @class = "Wall", category = "OST_Walls", name = "Z10 " + w.key, typeId = 30 + Array.IndexOf(keys, w.key), levelId = 10, curve = new[] { new[] { 0.0, 0, 0 }, new[] { 10.0, 0, 0 } },
                parameters = new[] { TestModels.P("Area", w.area, "area"), TestModels.P("Base Constraint", "Level 1") },
            }));
            // The model is written under SOLVED SETS and named by the code, so its Title is the
            // option-set code.
            return TestModels.Open(Path.Combine(folder, "SOLVED SETS"), code, "imperial", elements.ToArray());
        }

        /// <summary>
        /// The key measure of each Z10 wall, as the condition editor saves it.
        /// </summary>
        private static TestRows KeyMeasureRows()
        {
            var rows = new TestRows();
            // Matches walls whose type starts with Z10, names each key measure "KM-" plus its Z10
            // Key, takes the Area in SF and the level from Base Constraint.
            rows.Condition("Walls", "Type = Z10*", "\"KM-\" & Z10 Key", "'Area'", "SF", parameterName: "LEVEL", parameterValue: "Base Constraint");
            return rows;
        }

        /// <summary>
        /// The call LotSpec makes for each solved option set: the as-built XML, and the pending
        /// as-built file (type 4) it queues.
        /// </summary>
        private static void ExportAsBuilt(Document solved, string name, params string[] options)
        {
            // Sets the model's file types before the export.
            TestModels.FileTypes(solved, true, false);
            // Auto-upload is off so the export leaves a pending as-built file in the database
            // instead of uploading it.
            Properties.Settings.Default.AutoUploadPipeline = false;
            // The configuration code is the solved model's Title, which is its option-set code,
            // and each option's description repeats its code.
            var configuration = new API.Models.Configuration { name = name, code = solved.Title, description = "", options = options.Select(o => new API.Models.OptionInformation { code = o, description = o }).ToList() };
            // The XML is written beside the solved model, named by its code.
            using (var stream = new FileStream(Path.Combine(Path.GetDirectoryName(solved.PathName), solved.Title + ".xml"), FileMode.Create))
            {
                // Design options of the model carry the option data of this export.
                new API.ScanningEngine.ElementCollector().Collect_AsBuilt_AsXML(solved, stream, API.ScanningEngine.ElementCollector.OptionSupport.revitDesignOptions, configuration);
            }
        }

        /// <summary>
        /// Comparison Group Setup: the window's option sets and options, Generate, then OK (the
        /// command stores the groups in the model).
        /// </summary>
        private static ObservableCollection<LocalComparisonGroupModel> GenerateAndSaveGroups(Document doc, string lotspec)
        {
            // Each call reads the option sets and options fresh from lotspec.xml.
            var services = new ComparisonGroupServices();
            var optSets = new ObservableCollection<OptSet>(services.GetAllOptSets(lotspec));
            var options = new ObservableCollection<LocalComparisonGroupOptionModel>(services.GetAllLocalComparisonGroupOptions(lotspec));
            // Builds the groups from the option sets and options, as Generate does in the window.
            ObservableCollection<LocalComparisonGroupModel> groups = CompGroupTools.GenerateComparisonGroups(optSets, 99, lotspec, "", options);
            // Stores the groups in the model, as OK does, so later reads find them there.
            LaunchLocalComparisonGroupSetup.SaveComparisonGroups(doc, groups);
            return groups;
        }

        [Fact]
        public void ComparisonGroupsGeneratedFromTheOptionSetsAreReadBackFromTheModel()
        {
            Document doc = NewModelFolder("groups", out string folder);
            string lotspec = Path.Combine(folder, "lotspec.xml");
            var services = new ComparisonGroupServices();
            var optSets = new ObservableCollection<OptSet>(services.GetAllOptSets(lotspec));
            var options = new ObservableCollection<LocalComparisonGroupOptionModel>(services.GetAllLocalComparisonGroupOptions(lotspec));
            // SITE is not for materials, so it offers no group.
            Assert.DoesNotContain(optSets, o => o.Code == "SITE");
            // A model without groups opens on one blank group.
            LocalComparisonGroupModel blank = Assert.Single(services.GetSubComparisonGroups(services.GetLocalComparisonGroups(doc, options, optSets), "", options, optSets));
            Assert.Equal("", blank.OptSet.Code);

            ObservableCollection<LocalComparisonGroupModel> generated = GenerateAndSaveGroups(doc, lotspec);
            // One group for each of the five option sets other than SITE.
            Assert.Equal(5, generated.Count);
            // Fresh groups come ticked and with nothing flagged for the user.
            Assert.All(generated, g => Assert.True(g.IsChecked && !g.IsOptionUserAttention && !g.IsConditionUserAttention));

            // Opened again, the window reads the groups from the model and builds their tree.
            optSets = new ObservableCollection<OptSet>(services.GetAllOptSets(lotspec));
            options = new ObservableCollection<LocalComparisonGroupOptionModel>(services.GetAllLocalComparisonGroupOptions(lotspec));
            // Filled by the ref overload with the deepest level of the tree.
            int? maxLevel = 0;
            IList<LocalComparisonGroupModel> tree = services.GetSubComparisonGroups(services.GetLocalComparisonGroups(doc, options, optSets), "", options, optSets, ref maxLevel);
            // Writes each group as level, set code, option code, compared-to option name and
            // condition, with its sub-groups in brackets, so the whole tree fits one string.
            string Describe(LocalComparisonGroupModel g) => $"{g.LevelNum} {g.OptSet.Code} {g.Option.Code} {g.CompToOptName} {g.Condition}".TrimEnd() + (g.SubComparisonGroups.Count > 0 ? " [" + string.Join(", ", g.SubComparisonGroups.Select(Describe)) + "]" : "");
            // EA is the root; EB, EA-PAT and EA-FP hang under it and EB-PAT under EB, giving three
            // levels.
            Assert.Equal("1 EA A [2 EB B A [3 EB-PAT PAT B B], 2 EA-PAT PAT A A, 2 EA-FP FP A]", Describe(Assert.Single(tree)));
            Assert.Equal(3, maxLevel);
            // Reading the groups back gives the same ids as were generated and saved.
            Assert.Equal(generated.Select(g => g.Id).OrderBy(i => i), services.GetLocalComparisonGroups(doc, options, optSets).Select(g => g.Id).OrderBy(i => i));
        }

        [Fact]
        public void ComparisonOfTwoPendingAsBuiltFilesGivesTheDeltaQuantitiesAsAProcessedFile()
        {
            Document doc = NewModelFolder("comparison", out string folder);
            string lotspec = Path.Combine(folder, "lotspec.xml");
            // The groups must be in the model before they are read back for the comparison.
            GenerateAndSaveGroups(doc, lotspec);
            // The key measure rows apply to both exports in this block.
            using (KeyMeasureRows())
            {
                // EA's key measures: KM-W 100 on wall 100, KM-F 50, KM-T 12 plus 8 on walls 102
                // and 103.
                ExportAsBuilt(Solved(folder, "EA", (100, "W", 100), (101, "F", 50), (102, "T", 12), (103, "T", 8)), "Elev A", "A");
                // EA-PAT's key measures: KM-W 60 plus 50 on walls 100 and 104, KM-F 50, KM-P 30 on
                // wall 105, and no KM-T.
                ExportAsBuilt(Solved(folder, "EA-PAT", (100, "W", 60), (104, "W", 50), (101, "F", 50), (105, "P", 30)), "Elev A patio", "A", "PAT");
            }

            // RefreshComparisonGroups reads the groups from the model; in the Initiate Comparisons
            // dialog only Elev A patio is ticked, and MarkNeededComparisonGroups adds its parent.
            var services = new ComparisonGroupServices();
            var groups = services.GetLocalComparisonGroups(doc, new ObservableCollection<LocalComparisonGroupOptionModel>(services.GetAllLocalComparisonGroupOptions(lotspec)), LotSpecCommon.LotSpecCommon.GetLotSpecOptionSets(lotspec));
            // Only EA-PAT is ticked, and all needed flags start cleared.
            groups.ToList().ForEach(g => { g.IsChecked = g.OptSet.Code == "EA-PAT"; g.IsNeeded = false; });
            // Walking from the end marks a group's compared-to group, and since that group comes
            // earlier in the list, a mark passed up is then passed on again when it is reached.
            for (int i = groups.Count - 1; i >= 0; i--)
            {
                if (groups[i].IsChecked || groups[i].IsNeeded)
                {
                    groups[i].IsNeeded = true;
                    groups.Where(g => g.Id == groups[i].CompareToId).ToList().ForEach(g => g.IsNeeded = true);
                }
            }
            List<LocalComparisonGroupModel> needed = groups.Where(g => g.IsNeeded).ToList();
            // EA-PAT is ticked and EA is its compared-to group, so both are needed and nothing
            // else.
            Assert.Equal(new[] { "EA", "EA-PAT" }, needed.Select(g => g.OptSet.Code));
            // Each needed group's option name is one of its option set's selections.
            Assert.All(needed, g => Assert.Contains(g.OptSet.OptSels, o => o.Code == g.OptionName));

            // ProcessComparisonGroups: the pending files of the needed groups' option sets compared
            // level by level, the ticked group's result stored as a processed file.
            var handler = new DeltaComparisonHandler();
            ObservableCollection<BIMImportFileModel> pendingImports = DeltaComparisonHandler.GetPendingBimImports(4);
            var neededCompGroups = new ObservableCollection<LocalComparisonGroupModel>();
            // The args array is kept so the level count the method writes into its last argument
            // can be read back after the call.
            object[] assignArgs = { needed, pendingImports, neededCompGroups, 0 };
            // The test expects 0 from the assignment.
            Assert.Equal(0, Call(handler, "AssignPendingImportsToComparisonGroups", assignArgs));
            // Levels run from 1 up, so each level is done before the next.
            for (int level = 1; level <= (int)assignArgs[3]; level++)
            {
                foreach (LocalComparisonGroupModel group in neededCompGroups.Where(g => g.LevelNum == level))
                {
                    var deltaImport = new BIMImportFileModel();
                    // Sets up the delta file's header data for the group before its products are
                    // filled.
                    Call(typeof(DeltaComparisonHandler), "CreateProcessedBIMImportFileModel", group, deltaImport);
                    deltaImport.ImportFile.BIMImport.Products = (List<SharedBIMImportProduct>)Call(handler, "CompareProducts", group.PendingImport.ImportFile.BIMImport.Products, group, neededCompGroups, false);
                    group.DeltaImport = deltaImport;
                    // EA's delta is built but not stored, since only EA-PAT is ticked.
                    if (group.IsChecked)
                    {
                        // The stored row's id is kept on the group's delta file.
                        group.DeltaImport.ImportFile.BIMImport.Id = (int)Call(handler, "InsertPendingBIMImport", group.DeltaImport);
                    }
                }
            }

            // Only the ticked group was stored, so there is exactly one processed result.
            BIMImportFileModel processed = DeltaComparisonHandler.GetPendingBimImports(0).Single();
            Assert.StartsWith("Elev A patio - Processed -", processed.ImportFile.FileName);
            Assert.Equal("EA-PAT", processed.ImportFile.BIMImport.Configs[0].Code);
            Assert.Equal("PAT", processed.ImportFile.BIMImport.Options.Single().Code);
            // The option PAT with condition A matches the EA-PAT group in the tree.
            Assert.Equal("A", processed.ImportFile.BIMImport.Options.Single().Condition);
            DeltaComparisonHandler.GetBIMImportFileProducts(processed);
            var delta = processed.ImportFile.BIMImport.Products.ToDictionary(p => p.Name);
            // KM-F is 50 in both sets, so it is not in the delta.
            Assert.Equal(new[] { "KM-P", "KM-T", "KM-W" }, delta.Keys.OrderBy(k => k));
            // KM-W is 110 minus 100, and the test expects only element 100 on it.
            Assert.Equal(10m, delta["KM-W"].Quantity);
            Assert.Equal(new[] { "100" }, delta["KM-W"].ElementIds.Select(e => e.Value));
            // KM-P exists only in EA-PAT, so its whole 30 is the delta.
            Assert.Equal(30m, delta["KM-P"].Quantity);
            // KM-T exists only in EA, so its 12 plus 8 come out as minus 20, on walls 102 and 103.
            Assert.Equal(-20m, delta["KM-T"].Quantity);
            Assert.Equal(new[] { "102", "103" }, delta["KM-T"].ElementIds.Select(e => e.Value));
            Assert.Equal("Level 1", delta["KM-P"].Level);
        }

        [Fact]
        public void MultiHouseSetupPicksTheHouseOfEachSolvedOptionSetInTheAsBuiltExport()
        {
            NewModelFolder("comparison-multihouse", out string folder);
            // The export reads lotspec.xml above "\\SOLVED SETS", which on this system is SOLVED SETS.
            File.Copy(Path.Combine(folder, "lotspec.xml"), Path.Combine(folder, "SOLVED SETS", "lotspec.xml"));
            // Aspen A's option set EA selects A; Aspen B's EB selects B.
            HouseModel[] houses =
            {
                new HouseModel { HouseId = 501, Code = "H-A", Name = "Aspen A", OptSet = LotSpecCommon.LotSpecCommon.GetOptSetByCode(Path.Combine(folder, "lotspec.xml"), "EA") },
                new HouseModel { HouseId = 502, Code = "H-B", Name = "Aspen B", OptSet = LotSpecCommon.LotSpecCommon.GetOptSetByCode(Path.Combine(folder, "lotspec.xml"), "EB") },
            };
            // Each solved model is a copy of the master, with its entities.
            using (KeyMeasureRows())
            {
                // EA-PAT holds A, in Aspen A's set; EB-PAT holds B, in Aspen B's set.
                foreach ((string code, string name, string[] options) in new[] { ("EA-PAT", "Elev A patio", new[] { "A", "PAT" }), ("EB-PAT", "Elev B patio", new[] { "B", "PAT" }) })
                {
                    Document solved = Solved(folder, code, (100, "W", 100));
                    // The houses are saved into each solved model before its export.
                    LaunchPipelineMultiHouseSetup.SavePipelineMultiHouses(solved, houses);
                    ExportAsBuilt(solved, name, options);
                }
            }

            // ConfigCode expects a single import row for the house; EA-PAT went to house 501.
            Assert.Equal("EA-PAT", ConfigCode(BIMImportManager.GetBIMImportByHouseId(501)));
            Assert.Equal("EB-PAT", ConfigCode(BIMImportManager.GetBIMImportByHouseId(502)));
            // A successful export leaves no error log in the export folder.
            Assert.False(File.Exists(Path.Combine(folder, "SOLVED SETS") + "\\ErrorLog.txt"));

            // A house whose selections all lie in the other house's set is passed over for the other.
            HouseModel[] nested =
            {
                new HouseModel { HouseId = 503, Code = "H-C", Name = "Aspen C", OptSet = LotSpecCommon.LotSpecCommon.GetOptSetByCode(Path.Combine(folder, "lotspec.xml"), "EA") },
                new HouseModel { HouseId = 504, Code = "H-D", Name = "Aspen D", OptSet = LotSpecCommon.LotSpecCommon.GetOptSetByCode(Path.Combine(folder, "lotspec.xml"), "EA-FP") },
            };
            using (KeyMeasureRows())
            {
                // EA-FP holds A and FP, so both Aspen C (EA) and Aspen D (EA-FP) have all their
                // selections in it.
                Document solved = Solved(folder, "EA-FP", (100, "W", 100));
                LaunchPipelineMultiHouseSetup.SavePipelineMultiHouses(solved, nested);
                ExportAsBuilt(solved, "Elev A fireplace", "A", "FP");
            }
            // Aspen D, the house with the larger set, gets the EA-FP import.
            Assert.Equal("EA-FP", ConfigCode(BIMImportManager.GetBIMImportByHouseId(504)));

            // Takes the house's one import row, looks up its config by import id and returns the
            // first config's code.
            static string ConfigCode(DataTable imports) => (string)BIMImportConfigManager.GetBIMImportConfigByImportId(Convert.ToInt32(imports.Rows.Cast<DataRow>().Single()["BIMImport_Id"])).Rows[0]["BIMImportConfig_Code"];
        }
    }
}
