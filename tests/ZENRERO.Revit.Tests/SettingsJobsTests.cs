/*
 * Runs the jobs behind the Settings window's buttons without constructing the window. It stores
 * per-model choices in extensible storage on Project Information, exports the settings lists as
 * JSON and imports them into another database or units file, and checks the global rounding value
 * in the as-built XML writer. The helpers repeat the window's steps: ChooseDatabase points
 * EasyData at a SQLite file, the list builders read each manager's rows into observable
 * collections, Export writes a list beside the database, and Import reads it back.
 * Properties.Settings.Default, EasyData.StrConnection and Unit.xmlpath are static and shared with
 * other tests, so each fact that changes one restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using Xunit;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.DataAccess.Tools;
using ZENRERO.Revit.DeltaComparison;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.Helpers;
using ZENRERO.Pipeline.SharedLib;
using SettingsWindow = ZENRERO.Revit.Views.Settings;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// Jobs of the Settings window (WPF, never constructed here): each test makes the calls that
    /// sit beneath the window's buttons, in the order the window makes them.
    /// </summary>
    public class SettingsJobsTests
    {
        #region Helpers
        /// <summary>
        /// What BtnBrowseDB_Click does with the chosen file (less its Save() of the user settings
        /// file, which test runs share).
        /// </summary>
        static void ChooseDatabase(string path)
        {
            // The connection string is built from the setting, so the setting is assigned first.
            // The manager calls that follow in a fact use this file.
            Properties.Settings.Default.SQLiteDbDirectory = path;
            EasyData.StrConnection = "Data Source=" + Properties.Settings.Default.SQLiteDbDirectory;
        }

        static string NewDatabase(string name)
        {
            // Each call makes a new folder and a database built by the schema script, so two facts
            // never share rows through it.
            string path = Path.Combine(TestEnvironment.NewFolder(name), "ZENRERO.s3db");
            TestEnvironment.RunScript(path, Path.Combine(TestEnvironment.DataFolder, "ZENRERO.sql"));
            return path;
        }

        /// <summary>
        /// UtilizeStreamWriter: the file name (with its leading backslash) is appended to the
        /// database's folder.
        /// </summary>
        static string Export(string databasePath, string fileName, object list)
        {
            // The file names start with a backslash, so plain concatenation appends them to the
            // folder. Path.Combine would treat such a name as rooted and drop the folder.
            string file = new FileInfo(databasePath).Directory.FullName + fileName;
            using (StreamWriter writer = File.CreateText(file))
            {
                JsonSerializer serializer = new JsonSerializer();
                if (fileName == SettingsWindow.UnitJson) serializer.TypeNameHandling = TypeNameHandling.None;
                serializer.Serialize(writer, list);
            }
            // The full path is returned so the import half of a fact can read the same file.
            return file;
        }

        /// <summary>
        /// Reads the whole file and deserializes it into an observable collection of T.
        /// </summary>
        static ObservableCollection<T> Import<T>(string file) => JsonHelpers.DeserializeObservableCollection<T>(File.ReadAllText(file));

        // The lists as the window's Refresh* methods build them from the database.
        static ObservableCollection<SwingAlias> Handings() => new ObservableCollection<SwingAlias>(SwingAliasManager.GetAll().Rows.Cast<DataRow>()
            .Select(r => new SwingAlias { Id = Convert.ToInt32(r["SwingAlias_Id"]), L = Convert.ToString(r["L"]), R = Convert.ToString(r["R"]), Name = Convert.ToString(r["Name"]), Category = new Component(r) }));
        static ObservableCollection<LevelAlias> LevelAliases() => new ObservableCollection<LevelAlias>(LevelAliasManager.GetAll().Rows.Cast<DataRow>()
            .Select(r => new LevelAlias { Name = Convert.ToString(r["Name"]), Alias = Convert.ToString(r["Alias"]), Id = Convert.ToInt32(r["LevelAlias_Id"]) }));
        static ObservableCollection<ConditionGroup> ConditionGroups() => new ObservableCollection<ConditionGroup>(ConditionGroupsManager.GetAll().Rows.Cast<DataRow>().Select(r => new ConditionGroup(r)));
        static ObservableCollection<Formula> Formulas() => new ObservableCollection<Formula>(ConditionFormulasManager.GetAll().Rows.Cast<DataRow>().Select(r => new Formula(r)));
        /// <summary>
        /// Each range group is loaded with its own ranges by group id. An exported group therefore
        /// carries its ranges inside it, and Snapshot can list them.
        /// </summary>
        static ObservableCollection<RangeGroup> RangeGroups() => new ObservableCollection<RangeGroup>(RangeGroupsManager.GetAll().Rows.Cast<DataRow>().Select(r =>
        {
            var rg = new RangeGroup(r);
            rg.Ranges = new ObservableCollection<Business.Range>(RangesManager.GetRangesByRangeGroupId(rg.Id).Rows.Cast<DataRow>().Select(x => new Business.Range(x)));
            return rg;
        }));
        /// <summary>
        /// Pipeline, type and parameter aliases hold the component id as a plain integer, which the
        /// export filters and the import keys compare.
        /// </summary>
        static ObservableCollection<PipelineParameterAlias> PipelineAliases() => new ObservableCollection<PipelineParameterAlias>(PipelineAliasManager.GetAll().Rows.Cast<DataRow>()
            .Select(r => new PipelineParameterAlias { Type = Convert.ToString(r["PipelineAlias_Type"]), Alias = Convert.ToString(r["PipelineAlias_Alias"]), DescriptionAlias = Convert.ToString(r["PipelineAlias_DescriptionAlias"]), Component = Convert.ToInt32(r["Components_Id"]), Id = Convert.ToInt32(r["PipelineAlias_Id"]) }));
        static ObservableCollection<TypeAlias> TypeAliases() => new ObservableCollection<TypeAlias>(TypeAliasManager.GetAll().Rows.Cast<DataRow>()
            .Select(r => new TypeAlias { Type = Convert.ToString(r["TypeAlias_SourceType"]), Alias = Convert.ToString(r["TypeAlias_Alias"]), Component = Convert.ToInt32(r["Components_Id"]), Id = Convert.ToInt32(r["TypeAlias_Id"]) }));
        static ObservableCollection<ParameterAlias> ParameterAliases() => new ObservableCollection<ParameterAlias>(ParameterAliasManager.GetAll().Rows.Cast<DataRow>()
            .Select(r => new ParameterAlias { Parameter = Convert.ToString(r["ParameterAlias_Parameter"]), Alias = Convert.ToString(r["ParameterAlias_Alias"]), Component = Convert.ToInt32(r["Components_Id"]), Id = Convert.ToInt32(r["ParameterAlias_Id"]) }));
        static ObservableCollection<RoomAbbreviation> RoomAbbreviations() => new ObservableCollection<RoomAbbreviation>(RoomAbbreviationsManager.GetAll().Rows.Cast<DataRow>()
            .Select(r => new RoomAbbreviation { Name = Convert.ToString(r["RoomAbbreviations_Name"]), Abbreviation = Convert.ToString(r["RoomAbbreviations_Abbreviation"]), Id = Convert.ToInt32(r["RoomAbbreviations_Id"]) }));

        /// <summary>
        /// Being a property, it queries whichever database is current each time it is read.
        /// </summary>
        static int Walls => EasyData.FillInteger("SELECT Components_Id FROM Components WHERE Components_Type = 'Walls'");

        static Document NewModel(string name)
        {
            // The model holds one element, Project Information with id 1, which is all the
            // per-model settings need.
            string file = Path.Combine(TestEnvironment.NewFolder(name), "model.json");
            File.WriteAllText(file, "{ \"units\": \"imperial\", \"elements\": [ { \"id\": 1, \"class\": \"ProjectInfo\", \"category\": \"OST_ProjectInformation\", \"name\": \"Project Information\" } ] }");
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(file);
        }

        /// <summary>
        /// What SaveOptionManagementMethodSettings, SaveFileExportSettings and SaveFileNamingSettings
        /// each do: one sub-entity per choice, the old list deleted, the new one set on Project
        /// Information in a transaction.
        /// </summary>
        static void StoreChoices(Document doc, Schema listSchema, string listField, Schema itemSchema, string nameField, params (string name, bool isChecked)[] choices)
        {
            // Builds one item entity per choice, holding its name and its checked state.
            List<Entity> entities = choices.Select(c =>
            {
                Entity e = new Entity(itemSchema);
                e.Set(nameField, c.name);
                e.Set("IsChecked", c.isChecked);
                return e;
            }).ToList();
            // Project Information carries these lists. In NewModel's model it is the only element.
            Element propertyElement = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList()[0];
            using (Transaction t = new Transaction(doc, "Save"))
            {
                // Changing an element's entities modifies the document, so the change runs inside
                // a started and committed transaction.
                t.Start();
                // Removing the list stored earlier means a second call leaves only the new
                // choices, which the per-model fact relies on when it saves twice.
                if (propertyElement.GetEntity(listSchema).IsValid()) propertyElement.DeleteEntity(listSchema);
                Entity entity = new Entity(listSchema);
                // The cast makes Entity.Set's type argument IList<Entity>, the type Revit uses for
                // array fields. Inference would otherwise pick List<Entity>.
                entity.Set(listField, (IList<Entity>)entities);
                propertyElement.SetEntity(entity);
                t.Commit();
            }
        }
        #endregion

        [Fact]
        public void PerModelSettingsAreStoredAndReadBackByTheirReaders()
        {
            Document doc = NewModel("permodel");
            // Option methods: LotSpec is checked and RDO is not.
            StoreChoices(doc, MySchemas.ProjectOptionMethodsSchema(), "Methods", MySchemas.ProjectOptionMethodSchema(), "OptionMethodName", ("LotSpec", true), ("RDO", false));
            // XML and Excel are both off, and the as-built writer at the end of this fact depends
            // on that.
            StoreChoices(doc, MySchemas.FileGenerationTypesSchema(), "FileTypes", MySchemas.FileTypeSchema(), "FileType", ("XML", false), ("Excel", false));
            StoreChoices(doc, MySchemas.FileNameGenerationTypesSchema(), "FileNamingTypes", MySchemas.FileNamingTypeSchema(), "FileNamingType", ("Option Set Code", true), ("Option Set Name", true));
            // OK pressed twice: the second save replaces the first list.
            StoreChoices(doc, MySchemas.FileNameGenerationTypesSchema(), "FileNamingTypes", MySchemas.FileNamingTypeSchema(), "FileNamingType", ("Option Set Code", false), ("Option Set Name", true));

            // Export's GetReportByInfo (inside the Export window) reads the methods by name.
            Element projInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList()[0];
            // Reads the stored list back and maps each method name to its IsChecked value.
            var methods = projInfo.GetEntity(MySchemas.ProjectOptionMethodsSchema()).Get<IList<Entity>>("Methods")
                .ToDictionary(m => m.Get<string>(MySchemas.ProjectOptionMethodSchema().GetField("OptionMethodName")), m => m.Get<bool>(MySchemas.ProjectOptionMethodSchema().GetField("IsChecked")));
            Assert.True(methods["LotSpec"]);
            Assert.False(methods["RDO"]);

            // The comparison export naming.
            Assert.False(DeltaComparisonHandler.GetOptionSetCodeIsChecked(doc));
            Assert.True(DeltaComparisonHandler.GetOptionSetNameIsChecked(doc));
            // A configuration with both a code (OS1) and a name (Garage Left), so the file name
            // shows which of the two the naming uses.
            var bifm = new BIMImportFileModel(new SharedBIMImportFile { BIMImport = new SharedBIMImport { Configs = new List<SharedBIMImportConfig> { new SharedBIMImportConfig { Code = "OS1", Name = "Garage Left" } } } });
            string folder = TestEnvironment.NewFolder("naming");
            // With only the name checked, the file is "Garage Left - Processed.xlsx" in the given
            // folder, without the code.
            Assert.Equal(Path.Combine(folder, "Garage Left - Processed.xlsx"),
                new ComparisonExportServices().GetFullNameOfComparisonExportFile(bifm, DeltaComparisonHandler.GetOptionSetCodeIsChecked(doc), DeltaComparisonHandler.GetOptionSetNameIsChecked(doc), folder));

            // The as-built writer: with XML and Excel off, the file the caller opened is removed.
            string xml = Path.Combine(folder, "asbuilt.xml");
            // The caller opens the FileStream. With both file types off, the writer leaves no file
            // behind, which File.Exists checks.
            var collector = new ScanningEngine.ElementCollector();
            collector.SaveSolve_AsBuiltXML(new FileStream(xml, FileMode.Create), ref doc, new API.Models.Configuration { name = "OS1", options = new List<API.Models.OptionInformation>() }, "House", "H1");
            Assert.False(File.Exists(xml));
        }

        [Fact]
        public void SettingsListsExportedAsJsonImportIntoAnEmptyDatabaseWithTheSameRows()
        {
            // Both databases come from the same script. The fact relies on the Walls id being the
            // same in both, since the imports filter by the source's id and Snapshot compares
            // component ids.
            string source = NewDatabase("json-source");
            string target = NewDatabase("json-target");
            var files = new Dictionary<string, string>();
            try
            {
                ChooseDatabase(source);
                int walls = Walls;
                // One row per list, with two ranges under one range group. After rg.Create, the
                // ranges take rg.Id as their group.
                new SwingAlias { Category = new Component { Id = walls }, Name = "Swing", L = "LH", R = "RH" }.Create();
                new LevelAlias { Name = "Level 1", Alias = "L1" }.Create();
                new ConditionGroup { Name = "Framing" }.Create();
                new Formula { Value = "[Area] * 1.1" }.Create();
                var rg = new RangeGroup { Name = "Heights", TargetParam = "Height" };
                rg.Create();
                new Business.Range { RangeGroupId = rg.Id, StartValue = "0", EndValue = "8", KMDisplayValue = "LOW", DescriptionDisplayValue = "Low wall" }.Create();
                new Business.Range { RangeGroupId = rg.Id, StartValue = "8", EndValue = "12", KMDisplayValue = "HIGH", DescriptionDisplayValue = "High wall" }.Create();
                new PipelineParameterAlias { Component = walls, Type = "Generic - 8\"", Alias = "KM-W8", DescriptionAlias = "8 in wall" }.Create();
                new TypeAlias { Component = walls, Type = "Generic - 8\"", Alias = "W8" }.Create();
                new ParameterAlias { Component = walls, Parameter = "Unconnected Height", Alias = "HEIGHT" }.Create();
                new RoomAbbreviation { Name = "Bedroom", Abbreviation = "BR" }.Create();

                // Export: whole lists, and per checked category for the three alias lists (QueryItems).
                files["Handing"] = Export(source, SettingsWindow.HandingJson, Handings());
                files["LevelAlias"] = Export(source, SettingsWindow.LevelAliasJson, LevelAliases());
                files["ConditionGroups"] = Export(source, SettingsWindow.ConditionGroupsJson, ConditionGroups());
                files["QuantityFormulas"] = Export(source, SettingsWindow.QuantityFormulaJson, Formulas());
                files["RangeGroups"] = Export(source, SettingsWindow.RangeGroupJson, RangeGroups());
                files["PipelineAlias"] = Export(source, SettingsWindow.PipelineValueJson, PipelineAliases().Where(a => a.Component == walls).ToList());
                files["TypeAlias"] = Export(source, SettingsWindow.TypeAliasJson, TypeAliases().Where(a => a.Component == walls).ToList());
                files["ParameterAlias"] = Export(source, SettingsWindow.ParameterAliasJson, ParameterAliases().Where(a => a.Component == walls).ToList());
                files["RoomAbbreviation"] = Export(source, SettingsWindow.RoomAbbreviationJson, RoomAbbreviations());
                // The source snapshot has ten rows: one per list, except the range group, which
                // gives one row per range and so two.
                var expected = Snapshot();
                Assert.Equal(10, expected.Count);

                // Import into the empty database, as ProcessImportJsonFile and the Process* methods do.
                ChooseDatabase(target);
                // Handings without a category are dropped. The key is the category id and name,
                // the value compared for a known key is the key plus L and R, and an id getter and
                // setter follow. The overwrite collection is discarded, since the empty target has
                // nothing to overwrite.
                JsonHelpers.AddDistinctOrCollectOverwrite(Import<SwingAlias>(files["Handing"]).Where(h => h.Category != null), Handings(), new ObservableCollection<SwingAlias>(),
                    h => (h.Category.Id, h.Name), h => (h.Category.Id, h.Name, h.L, h.R), h => h.Create(), h => h.Id, (h, id) => h.Id = id);
                // AddDistinctBy creates each imported item whose key is not in the existing list.
                // Level aliases key on name and alias together.
                JsonHelpers.AddDistinctBy(Import<LevelAlias>(files["LevelAlias"]), LevelAliases(), la => (la.Name, la.Alias), la => la.Create());
                JsonHelpers.AddDistinctBy(Import<ConditionGroup>(files["ConditionGroups"]), ConditionGroups(), cg => cg.Name, cg => cg.Create());
                JsonHelpers.AddDistinctBy(Import<Formula>(files["QuantityFormulas"]), Formulas(), qf => qf.Value, qf => qf.Create());
                // A range group is created first so that it has an id. Its imported ranges still
                // carry the source group's id, so each is moved to the new id before it is
                // created.
                JsonHelpers.AddDistinctBy(Import<RangeGroup>(files["RangeGroups"]), RangeGroups(), g => g.Name, g =>
                {
                    g.Create();
                    // Ranges are created only when the group got a positive id and the JSON held a
                    // ranges list.
                    if (g.Id > 0 && g.Ranges != null)
                        foreach (Business.Range range in g.Ranges) { range.RangeGroupId = g.Id; range.Create(); }
                });
                // Pipeline aliases key on component and type, and compare the alias and
                // description alias as well.
                JsonHelpers.AddDistinctOrCollectOverwrite(Import<PipelineParameterAlias>(files["PipelineAlias"]).Where(a => a.Component == walls), PipelineAliases(), new ObservableCollection<PipelineParameterAlias>(),
                    c => (c.Component, c.Type), c => (c.Component, c.Type, c.Alias, c.DescriptionAlias), c => c.Create(), c => PipelineAliasManager.GetAliasIDByCompAndType(c.Component, c.Type), (c, id) => c.Id = id);
                JsonHelpers.AddDistinctOrCollectOverwrite(Import<TypeAlias>(files["TypeAlias"]).Where(a => a.Component == walls), TypeAliases(), new ObservableCollection<TypeAlias>(),
                    c => (c.Component, c.Type), c => (c.Component, c.Type, c.Alias), c => c.Create(), c => TypeAliasManager.GetAliasIDByCompAndType(c.Component, c.Type), (c, id) => c.Id = id);
                // Parameter aliases key on component and parameter name.
                JsonHelpers.AddDistinctOrCollectOverwrite(Import<ParameterAlias>(files["ParameterAlias"]).Where(a => a.Component == walls), ParameterAliases(), new ObservableCollection<ParameterAlias>(),
                    c => (c.Component, c.Parameter), c => (c.Component, c.Parameter, c.Alias), c => c.Create(), c => ParameterAliasManager.GetAliasIDByCompAndType(c.Component, c.Parameter), (c, id) => c.Id = id);
                // The list is queried again for each imported abbreviation, so a name created
                // earlier in this loop is also skipped.
                foreach (RoomAbbreviation room in Import<RoomAbbreviation>(files["RoomAbbreviation"]))
                    if (!RoomAbbreviations().Any(ra => ra.Name == room.Name)) room.Create();

                // Equal snapshots mean every row arrived with the same values, ids aside.
                Assert.Equal(expected, Snapshot());
            }
            finally
            {
                // Switches back to the shared test database even when an assertion failed.
                ChooseDatabase(TestEnvironment.DatabasePath);
            }
        }

        [Fact]
        public void UnitsExportedAsJsonImportIntoAnEmptyUnitsFile()
        {
            // LoadUnits: units.xml beside the add-in.
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "units.xml");
            // The units shipped with the add-in are the list that is exported.
            var unitsList = new ObservableCollection<Business.Unit>(ReadUnits(shipped));
            string file = Export(NewDatabase("units"), SettingsWindow.UnitJson, unitsList);
            // The units JSON carries no $type entries.
            Assert.DoesNotContain("$type", File.ReadAllText(file));

            // Unit.xmlpath is static and names the file that the import's Unit.Create writes to.
            // It is pointed at an empty folder so the shipped file is left alone, and restored in
            // finally.
            string saved = Business.Unit.xmlpath;
            Business.Unit.xmlpath = Path.Combine(TestEnvironment.NewFolder("units-target"), "units.xml");
            try
            {
                var target = new ObservableCollection<Business.Unit>();
                // Units are keyed on format and name, and each new unit is passed to its own
                // Create.
                JsonHelpers.AddDistinctBy(Import<Business.Unit>(file), target, u => (u.Format, u.Name), unit => unit.Create(unit));
                // A second import of the same file meets every unit and adds none.
                JsonHelpers.AddDistinctBy(Import<Business.Unit>(file), target, u => (u.Format, u.Name), unit => unit.Create(unit));
                // The written file lists the shipped units once each and in the same order, after
                // two imports.
                Assert.Equal(unitsList.Select(u => u.Format + "|" + u.Name), ReadUnits(Business.Unit.xmlpath).Select(u => u.Format + "|" + u.Name));
            }
            finally
            {
                Business.Unit.xmlpath = saved;
            }
        }

        static List<Business.Unit> ReadUnits(string path)
        {
            // The file is opened read only and closed when the using block ends.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // The XML maps to Unitcollection, and each entry's Value becomes the unit's Name.
                var collection = (Unitcollection)new XmlSerializer(typeof(Unitcollection)).Deserialize(fs);
                return collection.units.Select(u => new Business.Unit { Format = u.Format, Name = u.Value }).ToList();
            }
        }

        [Fact]
        public void ImportMeetingExistingRowsSkipsEqualOnesAndOffersChangedOnesForOverwrite()
        {
            // A fresh database that holds one level alias, one condition group and one type alias
            // before the import.
            string db = NewDatabase("json-existing");
            try
            {
                ChooseDatabase(db);
                int walls = Walls;
                new LevelAlias { Name = "Level 1", Alias = "L1" }.Create();
                new ConditionGroup { Name = "Framing" }.Create();
                new TypeAlias { Component = walls, Type = "Generic - 6\"", Alias = "W6" }.Create();
                // Two level aliases with the same name: one equal to the stored row, and one with
                // a new alias.
                string la = Export(db, SettingsWindow.LevelAliasJson, new[] { new LevelAlias { Name = "Level 1", Alias = "L1" }, new LevelAlias { Name = "Level 1", Alias = "FIRST" } });
                string cg = Export(db, SettingsWindow.ConditionGroupsJson, new[] { new ConditionGroup { Name = "Framing" } });
                // One type alias with the stored key but a changed alias, and one with a new type.
                string ta = Export(db, SettingsWindow.TypeAliasJson, new[] { new TypeAlias { Component = walls, Type = "Generic - 6\"", Alias = "W6-NEW" }, new TypeAlias { Component = walls, Type = "Generic - 4\"", Alias = "W4" } });

                // Level aliases are keyed on (Name, Alias); condition groups on Name.
                JsonHelpers.AddDistinctBy(Import<LevelAlias>(la), LevelAliases(), x => (x.Name, x.Alias), x => x.Create());
                JsonHelpers.AddDistinctBy(Import<ConditionGroup>(cg), ConditionGroups(), x => x.Name, x => x.Create());
                // L1 is met and skipped, while Level 1 with FIRST is a new key and is created, so
                // the name now appears twice.
                Assert.Equal(new[] { "FIRST", "L1" }, LevelAliases().Select(x => x.Alias).OrderBy(x => x));
                // Framing matches by name, so no second group is made.
                Assert.Single(ConditionGroups());

                // Type aliases keyed on (Component, Type): a new key is created, a changed alias is
                // held for the overwrite prompt.
                var existing = TypeAliases();
                var toOverwrite = new ObservableCollection<TypeAlias>();
                JsonHelpers.AddDistinctOrCollectOverwrite(Import<TypeAlias>(ta), existing, toOverwrite,
                    c => (c.Component, c.Type), c => (c.Component, c.Type, c.Alias), c => c.Create(), c => TypeAliasManager.GetAliasIDByCompAndType(c.Component, c.Type), (c, id) => c.Id = id);
                // The changed alias is held back. The new key W4 is created, while W6 keeps its
                // stored value.
                Assert.Equal("W6-NEW", Assert.Single(toOverwrite).Alias);
                Assert.Equal(new[] { "W4", "W6" }, TypeAliases().Select(x => x.Alias).OrderBy(x => x));

                // Yes to the prompt (PromptAndApplyOverwrites shows a MessageBox, so its Yes branch
                // runs here): the existing row takes the imported alias.
                foreach (TypeAlias incoming in toOverwrite)
                    foreach (TypeAlias match in existing.Where(e => (e.Component, e.Type) == (incoming.Component, incoming.Type)).ToList())
                    {
                        // The existing object keeps its stored id, so Save changes that row rather
                        // than adding one. The next assertion shows that W6 is gone.
                        match.Alias = incoming.Alias;
                        match.Save();
                    }
                Assert.Equal(new[] { "W4", "W6-NEW" }, TypeAliases().Select(x => x.Alias).OrderBy(x => x));
            }
            finally
            {
                ChooseDatabase(TestEnvironment.DatabasePath);
            }
        }

        [Fact]
        public void RoundingValueChosenInSettingsIsUsedByTheExport()
        {
            // The value is restored in finally because the setting is shared.
            int saved = Properties.Settings.Default.GlobalRoundingValue;
            try
            {
                // RoundingUnitUpdate stores the chosen entry's value: 1 is ".1".
                Properties.Settings.Default.GlobalRoundingValue = 1;
                Document doc = NewModel("rounding");
                // XML is checked, so the writer keeps its file.
                StoreChoices(doc, MySchemas.FileGenerationTypesSchema(), "FileTypes", MySchemas.FileTypeSchema(), "FileType", ("XML", true), ("Excel", false));

                // A condition with no rounding of its own (Round 0) and no component rounding.
                var condition = new Condition();
                var collector = new ScanningEngine.ElementCollector();
                // Two products with the same name and unit, with quantities 1.26 and 2, share the
                // condition.
                collector.Products = new Products
                {
                    new Product { Name = "STUD", Unit = "LF", Quantity = "1.26", UniqueId = "1", ProductCondition = condition },
                    new Product { Name = "STUD", Unit = "LF", Quantity = "2", UniqueId = "2", ProductCondition = condition },
                };
                // SumProducts merges them into one STUD of 3.26, which the global value 1 rounds
                // to 3.3 in the written file.
                collector.SumProducts(ref doc);

                string xml = Path.Combine(TestEnvironment.NewFolder("rounding-out"), "asbuilt.xml");
                collector.SaveSolve_AsBuiltXML(new FileStream(xml, FileMode.Create), ref doc, new API.Models.Configuration { name = "OS1", options = new List<API.Models.OptionInformation>() }, "House", "H1");
                // Single fails if more than one quantity element is written, so this checks the
                // merge as well as the rounding.
                Assert.Equal("3.3", XDocument.Load(xml).Descendants().Single(e => e.Name.LocalName == "product_qnt").Value);
            }
            finally
            {
                Properties.Settings.Default.GlobalRoundingValue = saved;
            }
        }

        /// <summary>
        /// The rows of every list, without their ids (which differ between databases).
        /// </summary>
        static List<string> Snapshot()
        {
            // Each row starts with a tag for its list, so rows from different lists cannot be
            // mistaken for each other.
            var rows = new List<string>();
            rows.AddRange(Handings().Select(x => $"HA {x.Category.Id}|{x.Category.Name}|{x.Name}|{x.L}|{x.R}"));
            rows.AddRange(LevelAliases().Select(x => $"LA {x.Name}|{x.Alias}"));
            rows.AddRange(ConditionGroups().Select(x => $"CG {x.Name}|{x.AlternateName}"));
            rows.AddRange(Formulas().Select(x => $"QF {x.Value}"));
            // A range group adds one row per range, and none if it has no ranges.
            rows.AddRange(RangeGroups().SelectMany(g => g.Ranges.Select(r => $"RG {g.Name}|{g.TargetParam}|{r.StartValue}|{r.EndValue}|{r.StartInclude}|{r.EndInclude}|{r.KMDisplayValue}|{r.DescriptionDisplayValue}")));
            rows.AddRange(PipelineAliases().Select(x => $"PV {x.Component}|{x.Type}|{x.Alias}|{x.DescriptionAlias}"));
            rows.AddRange(TypeAliases().Select(x => $"TA {x.Component}|{x.Type}|{x.Alias}"));
            rows.AddRange(ParameterAliases().Select(x => $"PA {x.Component}|{x.Parameter}|{x.Alias}"));
            rows.AddRange(RoomAbbreviations().Select(x => $"RA {x.Name}|{x.Abbreviation}"));
            // Ordinal sorting makes the result independent of the order in which the queries
            // return rows.
            rows.Sort(StringComparer.Ordinal);
            return rows;
        }
    }
}
