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
    /// Business.Condition, Component and SwingAlias build a WPF EnumModel and cannot be constructed
    /// here, so their jobs go through the manager calls those classes make (same arguments).
    /// </summary>
    public class DataLayerTests
    {
        public DataLayerTests()
        {
            Assert.NotNull(TestEnvironment.App);
        }

        private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        private static IEnumerable<DataRow> Rows(DataTable table) => table.Rows.Cast<DataRow>();

        private static int Walls => ComponentsManager.GetComponentId("Walls");

        /// <summary>
        /// Condition.Create / Save as ConditionBrowserHandler.OpenEditCondition calls them, then the
        /// gross-area, condition-group and range-group links it adds.
        /// </summary>
        private static int InsertCondition(string name, int active, string value)
        {
            return ConditionsManager.InsertCondition(Walls, active, value, name, "Wall {RG}", 0, "[Area]", "SF", 2, "LEVEL", "", 0);
        }

        [Fact]
        public void ConditionCreatedEditedMappedAndReadAmongActiveConditions()
        {
            var group = new ConditionGroup { Name = Unique("Exterior") };
            group.Create();
            var rangeGroup = new RangeGroup { Name = Unique("Heights"), TargetParam = "Unconnected Height" };
            rangeGroup.Create();
            string name = Unique("WALL-KM");

            // New condition, OK in EditCondition: Create, gross area, groups, range group.
            int id = InsertCondition(name, 1, "Type = Basic Wall");
            Assert.True(id > 0);
            Assert.True(ScanningOptionsManager.MapConditionToScanningOption(1, id) > 0);
            Assert.Empty(ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(id));
            Assert.True(ConditionGroupsManager.MapConditionToConditionGroup(id, group.Id) > 0);
            Assert.True(RangeGroupsManager.MapConditionToRangeGroup(id, rangeGroup.Id) > 0);

            // Edited: Save, the group already linked is not linked again, range group re-linked.
            Assert.Equal(1, ConditionsManager.UpdateCondition(id, Walls, 1, "Type = Basic Wall 200", name, "Wall {RG}", 0, "[Area]", "SF", 2, "LEVEL", "", 0));
            Assert.Contains(ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(id), cg => cg.Id == group.Id);
            RangeGroupsManager.UnmapConditionToRangeGroup(id);
            RangeGroupsManager.MapConditionToRangeGroup(id, rangeGroup.Id);

            // The scanner's tables (ElementCollector constructor) and what Condition(DataRow) and
            // GetActiveConditions_LL read beside the row.
            new ElementCollector();
            DataRow row = Rows(App.thisApp.dtActiveConditions).Single(r => Convert.ToInt32(r["Conditions_Id"]) == id);
            Assert.Equal("Walls", row["Components_Type"]);
            Assert.Equal("Type = Basic Wall 200", row["Conditions_Value"]);
            Assert.Equal(1, Convert.ToInt32(row["Conditions_Active"]));
            Assert.Contains(Rows(App.thisApp.dtScanningOptions), r => Convert.ToInt32(r["Conditions_Id"]) == id && r["ScanningOptions_Name"].ToString() == "Report Gross Area");
            var groups = ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(id);
            Assert.Equal(group.Name, Assert.Single(groups).Name);
            Assert.Equal(rangeGroup.Id, RangeGroupsManager.GetMappedRangeGroupByConditionId(id));
            Assert.Contains(Rows(ConditionsManager.GetConditions(new List<string> { "Walls" })), r => Convert.ToInt32(r["Conditions_Id"]) == id);

            // Made inactive, it leaves both active lists; deleted, its links go with it.
            ConditionsManager.UpdateCondition(id, Walls, 0, "Type = Basic Wall 200", name, "Wall {RG}", 0, "[Area]", "SF", 2, "LEVEL", "", 0);
            Assert.DoesNotContain(Rows(ConditionsManager.GetActiveConditions()), r => Convert.ToInt32(r["Conditions_Id"]) == id);
            Assert.DoesNotContain(Rows(ConditionsManager.GetConditions(new List<string> { "Walls" })), r => Convert.ToInt32(r["Conditions_Id"]) == id);
            Assert.True(ConditionsManager.DeleteCondition(id) > 0);
            Assert.Equal(0, ConditionGroupsManager.GetConditionsCountByConditionGroupId(group.Id));
            Assert.Equal(0, ConditionsManager.GetCondition(id).Rows.Count);
        }

        [Fact]
        public void ConditionGroupsAddedRenamedAndDeleted()
        {
            var group = new ConditionGroup { Name = Unique("Garage") };
            int id = group.Create();
            Assert.Contains(Rows(ConditionGroupsManager.GetAll()), r => Convert.ToInt32(r["ConditionGroups_Id"]) == id && (string)r["ConditionGroups_Name"] == group.Name);

            var edited = new ConditionGroup(group) { Name = group.Name + " 2" };
            Assert.True(edited.Save());
            var reloaded = new ConditionGroup(Rows(ConditionGroupsManager.GetAll()).Single(r => Convert.ToInt32(r["ConditionGroups_Id"]) == id));
            Assert.Equal(edited.Name, reloaded.Name);

            Assert.Equal(0, ConditionGroupsManager.GetConditionsCountByConditionGroupId(id));
            Assert.True(reloaded.Delete());
            Assert.DoesNotContain(Rows(ConditionGroupsManager.GetAll()), r => Convert.ToInt32(r["ConditionGroups_Id"]) == id);
        }

        [Fact]
        public void RangeGroupWithRanges()
        {
            var group = new RangeGroup { Name = Unique("Widths"), TargetParam = "Width" };
            Assert.True(group.Create() > 0);

            // Added from the Settings window; a blank end is stored as an open end "0".
            var wide = new Business.Range { RangeGroupId = group.Id, StartValue = "3", EndValue = "", KMDisplayValue = "WIDE", DescriptionDisplayValue = "wide" };
            var narrow = new Business.Range { RangeGroupId = group.Id, StartValue = "1", EndValue = "3", KMDisplayValue = "NARROW", DescriptionDisplayValue = "narrow" };
            Assert.True(wide.Create() > 0);
            Assert.True(narrow.Create() > 0);

            // Edited, then read back as RefreshRanges does (ordered by start value).
            narrow.KMDisplayValue = "NAR";
            Assert.True(narrow.Save());
            List<Business.Range> ranges = Rows(RangesManager.GetRangesByRangeGroupId(group.Id)).Select(r => new Business.Range(r)).OrderBy(r => Convert.ToDouble(r.StartValue)).ToList();
            Assert.Equal(new[] { "NAR", "WIDE" }, ranges.Select(r => r.KMDisplayValue));
            Assert.Equal("0", ranges[1].EndValue);
            Assert.Equal(1, ranges[0].StartInclude);
            Assert.Equal(0, ranges[0].EndInclude);

            // Renamed, then deleted with its ranges.
            group.Name += " 2";
            Assert.True(group.Save());
            Assert.Equal(group.Name, new RangeGroup(RangeGroupsManager.GetRangeGroupById(group.Id)).Name);
            Assert.True(group.Delete());
            Assert.Null(RangeGroupsManager.GetRangeGroupById(group.Id));
            Assert.Equal(0, RangesManager.GetRangesByRangeGroupId(group.Id).Rows.Count);
        }

        [Fact]
        public void QuantityFormulas()
        {
            var formula = new Formula { Value = "[Area] * 1.1 " + Guid.NewGuid().ToString("N").Substring(0, 4) };
            int id = formula.Create();
            Assert.True(id > 0);
            formula.Value = "[Length] * 2";
            Assert.True(formula.Save());
            Assert.Equal("[Length] * 2", new Formula(ConditionFormulasManager.GetFormulaById(id).Rows[0]).Value);
            Assert.True(formula.Delete());
            Assert.Equal(0, ConditionFormulasManager.GetFormulaById(id).Rows.Count);
        }

        [Fact]
        public void TypeAndPipelineAliases()
        {
            int doors = ComponentsManager.GetComponentId("Doors");
            var type = new TypeAlias { Component = doors, Type = Unique("Single-Flush 36\""), Alias = "SF36" };
            int typeId = type.Create();
            Assert.True(typeId > 0);
            type.Alias = "SF-36";
            Assert.True(type.Save());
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
            Assert.Equal(0, TypeAliasManager.GetAliasIDByCompAndType(doors, type.Type));
            Assert.Equal(0, PipelineAliasManager.GetAliasIDByCompAndType(doors, value.Type));
        }

        [Fact]
        public void ParameterAliasesAddedAndImported()
        {
            int walls = Walls;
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
            var incoming = new ObservableCollection<ParameterAlias>
            {
                new ParameterAlias { Component = walls, Parameter = alias.Parameter, Alias = "H" },
                new ParameterAlias { Component = walls, Parameter = Unique("Width"), Alias = "W" },
            };
            var toOverwrite = new ObservableCollection<ParameterAlias>();
            JsonHelpers.AddDistinctOrCollectOverwrite(incoming, existing, toOverwrite,
                c => (c.Component, c.Parameter), c => (c.Component, c.Parameter, c.Alias),
                c => c.Create(), c => ParameterAliasManager.GetAliasIDByCompAndType(c.Component, c.Parameter), (c, newId) => c.Id = newId);
            Assert.Same(incoming[0], Assert.Single(toOverwrite));
            Assert.True(incoming[1].Id > id);
            Assert.Equal("W", Rows(ParameterAliasManager.GetParameterAliasesByComponentID(walls)).Single(r => Convert.ToInt32(r["ParameterAlias_Id"]) == incoming[1].Id)["ParameterAlias_Alias"]);

            Assert.True(alias.Delete());
            Assert.True(incoming[1].Delete());
        }

        [Fact]
        public void HandingsAndLevelAliasesAndRoomAbbreviations()
        {
            // SwingAlias.Create / Save / Delete, through the manager (SwingAlias holds a Component).
            int doors = ComponentsManager.GetComponentId("Doors");
            string swing = Unique("Swing");
            Assert.Equal(1, SwingAliasManager.InsertAlias(doors, swing, "LH", "RH"));
            int swingId = Rows(SwingAliasManager.GetAll(doors)).Select(r => Convert.ToInt32(r["SwingAlias_Id"])).Max();
            Assert.Equal(swing, SwingAliasManager.GetSwingName(swingId));
            Assert.Equal(1, SwingAliasManager.UpdateAlias(swingId, doors, swing, "L", "R"));
            Assert.Equal("R", SwingAliasManager.GetSwingRValue(swingId));
            Assert.Equal(1, SwingAliasManager.DeleteAlias(swingId));

            var ground = new LevelAlias { Name = Unique("Level 1"), Alias = "L1" };
            var level = new LevelAlias { Name = Unique("Level 2"), Alias = "L2" };
            ground.Create();
            int levelId = level.Create();
            Assert.Contains(Rows(LevelAliasManager.GetAll()), r => Convert.ToInt32(r["LevelAlias_Id"]) == levelId && (string)r["Name"] == level.Name);
            level.Alias = "SECOND";
            Assert.True(level.Save());
            Assert.Equal("SECOND", Rows(LevelAliasManager.GetAll()).Single(r => (string)r["Name"] == level.Name)["Alias"]);
            Assert.True(level.Delete());
            Assert.True(ground.Delete());
            Assert.DoesNotContain(Rows(LevelAliasManager.GetAll()), r => (string)r["Name"] == ground.Name);

            var room = new RoomAbbreviation { Name = Unique("Master Bedroom"), Abbreviation = "MBR" };
            int roomId = room.Create();
            Assert.True(roomId > 0);
            room.Abbreviation = "MBED";
            Assert.True(room.Save());
            Assert.Equal("MBED", Rows(RoomAbbreviationsManager.GetRoomAbbreviationsByRoomName(room.Name)).Single()["RoomAbbreviations_Abbreviation"]);
            Assert.True(room.Delete());
            Assert.Equal(0, RoomAbbreviationsManager.GetRoomAbbreviationIDByname(room.Name));
        }

        [Fact]
        public void UnitAddedRenamedAndDeletedInUnitsXml()
        {
            Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "units.xml"), Business.Unit.xmlpath);
            byte[] original = File.ReadAllBytes(Business.Unit.xmlpath);
            int count = ReadUnits().Count;
            try
            {
                var unit = new Business.Unit { Format = "imperial", Name = "BF" };
                Assert.True(unit.Create(unit));
                var renamed = new Business.Unit { Format = "imperial", Name = "MBF" };
                Assert.True(renamed.Save(renamed, unit));
                Assert.Contains(ReadUnits(), u => u.Format == "imperial" && u.Value == "MBF");
                Assert.DoesNotContain(ReadUnits(), u => u.Value == "BF");

                Assert.True(renamed.Delete(renamed));
                Assert.DoesNotContain(ReadUnits(), u => u.Value == "MBF");
                Assert.False(renamed.Delete(renamed));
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
            using (var stream = File.OpenRead(Business.Unit.xmlpath))
            {
                return ((Unitcollection)new System.Xml.Serialization.XmlSerializer(typeof(Unitcollection)).Deserialize(stream)).units;
            }
        }

        [Fact]
        public void CategoryAddedAndDeletedWithItsAliasesAndConditions()
        {
            string name = Unique("Specialty Equipment");
            int id = ComponentsManager.CreateComponent(name, "OST_SpecialityEquipment");
            Assert.True(id > 0);
            Assert.Equal(id, ComponentsManager.GetComponentId(name));
            Assert.Equal("OST_SpecialityEquipment", ComponentsManager.GetComponentOST(name));

            int condition = ConditionsManager.InsertCondition(id, 1, "Type = Oven", Unique("OVEN"), "", 0, "1", "EA", 0, "LEVEL", "", 0);
            new TypeAlias { Component = id, Type = "Oven", Alias = "OV" }.Create();
            new PipelineParameterAlias { Component = id, Type = "Oven", Alias = "OV", DescriptionAlias = "Oven" }.Create();
            new ParameterAlias { Component = id, Parameter = "Width", Alias = "W" }.Create();

            Assert.Equal(1, ComponentsManager.DeleteComponent(id));
            Assert.Equal(0, ComponentsManager.GetComponentId(name));
            Assert.Equal(0, ConditionsManager.GetCondition(condition).Rows.Count);
            Assert.Equal(0, TypeAliasManager.GetTypeAliasesByComponentID(id).Rows.Count);
            Assert.Equal(0, PipelineAliasManager.GetPipelineAliasesByComponentID(id).Rows.Count);
            Assert.Equal(0, ParameterAliasManager.GetParameterAliasesByComponentID(id).Rows.Count);
        }

        [Fact]
        public void DatabaseUpgradedByTheNextScript()
        {
            var settings = Properties.Settings.Default;
            string folder = TestEnvironment.NewFolder("upgrade");
            string database = Path.Combine(folder, "Old.s3db");
            TestEnvironment.RunScript(database, Path.Combine(TestEnvironment.DataFolder, "ZENRERO.sql"));
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                new Microsoft.Data.Sqlite.SqliteCommand("UPDATE ConfigSettings SET ConfigSettings_Value = '2021.2' WHERE ConfigSettings_Key = 'addin_version'", connection).ExecuteNonQuery();
            }
            // The upgrade script the dialog offers: <add-in>\data\upgrade_<next>.sql.
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            string script = Path.Combine(folder, "data", "upgrade_2022.2.sql");
            File.WriteAllText(script, "CREATE TABLE IF NOT EXISTS UpgradeMarks (UpgradeMarks_Id INTEGER PRIMARY KEY, UpgradeMarks_Name TEXT);\n" +
                "UPDATE ConfigSettings SET ConfigSettings_Value = '2022.2' WHERE ConfigSettings_Key = 'addin_version';\n");

            string shared = settings.SQLiteDbDirectory, version = settings.CurrentDatabaseVersion;
            try
            {
                // Browse for the database, as Settings.BtnBrowseDB_Click does.
                settings.SQLiteDbDirectory = database;
                EasyData.StrConnection = "Data Source=" + database;
                settings.CurrentDatabaseVersion = "2022.2";

                // Settings.BtnUpgradeDB_Click.
                string next = UpgradeStructFilter.GetNextUpgrade(MyApplication.getSetting("addin_version"));
                Assert.Equal("2022.2", next);
                string backup = database + "_before_" + next + ".bak";
                File.Copy(database, backup);
                Assert.True(EasyData.Update(File.ReadAllText(Path.Combine(folder, "data", "upgrade_" + next + ".sql"))) >= 1);

                Assert.Equal(settings.CurrentDatabaseVersion, MyApplication.getSetting("addin_version"));
                Assert.True(EasyData.TableExists("UpgradeMarks"));
                Assert.Equal("unversioned", UpgradeStructFilter.GetNextUpgrade(MyApplication.getSetting("addin_version")));
                Assert.True(File.Exists(backup));
            }
            finally
            {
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
            int condition = InsertCondition(Unique("PORCH-KM"), 1, "Type = Porch Wall");
            ConditionGroupsManager.MapConditionToConditionGroup(condition, group.Id);

            // Settings.DeleteSelectedConditionGroups deletes only a group with no conditions.
            Assert.Equal(1, ConditionGroupsManager.GetConditionsCountByConditionGroupId(group.Id));
            Assert.Equal(1, ConditionGroupsManager.UnmapConditionToConditionGroup(condition, group.Id));
            Assert.Equal(0, ConditionGroupsManager.GetConditionsCountByConditionGroupId(group.Id));
            Assert.True(group.Delete());
            ConditionsManager.DeleteCondition(condition);
        }

        [Fact]
        public void RangeLookupsOfACondition()
        {
            int unmapped = InsertCondition(Unique("PLAIN-KM"), 1, "Type = Plain");
            // No mapping: the scanner's lookup yields no group and it skips the element.
            Assert.Equal(0, RangeGroupsManager.GetMappedRangeGroupByConditionId(unmapped));
            Assert.Null(RangeGroupsManager.GetRangeGroupById(0));

            var group = new RangeGroup { Name = Unique("Depths"), TargetParam = "Depth" };
            group.Create();
            new Business.Range { RangeGroupId = group.Id, StartValue = "0", EndValue = "2", KMDisplayValue = "SHALLOW" }.Create();
            RangeGroupsManager.MapConditionToRangeGroup(unmapped, group.Id);
            int mapped = RangeGroupsManager.GetMappedRangeGroupByConditionId(unmapped);
            Assert.Equal("Depth", RangeGroupsManager.GetRangeGroupById(mapped)["RangeGroups_TargetParameter"]);
            Assert.Equal("SHALLOW", Assert.Single(Rows(RangesManager.GetRangesByRangeGroupId(mapped)))["Ranges_KMDisplayValue"]);

            // Deleting a group in use: the Settings window unmaps its conditions first.
            Assert.Equal(1, RangeGroupsManager.GetMappedConditionsByRangeGroupId(group.Id));
            RangeGroupsManager.UnmapConditionsToRangeGroup(group.Id);
            Assert.True(group.Delete());
            Assert.Equal(0, RangeGroupsManager.GetMappedRangeGroupByConditionId(unmapped));
            ConditionsManager.DeleteCondition(unmapped);
        }

        [Fact]
        public void ImportsSkipDuplicates()
        {
            // Condition groups and formulas are imported by name / value (JsonHelpers.AddDistinctBy).
            var existing = new ObservableCollection<ConditionGroup>(Rows(ConditionGroupsManager.GetAll()).Select(r => new ConditionGroup(r)));
            string name = Unique("Basement");
            var incoming = new[] { new ConditionGroup { Name = name }, new ConditionGroup { Name = name } };
            JsonHelpers.AddDistinctBy(incoming, existing, cg => cg.Name, cg => cg.Create());
            Assert.Single(Rows(ConditionGroupsManager.GetAll()), r => (string)r["ConditionGroups_Name"] == name);
            Assert.True(incoming[0].Id > 0);
            Assert.Equal(-1, incoming[1].Id);

            // Imported again, nothing new is created.
            var again = new[] { new ConditionGroup { Name = name } };
            JsonHelpers.AddDistinctBy(again, existing, cg => cg.Name, cg => cg.Create());
            Assert.Equal(-1, again[0].Id);
            Assert.True(incoming[0].Delete());
        }

        [Fact]
        public void TagParamUpdateWritesItsTag()
        {
            int tag = EasyData.InsertPrimaryReturn("INSERT INTO ConditionTags (ConditionTags_Tag, ConditionTags_Format) VALUES ('" + Unique("T") + "', '{0}'); SELECT last_insert_rowid()");
            Assert.Equal(1, ConditionTagParamsManager.InsertTagParam(tag, "Width", 1));
            var param = new ConditionTagParam(ConditionTagParamsManager.GetTagParamsByTagId(tag).Rows[0]) { Param = "Height", Order = 2 };
            Assert.True(param.Save());
            DataRow row = ConditionTagParamsManager.GetTagParamsByTagId(tag).Rows[0];
            Assert.Equal("Height", row["ConditionTagParams_Param"]);
            Assert.Equal(2L, row["ConditionTagParams_Order"]);
        }
    }
}
