using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using ZENRERO.Revit.API.Models;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Helpers;
using Engine = ZENRERO.Revit.ScanningEngine.ElementCollector;
using Xunit;
using Xunit.Abstractions;
using static ZENRERO.Revit.Tests.TestModels;
using ApiCollector = ZENRERO.Revit.API.ScanningEngine.ElementCollector;

namespace ZENRERO.Revit.Tests
{
    public class ExportTests
    {
        private readonly ITestOutputHelper output;
        public ExportTests(ITestOutputHelper output) { this.output = output; }

        static object Wall(int id, int level, double length, double area, object[] extra = null, int option = -1, object[] materials = null)
        {
            var ps = new System.Collections.Generic.List<object> { P("Area", area, "area"), P("Length", length, "length"), P("Volume", area * 0.5, "volume"), P("Base Constraint", level == 10 ? "Z7 Ground" : "Z7 Upper") };
            if (extra != null) ps.AddRange(extra);
            return new { id, @class = "Wall", category = "OST_Walls", name = "Z7 Exterior 8", typeId = 30, levelId = level, designOptionId = option, workset = option < 0 ? null : "Options",
                curve = new[] { new[] { 0.0, 0, 0 }, new[] { length, 0, 0 } }, parameters = ps, materials = materials ?? new object[0] };
        }

        internal static Document House(string folder)
        {
            return Open(folder, "House",
                new { id = 1, @class = "ProjectInfo", category = "OST_ProjectInformation", name = "Project Information" },
                new { id = 10, @class = "Level", category = "OST_Levels", name = "Z7 Ground", parameters = new[] { P("Elevation", 0.0, "length") } },
                new { id = 11, @class = "Level", category = "OST_Levels", name = "Z7 Upper", parameters = new[] { P("Elevation", 10.0, "length") } },
                new { id = 20, @class = "Material", category = "OST_Materials", name = "Z7 Brick" },
                new { id = 21, @class = "Material", category = "OST_Materials", name = "Z7 Gypsum" },
                new { id = 60, @class = "DesignOption", category = "OST_DesignOptions", name = "B2 - Bonus Room [A1] (primary)", isPrimary = true },
                new { id = 61, @class = "DesignOption", category = "OST_DesignOptions", name = "B3 - Loft" },
                new { id = 30, @class = "ElementType", category = "OST_Walls", name = "Z7 Exterior 8", parameters = new[] { P("Fire Rating", "1 HR") } },
                Wall(100, 10, 20, 200, materials: new object[] { new { id = 20, area = 200.0, volume = 66.7 }, new { id = 21, area = 180.0, volume = 10.0 } }),
                Wall(101, 11, 12.5, 112.5, materials: new object[] { new { id = 20, area = 112.5, volume = 37.5 } }),
                Wall(102, 11, 8, 80, new[] { P("Design Option", "Bonus : B2 - Bonus Room [A1] (primary)") }, 60),
                Wall(103, 11, 9, 90, new[] { P("Design Option", "Bonus : B3 - Loft") }, 61),
                new { id = 40, @class = "Family", name = "Z7 Single Flush", familyCategory = "OST_Doors" },
                new { id = 41, @class = "FamilySymbol", category = "OST_Doors", name = "Z7 36x80", familyId = 40, parameters = new[] { P("Width", 3.0, "length") } },
                new { id = 42, @class = "FamilySymbol", category = "OST_Doors", name = "Z7 30x80", familyId = 40, parameters = new[] { P("Width", 2.5, "length") } },
                new { id = 50, @class = "Room", category = "OST_Rooms", name = "Z7 Galley 101", levelId = 10, point = new[] { 5.0, 5, 0 },
                    parameters = new[] { P("Number", "101"), P("Area", 150.0, "area"), P("Name", "Z7 Galley") } },
                new { id = 51, @class = "Room", category = "OST_Rooms", name = "Z7 Den 102", levelId = 10, point = new[] { 15.0, 5, 0 },
                    parameters = new[] { P("Number", "102"), P("Area", 0.0, "area"), P("Name", "Z7 Den") } },
                new { id = 200, @class = "FamilyInstance", category = "OST_Doors", name = "Z7 36x80", typeId = 41, levelId = 10, hostId = 100, roomId = 50, openingArea = 20.0, point = new[] { 5.0, 0, 0 }, handFlipped = true,
                    parameters = new[] { P("Host", "Wall", builtIn: "PARAM_1002108"), P("Swing", ""), P("Level", "Z7 Ground") } },
                new { id = 201, @class = "FamilyInstance", category = "OST_Doors", name = "Z7 36x80", typeId = 41, levelId = 10, hostId = 100, point = new[] { 15.0, 0, 0 },
                    parameters = new[] { P("Host", "Wall", builtIn: "PARAM_1002108"), P("Swing", ""), P("Level", "Z7 Ground") } },
                new { id = 202, @class = "FamilyInstance", category = "OST_Doors", name = "Z7 30x80", typeId = 42, levelId = 10, hostId = 100, toRoomId = 51, point = new[] { 10.0, 0, 0 },
                    parameters = new[] { P("Host", "Wall", builtIn: "PARAM_1002108"), P("Swing", ""), P("Level", "Z7 Ground") } });
        }

