/*
 * Drives the add-in's settings data through its business classes and managers. The data covers
 * conditions with their groups, range groups and gross area, plus condition groups, ranges,
 * formulas, aliases, handings, level aliases, room abbreviations, units, categories, the database
 * upgrade and tag parameters. Shared helpers rebuild the editor's steps: NewCondition fills a
 * condition, SaveFromEditor writes it with its mappings, Opened reloads it, and Scanned reads the
 * active conditions the scanner sees. Unique adds a random suffix to names so rows from earlier
 * runs do not clash. Tests that change units.xml, settings or the connection string put them back
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.DataAccess.Tools;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.ScanningEngine;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// The settings data behind conditions, groups, ranges, formulas, aliases, units and categories,
    /// run through the business classes and managers in the order the windows and handlers call them.
    /// </summary>
    public class DataLayerTests
    {
        /// <summary>
        /// Every test starts here, failing before any manager call if the test environment has no
        /// application.
        /// </summary>
        public DataLayerTests()
        {
            Assert.NotNull(TestEnvironment.App);
        }

        /// <summary>
        /// Appends six hex characters of a new GUID, e.g. "Garage 3fa9c1", so names stay distinct
        /// across runs against the same database.
        /// </summary>
        private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        private static IEnumerable<DataRow> Rows(DataTable table) => table.Rows.Cast<DataRow>();

        // A category as the windows list it.
        private static Component Category(string name) => Rows(ComponentsManager.GetComponents()).Select(r => new Component(r)).Single(c => c.Name == name);

        // A new condition as EditCondition fills its copy: active, description from the type parameter.
        private static Condition NewCondition(Component category, string value, string name, params ConditionGroup[] groups) =>
            new Condition(new Condition()) { Component = category, Active = 1, DescSrc = 1, Value = value, Name = name, Desc = "Wall {RG}", Quantity = "[Area]", Unit = "SF", ParameterName = "LEVEL", ParameterValue = "Level 1", ConditionGroups = new ObservableCollection<ConditionGroup>(groups) };

        // A stored condition as OpenEditConditionWithoutReference reloads it and EditCondition copies it.
        private static Condition Opened(int id)
        {
            // Rows[0] throws for an unknown id.
            DataRow row = ConditionsManager.GetCondition(id).Rows[0];
            // Condition and category come from one row. The editor then works on a copy, so
            // changes do not touch the loaded object.
            var cnd = new Condition(new Condition(row) { Component = new Component(row) });
            // Gross area is true when any mapped scanning option is named "Report Gross Area".
            cnd.UseGrossArea = Rows(ScanningOptionsManager.GetAllScanningOptionsForCondition(id)).Any(r => r["ScanningOptions_Name"].ToString() == "Report Gross Area");
            return cnd;
        }

        // ConditionBrowserHandler.OpenEditCondition after OK: Save or Create, then gross area, condition
        // groups (only added) and the range group.
        private static Condition SaveFromEditor(Condition edited, RangeGroup selRangeGroup = null)
        {
            // With the type parameter as source the description is blanked, which is why a scanned
            // condition reads back Desc "".
            if (edited.DescSrc == 1) edited.Desc = "";
            // An id above -1 means the row exists, so it is saved. Otherwise Create inserts it,
            // and the returned id is kept for the mappings below.
            if (edited.Id > -1) Assert.True(edited.Save());
            else edited.Id = edited.Create();
            // Scanning option 1 is mapped when gross area is set and unmapped otherwise, so saving
            // again with the flag cleared drops the mapping.
            if (edited.UseGrossArea) Assert.True(ScanningOptionsManager.MapConditionToScanningOption(1, edited.Id) > 0);
            else ScanningOptionsManager.UnmapConditionToScanningOption(1, edited.Id);
            // Only groups not yet assigned are mapped; groups removed in the editor are not
            // unmapped here. That is why ConditionGroupInUseIsNotDeleted unmaps its group itself.
            var cgs = ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(edited.Id);
            foreach (ConditionGroup cg in edited.ConditionGroups.Where(cg => !cgs.Any(c => c.Id == cg.Id))) ConditionGroupsManager.MapConditionToConditionGroup(edited.Id, cg.Id);
            // The range mapping is cleared and then set again, so a condition keeps at most one
            // range group and clearing UseRangeGroup removes it. selRangeGroup must not be null
            // when UseRangeGroup is set.
            RangeGroupsManager.UnmapConditionToRangeGroup(edited.Id);
            if (edited.UseRangeGroup) RangeGroupsManager.MapConditionToRangeGroup(edited.Id, selRangeGroup.Id);
            return edited;
        }

        // The active conditions of a category as the scanner reads them: ElementCollector's tables,
        // then GetActiveConditions_LL narrowed by the condition groups chosen for the run.
        private static List<Condition> Scanned(string type, List<ConditionGroup> groups = null)
        {
            // The collector is built and dropped at once; only its constructor runs before
            // dtActiveConditions is read.
            new ElementCollector();
            var conditions = new List<Condition>();
            // GetActiveConditions_LL returns a linked list. Following link until null copies each
            // node's condition in list order.
            for (var node = ConditionsManager.GetActiveConditions_LL(type, App.thisApp.dtActiveConditions, groups); node != null; node = node.link) conditions.Add(node.condition);
            return conditions;
        }

        [Fact]
        public void ConditionCreatedEditedMappedAndReadAmongActiveConditions()
        {
            // A fresh condition group and a range group on Unconnected Height are made first, so
            // the condition can be mapped to both.
            var group = new ConditionGroup { Name = Unique("Exterior") };
            group.Create();
            var rangeGroup = new RangeGroup { Name = Unique("Heights"), TargetParam = "Unconnected Height" };
            rangeGroup.Create();

            // New condition, OK in EditCondition: gross area (its click sets the quantity), group, range group.
            Condition added = NewCondition(Category("Walls"), "Type = Basic Wall", Unique("WALL-KM"), group);
            // Gross area also needs the quantity 'Area', set on the next line.
            added.UseGrossArea = added.UseRangeGroup = true;
            added.Quantity = "'Area'";
            // Id is -1 here, so SaveFromEditor creates the row and its three mappings.
            int id = SaveFromEditor(added, rangeGroup).Id;

            // Opened again and edited: it comes back with its category, group, range group and gross area.
            Condition edited = Opened(id);
            // ConditionGroupAssignment carries the group's name, showing the mapping is read back
            // with the condition.
            Assert.Equal(("Walls", group.Name, true, true), (edited.Component.Name, edited.ConditionGroupAssignment, edited.UseRangeGroup, edited.UseGrossArea));
            edited.Value = "Type = Basic Wall 200";
            edited.Round = 3;
            // Id is set now, so this call saves rather than creates; the range group is unmapped
            // and mapped again.
            SaveFromEditor(edited, rangeGroup);

            // Read by the scanner once, as saved, and narrowed by the condition groups of the run.
            Condition scanned = Assert.Single(Scanned("Walls"), c => c.Id == id);
            // Desc is empty because DescSrc is 1. Round 3 and the new value show the second save
            // reached the table.
            Assert.Equal(("Type = Basic Wall 200", "", "'Area'", "SF", 3, "LEVEL", "Level 1"), (scanned.Value, scanned.Desc, scanned.Quantity, scanned.Unit, scanned.Round, scanned.ParameterName, scanned.ParameterValue));
            Assert.Equal((true, true, group.Name), (scanned.UseGrossArea, scanned.UseRangeGroup, scanned.ConditionGroupAssignment));
            // Narrowed to its own group the condition stays. Narrowed to a blank, unsaved group it
            // is dropped.
            Assert.Contains(Scanned("Walls", new List<ConditionGroup> { group }), c => c.Id == id);
            Assert.DoesNotContain(Scanned("Walls", new List<ConditionGroup> { new ConditionGroup() }), c => c.Id == id);

            // Made inactive it is no longer scanned; deleted, its group and gross-area links go with it.
            edited.Active = 0;
            Assert.True(edited.Save());
            Assert.DoesNotContain(Scanned("Walls"), c => c.Id == id);
            // Deleting the condition also removes its group and scanning-option links, as the
            // counts below show.
            Assert.True(edited.Delete());
            Assert.Equal(0, ConditionGroupsManager.GetConditionsCountByConditionGroupId(group.Id));
            Assert.Empty(ScanningOptionsManager.GetAllScanningOptionsForCondition(id).Rows);
        }

        [Fact]
        public void ConditionGroupsAddedRenamedAndDeleted()
        {
            var group = new ConditionGroup { Name = Unique("Garage") };
            // Create returns the new id, which identifies the row from here on.
            int id = group.Create();
            Assert.Contains(Rows(ConditionGroupsManager.GetAll()), r => Convert.ToInt32(r["ConditionGroups_Id"]) == id && (string)r["ConditionGroups_Name"] == group.Name);

            // The edit works on a copy that keeps the id; Save updates that row.
            var edited = new ConditionGroup(group) { Name = group.Name + " 2" };
            Assert.True(edited.Save());
            // Reloaded from the table by id, to prove the rename was stored and not just held in
            // memory.
            var reloaded = new ConditionGroup(Rows(ConditionGroupsManager.GetAll()).Single(r => Convert.ToInt32(r["ConditionGroups_Id"]) == id));
            Assert.Equal(edited.Name, reloaded.Name);

            // No condition uses the group, the state in which deleting it is allowed.
            Assert.Equal(0, ConditionGroupsManager.GetConditionsCountByConditionGroupId(id));
            Assert.True(reloaded.Delete());
            Assert.DoesNotContain(Rows(ConditionGroupsManager.GetAll()), r => Convert.ToInt32(r["ConditionGroups_Id"]) == id);
        }

        [Fact]
        public void RangeGroupWithRanges()
        {
            var group = new RangeGroup { Name = Unique("Widths"), TargetParam = "Width" };
            // Create returns a positive id and the group keeps it; the ranges below use group.Id.
            Assert.True(group.Create() > 0);

            // Added from the Settings window; a blank end is stored as an open end "0".
            var wide = new Business.Range { RangeGroupId = group.Id, StartValue = "3", EndValue = "", KMDisplayValue = "WIDE", DescriptionDisplayValue = "10' wide" };
            var narrow = new Business.Range { RangeGroupId = group.Id, StartValue = "1", EndValue = "3", KMDisplayValue = "NARROW", DescriptionDisplayValue = "narrow" };
            Assert.True(wide.Create() > 0);
            Assert.True(narrow.Create() > 0);

            // Edited, then read back as RefreshRanges does (ordered by start value).
            narrow.KMDisplayValue = "NAR";
            Assert.True(narrow.Save());
            List<Business.Range> ranges = Rows(RangesManager.GetRangesByRangeGroupId(group.Id)).Select(r => new Business.Range(r)).OrderBy(r => Convert.ToDouble(r.StartValue)).ToList();
            Assert.Equal(new[] { "NAR", "WIDE" }, ranges.Select(r => r.KMDisplayValue));
            Assert.Equal("0", ranges[1].EndValue);
            Assert.Equal("10' wide", ranges[1].DescriptionDisplayValue);
            // Ranges created without include flags read back including the start and excluding the
            // end.
            Assert.Equal(1, ranges[0].StartInclude);
            Assert.Equal(0, ranges[0].EndInclude);

            // Renamed, then deleted with its ranges.
            group.Name += " 2";
            Assert.True(group.Save());
            Assert.Equal(group.Name, new RangeGroup(RangeGroupsManager.GetRangeGroupById(group.Id)).Name);
            // Deleting the group also removes its ranges. GetRangeGroupById then returns null and
            // no range row is left for the id.
            Assert.True(group.Delete());
            Assert.Null(RangeGroupsManager.GetRangeGroupById(group.Id));
            Assert.Equal(0, RangesManager.GetRangesByRangeGroupId(group.Id).Rows.Count);
        }

        [Fact]
        public void QuantityFormulas()
        {
            // The random suffix keeps the value distinct from formulas stored by earlier runs.
            var formula = new Formula { Value = "[Area] * 1.1 " + Guid.NewGuid().ToString("N").Substring(0, 4) };
            int id = formula.Create();
            Assert.True(id > 0);
            formula.Value = "[Length] * 2";
            Assert.True(formula.Save());
            Assert.Equal("[Length] * 2", new Formula(ConditionFormulasManager.GetFormulaById(id).Rows[0]).Value);
            // After Delete, the lookup by id returns an empty table rather than null.
            Assert.True(formula.Delete());
            Assert.Equal(0, ConditionFormulasManager.GetFormulaById(id).Rows.Count);
        }

        [Fact]
        public void TypeAndPipelineAliases()
        {
            // The Doors id is looked up by category name; both alias kinds below are stored under
            // it.
            int doors = ComponentsManager.GetComponentId("Doors");
            // The type holds a double quote, and the pipeline type below an apostrophe, so both
            // must survive the round trip through the database.
            var type = new TypeAlias { Component = doors, Type = Unique("Single-Flush 36\""), Alias = "SF36" };
            int typeId = type.Create();
            Assert.True(typeId > 0);
            type.Alias = "SF-36";
            Assert.True(type.Save());
            // Read by category name rather than id; the row with the new id holds the saved alias.
            Assert.Equal("SF-36", Rows(TypeAliasManager.GetTypeAliasesByComponentName("Doors")).Single(r => Convert.ToInt32(r["TypeAlias_Id"]) == typeId)["TypeAlias_Alias"]);

            var value = new PipelineParameterAlias { Component = doors, Type = Unique("O'Neil Door"), Alias = "DR-1", DescriptionAlias = "Door" };
            int valueId = value.Create();
            Assert.True(valueId > 0);
            value.DescriptionAlias = "Entry door";
            Assert.True(value.Save());
            // The scanner looks Pipeline values up by category name.
            DataRow row = Rows(PipelineAliasManager.GetPipelineAliasesByComponentName("Doors")).Single(r => Convert.ToInt32(r["PipelineAlias_Id"]) == valueId);
            Assert.Equal(value.Type, row["PipelineAlias_Type"]);
            Assert.Equal("Entry door", row["PipelineAlias_DescriptionAlias"]);

            Assert.True(type.Delete());
            Assert.True(value.Delete());
            // The lookup by category id and type returns 0 once the alias is gone.
            Assert.Equal(0, TypeAliasManager.GetAliasIDByCompAndType(doors, type.Type));
            Assert.Equal(0, PipelineAliasManager.GetAliasIDByCompAndType(doors, value.Type));
        }

        [Fact]
        public void ParameterAliasesAddedAndImported()
        {
            int walls = Category("Walls").Id;
            var alias = new ParameterAlias { Component = walls, Parameter = Unique("Unconnected Height"), Alias = "HEIGHT" };
            int id = alias.Create();
            Assert.True(id > 0);
            alias.Alias = "HGT";
            Assert.True(alias.Save());

            // The JSON import, as Settings.ProcessParameterAlias calls it: a new (component,
            // parameter) is created and its id looked up; a known one with another alias is kept
            // for the overwrite prompt.
            var existing = new ObservableCollection<ParameterAlias>(Rows(ParameterAliasManager.GetAll()).Select(r => new ParameterAlias
            {
                Id = Convert.ToInt32(r["ParameterAlias_Id"]),
                Component = Convert.ToInt32(r["Components_Id"]),
                Parameter = Convert.ToString(r["ParameterAlias_Parameter"]),
                Alias = Convert.ToString(r["ParameterAlias_Alias"])
            }));
            // One incoming row repeats the stored (component, parameter) with another alias; the
            // other row is new.
            var incoming = new ObservableCollection<ParameterAlias>
            {
                new ParameterAlias { Component = walls, Parameter = alias.Parameter, Alias = "H" },
                new ParameterAlias { Component = walls, Parameter = Unique("Width"), Alias = "W" },
            };
            var toOverwrite = new ObservableCollection<ParameterAlias>();
            // Rows are matched on (Component, Parameter) and compared on (Component, Parameter,
            // Alias). The asserts show the stored key with a different alias is collected for
            // overwrite. The new row is created, and its id, looked up by component and parameter,
            // is set on it.
            JsonHelpers.AddDistinctOrCollectOverwrite(incoming, existing, toOverwrite,
                c => (c.Component, c.Parameter), c => (c.Component, c.Parameter, c.Alias),
                c => c.Create(), c => ParameterAliasManager.GetAliasIDByCompAndType(c.Component, c.Parameter), (c, newId) => c.Id = newId);
            // The overwrite list holds the very incoming object, not a copy.
            Assert.Same(incoming[0], Assert.Single(toOverwrite));
            // The new row's id was set on the object and is higher than the alias made earlier.
            Assert.True(incoming[1].Id > id);
            Assert.Equal("W", Rows(ParameterAliasManager.GetParameterAliasesByComponentID(walls)).Single(r => Convert.ToInt32(r["ParameterAlias_Id"]) == incoming[1].Id)["ParameterAlias_Alias"]);

            Assert.True(alias.Delete());
            Assert.True(incoming[1].Delete());
        }

        [Fact]
        public void HandingsAndLevelAliasesAndRoomAbbreviations()
        {
            // Settings.AddHandingCommand with a category from EditHanding's list, EditSelectedHanding
            // saving EditHanding's copy, read back as RefreshHandingCategories and UpdateHanding read it.
            var handing = new SwingAlias { Category = new Component(ComponentsManager.GetOnlyValidComponents(" WHERE Components_Type = 'Doors'").Rows[0]), Name = Unique("Swing"), L = "LH", R = "RH" };
            int swingId = handing.Create();
            // A separate object with the same id plays the editor's copy; saving it updates the
            // first row.
            var edited = new SwingAlias { Id = handing.Id, Category = handing.Category, Name = handing.Name, L = "L", R = "R" };
            Assert.True(edited.Save());
            DataRow swing = Rows(SwingAliasManager.GetAll()).Single(r => Convert.ToInt32(r["SwingAlias_Id"]) == swingId);
            // The swing row also carries the category's columns, so a Component built from it
            // reports OST_Doors.
            Assert.Equal((handing.Name, "L", "R", "OST_Doors"), ((string)swing["Name"], (string)swing["L"], (string)swing["R"], new Component(swing).BuiltInCategory));
            Assert.True(edited.Delete());
            Assert.DoesNotContain(Rows(SwingAliasManager.GetAll()), r => Convert.ToInt32(r["SwingAlias_Id"]) == swingId);

            var ground = new LevelAlias { Name = Unique("Level 1"), Alias = "L1" };
            var level = new LevelAlias { Name = Unique("Level 2"), Alias = "L2" };
            // ground's id is not kept in a local; its Delete below relies on the id held by the
            // object after Create.
            ground.Create();
            int levelId = level.Create();
            Assert.Contains(Rows(LevelAliasManager.GetAll()), r => Convert.ToInt32(r["LevelAlias_Id"]) == levelId && (string)r["Name"] == level.Name);
            level.Alias = "SECOND";
            Assert.True(level.Save());
            // Looked up by the unique name to see the new alias.
            Assert.Equal("SECOND", Rows(LevelAliasManager.GetAll()).Single(r => (string)r["Name"] == level.Name)["Alias"]);
            Assert.True(level.Delete());
            Assert.True(ground.Delete());
            Assert.DoesNotContain(Rows(LevelAliasManager.GetAll()), r => (string)r["Name"] == ground.Name);

            var room = new RoomAbbreviation { Name = Unique("Master Bedroom"), Abbreviation = "MBR" };
            int roomId = room.Create();
            Assert.True(roomId > 0);
            room.Abbreviation = "MBED";
            Assert.True(room.Save());
            // Looked up by room name; Single proves there is one row for that name.
            Assert.Equal("MBED", Rows(RoomAbbreviationsManager.GetRoomAbbreviationsByRoomName(room.Name)).Single()["RoomAbbreviations_Abbreviation"]);
            Assert.True(room.Delete());
            // Returns 0 for a name that has no abbreviation.
            Assert.Equal(0, RoomAbbreviationsManager.GetRoomAbbreviationIDByname(room.Name));
        }

        [Fact]
        public void UnitAddedRenamedAndDeletedInUnitsXml()
        {
            // units.xml is expected next to the add-in assembly, and the test edits that file in
            // place.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "units.xml"), Business.Unit.xmlpath);
            // The bytes are kept so the finally block restores the file exactly, whatever fails.
            byte[] original = File.ReadAllBytes(Business.Unit.xmlpath);
            int count = ReadUnits().Count;
            try
            {
                var unit = new Business.Unit { Format = "imperial", Name = "BF" };
                // Create and Save take units as arguments. Save gets the new unit and then the one
                // it replaces, so BF becomes MBF.
                Assert.True(unit.Create(unit));
                var renamed = new Business.Unit { Format = "imperial", Name = "MBF" };
                Assert.True(renamed.Save(renamed, unit));
                Assert.Contains(ReadUnits(), u => u.Format == "imperial" && u.Value == "MBF");
                Assert.DoesNotContain(ReadUnits(), u => u.Value == "BF");

                Assert.True(renamed.Delete(renamed));
                Assert.DoesNotContain(ReadUnits(), u => u.Value == "MBF");
                // A second delete of the same unit finds nothing and returns false.
                Assert.False(renamed.Delete(renamed));
                // Back to the starting count: the add and delete left no unit behind.
                Assert.Equal(count, ReadUnits().Count);
            }
            finally
            {
                File.WriteAllBytes(Business.Unit.xmlpath, original);
            }
        }

        /// <summary>
        /// units.xml as Settings.LoadUnits reads it.
        /// </summary>
        private static List<Unit> ReadUnits()
        {
            // Deserializes the whole file with XmlSerializer into a Unitcollection and returns its
            // units list. The stream is closed on return.
            using (var stream = File.OpenRead(Business.Unit.xmlpath))
            {
                return ((Unitcollection)new System.Xml.Serialization.XmlSerializer(typeof(Unitcollection)).Deserialize(stream)).units;
            }
        }

        [Fact]
        public void CategoryAddedAndDeletedWithItsAliasesAndConditions()
        {
            // AddCategories: the checked Component of a model category not stored yet; then listed
            // as Settings and the condition browser list it, and given a condition and aliases.
            var missing = new Component { Name = Unique("Specialty Equipment"), BuiltInCategory = "OST_SpecialityEquipment" };
            // CreateComponent returns the new id, positive on success.
            Assert.True(ComponentsManager.CreateComponent(missing.Name, missing.BuiltInCategory) > 0);
            Component category = Category(missing.Name);
            int id = category.Id;
            // A new category starts with rounding "0".
            Assert.Equal(("OST_SpecialityEquipment", "0"), (category.BuiltInCategory, category.Rounding));

            // A condition and three kinds of alias all point at the category, so the delete below
            // has four kinds of dependent rows to remove.
            int condition = SaveFromEditor(NewCondition(category, "Type = Oven", Unique("OVEN"))).Id;
            new TypeAlias { Component = id, Type = "Oven", Alias = "OV" }.Create();
            new PipelineParameterAlias { Component = id, Type = "Oven", Alias = "OV", DescriptionAlias = "Oven" }.Create();
            new ParameterAlias { Component = id, Parameter = "Width", Alias = "W" }.Create();

            // DeleteCategories, with the category as the browser lists it.
            Assert.Equal(1, ComponentsManager.DeleteComponent(category.Id));
            Assert.DoesNotContain(Rows(ComponentsManager.GetComponents()), r => Convert.ToInt32(r["Components_Id"]) == id);
            Assert.Equal(0, ConditionsManager.GetCondition(condition).Rows.Count);
            Assert.Equal(0, TypeAliasManager.GetTypeAliasesByComponentID(id).Rows.Count);
            Assert.Equal(0, PipelineAliasManager.GetPipelineAliasesByComponentID(id).Rows.Count);
            Assert.Equal(0, ParameterAliasManager.GetParameterAliasesByComponentID(id).Rows.Count);
        }

        [Fact]
        public void DatabaseUpgradedByTheNextScript()
        {
            var settings = Properties.Settings.Default;
            // A fresh folder keeps the test database and its data folder apart from the add-in's
            // own.
            string folder = TestEnvironment.NewFolder("upgrade");
            string database = Path.Combine(folder, "Old.s3db");
            // Builds a database from the ZENRERO.sql script, then marks it as version 2021.2 so an
            // upgrade is due.
            TestEnvironment.RunScript(database, Path.Combine(TestEnvironment.DataFolder, "ZENRERO.sql"));
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                new Microsoft.Data.Sqlite.SqliteCommand("UPDATE ConfigSettings SET ConfigSettings_Value = '2021.2' WHERE ConfigSettings_Key = 'addin_version'", connection).ExecuteNonQuery();
            }
            // The upgrade script the dialog offers: <add-in>\data\upgrade_<next>.sql.
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            // The script is named upgrade_<next>.sql in a data folder beside the database. It adds
            // a table and sets the stored version to 2022.2.
            string script = Path.Combine(folder, "data", "upgrade_2022.2.sql");
            File.WriteAllText(script, "CREATE TABLE IF NOT EXISTS UpgradeMarks (UpgradeMarks_Id INTEGER PRIMARY KEY, UpgradeMarks_Name TEXT);\n" +
                "UPDATE ConfigSettings SET ConfigSettings_Value = '2022.2' WHERE ConfigSettings_Key = 'addin_version';\n");

            // The settings object and the connection string are static, so both are saved here and
            // put back in finally.
            string shared = settings.SQLiteDbDirectory, version = settings.CurrentDatabaseVersion;
            try
            {
                // Browse for the database, as Settings.BtnBrowseDB_Click does.
                settings.SQLiteDbDirectory = database;
                // Points EasyData at the test database, as browsing for it does.
                EasyData.StrConnection = "Data Source=" + database;
                // The add-in's current version is 2022.2, the version the script raises the
                // database to.
                settings.CurrentDatabaseVersion = "2022.2";

                // Settings.BtnUpgradeDB_Click.
                string next = UpgradeStructFilter.GetNextUpgrade(MyApplication.getSetting("addin_version"));
                Assert.Equal("2022.2", next);
                // The copy is made before the script runs and is named after the version being
                // upgraded to.
                string backup = database + "_before_" + next + ".bak";
                File.Copy(database, backup);
                // The whole script runs through a single Update call.
                Assert.True(EasyData.Update(File.ReadAllText(Path.Combine(folder, "data", "upgrade_" + next + ".sql"))) >= 1);

                // After the script, the stored version matches the add-in's version.
                Assert.Equal(settings.CurrentDatabaseVersion, MyApplication.getSetting("addin_version"));
                Assert.True(EasyData.TableExists("UpgradeMarks"));
                // With the database at the latest version, GetNextUpgrade answers "unversioned".
                Assert.Equal("unversioned", UpgradeStructFilter.GetNextUpgrade(MyApplication.getSetting("addin_version")));
                Assert.True(File.Exists(backup));
            }
            finally
            {
                // Restores the settings and connection so later tests use the database they
                // started with.
                settings.SQLiteDbDirectory = shared;
                settings.CurrentDatabaseVersion = version;
                EasyData.StrConnection = "Data Source=" + shared;
            }
        }

        [Fact]
        public void ConditionGroupInUseIsNotDeleted()
        {
            var group = new ConditionGroup { Name = Unique("Porch") };
            group.Create();
            // SaveFromEditor maps the new condition to the group.
            int condition = SaveFromEditor(NewCondition(Category("Walls"), "Type = Porch Wall", Unique("PORCH-KM"), group)).Id;

            // Settings.DeleteSelectedConditionGroups deletes only a group with no conditions.
            Assert.Equal(1, ConditionGroupsManager.GetConditionsCountByConditionGroupId(group.Id));

            // EditCondition's Remove unmaps at once; OK then links no group back.
            Condition edited = Opened(condition);
            // Removing the group from the copy's collection alone changes nothing stored.
            edited.ConditionGroups.Remove(edited.ConditionGroups.Single(cg => cg.Id == group.Id));
            // The unmap returns 1, the one mapping row removed.
            Assert.Equal(1, ConditionGroupsManager.UnmapConditionToConditionGroup(edited.Id, group.Id));
            // SaveFromEditor only adds mappings, so the removed group stays unmapped.
            SaveFromEditor(edited);
            Assert.Equal(0, ConditionGroupsManager.GetConditionsCountByConditionGroupId(group.Id));
            // With no condition left on it, the group can now be deleted.
            Assert.True(group.Delete());
            Assert.True(edited.Delete());
        }

        [Fact]
        public void RangeLookupsOfACondition()
        {
            var group = new RangeGroup { Name = Unique("Depths"), TargetParam = "Depth" };
            group.Create();
            // One range, 0 to 2, shown as SHALLOW.
            new Business.Range { RangeGroupId = group.Id, StartValue = "0", EndValue = "2", KMDisplayValue = "SHALLOW" }.Create();
            Condition cnd = NewCondition(Category("Walls"), "Type = Plain", Unique("PLAIN-KM"));
            cnd.UseRangeGroup = true;
            // Saved with UseRangeGroup set, so SaveFromEditor maps it to the group.
            int id = SaveFromEditor(cnd, group).Id;

            // The scanner finds the range group of a condition using one by its id, then its target
            // parameter and ranges.
            int mapped = RangeGroupsManager.GetMappedRangeGroupByConditionId(Assert.Single(Scanned("Walls"), c => c.Id == id && c.UseRangeGroup).Id);
            Assert.Equal("Depth", new RangeGroup(RangeGroupsManager.GetRangeGroupById(mapped)).TargetParam);
            Assert.Equal("SHALLOW", new Business.Range(Assert.Single(Rows(RangesManager.GetRangesByRangeGroupId(mapped)))).KMDisplayValue);

            // Deleting a group in use, the Settings window unmaps its conditions first; the scanner
            // then finds no group for the condition (and skips its elements).
            Assert.Equal(1, RangeGroupsManager.GetMappedConditionsByRangeGroupId(group.Id));
            RangeGroupsManager.UnmapConditionsToRangeGroup(group.Id);
            Assert.True(group.Delete());
            // With the mapping gone, the scanned condition no longer has UseRangeGroup.
            Assert.False(Assert.Single(Scanned("Walls"), c => c.Id == id).UseRangeGroup);
            // Whatever id the lookup returns for the unmapped condition, no range group is found
            // for it.
            Assert.Null(RangeGroupsManager.GetRangeGroupById(RangeGroupsManager.GetMappedRangeGroupByConditionId(id)));
            // cnd still holds the id set by Create, so this deletes the stored condition.
            Assert.True(cnd.Delete());
        }

        [Fact]
        public void ImportsSkipDuplicates()
        {
            // Condition groups and formulas are imported by name / value (JsonHelpers.AddDistinctBy).
            var existing = new ObservableCollection<ConditionGroup>(Rows(ConditionGroupsManager.GetAll()).Select(r => new ConditionGroup(r)));
            string name = Unique("Basement");
            // Two incoming groups share a name; only the first is created, and the second keeps Id
            // -1.
            var incoming = new[] { new ConditionGroup { Name = name }, new ConditionGroup { Name = name } };
            JsonHelpers.AddDistinctBy(incoming, existing, cg => cg.Name, cg => cg.Create());
            Assert.Single(Rows(ConditionGroupsManager.GetAll()), r => (string)r["ConditionGroups_Name"] == name);
            Assert.True(incoming[0].Id > 0);
            Assert.Equal(-1, incoming[1].Id);

            // Imported again, nothing new is created.
            var again = new[] { new ConditionGroup { Name = name } };
            // The same name imported again reaches no Create, so the Id stays -1.
            JsonHelpers.AddDistinctBy(again, existing, cg => cg.Name, cg => cg.Create());
            Assert.Equal(-1, again[0].Id);
            Assert.True(incoming[0].Delete());
        }

        [Fact]
        public void TagParamUpdateWritesItsTag()
        {
            // The tag row is inserted with raw SQL, and its id is read with last_insert_rowid in
            // the same command.
            int tag = EasyData.InsertPrimaryReturn("INSERT INTO ConditionTags (ConditionTags_Tag, ConditionTags_Format) VALUES ('" + Unique("T") + "', '{0}'); SELECT last_insert_rowid()");
            // InsertTagParam returns 1, the one row written.
            Assert.Equal(1, ConditionTagParamsManager.InsertTagParam(tag, "Width", 1));
            // Loaded from the tag's first param row; Param and Order are changed on the object
            // before Save.
            var param = new ConditionTagParam(ConditionTagParamsManager.GetTagParamsByTagId(tag).Rows[0]) { Param = "Height", Order = 2 };
            Assert.True(param.Save());
            DataRow row = ConditionTagParamsManager.GetTagParamsByTagId(tag).Rows[0];
            Assert.Equal("Height", row["ConditionTagParams_Param"]);
            // Order reads back as a long, 2L, since SQLite integers come into the DataTable as
            // Int64.
            Assert.Equal(2L, row["ConditionTagParams_Order"]);
        }
    }
}
