/*
 * Exercises the add-in's start-up and its model storage against a document opened from a small
 * JSON model file. Every test goes through the one shared App in TestEnvironment, so IsActive is
 * set explicitly before each check that depends on it. OpenModel supplies the document and UI
 * application. Link and UseSite prepare the linked asset and the pipeline site that house
 * availability reads, and WriteLotSpec supplies the option sets the comparison groups refer to.
 * Settings changed by UseSite are emptied again by ResetSite in a finally block, so later tests
 * see the blank site values TestEnvironment started with.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using LotSpec.Common.Models;
using Xunit;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.PipelineAPI;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// The start: OnStartup's ribbon and pane, the buttons' availability, and what the multi-house
    /// and comparison-group commands store in the model.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void OnStartupRegistersButtonsRevitCanResolve()
        {
            UIControlledApplication uic = new UIControlledApplication();
            // IsActive is cleared first, so the final assertion shows that start-up itself left it
            // false rather than a value left by an earlier test.
            TestEnvironment.App.IsActive = false;
            Result result = TestEnvironment.App.OnStartup(uic);

            List<PushButton> buttons = uic.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>().ToList();
            // Eleven is the full ribbon, and the later comparison with the assembly's command
            // types would also catch a duplicate or a missing button.
            Assert.Equal(11, buttons.Count);
            foreach (PushButton button in buttons)
            {
                // As Revit does: load the assembly by path, find both classes by full name.
                Assembly assembly = Assembly.LoadFrom(button.AssemblyName);
                // GetType returns null rather than throwing when a name is wrong, which is why
                // both assertions test for null first and report the offending name as the
                // message.
                Type command = assembly.GetType(button.ClassName);
                Type availability = assembly.GetType(button.AvailabilityClassName);
                Assert.True(command != null && typeof(IExternalCommand).IsAssignableFrom(command), button.ClassName);
                Assert.True(availability != null && typeof(IExternalCommandAvailability).IsAssignableFrom(availability), button.AvailabilityClassName);
            }
            // Every command class of the add-in has a button (the window classes do not load here).
            Type[] types;
            // GetTypes throws when some types cannot load, and the exception's Types array holds
            // null in their places, so only the loadable types are kept.
            try { types = typeof(App).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
            IEnumerable<string> commands = types.Where(t => typeof(IExternalCommand).IsAssignableFrom(t)).Select(t => t.FullName);
            // Both lists are sorted, so ribbon order does not matter. A command without a button,
            // or a button naming a non-command, makes the sequences differ.
            Assert.Equal(commands.OrderBy(c => c), buttons.Select(b => b.ClassName).OrderBy(c => c));
            // The Release Notes button's text ships inside the add-in.
            Assert.Contains("<html>", LaunchReleaseNotes.GetReleaseNotes());

            // WPF is missing here, so the Condition Browser page cannot be built: start-up fails
            // after the ribbon, no pane is registered and the add-in stays inactive.
            Assert.Equal(Result.Failed, result);
            Assert.False(TestEnvironment.App.IsActive);
            // Checking the pane by its fixed id shows that the failure came before the pane was
            // registered.
            Assert.False(DockablePane.PaneExists(new DockablePaneId(new Guid("{23170DBA-ED61-4192-81DD-37BF9F3B30CE}"))));
        }

        [Fact]
        public void AvailabilityFollowsDocumentAndLinkedHouse()
        {
            string folder = TestEnvironment.NewFolder("availability");
            // ui carries the open document, while noDocument wraps a fresh application with none,
            // for the no-document cases.
            Document doc = OpenModel(folder, out UIApplication ui);
            UIApplication noDocument = new UIApplication(new RevitApplication());
            XrayIsActiveAvailability xray = new XrayIsActiveAvailability();
            IsPipelineHouseAvailability house = new IsPipelineHouseAvailability();
            // Points the pipeline settings at a site file in this folder; the finally block below
            // empties them again because the settings object is shared by all tests.
            UseSite(folder);
            try
            {
                TestEnvironment.App.IsActive = true;
                // IsAlwaysAvailable needs neither a document nor an active add-in, as the last
                // assertion also shows with IsActive false.
                Assert.True(new IsAlwaysAvailable().IsCommandAvailable(noDocument, null));
                Assert.False(xray.IsCommandAvailable(noDocument, null));
                // Xray availability needs both an active add-in and an open document.
                Assert.True(xray.IsCommandAvailable(ui, null));

                Assert.False(house.IsCommandAvailable(ui, null));
                // A Job link is not enough even though the site lists job 7 under house 1; only a
                // link of type House turns availability on.
                Link(doc, "Job", 7);
                Assert.False(house.IsCommandAvailable(ui, null));
                // This link replaces the earlier entity, since Project Information holds one
                // entity per schema.
                Link(doc, "House", 1);
                Assert.True(house.IsCommandAvailable(ui, null));
                Assert.False(house.IsCommandAvailable(noDocument, null));
                // With a password that no longer matches the site user, the same linked House is
                // refused.
                Properties.Settings.Default.PipelinePass = "wrong";
                Assert.False(house.IsCommandAvailable(ui, null));

                // Restoring the password leaves the inactive add-in as the only reason for the
                // next refusals.
                Properties.Settings.Default.PipelinePass = "secret";
                TestEnvironment.App.IsActive = false;
                Assert.False(xray.IsCommandAvailable(ui, null));
                Assert.False(house.IsCommandAvailable(ui, null));
                Assert.True(new IsAlwaysAvailable().IsCommandAvailable(ui, null));
            }
            finally
            {
                ResetSite();
            }
        }

        [Fact]
        public void ComparisonGroupsStoredAreReadBackAsTheirTree()
        {
            string folder = TestEnvironment.NewFolder("compgroups");
            Document doc = OpenModel(folder, out _);
            string lotspec = WriteLotSpec(folder);
            DeltaComparison.ComparisonGroupServices services = new DeltaComparison.ComparisonGroupServices();
            ObservableCollection<OptSet> optSets = LotSpecCommon.LotSpecCommon.GetLotSpecOptionSets(lotspec);
            ObservableCollection<LocalComparisonGroupOptionModel> options = new ObservableCollection<LocalComparisonGroupOptionModel>(services.GetAllLocalComparisonGroupOptions(lotspec));
            // root leaves CompareToId and LevelNum unset, and the read-back below expects "0" and
            // 1 for them.
            LocalComparisonGroupModel root = new LocalComparisonGroupModel { Id = "g1", OptionName = "G2", OptionsId = "0", Condition = "G2", OptSet = optSets.First(o => o.Code == "S-G2") };
            // sub points at root through CompareToId, which is what nests it under root when the
            // tree is rebuilt.
            LocalComparisonGroupModel sub = new LocalComparisonGroupModel { Id = "g2", CompareToId = "g1", CompToOptName = "G2", OptionName = "G3", OptionsId = "0", Condition = "G3", LevelNum = 2, OptSet = optSets.First(o => o.Code == "S-G3") };

            // Saves both groups into the document's storage, as the setup window's OK does.
            LaunchLocalComparisonGroupSetup.SaveComparisonGroups(doc, new[] { root, sub });

            // Read as the setup window and the delta comparison load them.
            IList<LocalComparisonGroupModel> read = services.GetLocalComparisonGroups(doc, options, optSets);
            // An empty parent id asks for the top-level groups; exactly one, root, must come back,
            // with sub attached beneath it.
            LocalComparisonGroupModel readRoot = Assert.Single(services.GetSubComparisonGroups(read, "", options, optSets));
            // Option is resolved from the stored option name against options, so its Code G2 comes
            // from the lot spec file.
            Assert.Equal(("g1", "0", "G2", "G2", "S-G2", 1), (readRoot.Id, readRoot.CompareToId, readRoot.Option.Code, readRoot.Condition, readRoot.OptSet.Code, readRoot.LevelNum));
            LocalComparisonGroupModel readSub = Assert.Single(readRoot.SubComparisonGroups);
            Assert.Equal(("g2", "g1", "G2", "G3", "G3", "S-G3", 2), (readSub.Id, readSub.CompareToId, readSub.CompToOptName, readSub.Option.Code, readSub.Condition, readSub.OptSet.Code, readSub.LevelNum));

            // A second OK replaces the groups.
            LaunchLocalComparisonGroupSetup.SaveComparisonGroups(doc, new[] { root });
            // Had the save appended, the two earlier groups plus root would make three.
            Assert.Single(services.GetLocalComparisonGroups(doc, options, optSets));
        }

        [Fact]
        public void MultiHousesStoredAreReadBackWithTheirOptionSets()
        {
            Document doc = OpenModel(TestEnvironment.NewFolder("multihouse"), out _);
            HouseModel[] houses =
            {
                new HouseModel { HouseId = 1, Code = "A100", Name = "Aspen", OptSet = new OptSet { Code = "S-G2" } },
                new HouseModel { HouseId = 2, Code = "B200", Name = "Birch", OptSet = new OptSet { Code = "S-G3" } },
            };
            // Writes the houses as a list of sub-entities under one entity on Project Information.
            LaunchPipelineMultiHouseSetup.SavePipelineMultiHouses(doc, houses);

            // Read with the calls of its readers (the setup window, the comparison group windows and
            // the as-built export, none of which runs here).
            Entity entity = ProjectInfo(doc).GetEntity(MySchemas.PipelineMultiHousesSchema());
            Schema house = MySchemas.PipelineMultiHouseSchema();
            // The list holds one sub-entity per house in the order saved, and each is read through
            // the single-house schema's fields.
            IList<Entity> read = entity.Get<IList<Entity>>("PipelineMultiHouses");
            Assert.Equal(new[] { "1 A100 Aspen S-G2", "2 B200 Birch S-G3" }, read.Select(e =>
                e.Get<int>(house.GetField("PipelineAssetID")) + " " + e.Get<string>(house.GetField("PipelineAssetCode")) + " " +
                e.Get<string>(house.GetField("PipelineAssetName")) + " " + e.Get<string>(house.GetField("LotSpecOptSetCode"))));

            // With no houses left the entity goes, so the export falls back to the single asset link.
            LaunchPipelineMultiHouseSetup.SavePipelineMultiHouses(doc, new HouseModel[0]);
            // An empty list removes the entity instead of storing zero houses, so GetEntity
            // returns an invalid entity.
            Assert.False(ProjectInfo(doc).GetEntity(MySchemas.PipelineMultiHousesSchema()).IsValid());
        }

        static Document OpenModel(string folder, out UIApplication ui)
        {
            string path = Path.Combine(folder, "model.json");
            // The model holds just the Project Information element, which is where every entity in
            // these tests is stored.
            File.WriteAllText(path, @"{ ""elements"": [ { ""id"": 1, ""class"": ""ProjectInfo"", ""category"": ""OST_ProjectInformation"", ""name"": ""Project Information"" } ] }");
            RevitApplication app = new RevitApplication();
            ui = new UIApplication(app);
            return app.OpenDocumentFile(path);
        }

        /// <summary>
        /// Indexing [0] relies on the model having a Project Information element, which OpenModel
        /// always writes.
        /// </summary>
        static Element ProjectInfo(Document doc) => new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToElements()[0];

        // As Link Pipeline Asset stores it.
        static void Link(Document doc, string type, int id)
        {
            // The fields mirror a linked asset; for id 7 the code becomes C7 and the name N7.
            Schema schema = MySchemas.PipelineAssetSchema();
            Entity entity = new Entity(schema);
            entity.Set("PipelineAssetType", type);
            entity.Set("PipelineAssetID", id);
            entity.Set("PipelineAssetCode", "C" + id);
            entity.Set("PipelineAssetName", "N" + id);
            // SetEntity changes the document, so it runs inside a committed transaction.
            using (Transaction t = new Transaction(doc, "Link Pipeline Asset"))
            {
                t.Start();
                ProjectInfo(doc).SetEntity(entity);
                t.Commit();
            }
        }

        static string WriteLotSpec(string folder)
        {
            string path = Path.Combine(folder, "lotspec.xml");
            // Two option sets, S-G2 and S-G3, each pair one garage choice with the patio, and the
            // comparison group test looks them up by these codes.
            File.WriteAllText(path, @"<LotSpec>
  <OptGroup Name=""Garage"" RequireSel=""true""><OptSel Code=""G2"" Name=""2-car"" IsDefault=""true""/><OptSel Code=""G3"" Name=""3-car""/></OptGroup>
  <OptGroup Name=""Extras"" MultiSel=""true""><OptSel Code=""PAT"" Name=""Patio""/></OptGroup>
  <OptSet Code=""S-G2"" Name=""2-car with patio""><Sel Code=""G2""/><Sel Code=""PAT""/></OptSet>
  <OptSet Code=""S-G3"" Name=""3-car with patio""><Sel Code=""G3""/><Sel Code=""PAT""/></OptSet>
</LotSpec>");
            return path;
        }

        static void UseSite(string folder)
        {
            // One user and two houses; job 7 belongs to house 1, so the availability test can show
            // that a Job link does not count.
            File.WriteAllText(Path.Combine(folder, "site.json"), @"{ ""Users"": [ { ""Name"": ""ann"", ""Password"": ""secret"" } ],
  ""Houses"": [ { ""HouseId"": 1, ""Name"": ""Aspen"", ""PlanNo"": ""A100"" }, { ""HouseId"": 2, ""Name"": ""Birch"", ""PlanNo"": ""B200"" } ],
  ""Jobs"": [ { ""Id"": 7, ""Number"": ""J-0007"", ""HouseId"": 1 } ] }");
            // The user name and password match the file's user entry, and house availability
            // refuses once they differ.
            Properties.Settings.Default.PipelineSitePath = folder;
            Properties.Settings.Default.PipelineUser = "ann";
            Properties.Settings.Default.PipelinePass = "secret";
        }

        static void ResetSite()
        {
            // Empty values are the ones TestEnvironment sets at the start, so later tests see no
            // site.
            Properties.Settings.Default.PipelineSitePath = "";
            Properties.Settings.Default.PipelineUser = "";
            Properties.Settings.Default.PipelinePass = "";
        }
    }
}