        [Fact]
        public void Explore()
        {
            string folder = TestEnvironment.NewFolder("explore");
            Document doc = House(folder);
            LinkHouse(doc, 7, "H7", "Z7 House");
            using (var rows = new TestRows())
            {
                rows.Condition("Walls", "type = z7 exterior*", "\"Z7W-\" & Fire Rating", "'Area'", "SF", desc: "\"Wall \" & Fire Rating");
                rows.Condition("Walls", "Material = Z7 Brick", "\"Z7M-\" & name", "'Area'", "SF");
                rows.Condition("Doors", "width >= 3", "\"Z7D-\" & name", "1", "EA", parameterName: "LEVEL", parameterValue: "Level");
                rows.Condition("Doors", "room name = z7 galley", "\"Z7DG\"", "1", "EA");
                rows.Condition("Doors", "type = z7-std", "\"Z7DA\"", "1", "EA");
                rows.TypeAlias("Doors", "Z7 36*", "Z7-STD");
                rows.Condition("Rooms", "name = z7*", "\"Z7R-\" & Room Abbreviation", "'Area'", "SF");
                rows.RoomAbbreviation("Z7 Galley", "GAL");
                rows.Handing("Doors", "Swing", "LH", "RH");
                rows.LevelAlias("Z7 Ground", "L1");
                var stream = new MemoryStream();
                new ApiCollector().Collect_AsBIMPipelineXML(doc, stream, ApiCollector.OptionSupport.revitDesignOptions, false);
                output.WriteLine(Encoding.UTF8.GetString(stream.ToArray()).Replace("<product ", "\n<product ").Replace("<option ", "\n<option "));
            }
        }
    
        static Engine Preview(Document doc, bool job)
        {
            Utils.UpdateHanding(doc);
            var c = new Engine { CollectConditionedData = true, Job = job };
            var groups = ConditionGroupsManager.GetAll().Rows.Cast<DataRow>().Select(r => new ConditionGroup(r)).ToList();
            groups.Add(new ConditionGroup());
            foreach (DataRow r in ComponentsManager.GetComponents().Rows) c.CollectTheConditionedData(new Component(r), doc, groups);
            c.SumProducts(ref doc);
            return c;
        }

