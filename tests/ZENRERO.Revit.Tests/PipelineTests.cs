/*
 * Tests the Pipeline jobs exposed by PipelineAPI.Pipeline against a site kept as site.json in a
 * folder of its own. NewSite writes the site, stores its folder and credentials in
 * Properties.Settings.Default and signs in. Every test calls it first, because the later calls
 * find the site through those settings. NewModel opens a small JSON-described model through the
 * Revit Application. CollectWalls runs the element collector over its walls to produce the
 * products that imports send. Some tests read site.json again after a call, to check what the
 * Pipeline wrote there. Settings and the static wallCondition are shared by all tests in the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using LotSpec.Common.Models;
using Newtonsoft.Json;
using Xunit;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.API.Models;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using ZENRERO.Revit.ScanningEngine;
using Facade = ZENRERO.Revit.LotSpecCommon.LotSpecCommon;
using Site = PipelineIntegrator.Site;
using PL = ZENRERO.Revit.PipelineAPI.Pipeline;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// The Pipeline jobs through PipelineAPI.Pipeline, on a site file of their own.
    /// </summary>
    public class PipelineTests
    {
        /// <summary>
        /// One user, two houses and two jobs. Job 8 is closed, so the active-job list holds only
        /// J-0007. House 1 has three structural options, with ids 10, 11 and 12 named ELEV-A,
        /// ELEV-B and PAT. MaximumLevelComparison is 2.
        /// </summary>
        private const string SiteJson = @"{
  ""Version"": ""1.0.0"", ""MaximumLevelComparison"": 2,
  ""Users"": [ { ""Name"": ""ann"", ""Password"": ""secret"" } ],
  ""Houses"": [ { ""HouseId"": 1, ""Name"": ""Aspen"", ""PlanNo"": ""A100"" }, { ""HouseId"": 2, ""Name"": ""Birch"", ""PlanNo"": ""B200"" } ],
  ""Jobs"": [ { ""Id"": 7, ""Number"": ""J-0007"", ""HouseId"": 1, ""Community"": { ""CommunityName"": ""Oak Hill"", ""CommunityCode"": ""OH"" } },
            { ""Id"": 8, ""Number"": ""J-0008"", ""HouseId"": 2, ""IsClosed"": true } ],
  ""StructuralHouseOptions"": { ""1"": [
    { ""StructuralHouseOptionId"": 1, ""StructuralOption"": { ""Id"": 10, ""Name"": ""ELEV-A"" } },
    { ""StructuralHouseOptionId"": 2, ""StructuralOption"": { ""Id"": 11, ""Name"": ""ELEV-B"" } },
    { ""StructuralHouseOptionId"": 3, ""StructuralOption"": { ""Id"": 12, ""Name"": ""PAT"" } } ] },
  ""Products"": [ ""2x4 Stud"" ]
}";

        /// <summary>
        /// Two stud walls of type 30 on Level 1 (id 10) with areas 200 and 100, so the summed SF
        /// quantity is 300. Base Constraint holds the level as an ElementId, which the condition
        /// reports as the LEVEL parameter.
        /// </summary>
        private const string ModelJson = @"{ ""units"": ""imperial"", ""elements"": [
  { ""id"": 1, ""class"": ""ProjectInfo"", ""category"": ""OST_ProjectInformation"", ""name"": ""Project Information"" },
  { ""id"": 10, ""class"": ""Level"", ""category"": ""OST_Levels"", ""name"": ""Level 1"" },
  { ""id"": 30, ""class"": ""ElementType"", ""category"": ""OST_Walls"", ""name"": ""ZP8 Stud 2x4"" },
  { ""id"": 100, ""class"": ""Wall"", ""category"": ""OST_Walls"", ""name"": ""ZP8 Stud 2x4"", ""typeId"": 30, ""levelId"": 10, ""workset"": ""Workset1"", ""curve"": [[0,0,0],[20,0,0]],
    ""parameters"": [ { ""name"": ""Area"", ""spec"": ""area"", ""value"": 200.0 }, { ""name"": ""Base Constraint"", ""storage"": ""ElementId"", ""value"": 10 } ] },
  { ""id"": 101, ""class"": ""Wall"", ""category"": ""OST_Walls"", ""name"": ""ZP8 Stud 2x4"", ""typeId"": 30, ""levelId"": 10, ""workset"": ""Workset1"", ""curve"": [[0,0,0],[0,10,0]],
    ""parameters"": [ { ""name"": ""Area"", ""spec"": ""area"", ""value"": 100.0 }, { ""name"": ""Base Constraint"", ""storage"": ""ElementId"", ""value"": 10 } ] } ] }";

        /// <summary>
        /// Holds the id of the wall condition once it is inserted. While it is 0, CollectWalls
        /// inserts the condition, so later calls in the same process reuse it.
        /// </summary>
        private static int wallCondition;

        /// <summary>
        /// A new site signed in with the saved site, user and password; returns its folder.
        /// </summary>
        private static string NewSite()
        {
            Assert.NotNull(TestEnvironment.App);
            string folder = TestEnvironment.NewFolder("site");
            File.WriteAllText(Path.Combine(folder, "site.json"), SiteJson);
            var settings = Properties.Settings.Default;
            settings.PipelineSitePath = folder;
            settings.PipelineUser = "ann";
            settings.PipelinePass = "secret";
            settings.QtySrc = "ZENRERO";
            // Signing in answers "successful" only for a known user and password at an existing
            // site.
            Assert.Equal("successful", PL.AuthenticatePipeline());
            return folder;
        }

        private static Site ReadSite(string folder)
        {
            // Reads the site back, to see what the Pipeline calls wrote to site.json.
            return JsonConvert.DeserializeObject<Site>(File.ReadAllText(Path.Combine(folder, "site.json")));
        }

        private static Document NewModel()
        {
            string path = Path.Combine(TestEnvironment.NewFolder("model"), "house.json");
            File.WriteAllText(path, ModelJson);
            // The model file is a JSON description that the Revit Application in the test
            // environment opens as a Document.
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        /// <summary>
        /// Writes the asset link as the link windows and ExportHandler do.
        /// </summary>
        private static void LinkAsset(Document doc, string type, int id, string code, string name)
        {
            // One entity of the asset schema carries the type, id, code and name of the link.
            var entity = new Entity(MySchemas.PipelineAssetSchema());
            entity.Set("PipelineAssetType", type);
            entity.Set("PipelineAssetID", id);
            entity.Set("PipelineAssetCode", code);
            entity.Set("PipelineAssetName", name);
            // The link is stored on the model's project information element.
            Element projectInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList()[0];
            // Changes to an element's storage need an open transaction, committed afterwards.
            using (var t = new Transaction(doc, "Link Pipeline Asset"))
            {
                t.Start();
                projectInfo.SetEntity(entity);
                t.Commit();
            }
        }

        /// <summary>
        /// The Export preview's collector run over the checked Walls category with one condition
        /// on the model's stud walls, as ExportHandler.DoExport makes it.
        /// </summary>
        private static ElementCollector CollectWalls(Document doc)
        {
            if (wallCondition == 0)
            {
                // The condition filters Walls by type name, names the product "2x4 Stud" with
                // description "Stud wall", takes its quantity from Area in SF, and adds a LEVEL
                // parameter from Base Constraint.
                wallCondition = ConditionsManager.InsertCondition(ComponentsManager.GetComponentId("Walls"), 1, "Type = ZP8 Stud 2x4", "\"2x4 Stud\"", "\"Stud wall\"", 0, "'Area'", "SF", 0, "LEVEL", "Base Constraint", 0);
            }
            var collector = new ElementCollector { CollectConditionedData = true };
            // Elements that do not fall into any group go to this one group.
            var unassigned = new ConditionGroup { AlternateName = "Unassigned" };
            foreach (DataRow row in ComponentsManager.GetComponents().Rows)
            {
                var component = new Component(row);
                // Only the Walls component is collected, matching the one checked category.
                if (component.Name == "Walls")
                {
                    collector.CollectTheConditionedData(component, doc, new List<ConditionGroup> { unassigned });
                }
            }
            // Summing merges the two wall rows into one 2x4 Stud product of 300 SF with element
            // ids 100 and 101.
            collector.SumProducts(ref doc);
            return collector;
        }

        [Fact]
        public void SignInAnswersByUserPasswordAndSite()
        {
            string folder = NewSite();
            Assert.False(string.IsNullOrEmpty(Properties.Settings.Default.PipelineSignature));
            // Signing in stores a signature in the settings and the same value on the user in
            // site.json.
            Assert.Equal(Properties.Settings.Default.PipelineSignature, ReadSite(folder).Users[0].Signature);

            Properties.Settings.Default.PipelinePass = "wrong";
            // A wrong password answers InvalidUser.
            Assert.Equal("InvalidUser", PL.AuthenticatePipeline());

            Properties.Settings.Default.PipelinePass = "secret";
            Properties.Settings.Default.PipelineSitePath = Path.Combine(folder, "missing");
            // A folder with no site answers InvalidSite and resets the current Pipeline version to
            // "0.0.0".
            Assert.Equal("InvalidSite", PL.AuthenticatePipeline());
            Assert.Equal("0.0.0", Properties.Settings.Default.CurrentPipelineVersion);
        }

        [Fact]
        public void AssetIsLinkedAndReadBack()
        {
            NewSite();
            Document doc = NewModel();
            HouseModel house = PL.GetAllHousesFromPipeline().Single(h => h.Name == "Aspen");
            // Only job 7 is active, because job 8 is closed.
            SharedJob job = Assert.Single(PL.GetAllActiveJobsFromPipeline());

            LinkAsset(doc, "House", house.HouseId, house.PipelineHouse.PlanNo, house.Name);
            Assert.Equal("Aspen", API.Utils.getHouseNameFromProject(doc));
            Assert.Equal("A100", API.Utils.getHouseCodeFromProject(doc));
            // With only a house linked, the job code is an empty string.
            Assert.Equal("", API.Utils.getJobCodeFromProject(doc));
            var ui = new UIApplication(doc.Application);
            // The command's availability check is made with the app marked active; the finally
            // block clears the flag again.
            App.thisApp.IsActive = true;
            try
            {
                Assert.True(new IsPipelineHouseAvailability().IsCommandAvailable(ui, null));

                // SetEntity on the same schema replaces the house link with the job link.
                LinkAsset(doc, "Job", job.Id, job.Number, job.House.Name);
                Assert.Equal("J-0007", API.Utils.getJobCodeFromProject(doc));
                // The community code comes from the job's Community in the site.
                Assert.Equal("OH", API.Utils.getCommunityCodeFromProject(doc));
                // The house command is not available once a job is linked.
                Assert.False(new IsPipelineHouseAvailability().IsCommandAvailable(ui, null));
            }
            finally
            {
                App.thisApp.IsActive = false;
            }

            // Unlink as Settings does: the entity of the schema's GUID is deleted.
            Element projectInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList()[0];
            using (var t = new Transaction(doc, "Unlink Pipeline Asset"))
            {
                t.Start();
                projectInfo.DeleteEntity(Schema.Lookup(new Guid("B3DD2B71-7E09-4D08-A118-552ADB3BDC16")));
                t.Commit();
            }
            // With the entity deleted, the house name answers empty.
            Assert.Equal("", API.Utils.getHouseNameFromProject(doc));
        }

        [Fact]
        public void QuantitiesAreSentAsABimImport()
        {
            string folder = NewSite();
            Document doc = NewModel();
            ElementCollector collector = CollectWalls(doc);

            // default(Configuration) gives a configuration with no name or code, so only the
            // options list has to be set.
            Configuration configuration = default(Configuration);
            configuration.options = new List<OptionInformation>();
            // A PlusMinus send is listed below as a Pre-Import Modification file.
            Assert.True(PL.CreateBIMImportToPipeline(collector, "House", "Aspen", "A100", 1, configuration, "PlusMinus"));

            SharedBIMImportFile file = Assert.Single(PL.GetBIMImportFiles("1"));
            Assert.Equal("Pre-Import Modification", file.TypeName);
            Assert.Equal("ZENRERO", file.SourceName);
            SharedBIMImportProduct product = file.BIMImport.Products.Single(p => p.Name == "2x4 Stud");
            Assert.Equal("Stud wall", product.Description);
            Assert.Equal("SF", product.Unit);
            // 300 is the summed area of the two walls, 200 plus 100.
            Assert.Equal(300m, product.Quantity);
            Assert.Equal("Level 1", product.Level);
            Assert.Equal("Level 1", product.Parameters.Single(p => p.Name == "LEVEL").Value);
            // Sorted, because the order of element ids is not asserted here.
            Assert.Equal(new[] { "100", "101" }, product.ElementIds.Select(e => e.Value).OrderBy(v => v));

            // A second send of the same collector as No Modifications.
            Assert.True(PL.CreateBIMImportToPipeline(collector, "House", "Aspen", "A100", 1, configuration, "No Modifications"));
            SharedBIMImport baseImport = ReadSite(folder).Imports.Last().BIMImport;
            Assert.Equal("No Modifications", baseImport.ImportType);
            // Even with an empty options list, the No Modifications import carries one option
            // named BASE.
            Assert.Equal("BASE", Assert.Single(baseImport.Options).Name);
        }

        [Fact]
        public void ComparisonGroupsAreSetReadBackAndDeleted()
        {
            NewSite();
            // The structural options of house 1, in the order they appear in the site.
            Assert.Equal(new[] { "ELEV-A", "ELEV-B", "PAT" }, PL.GetStructuralHouseOptions("1").Select(o => o.StructuralOption.Name));

            // OptionsId 10 is the structural option id of ELEV-A. The returned id is kept so that
            // the sub-group can point at it.
            var parent = new ComparisonGroupModel { HouseId = "1", OptionsId = "10" };
            parent.Options.Add(new ComparisonGroupOptionModel { Code = "A" });
            parent.Id = PL.SetHouseComparisonGroupToPipeline(parent);
            // CompareToId ties the sub-group to the parent, and OptionsId 12 is PAT.
            var sub = new ComparisonGroupModel { HouseId = "1", CompareToId = parent.Id, OptionsId = "12", Condition = "ELEV-A" };
            sub.Options.Add(new ComparisonGroupOptionModel { Code = "A-PAT" });
            sub.Id = PL.SetHouseComparisonGroupToPipeline(sub);
            sub.Condition = "ELEV-A and ELEV-B";
            // Sending a group that already has an Id updates it and returns the same Id instead of
            // adding a new group.
            Assert.Equal(sub.Id, PL.SetHouseComparisonGroupToPipeline(sub));

            ObservableCollection<ComparisonGroupModel> groups = PL.GetHouseComparisonGroupsFromPipeline("1");
            Assert.Equal(2, groups.Count);
            ComparisonGroupModel readParent = groups.Single(g => g.Id == parent.Id);
            // A top-level group reads back with CompareToId "0".
            Assert.Equal("0", readParent.CompareToId);
            // OptionName is resolved from OptionsId through the house's structural options.
            Assert.Equal("ELEV-A", readParent.OptionName);
            Assert.Equal("A", Assert.Single(readParent.Options).Code);
            // Each read-back option records its group's id as ParentCGM.
            Assert.Equal(parent.Id, readParent.Options[0].ParentCGM);
            ComparisonGroupModel readSub = groups.Single(g => g.CompareToId == parent.Id);
            Assert.Equal("PAT", readSub.OptionName);
            Assert.Equal("ELEV-A and ELEV-B", readSub.Condition);
            Assert.Equal("A-PAT", Assert.Single(readSub.Options).Code);

            // Deleting the parent also removes its sub-group, so nothing is left for the house.
            PL.DeleteComparisonGroup("1", parent.Id);
            Assert.Empty(PL.GetHouseComparisonGroupsFromPipeline("1"));
        }

        [Fact]
        public void ComparisonGroupsAreBuiltFromTheLotSpecOptionSets()
        {
            NewSite();
            string path = LotSpecAndPendingTests.NewLotSpecXml();
            var optSets = new ObservableCollection<OptSet>(Facade.GetLotSpecOptionSets(path));
            // A blank set at index 0 shifts the others: optSets[1] is A, optSets[3] is A-PAT and
            // optSets[4] is B-PAT.
            optSets.Insert(0, new OptSet());
            // The site's MaximumLevelComparison of 2, plus one, gives 3.
            int max = PL.GetDeltaAsBuiltMaximumLevelComparison() + 1;

            // The generator reads the LotSpec and Pipeline options of the house, then stops where
            // it loads its option-match dialog (no WPF here); its group builders run from there.
            Assert.IsType<TypeLoadException>(Record.Exception(() => CompGroupTools.GenerateComparisonGroups(optSets, max, path, "1")));
            // A base group built from the ELEV-A selection with an empty set.
            ComparisonGroupModel top = CompGroupTools.CreateBaseCompGroup(optSets[1].OptSels[0], new OptSet());
            ComparisonGroupModel patio = CompGroupTools.CreateSubCompGroup(top, optSets[3]);
            ComparisonGroupModel twoAway = CompGroupTools.CreateSubCompGroup(top, optSets[4]);

            // A-PAT under the top group sits at level 2.
            Assert.Equal(2, patio.LevelNum);
            // B-PAT is flagged for the user's attention; only the top and patio groups are stored,
            // so the site holds two groups.
            Assert.True(twoAway.IsOptionUserAttention);
            ObservableCollection<ComparisonGroupModel> groups = PL.GetHouseComparisonGroupsFromPipeline("1");
            Assert.Equal(2, groups.Count);
            ComparisonGroupModel readTop = groups.Single(g => g.Id == top.Id);
            Assert.Equal("0", readTop.CompareToId);
            Assert.Equal("ELEV-A", readTop.OptionName);
            // The stored option code holds the selection's name, "Elevation A", not its code.
            Assert.Equal("Elevation A", readTop.Options[0].Code);
            ComparisonGroupModel readPatio = groups.Single(g => g.Id == patio.Id);
            Assert.Equal(top.Id, readPatio.CompareToId);
            // The sub-group's option is PAT, the selection A-PAT adds to the top group, and its
            // option code is the set's name.
            Assert.Equal("PAT", readPatio.OptionName);
            Assert.Equal("Elevation A with patio", readPatio.Options[0].Code);
        }

        [Fact]
        public void PendingFilesAreUploadedAndLeaveThePendingDatabase()
        {
            string folder = NewSite();
            LotSpecAndPendingTests.NewPendingDatabase();
            // The pending import belongs to house 1 and uses the set name "Elevation A" as both
            // name and code.
            int importId = LotSpecAndPendingTests.WritePendingImport(1, "Elevation A");

            // The pending list as PipelineHouseMaterialFileManagement.GetPendingImports reads it.
            DataRow row = Assert.Single(BIMImportManager.GetBIMImportByHouseId(1).Rows.Cast<DataRow>());
            DataRow config = BIMImportConfigManager.GetBIMImportConfigByImportId(importId).Rows[0];
            var import = new SharedBIMImport
            {
                Id = Convert.ToInt32(row["BIMImport_Id"]), ImportName = Convert.ToString(row["BIMImport_Name"]),
                AssetId = 1, AssetName = "Aspen", AssetNumber = "A100", AssetType = "House", SourceName = Properties.Settings.Default.QtySrc, ImportType = "Pending",
                Configs = new List<SharedBIMImportConfig> { new SharedBIMImportConfig { Name = Convert.ToString(config["BIMImportConfig_Name"]), Code = Convert.ToString(config["BIMImportConfig_Code"]) } },
                Options = BIMImportOptionManager.GetBIMImportOptionByImportId(importId).Rows.Cast<DataRow>().Select(o => new SharedBIMImportOption { Name = Convert.ToString(o["BIMImportOption_Name"]), Code = Convert.ToString(o["BIMImportOption_Code"]) }).ToList(),
                Products = BIMImportProductManager.GetBIMImportProductsByImportId(importId).Rows.Cast<DataRow>().Select(p => new SharedBIMImportProduct
                {
                    Name = Convert.ToString(p["BIMImportProduct_Name"]), Quantity = Convert.ToDecimal(p["BIMImportProduct_Quantity"]), Level = Convert.ToString(p["BIMImportProduct_Level"]),
                    ElementIds = BIMImportProductElementIdsManager.GetBIMImportElementIdsByProductId(Convert.ToInt32(p["BIMImportProduct_Id"])).Rows.Cast<DataRow>().Select(e => new SharedBIMImportProductElementIds { Value = Convert.ToString(e["BIMImportProductElementIds_Value"]) }).ToList()
                }).ToList()
            };

            // UploadPendingFiles: sent as an as-built import without its local id, then deleted locally.
            import.ImportSourceType = "API_Call";
            import.ImportType = "As Built";
            import.Id = 0;
            // The import is sent first; the local rows are deleted only after the send answers
            // true.
            Assert.True(PL.SendProductsToPipeline(import));
            Assert.Equal(1, BIMImportManager.DeleteBIMImport(importId));

            // Nothing pending remains for the house.
            Assert.Empty(BIMImportManager.GetBIMImportByHouseId(1).Rows);
            SharedBIMImportFile file = Assert.Single(PL.GetBIMImportFiles("1"));
            Assert.Equal("As Built", file.TypeName);
            // The configuration name written locally survives the upload.
            Assert.Equal("Elevation A", file.BIMImport.Configs[0].Name);
            SharedBIMImportProduct stud = file.BIMImport.Products.Single(p => p.Name == "2x4 Stud");
            Assert.Equal("Level 1", stud.Level);
            // Element ids arrive in the order they were written locally.
            Assert.Equal(new[] { "100", "101" }, stud.ElementIds.Select(e => e.Value));
            // The asset id set on the upload is what site.json records.
            Assert.Equal(1, ReadSite(folder).Imports[0].BIMImport.AssetId);
        }

        [Fact]
        public void UploadedImportsAreListedPreviewedComparedAndDeleted()
        {
            string folder = NewSite();
            Document doc = NewModel();
            ElementCollector collector = CollectWalls(doc);
            // ELEV-C is not a structural option of house 1, so the preview lists it as missing.
            var configuration = new Configuration { name = "Elevation A", code = "A", options = new List<OptionInformation> { new OptionInformation { code = "ELEV-A" }, new OptionInformation { code = "ELEV-C" } } };
            Assert.True(PL.CreateBIMImportToPipeline(collector, "House", "Aspen", "A100", 1, configuration, "As Built"));
            Properties.Settings.Default.QtySrc = "OTHER";
            // The same import sent again under source OTHER.
            Assert.True(PL.CreateBIMImportToPipeline(collector, "House", "Aspen", "A100", 1, configuration, "As Built"));
            // The listing follows the current QtySrc: under OTHER only that source's import is
            // listed, and under ZENRERO only the first one.
            Assert.Single(PL.GetBIMImportFiles("1"));
            Properties.Settings.Default.QtySrc = "ZENRERO";
            SharedBIMImportFile file = Assert.Single(PL.GetBIMImportFiles("1"));
            Assert.Equal("ZENRERO", file.SourceName);
            Assert.Equal("Level 1", file.BIMImport.Products.Single(p => p.Name == "2x4 Stud").Level);

            SharedBIMImportPreview preview = PL.GetBIMImportPreview(file.BIMImport.Id.ToString());
            Assert.Equal("ELEV-C", Assert.Single(preview.BIMImportPreviewMissingOptions).BIMImportOption_Name);
            // The stud product is in the site's product list, so it is not reported as missing.
            Assert.DoesNotContain(preview.BIMImportPreviewMissingProducts, p => p.BIMImportProduct_Name == "2x4 Stud");

            // InitiatePipelineComparison: the import's configuration has a comparison group.
            var group = new ComparisonGroupModel { HouseId = "1", OptionsId = "10" };
            // The group's option code matches the import's configuration name, which is what the
            // comparison below relies on.
            group.Options.Add(new ComparisonGroupOptionModel { Code = "Elevation A" });
            PL.SetHouseComparisonGroupToPipeline(group);
            Assert.Contains(PL.GetHouseComparisonGroupsFromPipeline("1"), g => g.Options[0].Code == file.BIMImport.Configs[0].Name);
            PL.InitiateComparisonInPipeline(new SharedBIMImportCalculateComparisonData { BIMImportIds = new List<int> { file.BIMImport.Id } });
            // After the comparison runs, the file's type name contains "Processed".
            Assert.Contains("Processed", Assert.Single(PL.GetBIMImportFiles("1")).TypeName);

            // Deleting by id removes the ZENRERO import only.
            Assert.True(PL.DeleteBIMImportById(file.BIMImport.Id.ToString()));
            Assert.Empty(PL.GetBIMImportFiles("1"));
            // The OTHER import is still in site.json, although the ZENRERO listing is now empty.
            Assert.Single(ReadSite(folder).Imports);
        }
    }
}
