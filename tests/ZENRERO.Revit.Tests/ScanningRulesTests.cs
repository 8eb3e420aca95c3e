/*
 * Checks that the scanning rules turn the ExportTests house into the expected products when the
 * house is previewed: condition operators, group selection, And/Or over parameters, rooms and
 * aliases, quantity formulas, ranges, level aliases, room abbreviations, gross area, rounding and
 * metric units. Each fact opens a fresh house in its own folder, adds rule rows through a TestRows
 * scope, runs Preview (mostly through Scan) and compares product names, sorted element ids,
 * quantities and units. Every product name made here starts with "Z7", so the lookups ignore
 * products made by other rules in the database. The constructor puts the two shared settings back
 * before each fact.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using static ZENRERO.Revit.Tests.ExportTests;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// The rules beneath the export: conditions, quantity formulas, ranges, aliases, rooms, gross area,
    /// rounding and units, run through the Export window's Preview on the house of ExportTests
    /// (doors 200, 201 are Z7 36x80, Width 3; doors 202, 203 are Z7 30x80, Width 2.5).
    /// </summary>
    public class ScanningRulesTests
    {
        /// <summary>
        /// xUnit makes a new instance for every fact, so these assignments run before each one.
        /// They matter because Properties.Settings.Default is static and shared across facts.
        /// </summary>
        public ScanningRulesTests()
        {
            // Two is the global rounding that the expected quantities assume. The rounding fact
            // changes it and sets it back to two before its metric half.
            Properties.Settings.Default.GlobalRoundingValue = 2;
            // With this off, no level becomes a phase. Only the level alias fact turns it on, and
            // it turns it off again in a finally block.
            Properties.Settings.Default.UseLevelAsPhase = false;
        }

        /// <summary>
        /// Preview of the model with the conditions given; name -> the sorted element ids and the
        /// quantity of the main model product of that name.
        /// </summary>
        private static Dictionary<string, Product> Scan(Document doc)
        {
            // The "Z7" prefix keeps only this class's products. The "Main Model" filter drops
            // design option products, which can share a name with a main model product and would
            // make ToDictionary throw on the duplicate key.
            return Preview(doc, false).Products.Where(p => p.Name.StartsWith("Z7") && p.OptionName == "Main Model").ToDictionary(p => p.Name);
        }

        /// <summary>
        /// UniqueId holds the ';'-joined ids of the elements summed into a product. Sorting makes
        /// the comparison independent of scan order, so "201;200" becomes "200;201".
        /// </summary>
        private static string Ids(Product product) => string.Join(";", product.UniqueId.Split(';').OrderBy(id => id));

        [Fact]
        public void ConditionOperatorsSelectTheElements()
        {
            Document doc = House(TestEnvironment.NewFolder("operators"));
            using (var rows = new TestRows())
            {
                // Each condition text, prefixed with "Z7 ", is also its product name, so every
                // assertion below finds its product by its condition. The half-open ranges split
                // the doors: [2.5, 3) takes the 2.5 doors 202 and 203, and (2.5, 3] takes the 3
                // doors 200 and 201. The pattern with ? and * matches both door types.
                foreach (string value in new[] { "Width > 2.9", "Width < 2.9", "Width >= 3", "Width <= 2.5", "Width in [2.5, 3)", "Width in (2.5, 3]", "Type != Z7 36x80", "Type = Z7 3?x8*" })
                {
                    // The arguments are the component, the condition, the name formula (a quoted
                    // literal here) and the quantity formula, which counts 1 per door.
                    rows.Condition("Doors", value, "\"Z7 " + value + "\"", "1");
                }
                var products = Scan(doc);
                Assert.Equal("200;201", Ids(products["Z7 Width > 2.9"]));
                Assert.Equal("202;203", Ids(products["Z7 Width < 2.9"]));
                Assert.Equal("200;201", Ids(products["Z7 Width >= 3"]));
                Assert.Equal("202;203", Ids(products["Z7 Width <= 2.5"]));
                Assert.Equal("202;203", Ids(products["Z7 Width in [2.5, 3)"]));
                Assert.Equal("200;201", Ids(products["Z7 Width in (2.5, 3]"]));
                Assert.Equal("202;203", Ids(products["Z7 Type != Z7 36x80"]));
                Assert.Equal("200;201;202;203", Ids(products["Z7 Type = Z7 3?x8*"]));
            }
        }

        [Fact]
        public void OnlyConditionsOfTheCheckedGroupsAreScanned()
        {
            Document doc = House(TestEnvironment.NewFolder("groups"));
            using (var rows = new TestRows())
            {
                // Group puts the first condition into a new group and returns the group id. The
                // second condition is left in no group.
                int group = rows.Group(rows.Condition("Doors", "Type = Z7 36x80", "\"Z7 grouped\"", "1"), "Z7 Group");
                rows.Condition("Doors", "Type = Z7 36x80", "\"Z7 unassigned\"", "1");
                // A ConditionGroup with its Id left unset selects the conditions that are in no
                // group, as the second assertion shows. Passing both groups selects both products.
                string Scanned(params ConditionGroup[] groups) => string.Join(",", Preview(doc, false, groups.ToList()).Products.Select(p => p.Name).Where(n => n.StartsWith("Z7")).OrderBy(n => n));
                Assert.Equal("Z7 grouped", Scanned(new ConditionGroup { Id = group }));
                Assert.Equal("Z7 unassigned", Scanned(new ConditionGroup()));
                Assert.Equal("Z7 grouped,Z7 unassigned", Scanned(new ConditionGroup { Id = group }, new ConditionGroup()));
            }
        }

        [Fact]
        public void AndOrOverTypeInstanceMaterialRoomAndAliasedParameters()
        {
            Document doc = House(TestEnvironment.NewFolder("andor"));
            using (var rows = new TestRows())
            {
                // Width is a type parameter and Level is an instance parameter. && needs both to
                // hold, so the Z7 Upper variant below finds no door and makes no product at all.
                rows.Condition("Doors", "Width = 3 && Level = Z7 Ground", "\"Z7 type and instance\"", "1");
                rows.Condition("Doors", "Width = 3 && Level = Z7 Upper", "\"Z7 and fails\"", "1");
                // Width 2.5 gives doors 202 and 203, and the room name adds door 200, so the or-ed
                // product holds three ids.
                rows.Condition("Doors", "Width = 2.5 || Room Name = Z7 Galley", "\"Z7 or room name\"", "1");
                // The word "or" works like ||. No door type is named "nothing", so only the room
                // number picks a door.
                rows.Condition("Doors", "Room Number = 102 or Type = nothing", "\"Z7 room number\"", "1");
                rows.Condition("Doors", "Z7wd = 3", "\"Z7 parameter alias\"", "1");
                // The alias row comes after the condition that uses it. Both rows are in place by
                // the time Scan runs.
                rows.ParameterAlias("Doors", "Width", "Z7wd");
                rows.Condition("Doors", "Type = Z7-WIDE", "\"Z7 type alias\"", "1");
                // The type alias source is a wildcard pattern, so Z7 36x80 reads as Z7-WIDE and
                // matches the condition.
                rows.TypeAlias("Doors", "Z7 36*", "Z7-WIDE");
                // The name formula joins a literal with name, which here is the material's name,
                // giving "Z7 Z7 Gypsum". The quantity is the gypsum's volume in CF.
                rows.Condition("Walls", "Material = Z7 Gypsum", "\"Z7 \" & name", "'Volume'", "CF");
                var products = Scan(doc);
                Assert.Equal("200;201", Ids(products["Z7 type and instance"]));
                Assert.False(products.ContainsKey("Z7 and fails"));
                Assert.Equal("200;202;203", Ids(products["Z7 or room name"]));
                // Door 202 opens into room 102 (its to-room).
                Assert.Equal("202", Ids(products["Z7 room number"]));
                Assert.Equal("200;201", Ids(products["Z7 parameter alias"]));
                Assert.Equal("200;201", Ids(products["Z7 type alias"]));
                // Only wall 100 has gypsum; the quantity is the material's volume, the name the material's.
                Assert.Equal("10", products["Z7 Z7 Gypsum"].Quantity);
                Assert.Equal("100", products["Z7 Z7 Gypsum"].UniqueId);
            }
        }

        [Fact]
        public void QuantityFormulasAreEvaluatedWithTypeAliasedAndMissingParameters()
        {
            Document doc = House(TestEnvironment.NewFolder("formulas"));
            using (var rows = new TestRows())
            {
                // 'Width'*2 gives 3 * 2 = 6 per door, and doors 200 and 201 sum to 12 LF.
                rows.Condition("Doors", "Type = Z7 36x80", "\"Z7 twice width\"", "'Width'*2", "LF");
                // Z7qw is an alias of Width, so each 30x80 door gives (2.5 + 1) / 2 = 1.75, and
                // the two doors sum to 3.5.
                rows.Condition("Doors", "Type = Z7 30x80", "\"Z7 alias plus one\"", "('Z7qw' + 1) / 2");
                rows.ParameterAlias("Doors", "Width", "Z7qw");
                // No door has this parameter, so each of the two 30x80 doors counts 1.
                rows.Condition("Doors", "Type = Z7 30x80", "\"Z7 missing\"", "'No Such Parameter' * 5");
                rows.Condition("Walls", "Material = Z7 Brick", "\"Z7 brick\"", "'Area'", "SF");
                // Only wall 100 has gypsum, so this material condition counts 1.
                rows.Condition("Walls", "Material = Z7 Gypsum", "\"Z7 gypsum missing\"", "'No Such Parameter' * 5");
                var products = Scan(doc);
                Assert.Equal(("12", "LF"), (products["Z7 twice width"].Quantity, products["Z7 twice width"].Unit));
                // No unit given: EA.
                Assert.Equal(("3.5", "EA"), (products["Z7 alias plus one"].Quantity, products["Z7 alias plus one"].Unit));
                // A formula that cannot be evaluated counts 1 per element, and 1 per material.
                Assert.Equal("2", products["Z7 missing"].Quantity);
                Assert.Equal("1", products["Z7 gypsum missing"].Quantity);
                // The brick area of walls 100 and 101, not their whole areas.
                Assert.Equal("302.5", products["Z7 brick"].Quantity);
            }
        }

        [Fact]
        public void RangesMapTheTargetParameterToKeyMeasureAndDescription()
        {
            Document doc = House(TestEnvironment.NewFolder("ranges"));
            using (var rows = new TestRows())
            {
                // {RG} in the name and description formulas takes the matching range's key measure
                // and description, so names come out as Z7-S or Z7-M.
                int id = rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7-\" & {RG}", "'Length'", "LF", desc: "\"Wall \" & {RG}");
                // Each tuple is the start, the end, the key measure value and the description
                // value, tested against the wall's Length.
                rows.Ranges(id, "Length", ("0", "10", "S", "short"), ("10", "15", "M", "medium"));
                // Unlike Scan, this keeps design option products, which is how walls 102 and 103
                // appear.
                var products = Preview(doc, false).Products.Where(p => p.Name.StartsWith("Z7-")).ToList();
                // Wall 101 (12.5) is M, walls 102 and 103 (8, 9) in the options are S; wall 100 (20) is in no range.
                Assert.Equal(new[] { "Z7-M|Wall medium|12.5|101", "Z7-S|Wall short|8|102", "Z7-S|Wall short|9|103" },
                    products.Select(p => p.Name + "|" + p.Desc + "|" + p.Quantity + "|" + p.UniqueId).OrderBy(s => s));
            }
        }

        [Fact]
        public void LevelAliasesGiveTheLevelParameterAndThePhase()
        {
            Document doc = House(TestEnvironment.NewFolder("levels"));
            using (var rows = new TestRows())
            {
                // The editor's seeded parameter choices; a wall's level is in the first.
                string[] offered = ConditionsManager.GetConditionParameters().Rows.Cast<DataRow>().Select(r => (string)r["ConditionParameters_Name"]).ToArray();
                // The seeded list holds exactly these two names, in this order.
                Assert.Equal(new[] { "Base Constraint", "Level" }, offered);
                // The wall products split by the value of the first offered parameter, and that
                // value is recorded on each product under the name LEVEL.
                rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7 by level\"", "'Length'", "LF", parameterName: "LEVEL", parameterValue: offered[0]);
                // Z7 Ground becomes GRD in both the parameter value and the phase.
                rows.LevelAlias("Z7 Ground", "GRD");
                // The setting is on only around Preview and is turned off in finally, so a failing
                // preview still leaves the shared setting as the other facts expect.
                Properties.Settings.Default.UseLevelAsPhase = true;
                List<Product> products;
                try
                {
                    products = Preview(doc, false).Products.Where(p => p.Name == "Z7 by level" && p.OptionName == "Main Model").ToList();
                }
                finally
                {
                    Properties.Settings.Default.UseLevelAsPhase = false;
                }
                // One product per level; Z7 Upper has no alias and keeps its name.
                Assert.Equal(new[] { "LEVEL=GRD|GRD|20", "LEVEL=Z7 Upper|Z7 Upper|12.5" },
                    products.Select(p => p.ParameterName + "=" + p.ParameterValue + "|" + p.Phase + "|" + p.Quantity).OrderBy(s => s));
            }
        }

        [Fact]
        public void RoomAbbreviationsNameTheProducts()
        {
            Document doc = House(TestEnvironment.NewFolder("rooms"));
            using (var rows = new TestRows())
            {
                // "Room Abbreviation" in the name formula is replaced by the room's abbreviation.
                // The condition takes every Z7-named room, with its area as the quantity.
                rows.Condition("Rooms", "Name = Z7*", "\"Z7 \" & Room Abbreviation", "'Area'", "SF");
                // Doors take the abbreviation of their room the same way.
                rows.Condition("Doors", "Type = Z7 36x80", "\"Z7 door \" & Room Abbreviation", "1");
                // Only Z7 Galley gets an abbreviation, so door 201, whose room has none, gets the
                // literal Room_Abbreviation_Not_Defined.
                rows.RoomAbbreviation("Z7 Galley", "GAL");
                var products = Scan(doc);
                // Room 102 has no area and is not scanned.
                Assert.Equal(("150", "50"), (products["Z7 GAL"].Quantity, products["Z7 GAL"].UniqueId));
                Assert.Equal("200", products["Z7 door GAL"].UniqueId);
                Assert.Equal("201", products["Z7 door Room_Abbreviation_Not_Defined"].UniqueId);
            }
        }

        [Fact]
        public void GrossAreaCountsTheOpeningsOfTheWall()
        {
            Document doc = House(TestEnvironment.NewFolder("gross"));
            using (var rows = new TestRows())
            {
                // The two conditions differ only in the gross area flag, so their difference is
                // the openings: 332.5 - 312.5 = 20 SF for door 200.
                rows.GrossArea(rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7 gross\"", "'Area'", "SF"));
                rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7 net\"", "'Area'", "SF");
                var products = Scan(doc);
                // Door 200 cuts 20 SF from wall 100.
                Assert.Equal("332.5", products["Z7 gross"].Quantity);
                Assert.Equal("312.5", products["Z7 net"].Quantity);
            }
            // The inserts come back and the wall keeps its area.
            Assert.NotNull(doc.GetElement(new ElementId(200)));
            Assert.Equal(200.0, doc.GetElement(new ElementId(100)).LookupParameter("Area").AsDouble());
        }

        [Fact]
        public void RoundingOfConditionComponentAndGlobalAndMetricUnits()
        {
            Document doc = House(TestEnvironment.NewFolder("rounding"));
            using (var rows = new TestRows())
            {
                // Wall area / 7 is 44.642857 for walls 100 and 101.
                rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7 up\"", "'Area' / 7", "SF", round: 1);
                // Round 3 on the condition gives two places: 44.64.
                rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7 two places\"", "'Area' / 7", "SF", round: 3);
                rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7 by component\"", "'Area' / 7", "SF");
                // A condition with no rounding of its own takes the component's rounding, and 2
                // gives 44.6 for walls. This row stays in place for the metric walls below.
                rows.ComponentRound("Walls", 2);
                // Doors 200, 201: 6 / 7 = 0.857.
                rows.Condition("Doors", "Type = Z7 36x80", "\"Z7 global\"", "'Width' / 7");
                // Component rounding 0 for doors leaves the global value to decide. With the
                // global value 1, 0.857 rounds to 0.9.
                rows.ComponentRound("Doors", 0);
                Properties.Settings.Default.GlobalRoundingValue = 1;
                var products = Scan(doc);
                Assert.Equal("45", products["Z7 up"].Quantity);
                Assert.Equal("44.64", products["Z7 two places"].Quantity);
                Assert.Equal("44.6", products["Z7 by component"].Quantity);
                Assert.Equal("0.9", products["Z7 global"].Quantity);

                // The same house in metric: square metres and millimetres.
                Properties.Settings.Default.GlobalRoundingValue = 2;
                rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7 metric area\"", "'Area'", "m2");
                // In the metric house 900 is millimetres. Doors 200 and 201 are 3 ft = 914.4 mm
                // and pass, the 762 mm doors do not, and 914.4 * 2 = 1828.8.
                rows.Condition("Doors", "Width > 900", "\"Z7 metric width\"", "'Width'", "mm");
                // Every row added in this fact is still present, so the metric house is scanned
                // with all of them, the component roundings included.
                products = Scan(House(TestEnvironment.NewFolder("metric"), "metric"));
                Assert.Equal("29.0", products["Z7 metric area"].Quantity); // 29.03 m2, walls rounded to one place
                Assert.Equal(("1828.8", "200;201"), (products["Z7 metric width"].Quantity, Ids(products["Z7 metric width"])));
            }
        }
    }
}