        [Fact]
        public void Explore2()
        {
            string folder = TestEnvironment.NewFolder("explore2");
            Document doc = House(folder);
            LinkHouse(doc, 7, "H7", "Z7 House");
            using (var rows = new TestRows())
            {
                rows.Condition("Walls", "type = z7 exterior*", "\"Z7W-\" & Fire Rating", "'Area'", "SF", desc: "\"Wall \" & Fire Rating");
                rows.Condition("Doors", "width >= 3", "\"Z7D-\" & name", "1", "EA", parameterName: "LEVEL", parameterValue: "Level");
                rows.Handing("Doors", "Swing", "LH", "RH");
                rows.LevelAlias("Z7 Ground", "L1");
                Engine c = Preview(doc, true);
                c.JobToXML(folder, out string jf, ref doc);
                output.WriteLine(File.ReadAllText(folder + "\\" + jf));
                c.BaseToXML(folder, "Main Model", out string bf, ref doc);
                output.WriteLine(File.ReadAllText(folder + "\\" + bf));
                c = Preview(doc, false);
                c.ToXML(folder, "Main Model", out string pf, ref doc);
                output.WriteLine(File.ReadAllText(folder + "\\" + pf));
                output.WriteLine(string.Join(",", new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Select(e => e.LookupParameter("Swing").AsString())));

                string dataDir = Path.GetDirectoryName(typeof(App).Assembly.Location);
                File.Copy(Path.Combine(dataDir, "data", "batchupload_2021.2.sql"), dataDir + "\\data\\batchupload_2021.2.sql", true);
                var config = new Configuration { name = "Z7 Set A", code = "A", description = "Set A", options = new List<OptionInformation> { new OptionInformation { code = "B2", description = "Bonus" } } };
                string xml = Path.Combine(folder, "Z7 Set A.xml");
                using (var fs = new FileStream(xml, FileMode.Create))
                    new ApiCollector().Collect_AsBuilt_AsXML(doc, fs, ApiCollector.OptionSupport.revitDesignOptions, config);
                output.WriteLine(File.ReadAllText(xml));
                output.WriteLine(Properties.Settings.Default.BatchUploadDBDirectory);
                foreach (var f in Directory.GetFiles(Path.GetDirectoryName(folder))) output.WriteLine(f);
                foreach (var f in Directory.GetFiles(folder)) output.WriteLine(f);
            }
        }
    
        void Dump(Engine c)
        {
            foreach (var p in c.Products.OrderBy(p => p.Name)) output.WriteLine($"{p.Category}|{p.Name}|{p.Quantity}|{p.Unit}|{p.Desc}|{p.ParameterName}={p.ParameterValue}|ph={p.Phase}|{p.OptionName}|{p.UniqueId}");
        }

        [Fact]
        public void Explore3()
        {
            string folder = TestEnvironment.NewFolder("explore3");
            Document doc = House(folder);
            using (var rows = new TestRows())
            {
                rows.Condition("Doors", "width > 2.9", "\"Q1 gt\"", "1");
                rows.Condition("Doors", "width < 2.9", "\"Q2 lt\"", "1");
                rows.Condition("Doors", "width <= 2.5", "\"Q3 le\"", "1");
                rows.Condition("Doors", "width in [2.5, 3)", "\"Q4 in\"", "1");
                rows.Condition("Doors", "type != z7 36x80", "\"Q5 ne\"", "1");
                rows.Condition("Doors", "width = 3 && level = z7 ground", "\"Q6 and\"", "1");
                rows.Condition("Doors", "width = 2.5 || room name = z7 galley", "\"Q7 or\"", "1");
                rows.Condition("Doors", "room number = 102", "\"Q8 roomno\"", "1");
                rows.Condition("Doors", "swing = lh", "\"Q9 inst\"", "'Width'*2", "LF");
                rows.Condition("Doors", "wd = 3", "\"Q10 alias\"", "'wd'+1");
                rows.ParameterAlias("Doors", "Width", "wd");
                rows.Condition("Walls", "Material = Z7 Gypsum", "\"Q11 mat \" & name", "'Volume'", "CF");
                rows.Condition("Walls", "fire rating = 1 hr", "\"Q12 \" & {RG}", "'Length'", "LF", desc: "\"len \" & {RG}");
                int q12 = 0;
                rows.Condition("Rooms", "name = z7*", "\"Q13 \" & Room Abbreviation", "'Area'", "SF");
                rows.RoomAbbreviation("Z7 Galley", "GAL");
                rows.Condition("Walls", "type = z7*", "\"Q14 round\"", "'Area'/7", "SF", round: 1);
                rows.Condition("Walls", "type = z7*", "\"Q15 round3\"", "'Area'/7", "SF", round: 3);
                rows.Condition("Walls", "type = z7*", "\"Q16 lvl\"", "1", parameterName: "LEVEL", parameterValue: "Base Constraint");
                rows.LevelAlias("Z7 Upper", "L2");
                var all = ConditionsManager.GetActiveConditions();
                foreach (DataRow r in all.Rows) if (Convert.ToString(r["Conditions_Name"]).Contains("Q12")) q12 = Convert.ToInt32(r["Conditions_Id"]);
                rows.Ranges(q12, "Length", ("0", "15", "SHORT", "short"), ("15", "0", "LONG", "long"));
                Utils.UpdateHanding(doc);
                Engine c = Preview(doc, false);
                Dump(c);
            }
        }
    
