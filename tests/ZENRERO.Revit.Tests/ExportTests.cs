/*
 * Exercises the export paths on the model built by House. The paths are the plus/minus XML through
 * the API collector, the house, job-start and base files generated by the scanning engine, the
 * as-built XML with the rows it queues in the pending database, and door handing. Each test builds
 * the model, links it to house 7, and runs its exports inside the using block of ExportRows, where
 * the conditions and aliases exist. Preview replays the Export window's sequence for the engine.
 * Options flattens any output file into sorted "name quantity unit" strings per option, so
 * products can be compared.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Microsoft.Data.Sqlite;
using Xunit;
using ZENRERO.Revit.API.Models;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Helpers;
using static ZENRERO.Revit.Tests.TestModels;
using ApiCollector = ZENRERO.Revit.API.ScanningEngine.ElementCollector;
using Engine = ZENRERO.Revit.ScanningEngine.ElementCollector;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// Job 1 (Export window: Preview, Generate Report) and job 24 (the API LotSpec calls per solved option set).
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// Every API call here scans with Revit design options.
        /// </summary>
        private const ApiCollector.OptionSupport RevitOptions = ApiCollector.OptionSupport.revitDesignOptions;

        /// <summary>
        /// A house: walls of one type on two levels with materials, a wall in each of two design options
        /// (B2 primary, B3 not), doors of two types hosted by wall 100 (one in a room, one into another room,
        /// one given only its hostId), and a room with no area.
        /// </summary>
        internal static Document House(string folder, string units = "imperial")
        {
            // Wall 100 has area 200 and wall 101 has 112.5, so the main-model total expected below
            // is 312.5. Volume is always half the area. A wall gets the "Options" workset only
            // when it belongs to a design option (option >= 0). Its Base Constraint follows the
            // level: 10 gives Z7 Ground, any other gives Z7 Upper.
            object Wall(int id, int level, double length, double area, int option = -1, string designOption = null, params object[] materials) => new
            {
                id, @class = "Wall", category = "OST_Walls", name = "Z7 Exterior 8", typeId = 30, levelId = level,
                designOptionId = option, workset = option < 0 ? null : "Options", curve = new[] { new[] { 0.0, 0, 0 }, new[] { length, 0, 0 } }, materials,
                parameters = new[] { P("Area", area, "area"), P("Length", length, "length"), P("Volume", area / 2, "volume"),
                    P("Base Constraint", level == 10 ? "Z7 Ground" : "Z7 Upper"), P("Design Option", designOption ?? "Main Model") },
            };
            // The x coordinate is id - 195, so doors 200 to 203 sit at x = 5 to 8. With swing
            // false the door gets no parameters at all, so door 203 has neither Host nor Z7 Swing.
            object Door(int id, int type, bool hand = false, bool facing = false, int room = -1, int toRoom = -1, double opening = 0, bool swing = true) => new
            {
                id, @class = "FamilyInstance", category = "OST_Doors", name = type == 41 ? "Z7 36x80" : "Z7 30x80", typeId = type, levelId = 10, hostId = 100,
                point = new[] { id - 195.0, 0, 0 }, handFlipped = hand, facingFlipped = facing, roomId = room, toRoomId = toRoom, openingArea = opening,
                parameters = swing ? new[] { P("Host", "Wall", builtIn: "PARAM_1002108"), P("Z7 Swing", ""), P("Level", "Z7 Ground") } : new object[0],
            };
            return Open(folder, "House", units,
                new { id = 1, @class = "ProjectInfo", category = "OST_ProjectInformation", name = "Project Information" },
                new { id = 10, @class = "Level", category = "OST_Levels", name = "Z7 Ground" },
                new { id = 11, @class = "Level", category = "OST_Levels", name = "Z7 Upper" },
                new { id = 20, @class = "Material", category = "OST_Materials", name = "Z7 Brick" },
                new { id = 21, @class = "Material", category = "OST_Materials", name = "Z7 Gypsum" },
                new { id = 60, @class = "DesignOption", category = "OST_DesignOptions", name = "B2 - Bonus Room [A1] (primary)", isPrimary = true },
                new { id = 61, @class = "DesignOption", category = "OST_DesignOptions", name = "B3 - Loft" },
                new { id = 30, @class = "ElementType", category = "OST_Walls", name = "Z7 Exterior 8", parameters = new[] { P("Fire Rating", "1 HR") } },
                Wall(100, 10, 20, 200, -1, null, new { id = 20, area = 190.0, volume = 63.3 }, new { id = 21, area = 180.0, volume = 10.0 }),
                Wall(101, 11, 12.5, 112.5, -1, null, new { id = 20, area = 112.5, volume = 37.5 }),
                Wall(102, 11, 8, 80, 60, "Bonus : B2 - Bonus Room [A1] (primary)"),
                Wall(103, 11, 9, 90, 61, "Bonus : B3 - Loft"),
                new { id = 40, @class = "Family", name = "Z7 Single Flush", familyCategory = "OST_Doors" },
                new { id = 41, @class = "FamilySymbol", category = "OST_Doors", name = "Z7 36x80", familyId = 40, parameters = new[] { P("Width", 3.0, "length") } },
                new { id = 42, @class = "FamilySymbol", category = "OST_Doors", name = "Z7 30x80", familyId = 40, parameters = new[] { P("Width", 2.5, "length") } },
                new { id = 50, @class = "Room", category = "OST_Rooms", name = "Z7 Galley 101", levelId = 10, point = new[] { 5.0, 5, 0 },
                    parameters = new[] { P("Number", "101"), P("Area", 150.0, "area"), P("Name", "Z7 Galley") } },
                new { id = 51, @class = "Room", category = "OST_Rooms", name = "Z7 Den 102", levelId = 10, point = new[] { 15.0, 5, 0 },
                    parameters = new[] { P("Number", "102"), P("Area", 0.0, "area"), P("Name", "Z7 Den") } },
                Door(200, 41, hand: true, room: 50, opening: 20),
                Door(201, 41, hand: true, facing: true),
                Door(202, 42, facing: true, toRoom: 51),
                Door(203, 42, swing: false));
        }

        /// <summary>
        /// What the Export window's Preview runs (ExportHandler: UpdateHanding, then DoExport over the
        /// categories with the checked condition groups, by default all of them and "Unassigned", then SumProducts).
        /// </summary>
        internal static Engine Preview(Document doc, bool job, List<ConditionGroup> groups = null)
        {
            // Handing comes first so the Z7 Swing values exist before the conditions read them.
            Utils.UpdateHanding(doc);
            Engine collector = new Engine { CollectConditionedData = true, Job = job };
            // With no groups given, every stored condition group is used, plus an empty
            // ConditionGroup that stands for "Unassigned".
            groups = groups ?? ConditionGroupsManager.GetAll().Rows.Cast<DataRow>().Select(r => new ConditionGroup(r)).Append(new ConditionGroup()).ToList();
            foreach (DataRow row in ComponentsManager.GetComponents().Rows)
            {
                // One scan per component row, all accumulating into the same collector.
                collector.CollectTheConditionedData(new Component(row), doc, groups);
            }
            // Totals are summed only after every component has been scanned.
            collector.SumProducts(ref doc);
            return collector;
        }

        /// <summary>
        /// The conditions the export tests share: wall area per type, brick area, doors by type alias with their level.
        /// </summary>
        private static TestRows ExportRows()
        {
            // These settings are set directly on the shared settings object and stay set after the
            // test returns.
            Properties.Settings.Default.MainModelKeyword = "Main Model";
            Properties.Settings.Default.GlobalRoundingValue = 2;
            Properties.Settings.Default.UseLevelAsPhase = false;
            var rows = new TestRows();
            // The type parameter Fire Rating feeds both the name and the description, so wall type
            // 30 becomes product "Z7W-1 HR" described as "Wall 1 HR". The brick condition below
            // uses the material areas: 190 on wall 100 plus 112.5 on wall 101 gives 302.5.
            rows.Condition("Walls", "Type = Z7 Exterior*", "\"Z7W-\" & Fire Rating", "'Area'", "SF", desc: "\"Wall \" & Fire Rating");
            rows.Condition("Walls", "Material = Z7 Brick", "\"Z7M-\" & name", "'Area'", "SF");
            // The condition matches the alias Z7-STD, not a type name. The LEVEL parameter carries
            // each door's level, which the level alias reports as L1.
            rows.Condition("Doors", "Type = Z7-STD", "\"Z7D-\" & name", "1", "EA", parameterName: "LEVEL", parameterValue: "Level");
            // Only "Z7 36*" is aliased, so doors 200 and 201 (type 41) count and doors 202 and 203
            // (type 42, 30x80) do not, which gives "2 EA".
            rows.TypeAlias("Doors", "Z7 36*", "Z7-STD");
            rows.LevelAlias("Z7 Ground", "L1");
            rows.Handing("Doors", "Z7 Swing", "LH", "RH");
            return rows;
        }

        /// <summary>
        /// option code -> product name -> "quantity unit", for the products of a plus/minus or job-start file.
        /// </summary>
        private static Dictionary<string, List<string>> Options(XElement root)
        {
            // Elements are looked up in the root's own namespace, so one helper serves plus/minus,
            // job-start and base files alike.
            XNamespace ns = root.Name.Namespace;
            // A job-start file has no option elements, so its custom items become a single entry
            // keyed "JOB". Every other file yields one entry per option code.
            IEnumerable<(string, XElement)> options = root.Name.LocalName == "jobstart"
                ? new[] { ("JOB", root.Element(ns + "customitems")) }
                : root.Elements(ns + "option").Select(o => ((string)o.Attribute("code"), o));
            // Products are sorted so the comparisons do not depend on file order. A duplicate
            // option code would make ToDictionary throw.
            return options.ToDictionary(o => o.Item1, o => o.Item2.Element(ns + "products").Elements(ns + "product")
                .Select(p => (string)p.Attribute("name") + " " + (string)p.Element(ns + "product_qnt") + " " + (string)p.Element(ns + "product_unit")).OrderBy(s => s).ToList());
        }

        [Fact]
        public void PlusMinusXmlThroughTheApiHasTheProductsOfEachOption()
        {
            // Fresh folders keep each test's output files apart.
            Document doc = House(TestEnvironment.NewFolder("plusminus"));
            // The linked house supplies housecode H7 and housename Z7 House, which the next
            // asserts check.
            LinkHouse(doc, 7, "H7", "Z7 House");
            using (ExportRows())
            {
                var stream = new MemoryStream();
                // The last argument is false, so this writes the plus/minus file; the lot-specific
                // call with true writes a job start instead.
                new ApiCollector().Collect_AsBIMPipelineXML(doc, stream, RevitOptions, false);

                // Removes a byte-order mark the stream may start with, so Parse sees the XML
                // first.
                XElement root = XDocument.Parse(System.Text.Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF')).Root;
                XNamespace ns = "urn:Pipeline-PlusMinus.xsd";
                Assert.Equal(ns + "plusminus", root.Name);
                Assert.Equal(new[] { "H7", "Z7 House" }, new[] { (string)root.Element(ns + "housecode"), (string)root.Element(ns + "housename") });
                var options = root.Elements(ns + "option").ToDictionary(o => (string)o.Attribute("code"), o => (string)o.Attribute("group") + "|" + (string)o.Attribute("condition"));
                // B2's name holds "[A1]", and that becomes its condition. B3's name has no
                // bracket, so its condition is empty. The group "Bonus" matches the text before "
                // : " in the walls' Design Option value.
                Assert.Equal("Bonus|A1", options["B2"]);
                Assert.Equal("Bonus|", options["B3"]);
                Assert.Equal("Main Model|", options["Main Model"]);

                var products = Options(root);
                // Only products starting with "Z7" are compared, because the file may carry
                // others.
                Assert.Equal(new[] { "Z7D-Z7 36x80 2 EA", "Z7M-Z7 Brick 302.5 SF", "Z7W-1 HR 312.5 SF" }, products["Main Model"].Where(p => p.StartsWith("Z7")));
                // Each option holds just its own wall: 80 for wall 102 in B2, and 90 for wall 103
                // in B3.
                Assert.Equal(new[] { "Z7W-1 HR 80 SF" }, products["B2"].Where(p => p.StartsWith("Z7")));
                Assert.Equal(new[] { "Z7W-1 HR 90 SF" }, products["B3"].Where(p => p.StartsWith("Z7")));
                XElement door = root.Descendants(ns + "product").Single(p => (string)p.Attribute("name") == "Z7D-Z7 36x80");
                // The door's LEVEL parameter shows the alias L1, not Z7 Ground.
                Assert.Equal("L1", (string)door.Element(ns + "parameters").Element(ns + "parameter").Attribute("value"));
                Assert.Equal("Wall 1 HR", (string)root.Descendants(ns + "product").First(p => (string)p.Attribute("name") == "Z7W-1 HR").Element(ns + "product_description"));
                // UpdateHanding ran before the scan.
                Assert.Equal("LH", doc.GetElement(new ElementId(200)).LookupParameter("Z7 Swing").AsString());

                // Without design options the main-model elements are counted once.
                foreach (int id in new[] { 102, 103, 60, 61 })
                {
                    // Removes both option walls and both design options themselves.
                    doc.Delete(new ElementId(id));
                }
                stream = new MemoryStream();
                new ApiCollector().Collect_AsBIMPipelineXML(doc, stream, RevitOptions, false);
                root = XDocument.Parse(System.Text.Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF')).Root;
                // The main-model totals stay at 312.5, 302.5 and 2, so option elements were never
                // folded into them.
                Assert.Equal(new[] { "Z7D-Z7 36x80 2 EA", "Z7M-Z7 Brick 302.5 SF", "Z7W-1 HR 312.5 SF" }, Options(root)["Main Model"].Where(p => p.StartsWith("Z7")));
            }
        }

        [Fact]
        public void GenerateReportWritesThePlusMinusJobStartAndBaseFiles()
        {
            string folder = TestEnvironment.NewFolder("generate");
            Document doc = House(folder);
            LinkHouse(doc, 7, "H7", "Z7 House");
            FileTypes(doc, true, false);
            using (ExportRows())
            {
                // The files are written to folder + "\" + name (Windows paths), read where that lands here.
                Assert.True(Preview(doc, false).ToXML(folder, "Main Model", out string houseFile, ref doc));
                // The house file name starts with the linked house name and an underscore.
                Assert.StartsWith("Z7 House_", houseFile);
                XElement house = XElement.Load(folder + "\\" + houseFile);
                XNamespace ns = house.Name.Namespace;
                // Source ids join a product's elements with ";". The main-model walls share one
                // product, "100;101", while each option wall keeps its own id.
                Assert.Equal(new[] { "100;101", "102", "103" }, house.Descendants(ns + "product").Where(p => (string)p.Attribute("name") == "Z7W-1 HR")
                    .Select(p => (string)p.Element(ns + "product_sourceid")).OrderBy(id => id));

                // Job and base tiers leave out the secondary option B3.
                Engine job = Preview(doc, true);
                // Job files come from a collector built with Job set to true.
                Assert.True(job.JobToXML(folder, out string jobFile, ref doc));
                XElement jobStart = XElement.Load(folder + "\\" + jobFile);
                ns = "urn:Pipeline-JobStart.xsd";
                Assert.Equal(ns + "jobstart", jobStart.Name);
                // Only the primary option B2 is listed.
                Assert.Equal(new[] { "B2" }, jobStart.Element(ns + "options").Elements(ns + "option").Select(o => (string)o.Attribute("code")));
                // The job start sums to the main model's 312.5 plus B2's 80. B3's 90 is absent.
                Assert.Equal(new[] { "Z7W-1 HR 312.5 SF", "Z7W-1 HR 80 SF" }, Options(jobStart)["JOB"].Where(p => p.StartsWith("Z7W")));

                // The base file uses the same job-tier collector and is keyed "BASE".
                Assert.True(job.BaseToXML(folder, "Main Model", out string baseFile, ref doc));
                var baseOptions = Options(XElement.Load(folder + "\\" + baseFile));
                Assert.Equal(new[] { "BASE" }, baseOptions.Keys);
                Assert.Equal(new[] { "Z7W-1 HR 312.5 SF", "Z7W-1 HR 80 SF" }, baseOptions["BASE"].Where(p => p.StartsWith("Z7W")));

                // LotSpec's lot-specific call writes the same job start to its stream.
                string lotFile = Path.Combine(folder, "lot.xml");
                using (var stream = new FileStream(lotFile, FileMode.Create))
                {
                    // True selects the lot-specific form, which writes a job start to the given
                    // stream.
                    new ApiCollector().Collect_AsBIMPipelineXML(doc, stream, RevitOptions, true);
                }
                // The products must match the job start that JobToXML wrote, one for one.
                Assert.Equal(Options(jobStart)["JOB"], Options(XElement.Load(lotFile))["JOB"]);
            }
        }

        [Fact]
        public void AsBuiltOfAnOptionSetIsWrittenAndQueuedInThePendingDatabase()
        {
            string folder = TestEnvironment.NewFolder("asbuilt");
            Document doc = House(folder);
            LinkHouse(doc, 7, "H7", "Z7 House");
            FileTypes(doc, true, false);
            // With auto upload off, the export is only queued in the pending database.
            Properties.Settings.Default.AutoUploadPipeline = false;
            // PipelineExport reads the pending database script from <add-in folder> + "\data\...".
            string addIn = Path.GetDirectoryName(typeof(App).Assembly.Location);
            // On Linux, addIn + "\\data\\..." is a single file name next to the add-in folder. The
            // copy puts the script exactly where that Windows-style path resolves.
            File.Copy(Path.Combine(addIn, "data", "batchupload_2021.2.sql"), addIn + "\\data\\batchupload_2021.2.sql", true);
            // The set carries one option, B2. Its products should therefore be the main model plus
            // B2.
            var configuration = new Configuration { name = "Z7 Set A", code = "A", description = "Set A", options = new List<OptionInformation> { new OptionInformation { code = "B2", description = "Bonus room" } } };
            using (ExportRows())
            {
                string file = Path.Combine(folder, "Z7 Set A.xml");
                using (var stream = new FileStream(file, FileMode.Create))
                {
                    // The as-built call writes the set's XML to this stream. The asserts further
                    // down also expect it to queue the import in the pending database.
                    new ApiCollector().Collect_AsBuilt_AsXML(doc, stream, RevitOptions, configuration);
                }

                XElement root = XElement.Load(file);
                XNamespace ns = "urn:Pipeline-AsBuilt.xsd";
                Assert.Equal(ns + "asbuilthouse", root.Name);
                XElement config = root.Element(ns + "configuration");
                Assert.Equal("Z7 Set A", (string)config.Attribute("name"));
                Assert.Equal("B2", (string)config.Element(ns + "options").Element(ns + "option").Attribute("code"));
                // Wall products come out as two entries: 312.5 for the main model and 80 for B2.
                Assert.Equal(new[] { "312.5", "80" }, config.Element(ns + "products").Elements(ns + "product")
                    .Where(p => (string)p.Attribute("name") == "Z7W-1 HR").Select(p => (string)p.Element(ns + "product_qnt")));
                // The absence of an error log under the same Windows-style path shows the export
                // raised no logged errors.
                Assert.False(File.Exists(folder + "\\ErrorLog.txt"));

                string pending = Path.Combine(folder, "Pending.s3db");
                // The export points the pending-database setting at Pending.s3db in the output
                // folder.
                Assert.Equal(pending, Properties.Settings.Default.BatchUploadDBDirectory);
                using (var connection = new SqliteConnection("Data Source=" + pending))
                {
                    connection.Open();
                    // Rows are joined with ";" and fields with "|", so a whole result reads as one
                    // string.
                    string Query(string sql) => string.Join(";", Rows(connection, sql));
                    // Asset id 7 is the house linked above. substr keeps only the first eight
                    // characters of the import name, which are the set name.
                    Assert.Equal("4|7|Z7 Set A", Query("SELECT BIMImportType_Id, BIMImport_AssetId, substr(BIMImport_Name, 1, 8) FROM BIMImport"));
                    Assert.Equal("Z7 Set A|A", Query("SELECT BIMImportConfig_Name, BIMImportConfig_Code FROM BIMImportConfig"));
                    Assert.Equal("B2", Query("SELECT BIMImportOption_Code FROM BIMImportOption"));
                    // Each wall product is joined with its element ids. The main product 312.5
                    // holds walls 100 and 101, and B2's 80 holds wall 102.
                    Assert.Equal("312.5|100,101;80|102", Query("SELECT p.BIMImportProduct_Quantity, group_concat(e.BIMImportProductElementIds_Value) FROM BIMImportProduct p " +
                        "JOIN BIMImportProductElementIds e ON e.BIMImportProduct_Id = p.BIMImportProduct_Id WHERE p.BIMImportProduct_Name = 'Z7W-1 HR' GROUP BY p.BIMImportProduct_Id ORDER BY p.BIMImportProduct_Id"));
                }
            }
        }

        [Fact]
        public void UpdateHandingWritesTheLeftOrRightTextOfEachDoor()
        {
            Document doc = House(TestEnvironment.NewFolder("handing"));
            using (var rows = new TestRows())
            {
                // Only the handing row is needed; no condition is involved.
                rows.Handing("Doors", "Z7 Swing", "LH", "RH");
                Utils.UpdateHanding(doc);
            }
            // Hand flipped (200) or facing flipped (202) alone is left; both (201) or neither is right.
            Assert.Equal(new[] { "LH", "RH", "LH" }, new[] { 200, 201, 202 }.Select(id => doc.GetElement(new ElementId(id)).LookupParameter("Z7 Swing").AsString()));
            // Door 203 has no Z7 Swing parameter and is skipped; the transaction was committed.
            using (var transaction = new Transaction(doc, "next"))
            {
                // Start returns Started here only because UpdateHanding left no transaction open
                // on the document.
                Assert.Equal(TransactionStatus.Started, transaction.Start());
            }
        }

        /// <summary>
        /// Rows are read lazily, so the connection must stay open until the caller has enumerated
        /// them.
        /// </summary>
        internal static IEnumerable<string> Rows(SqliteConnection connection, string sql)
        {
            using (var command = new SqliteCommand(sql, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Values are converted with the invariant culture, so 312.5 keeps its point
                    // whatever the machine's culture.
                    yield return string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => System.Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)));
                }
            }
        }
    }
}
