using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Xunit;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Helpers;
using Component = ZENRERO.Revit.Business.Component;
using Condition = ZENRERO.Revit.Business.Condition;
using Product = ZENRERO.Revit.Business.Product;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// The Condition Browser pane's jobs (ConditionBrowserHandler, Utils.ConditionsFromModel,
    /// Utils.ViewObjectParameters). The pane is a WPF Page and the handler's Execute cannot even be
    /// compiled here (it names the page and WinForms), so each test makes the calls the handler makes,
    /// in its order, on a model file. Component's constructor builds a WPF EnumModel, which Linux .NET
    /// cannot load, so components and conditions are made without their constructors and filled from
    /// the database rows the way the pane fills them.
    /// </summary>
    public class ConditionBrowserTests
    {
        // Walls of three types in the main model (the model has a primary design option, as a house
        // model does), a door between two rooms, a piece of specialty equipment.
        const string Model = @"{ ""units"": ""imperial"", ""elements"": [
 { ""id"": 1, ""class"": ""ProjectInfo"", ""category"": ""OST_ProjectInformation"", ""name"": ""Project Information"" },
 { ""id"": 5, ""class"": ""DesignOption"", ""category"": ""OST_DesignOptions"", ""name"": ""Option 1"", ""isPrimary"": true },
 { ""id"": 10, ""class"": ""Level"", ""category"": ""OST_Levels"", ""name"": ""Level 1"", ""parameters"": [ { ""name"": ""Elevation"", ""spec"": ""length"", ""value"": 0.0 } ] },
 { ""id"": 20, ""class"": ""Material"", ""category"": ""OST_Materials"", ""name"": ""CB Oak"", ""parameters"": [ { ""name"": ""Description"", ""value"": ""Red oak"" } ] },
 { ""id"": 30, ""class"": ""ElementType"", ""category"": ""OST_Walls"", ""name"": ""CB Wall A"" },
 { ""id"": 31, ""class"": ""ElementType"", ""category"": ""OST_Walls"", ""name"": ""CB Wall B"" },
 { ""id"": 100, ""class"": ""Wall"", ""category"": ""OST_Walls"", ""name"": ""CB Wall A"", ""typeId"": 30, ""levelId"": 10, ""curve"": [[0,0,0],[20,0,0]],
   ""parameters"": [ { ""name"": ""Area"", ""spec"": ""area"", ""value"": 200.0 } ] },
 { ""id"": 101, ""class"": ""Wall"", ""category"": ""OST_Walls"", ""name"": ""CB Wall A"", ""typeId"": 30, ""levelId"": 10, ""curve"": [[0,0,0],[0,10,0]],
   ""parameters"": [ { ""name"": ""Area"", ""spec"": ""area"", ""value"": 100.0 } ] },
 { ""id"": 102, ""class"": ""Wall"", ""category"": ""OST_Walls"", ""name"": ""CB Wall B"", ""typeId"": 31, ""levelId"": 10, ""curve"": [[0,10,0],[20,10,0]],
   ""parameters"": [ { ""name"": ""Area"", ""spec"": ""area"", ""value"": 50.0 } ] },
 { ""id"": 32, ""class"": ""ElementType"", ""category"": ""OST_Walls"", ""name"": ""CB 8\"" O'Neil"" },
 { ""id"": 103, ""class"": ""Wall"", ""category"": ""OST_Walls"", ""name"": ""CB 8\"" O'Neil"", ""typeId"": 32, ""levelId"": 10, ""curve"": [[20,0,0],[20,10,0]],
   ""parameters"": [ { ""name"": ""Area"", ""spec"": ""area"", ""value"": 100.0 } ], ""materials"": [ { ""id"": 20, ""area"": 100.0, ""volume"": 5.0 } ] },
 { ""id"": 40, ""class"": ""Family"", ""name"": ""CB Single"", ""familyCategory"": ""OST_Doors"" },
 { ""id"": 41, ""class"": ""FamilySymbol"", ""category"": ""OST_Doors"", ""name"": ""CB Door 36"", ""familyId"": 40,
   ""parameters"": [ { ""name"": ""Width"", ""spec"": ""length"", ""value"": 3.0 } ] },
 { ""id"": 50, ""class"": ""Room"", ""category"": ""OST_Rooms"", ""name"": ""CB Pantry 101"", ""levelId"": 10, ""point"": [5,5,0],
   ""parameters"": [ { ""name"": ""Number"", ""value"": ""101"" }, { ""name"": ""Area"", ""spec"": ""area"", ""value"": 150.256 } ] },
 { ""id"": 51, ""class"": ""Room"", ""category"": ""OST_Rooms"", ""name"": ""CB Hall 102"", ""levelId"": 10, ""point"": [5,15,0],
   ""parameters"": [ { ""name"": ""Number"", ""value"": ""102"" } ] },
 { ""id"": 200, ""class"": ""FamilyInstance"", ""category"": ""OST_Doors"", ""name"": ""CB Door 36"", ""typeId"": 41, ""levelId"": 10, ""hostId"": 100,
   ""roomId"": 50, ""fromRoomId"": 51, ""toRoomId"": 50, ""point"": [10,0,0],
   ""parameters"": [ { ""name"": ""Mark"", ""value"": ""D7"" } ], ""materials"": [ { ""id"": 20, ""area"": 20.0, ""volume"": 1.0 } ] },
 { ""id"": 300, ""class"": ""Element"", ""category"": ""OST_SpecialityEquipment"", ""name"": ""CB Range"", ""levelId"": 10, ""point"": [1,1,0] } ] }";

        static Document OpenModel()
        {
            Assert.NotNull(TestEnvironment.App);
            string path = Path.Combine(TestEnvironment.NewFolder("condition-browser"), "house.json");
            File.WriteAllText(path, Model);
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        static T Bare<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));

        /// <summary>
        /// A category as the pane lists it (new Component(row)).
        /// </summary>
        static Component Category(string name)
        {
            DataRow row = ComponentsManager.GetComponents().Rows.Cast<DataRow>().Single(r => (string)r["Components_Type"] == name);
            Component cmp = Bare<Component>();
            cmp.Id = Convert.ToInt32(row["Components_Id"]);
            cmp.Name = name;
            cmp.BuiltInCategory = Convert.ToString(row["Components_OST"]);
            cmp.Rounding = Convert.ToString(row["Components_Round"]);
            return cmp;
        }

        /// <summary>
        /// A condition as the pane loads it: new Condition(row) (its own row mapping), then the
        /// category.
        /// </summary>
        static Condition StoredCondition(int id)
        {
            DataRow row = ConditionsManager.GetCondition(id).Rows[0];
            Condition cnd = Bare<Condition>();
            typeof(Condition).GetMethod("_setData", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(DataRow) }, null).Invoke(cnd, new object[] { row });
            cnd.Component = Category(Convert.ToString(row["Components_Type"]));
            return cnd;
        }

        /// <summary>
        /// ConditionBrowserHandler.CollectProductsForCondition: one collector per selected condition.
        /// </summary>
        static List<Product> Preview(Condition cnd, Document doc)
        {
            var ec = new ScanningEngine.ElementCollector { CollectConditionedData = true, Condition = cnd };
            if (Properties.Settings.Default.OptionsSupport == "Revit") ec.CollectPreview(cnd.Component, doc, null);
            return ec.Products.ToList();
        }

        static int WallCondition(string type, string name) =>
            ConditionsManager.InsertCondition(ComponentsManager.GetComponentId("Walls"), 1, "Type = " + type, "\"" + name + "\"", name, 0, "'Area'", "SF", 0, "LEVEL", "", 0);

        [Fact]
        public void PreviewListsTheProductsOfTheSelectedCondition()
        {
            Document doc = OpenModel();
            Condition cnd = StoredCondition(WallCondition("CB Wall A", "CB-WA"));

            List<Product> products = Preview(cnd, doc);

            Assert.Equal(new[] { "100:200", "101:100" }, products.Select(p => p.UniqueId + ":" + p.Quantity).OrderBy(s => s));
            Assert.All(products, p => Assert.Equal(("CB-WA", "SF", cnd.Id), (p.Name, p.Unit, p.ProductCondition.Id)));
        }

        [Fact]
        public void SelectAndIsolateTakeTheElementsOfTheSelectedProducts()
        {
            Document doc = OpenModel();
            List<Product> selProducts = Preview(StoredCondition(WallCondition("CB Wall A", "CB-WA2")), doc);
            selProducts.Add(new Product { UniqueId = "not an id" });
            var uidoc = new UIDocument(doc);

            // SelectElements and IsolateElements: the product's UniqueId holds the element id; a
            // product that does not resolve is skipped.
            var elemIds = new List<ElementId>();
            foreach (Product prd in selProducts)
            {
                try
                {
                    Element elem = doc.GetElement(new ElementId(Convert.ToInt64(prd.UniqueId)));
                    if (elem.IsValidObject) elemIds.Add(elem.Id);
                }
                catch (FormatException) { }
            }
            uidoc.Selection.SetElementIds(elemIds);
            using (var t = new Transaction(doc, "Isolate Condition Objects"))
            {
                t.Start();
                doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                doc.ActiveView.IsolateElementsTemporary(elemIds);
                t.Commit();
            }

            long[] walls = { 100, 101 };
            Assert.Equal(walls, uidoc.Selection.GetElementIds().Select(id => id.Value).OrderBy(v => v));
            Assert.Equal(walls, doc.ActiveView.TemporaryIsolatedElementIds.Select(id => id.Value).OrderBy(v => v));

            // ResetIsolate.
            using (var t = new Transaction(doc, "Reset Temporary Isolate"))
            {
                t.Start();
                doc.ActiveView.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                t.Commit();
            }
            Assert.False(doc.ActiveView.IsInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate));
        }

        [Fact]
        public void CategoryAddedFromTheModelTakesConditionsAndIsDeletedWithThem()
        {
            Document doc = OpenModel();

            // AddCategories / AddMissingCategoryIfNeeded: the model's categories that take bound
            // parameters and whose BuiltInCategory name is not stored yet.
            var stored = ComponentsManager.GetComponents().Rows.Cast<DataRow>().Select(r => Convert.ToString(r["Components_OST"])).ToList();
            var missing = new Dictionary<string, string>();
            foreach (Category category in doc.Settings.Categories)
            {
                BuiltInCategory bic = (BuiltInCategory)category.Id.Value();
                if (category.AllowsBoundParameters && !stored.Contains(bic.ToString())) missing[bic.ToString()] = category.Name;
            }
            Assert.DoesNotContain("OST_Walls", missing.Keys);
            Assert.DoesNotContain("OST_DesignOptions", missing.Keys);
            int id = ComponentsManager.CreateComponent(missing["OST_SpecialityEquipment"], "OST_SpecialityEquipment");

            // The new category's conditions preview its elements.
            int cndId = ConditionsManager.InsertCondition(id, 1, "Type = CB Range", "\"CB-RANGE\"", "", 0, "", "EA", 0, "", "", 0);
            Assert.Equal("300", Assert.Single(Preview(StoredCondition(cndId), doc)).UniqueId);

            // DeleteCategories (after its backup copy of the database): the category goes with its
            // conditions and aliases.
            TypeAliasManager.InsertAlias(id, "CB Range", "Range");
            ComponentsManager.DeleteComponent(id);

            Assert.Empty(ConditionsManager.GetCondition(cndId).Rows);
            Assert.Empty(TypeAliasManager.GetTypeAliasesByComponentID(id).Rows);
            Assert.Equal(0, ComponentsManager.GetComponentIdByOST("OST_SpecialityEquipment"));
        }

        [Fact]
        public void BulkConditionsFromTypesAndMaterialsSkipExistingValues()
        {
            Document doc = OpenModel();

            // Utils.ConditionsFromModel: one row per type name among the elements of categories with
            // material quantities (CreateBulkConditions), then one per material of the rows ticked
            // for materials (BulkConditionMaterials).
            List<Element> types = new FilteredElementCollector(doc).WhereElementIsNotElementType()
                .Where(e => e.Category != null && e.Category.HasMaterialQuantities).GroupBy(e => e.Name).Select(g => g.First()).ToList();
            Assert.Equal(new[] { "CB 8\" O'Neil", "CB Door 36", "CB Range", "CB Wall A", "CB Wall B" }, types.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
            Element oneil = types.Single(e => e.Name.StartsWith("CB 8"));
            Element material = doc.GetElement(oneil.GetMaterialIds(false).Single());

            // The loop's duplicate test reads the stored conditions back (new Condition(row)) and
            // compares their Value with the new one; a value it does not find is created.
            int Bulk(string value, Element host)
            {
                var existing = ConditionsManager.GetConditions().Rows.Cast<DataRow>().Select(r => StoredCondition(Convert.ToInt32(r["Conditions_Id"])));
                if (existing.Any(c => c.Value == value)) return 0;
                Condition cnd = Bare<Condition>();
                cnd.Component = Category(host.Category.Name);
                (cnd.Active, cnd.DescSrc, cnd.Desc, cnd.Name, cnd.Value, cnd.Quantity, cnd.Unit, cnd.ParameterValue, cnd.ParameterName)
                    = (1, 1, "", "\"CB-ON\"", value, "'Area'", "SF", "Level", "LEVEL");
                return cnd.Create();
            }

            int typeId = Bulk("Type = " + oneil.Name, oneil);
            int materialId = Bulk("Material = " + material.Name, oneil);
            Assert.True(typeId > 0 && materialId > 0);
            Assert.Equal((0, 0), (Bulk("Type = " + oneil.Name, oneil), Bulk("Material = " + material.Name, oneil)));

            Condition stored = StoredCondition(materialId);
            Assert.Equal(("Material = CB Oak", "Walls", "LEVEL", "Level", 1), (stored.Value, stored.Component.Name, stored.ParameterName, stored.ParameterValue, stored.Active));
            Assert.Equal("CB-ON:100", string.Join(",", Preview(StoredCondition(typeId), doc).Select(p => p.Name + ":" + p.Quantity)));
        }

        [Fact]
        public void ObjectParametersTextOfTheSelectedElement()
        {
            Document doc = OpenModel();
            RoomAbbreviationsManager.InsertRoom("CB Pantry", "CBP");
            var uidoc = new UIDocument(doc);
            uidoc.Selection.SetElementIds(new List<ElementId> { new ElementId(200L) });

            // Utils.ViewObjectParameters builds the text and shows it in a StringViewer window: the
            // calls beneath it, in its order, for the one selected element.
            Element element = doc.GetElement(uidoc.Selection.GetElementIds().Single());
            Condition repl = Bare<Condition>();
            repl.Value = "repl";
            string Lines(string tag, Element e) => string.Concat(e.Parameters.Cast<Parameter>().OrderBy(p => p.Definition.Name)
                .Select(p => tag + p.Definition.Name + ": " + ScanningEngine.ParameterCollector.GetParameterInformation(p, doc, "", repl).Item1 + "\n"));
            string Label(Utils.RoomSupport.ScanType type) => "R: " + Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == type).Key + ": ";
            string RoomLine(Utils.RoomSupport.ScanType type, Room room) => Label(type) + (room?.Name == null ? "" : Utils.RoomSupport.revealNewlinesFriendly(Utils.RoomSupport.stripNumberFromName(room))) + "\n";

            string text = Lines("I: ", element) + Lines("T: ", doc.GetElement(element.GetTypeId()));
            foreach (ElementId matId in element.GetMaterialIds(false))
            {
                Material mat = doc.GetElement(matId) as Material;
                text += "Material: " + mat.Name + "\n" + Lines("M: ", mat);
            }
            Room unified = Utils.RoomSupport.GetUnifiedRoomForElement(ref element, doc);
            text += RoomLine(Utils.RoomSupport.ScanType.anyRoomName, unified)
                + RoomLine(Utils.RoomSupport.ScanType.explicitRoomName, Utils.RoomSupport.GetAssociatedRoomForElement(ref element, doc))
                + RoomLine(Utils.RoomSupport.ScanType.toRoomName, Utils.RoomSupport.GetAssociatedToRoomForElement(ref element, doc))
                + RoomLine(Utils.RoomSupport.ScanType.fromRoomName, Utils.RoomSupport.GetAssociatedFromRoomForElement(ref element, doc))
                // ListOtherRoomData (abbreviation, number, area rounded to GlobalRoundingValue = 2).
                + Label(Utils.RoomSupport.ScanType.roomAbbreviation) + Utils.RoomSupport.GetRoomAbbreviation(unified) + "\n"
                + Label(Utils.RoomSupport.ScanType.roomNumber) + unified.Number + "\n"
                + Label(Utils.RoomSupport.ScanType.roomArea) + Math.Round(unified.Area, Properties.Settings.Default.GlobalRoundingValue) + "\n";

            Assert.Equal("I: Mark: D7\nI: Workset: Main Model\nT: Width: 3\nMaterial: CB Oak\nM: Description: Red oak\nM: Workset: Main Model\n"
                + "R: Room Name: CB Pantry\nR: Explicit Room Name: CB Pantry\nR: To Room Name: CB Pantry\nR: From Room Name: CB Hall\n"
                + "R: Room Abbreviation: CBP\nR: Room Number: 101\nR: Room Area: 150.26\n", text);
        }
    }
}