        [Fact]
        public void Explore4()
        {
            string folder = TestEnvironment.NewFolder("explore4");
            Document doc = House(folder);
            using (var rows = new TestRows())
            {
                int g = rows.Condition("Walls", "type = z7*", "\"R1 gross\"", "'Area'", "SF");
                rows.GrossArea(g);
                rows.Condition("Doors", "type = z7*", "\"R2 \" & Room Abbreviation", "1", parameterName: "LEVEL", parameterValue: "Level");
                rows.Condition("Walls", "type = z7*", "\"R3 cround\"", "'Area'/7", "SF");
                rows.ComponentRound("Walls", 2);
                rows.LevelAlias("Z7 Ground", "L1");
                Properties.Settings.Default.UseLevelAsPhase = true;
                try { Dump(Preview(doc, false)); } finally { Properties.Settings.Default.UseLevelAsPhase = false; }
                output.WriteLine("after " + doc.GetElement(new ElementId(100)).LookupParameter("Area").AsDouble() + " " + doc.GetElement(new ElementId(200)));
                var s = new MemoryStream();
                new ApiCollector().Collect_AsXML(doc, s, ApiCollector.OptionSupport.revitDesignOptions, false);
                output.WriteLine(Encoding.UTF8.GetString(s.ToArray()).Replace("<product ", "\n<product "));
            }
        }

        [Fact]
        public void Explore5()
        {
            string folder = TestEnvironment.NewFolder("explore5");
            Document doc = House(folder);
            string json = File.ReadAllText(doc.PathName).Replace("\"imperial\"", "\"metric\"");
            File.WriteAllText(doc.PathName, json);
            doc = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(doc.PathName);
            using (var rows = new TestRows())
            {
                rows.Condition("Walls", "type = z7*", "\"M1\"", "'Area'", "");
                rows.Condition("Doors", "width > 0.9", "\"M2\"", "'Width'", "");
                Dump(Preview(doc, false));
            }
        }
    
        [Fact]
        public void Explore6()
        {
            string folder = TestEnvironment.NewFolder("explore6");
            Document doc = House(folder);
            string ls = Path.Combine(folder, "lotspec.xml");
            File.WriteAllText(ls, "<LotSpec><OptGroup Name=\"Bonus\" RequireSel=\"false\"><OptSel Code=\"B2\" Name=\"Bonus Room\"/></OptGroup><OptSet Code=\"A\" Name=\"Set A\"><Sel Code=\"B2\"/></OptSet></LotSpec>");
            Properties.Settings.Default.BatchUploadDBDirectory = Path.Combine(folder, "Pending.s3db");
            var r = ApiCollector.DetermineOptionSetsToResolve(ls, doc, "7");
            output.WriteLine("count " + r.Count);
        }
    }
}
