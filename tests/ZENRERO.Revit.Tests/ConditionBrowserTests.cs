/*
 * Runs the Condition Browser's jobs against a small generated house model, one test per job.
 * OpenModel builds the model. TestRows or the managers store conditions, Stored reloads each one
 * as the pane loads it, and Preview runs an ElementCollector over it. Listed turns the collected
 * products into one sorted string of name, unique id and quantity, keeping only names starting
 * with CB-, so each preview check compares a single string. Selection tests set the UIDocument
 * selection and read it back. The handler's private AddMissingCategoryIfNeeded and
 * Utils.ListOtherRoomData are called through reflection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Xunit;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.ScanningEngine;
using static ZENRERO.Revit.Tests.TestModels;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// The Condition Browser pane's jobs (ConditionBrowserHandler and Utils). Every handler method that
    /// names the pane (Views.ConditionBrowser, a WPF Page), a WPF window (SelectCategories, StringViewer,
    /// CreateBulkConditions, EditCondition) or a WinForms message box cannot be compiled here, and so are
    /// Utils.ViewObjectParameters, ConditionsFromModel and ConditionFromElement; each test runs the calls
    /// beneath them, in their order, on a model file. What the handler reaches without the page
    /// (AddMissingCategoryIfNeeded, Utils.ListOtherRoomData) is called as it is.
    /// </summary>
    public class ConditionBrowserTests
    {
        // Walls of three types (one with a material), a door between two rooms, a piece of specialty
        // equipment; the model has a primary design option, as a house model does.
        static Document OpenModel()
        {
            // Fails the test at once if the test environment has no application, before any folder
            // is made or model opened.
            Assert.NotNull(TestEnvironment.App);
            // Builds one wall as an anonymous object. Its curve runs 20 units along x at y equal
            // to its id, so walls 100 to 103 lie parallel and apart. Each sits on level 10 with an
            // Area parameter and zero or more material quantities given as id, area and volume.
            object Wall(int id, int type, string name, double area, params object[] materials) => new
            {
                id, @class = "Wall", category = "OST_Walls", name, typeId = type, levelId = 10,
                curve = new[] { new[] { 0.0, id, 0 }, new[] { 20.0, id, 0 } }, parameters = new[] { P("Area", area, "area") }, materials,
            };
            // Ids group by kind: 1 project info, 5 design option, 10 level, 20 material, 30 to 32
            // wall types, 100 to 103 walls, 40 and 41 door family and type, 50 and 51 rooms, 200
            // the door, 300 the equipment. Door 200 is hosted by wall 100, stands in room 50 and
            // goes from room 51 to room 50. Wall type 32's name holds both a double quote and an
            // apostrophe, so condition values must carry both.
            return Open(TestEnvironment.NewFolder("condition-browser"), "house", "imperial",
                new { id = 1, @class = "ProjectInfo", category = "OST_ProjectInformation", name = "Project Information" },
                new { id = 5, @class = "DesignOption", category = "OST_DesignOptions", name = "Option 1", isPrimary = true },
                new { id = 10, @class = "Level", category = "OST_Levels", name = "Level 1", parameters = new[] { P("Elevation", 0.0, "length") } },
                new { id = 20, @class = "Material", category = "OST_Materials", name = "CB Oak", parameters = new[] { P("Description", "Red oak") } },
                new { id = 30, @class = "ElementType", category = "OST_Walls", name = "CB Wall A" },
                new { id = 31, @class = "ElementType", category = "OST_Walls", name = "CB Wall B" },
                new { id = 32, @class = "ElementType", category = "OST_Walls", name = "CB 8\" O'Neil" },
                Wall(100, 30, "CB Wall A", 200), Wall(101, 30, "CB Wall A", 100), Wall(102, 31, "CB Wall B", 50),
                Wall(103, 32, "CB 8\" O'Neil", 100, new { id = 20, area = 100.0, volume = 5.0 }),
                new { id = 40, @class = "Family", name = "CB Single", familyCategory = "OST_Doors" },
                new { id = 41, @class = "FamilySymbol", category = "OST_Doors", name = "CB Door 36", familyId = 40, parameters = new[] { P("Width", 3.0, "length") } },
                new { id = 50, @class = "Room", category = "OST_Rooms", name = "CB Pantry 101", levelId = 10, point = new[] { 5.0, 5, 0 },
                    parameters = new[] { P("Number", "101"), P("Area", 150.256, "area"), P("Perimeter", 49.004, "length"), P("Volume", 1202.0481, "volume") } },
                new { id = 51, @class = "Room", category = "OST_Rooms", name = "CB Hall 102", levelId = 10, point = new[] { 5.0, 15, 0 }, parameters = new[] { P("Number", "102"), P("Area", 0.0, "area") } },
                new { id = 200, @class = "FamilyInstance", category = "OST_Doors", name = "CB Door 36", typeId = 41, levelId = 10, hostId = 100,
                    roomId = 50, fromRoomId = 51, toRoomId = 50, point = new[] { 10.0, 0, 0 }, openingArea = 20.0, parameters = new[] { P("Mark", "D7"), P("Host", "Wall", builtIn: "PARAM_1002108") },
                    materials = new[] { new { id = 20, area = 20.0, volume = 1.0 } } },
                new { id = 300, @class = "Element", category = "OST_SpecialityEquipment", name = "CB Range", levelId = 10, point = new[] { 1.0, 1, 0 } });
        }

        /// <summary>
        /// A stored condition as the pane (RefreshConditions) and the editor load it: new Condition(row),
        /// new Component(row), then gross area from its scanning options.
        /// </summary>
        static Condition Stored(int id)
        {
            // Rows[0] throws when no condition has this id. The one row feeds both the Condition
            // and its Component, so the category comes from the same query.
            DataRow row = ConditionsManager.GetCondition(id).Rows[0];
            var cnd = new Condition(row) { Component = new Component(row) };
            // Gross area is not read from the condition row. It is true when any scanning option
            // mapped to the condition is named "Report Gross Area".
            cnd.UseGrossArea = ScanningOptionsManager.GetAllScanningOptionsForCondition(id).AsEnumerable().Any(r => r["ScanningOptions_Name"].ToString() == "Report Gross Area");
            return cnd;
        }

        /// <summary>
        /// ConditionBrowserHandler.CollectProductsForCondition (selected conditions) or, with no condition,
        /// CollectProductsForCategory(cmp, doc, linked): the pane's conditions of the category, linked.
        /// </summary>
        static List<Product> Preview(Document doc, Condition cnd, Component cmp = null)
        {
            // With a condition given, the linked list stays null and only that condition is
            // collected. With none, every stored condition of cmp's category is reloaded with
            // Stored and prepended, so the chain runs in the reverse of the table's order. In that
            // case cmp must be non-null whenever any condition row exists.
            LL_Conditions linked = null;
            if (cnd == null)
                foreach (Condition listed in ConditionsManager.GetConditions().Rows.Cast<DataRow>().Select(r => Stored(Convert.ToInt32(r["Conditions_Id"]))).Where(c => c.Component.Id == cmp.Id))
                    linked = new LL_Conditions(listed) { link = linked };
            // Condition stays null in the category case, so the collector gets only the component
            // and the linked list.
            var ec = new ElementCollector { CollectConditionedData = true, Condition = cnd };
            // Nothing is collected unless the OptionsSupport setting is "Revit"; otherwise the
            // method returns an empty list. The component is the condition's category or, with no
            // condition, cmp.
            if (Properties.Settings.Default.OptionsSupport == "Revit") ec.CollectPreview(cnd?.Component ?? cmp, doc, linked);
            return ec.Products.ToList();
        }

        /// <summary>
        /// Only products named CB- count, so conditions other than the tests' own never reach the
        /// comparison. Each product becomes Name:UniqueId:Quantity, e.g. wall 100 under "CB-WA"
        /// gives CB-WA:100:200. The strings are sorted before joining, so collector order does not
        /// matter.
        /// </summary>
        static string Listed(IEnumerable<Product> products) =>
            string.Join(",", products.Where(p => p.Name.StartsWith("CB-")).Select(p => p.Name + ":" + p.UniqueId + ":" + p.Quantity).OrderBy(s => s));

        /// <summary>
        /// Three wall conditions are selected. A door condition is stored but not selected, so the
        /// door can only show up in the second, category-wide preview.
        /// </summary>
        [Fact]
        public void PreviewListsTheProductsOfTheSelectedConditionsOrOfTheModelsCategories()
        {
            Document doc = OpenModel();
            using (var rows = new TestRows())
            {
                // Same type filter as CB-WA below, so the two conditions differ only in gross area
                // and both list walls 100 and 101.
                int gross = rows.Condition("Walls", "Type = CB Wall A", "\"CB-WG\"", "'Area'", "SF");
                // Mapped before Stored reloads it below, so its UseGrossArea comes back true.
                rows.GrossArea(gross);
                // Stored runs after each row is written, so each Condition carries its category
                // and gross-area flag as the database holds them.
                var selected = new[] { Stored(rows.Condition("Walls", "Type = CB Wall A", "\"CB-WA\"", "'Area'", "SF")),
                    Stored(rows.Condition("Walls", "Type = CB Wall B", "\"CB-WB\"", "'Area'", "SF")), Stored(gross) };
                // Stored but never reloaded here, so only the none-selected path can find it.
                rows.Condition("Doors", "Type = CB Door 36", "\"CB-D\"", "1", "EA");

                // RefreshConditionProducts, three conditions selected: one collector per condition.
                List<Product> products = selected.SelectMany(cnd => Preview(doc, cnd)).ToList();
                // The gross-area condition gives wall 100 back the 20 SF that door 200 cuts.
                Assert.Equal("CB-WA:100:200,CB-WA:101:100,CB-WB:102:50,CB-WG:100:220,CB-WG:101:100", Listed(products));
                // Every product of the selected conditions takes SF from its condition and Walls
                // from the condition's component.
                Assert.All(products, p => Assert.Equal(("SF", "Walls"), (p.Unit, p.ProductCondition.Component.Name)));

                // None selected: FilterCategories (the pane's categories with an instance in the model),
                // then each category's conditions listed in the pane.
                List<Component> categories = ComponentsManager.GetComponents().Rows.Cast<DataRow>().Select(r => new Component(r)).ToList();
                // Contains compares by reference. That works because all Components come from the
                // one categories list, so each category is added once however many elements it
                // has.
                var present = new List<Component>();
                foreach (Element e in new FilteredElementCollector(doc).WhereElementIsNotElementType())
                {
                    // A category matches by display name; elements with no category are skipped.
                    Component cmp = categories.FirstOrDefault(c => e.Category != null && e.Category.Name == c.Name);
                    if (cmp != null && !present.Contains(cmp)) present.Add(cmp);
                }
                // Doors is present through door 200, so CB-D now appears once with quantity 1.
                // Rooms, the level and the equipment add no product named CB-.
                Assert.Equal("CB-D:200:1,CB-WA:100:200,CB-WA:101:100,CB-WB:102:50,CB-WG:100:220,CB-WG:101:100", Listed(present.SelectMany(cmp => Preview(doc, null, cmp))));
            }
        }

        /// <summary>
        /// Walls 100 and 101 share CB-FA and door 200 matches CB-FD. Wall 102 is left out of the
        /// selection, so CB-FB must not be listed.
        /// </summary>
        [Fact]
        public void FilterBySelectionListsTheConditionsOfTheSelectedElements()
        {
            Document doc = OpenModel();
            var uidoc = new UIDocument(doc);
            using (var rows = new TestRows())
            {
                int wallA = rows.Condition("Walls", "Type = CB Wall A", "\"CB-FA\"", "'Area'", "SF");
                rows.Condition("Walls", "Type = CB Wall B", "\"CB-FB\"", "'Area'", "SF");
                int door = rows.Condition("Doors", "Type = CB Door 36", "\"CB-FD\"", "1", "EA");
                // Ids are built from long values, using the 64-bit ElementId constructor.
                uidoc.Selection.SetElementIds(new List<ElementId> { new ElementId(100L), new ElementId(101L), new ElementId(200L) });

                // FilterBySelection: the selected elements through the active conditions, each condition
                // once with its category from App.dtActiveConditions, sorted by category then value.
                ICollection<ElementId> selElemIds = uidoc.Selection.GetElementIds();
                var ec = new ElementCollector { CollectConditionedData = true };
                // No single Condition is set, unlike Preview. Products come back carrying the
                // condition that matched them, and those without one are skipped below.
                ec.CollectTheConditionedData(selElemIds.Select(id => doc.GetElement(id)).ToArray(), doc);
                var conditions = new List<Condition>();
                foreach (Product prd in ec.Products.Where(p => p.ProductCondition != null))
                {
                    // Walls 100 and 101 both yield CB-FA products; the id check keeps that
                    // condition once.
                    if (conditions.Any(c => c.Id == prd.ProductCondition.Id)) continue;
                    // The category comes from App.thisApp.dtActiveConditions by condition id. When
                    // no row matches, the product's own Component is kept.
                    DataRow dr = App.thisApp.dtActiveConditions.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt32(r["Conditions_Id"]) == prd.ProductCondition.Id);
                    if (dr != null) prd.ProductCondition.Component = new Component(dr);
                    conditions.Add(prd.ProductCondition);
                }
                // Names are stored with their quotes, hence the prefix with a leading quote. The
                // filter runs after sorting, which leaves the sorted order of the kept conditions
                // unchanged.
                var listed = conditions.OrderBy(c => c.Component.Name).ThenBy(c => c.Value).Where(c => c.Name.StartsWith("\"CB-F")).ToList();
                // The ids read before collecting are set back, so the selection is unchanged by
                // the filtering.
                uidoc.Selection.SetElementIds(selElemIds);

                // Doors sorts before Walls, so the door condition comes first.
                Assert.Equal(new[] { (door, "Doors"), (wallA, "Walls") }, listed.Select(c => (c.Id, c.Component.Name)));
                Assert.Equal(3, uidoc.Selection.GetElementIds().Count);
            }
        }

        [Fact]
        public void CategoryAddedFromTheModelTakesConditionsAndIsDeletedWithThem()
        {
            Document doc = OpenModel();

            // AddCategories: the stored categories, then AddMissingCategoryIfNeeded over the model's
            // categories and their subcategories; the dialog comes back with one of them checked.
            List<Component> existing = ComponentsManager.GetComponents().Rows.Cast<DataRow>().Select(r => new Component(r)).ToList();
            var missing = new List<Component>();
            // AddMissingCategoryIfNeeded is a private instance method, so it is reached by
            // reflection. Each call takes a category, the stored Components and the list it may
            // grow.
            MethodInfo addIfMissing = typeof(ConditionBrowserHandler).GetMethod("AddMissingCategoryIfNeeded", BindingFlags.NonPublic | BindingFlags.Instance);
            var handler = new ConditionBrowserHandler();
            foreach (Category category in doc.Settings.Categories)
            {
                // Subcategories go through the same call as their parents, so the list is checked
                // for repeats below.
                addIfMissing.Invoke(handler, new object[] { category, existing, missing });
                foreach (Category sub in category.SubCategories) addIfMissing.Invoke(handler, new object[] { sub, existing, missing });
            }
            // Walls is already stored and design options are not offered; both outcomes are
            // decided inside AddMissingCategoryIfNeeded.
            Assert.DoesNotContain(missing, c => c.BuiltInCategory == "OST_Walls" || c.BuiltInCategory == "OST_DesignOptions");
            // Each built-in category appears once, even though parents and subcategories are all
            // offered.
            Assert.Equal(missing.Count, missing.Select(c => c.BuiltInCategory).Distinct().Count());
            Component equipment = missing.Single(c => c.BuiltInCategory == "OST_SpecialityEquipment");
            // A newly offered category starts unchecked with rounding "0". Only checking it, as
            // the dialog does, gets it created on the next line.
            Assert.Equal(("0", false), (equipment.Rounding, equipment.IsChecked));
            equipment.IsChecked = true;
            foreach (Component cat in missing.Where(c => c.IsChecked)) ComponentsManager.CreateComponent(cat.Name, cat.BuiltInCategory);

            // The new category's conditions preview its elements.
            int id = ComponentsManager.GetComponentIdByOST("OST_SpecialityEquipment");
            // The condition matches type CB Range in the new category. Its stored name "CB-RANGE"
            // shows as CB-RANGE on products.
            int cndId = ConditionsManager.InsertCondition(id, 1, "Type = CB Range", "\"CB-RANGE\"", "", 0, "1", "EA", 0, "", "", 0);
            // Element 300 is the only equipment, so the preview holds one product of quantity 1.
            Assert.Equal("CB-RANGE:300:1", Listed(Preview(doc, Stored(cndId))));

            // DeleteCheckedCategoriesWithConfirmation, both answers Yes: the category goes with its
            // conditions and aliases.
            TypeAliasManager.InsertAlias(id, "CB Range", "Range");
            // One delete of the category also removes its condition and alias, as the next asserts
            // check.
            ComponentsManager.DeleteComponent(id);
            Assert.Empty(ConditionsManager.GetCondition(cndId).Rows);
            Assert.Empty(TypeAliasManager.GetTypeAliasesByComponentID(id).Rows);
            // GetComponentIdByOST returns 0 once no category has that built-in name.
            Assert.Equal(0, ComponentsManager.GetComponentIdByOST("OST_SpecialityEquipment"));
        }

        [Fact]
        public void BulkConditionsFromTypesAndMaterialsSkipExistingValues()
        {
            Document doc = OpenModel();

            // Utils.ConditionsFromModel: the first element of each name among the categories with
            // material quantities goes to CreateBulkConditions as an ElementModel row.
            List<Element> offered = new FilteredElementCollector(doc).WhereElementIsNotElementType()
                .Where(e => e.Category != null && e.Category.HasMaterialQuantities).GroupBy(e => e.Name).Select(g => g.First()).ToList();
            // Rooms and the level drop out because their categories report no material quantities.
            // GroupBy keeps the first element of each name, so walls 100 and 101 give one CB Wall
            // A. Ordinal order puts "CB 8" first because '8' sorts before letters.
            Assert.Equal(new[] { "CB 8\" O'Neil", "CB Door 36", "CB Range", "CB Wall A", "CB Wall B" }, offered.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));

            // The loop beneath the dialogs: existing conditions as new Condition(row); a row's condition
            // is active when key measure, quantity, unit and a description (or the item's) are set.
            var conditionList = ConditionsManager.GetConditions().Rows.Cast<DataRow>().Select(r => new Condition(r)).ToList();
            // Bulk returns null and writes nothing when any known condition has the same Value.
            // Otherwise it creates the row and returns the condition with its new id.
            Condition Bulk(ElementModel em, string value, Component component)
            {
                // With the item's description chosen, any typed description is dropped before the
                // active test and the save.
                if (em.UseItemDescription == 1) em.Description = "";
                // Active is 1 only when key measure, quantity and unit are all non-blank, plus
                // either a description or the item's. The type row qualifies; the material row,
                // with no quantity or unit, is saved inactive.
                int active = new[] { em.KeyMeasureID, em.Quantity, em.Unit }.All(s => !string.IsNullOrWhiteSpace(s))
                    && (!string.IsNullOrWhiteSpace(em.Description) || em.UseItemDescription == 1) ? 1 : 0;
                // The row's level parameter becomes ParameterValue under the fixed name LEVEL.
                var condition = new Condition { Active = active, DescSrc = em.UseItemDescription, Desc = em.Description, Name = em.KeyMeasureID, Value = value,
                    Component = component, Quantity = em.Quantity, Unit = em.Unit, ParameterValue = em.LevelParam, ParameterName = "LEVEL" };
                if (conditionList.Any(c => c.Value == condition.Value)) return null;
                condition.Id = condition.Create();
                conditionList.Add(condition);
                return condition;
            }
            // Picks wall 103, the only offered element whose name starts with "CB 8".
            Element oneil = offered.Single(e => e.Name.StartsWith("CB 8"));
            // The category is the stored Component whose type name equals the wall's category
            // name.
            var walls = new Component(ComponentsManager.GetComponents().Rows.Cast<DataRow>().Single(r => (string)r["Components_Type"] == oneil.Category.Name));
            // No description is given, so the condition can only be active through the item's
            // description, which the asserts below find set.
            var typeRow = new ElementModel { Elem = oneil, IsTypeChecked = true, IsMaterialChecked = true, KeyMeasureID = "\"CB-ON\"", Quantity = "'Area'", Unit = "SF", LevelParam = "Level" };
            Condition type = Bulk(typeRow, "Type = " + oneil.Name, walls);

            // BulkConditionMaterials: the row's materials, with the host's category, one left unfinished.
            var materialRow = new ElementModel { Elem = doc.GetElement(oneil.GetMaterialIds(false).Single()), Component = walls, IsMaterialChecked = true, KeyMeasureID = "\"CB-OAK\"" };
            Condition material = Bulk(materialRow, "Material = " + materialRow.Elem.Name, materialRow.Component);

            // Same Value as the type condition, so nothing is created.
            Assert.Null(Bulk(typeRow, "Type = " + oneil.Name, walls));
            Condition stored = Stored(material.Id);
            // The material condition reads back with category Walls, parameter name LEVEL, and
            // inactive.
            Assert.Equal(("Material = CB Oak", "Walls", "LEVEL", 0), (stored.Value, stored.Component.Name, stored.ParameterName, stored.Active));
            // The type condition is active with an empty description because it takes the item's.
            Assert.Equal(("Type = CB 8\" O'Neil", 1, 1, ""), (Stored(type.Id).Value, Stored(type.Id).Active, Stored(type.Id).DescSrc, Stored(type.Id).Desc));
            // Only wall 103 has that type, so the preview is one product of 100 SF.
            Assert.Equal("CB-ON:103:100", Listed(Preview(doc, Stored(type.Id))));
            // Both conditions were created without TestRows, so they are deleted here.
            stored.Delete();
            Stored(type.Id).Delete();
        }

        [Fact]
        public void ObjectParametersTextOfTheSelectedElement()
        {
            Document doc = OpenModel();
            var uidoc = new UIDocument(doc);
            // Only door 200 is selected; the rest of the test reads it back from the selection.
            uidoc.Selection.SetElementIds(new List<ElementId> { new ElementId(200L) });
            using (var rows = new TestRows())
            {
                // Gives rooms named CB Pantry an abbreviation, which appears in the room lines
                // below.
                rows.RoomAbbreviation("CB Pantry", "CBP");

                // Utils.ViewObjectParameters for the one selected element, up to its StringViewer window.
                string nl = Environment.NewLine;
                // Each element's parameters, sorted by name, become lines of tag, name and the
                // first item of GetParameterInformation. The Condition passed carries only a
                // Value.
                string Lines(string tag, Element e) => string.Concat(e.Parameters.Cast<Parameter>().OrderBy(p => p.Definition.Name)
                    .Select(p => tag + p.Definition.Name + ": " + ParameterCollector.GetParameterInformation(p, doc, "", new Condition { Value = "repl" }).Item1 + nl));
                // The label is the key in roomAvailableKeys whose value is the scan type. A null
                // room or name leaves the text empty, and stripNumberFromName turns "CB Pantry
                // 101" into CB Pantry.
                string RoomLine(Utils.RoomSupport.ScanType type, Room room) => "R: " + Utils.RoomSupport.roomAvailableKeys.First(x => x.Value == type).Key + ": "
                    + (room != null && room.Name != null ? Utils.RoomSupport.revealNewlinesFriendly(Utils.RoomSupport.stripNumberFromName(room)) : "") + nl;

                // Single throws unless exactly one element is selected.
                Element element = doc.GetElement(uidoc.Selection.GetElementIds().Single());
                // Blank lines separate the blocks: header, instance parameters, type parameters,
                // materials, then room data.
                string data = "Type: " + element.Name + nl + "Category: " + element.Category.Name + nl + nl + Lines("I: ", element) + nl + nl;
                // The type block needs a type; the door's is family symbol 41.
                Assert.True(element.GetTypeId().Value > 0);
                data += Lines("T: ", doc.GetElement(element.GetTypeId())) + nl + nl;
                // GetMaterialIds(false) lists the door's materials, here CB Oak only.
                foreach (ElementId matId in element.GetMaterialIds(false))
                {
                    Material mat = doc.GetElement(matId) as Material;
                    data += "Material: " + mat.Name + nl + Lines("M: ", mat) + nl;
                }
                // The room helpers take the element by ref. The unified room feeds the first room
                // line and ListOtherRoomData; the associated room feeds the explicit line.
                Room room = Utils.RoomSupport.GetAssociatedRoomForElement(ref element, doc);
                Room unified = Utils.RoomSupport.GetUnifiedRoomForElement(ref element, doc);
                // Door 200 gives CB Pantry for any, explicit and to room, and CB Hall, room 51,
                // for from room.
                data += RoomLine(Utils.RoomSupport.ScanType.anyRoomName, unified) + RoomLine(Utils.RoomSupport.ScanType.explicitRoomName, room)
                    + RoomLine(Utils.RoomSupport.ScanType.toRoomName, Utils.RoomSupport.GetAssociatedToRoomForElement(ref element, doc))
                    + RoomLine(Utils.RoomSupport.ScanType.fromRoomName, Utils.RoomSupport.GetAssociatedFromRoomForElement(ref element, doc));
                // ListOtherRoomData is private and static, so it is reached by reflection. It
                // returns the remaining room lines as one string.
                data += (string)typeof(Utils).GetMethod("ListOtherRoomData", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { unified });

                // Area 150.256 shows as 150.26, perimeter 49.004 as 49 and volume 1202.0481 as
                // 1202.05. The instance and material blocks have a Workset line; the type block
                // has none.
                Assert.Equal(string.Join(nl, "Type: CB Door 36", "Category: Doors", "", "I: Host: Wall", "I: Mark: D7", "I: Workset: Main Model", "", "",
                    "T: Width: 3", "", "", "Material: CB Oak", "M: Description: Red oak", "M: Workset: Main Model", "",
                    "R: Room Name: CB Pantry", "R: Explicit Room Name: CB Pantry", "R: To Room Name: CB Pantry", "R: From Room Name: CB Hall",
                    "R: Room Abbreviation: CBP", "R: Room Number: 101", "R: Room UniqueId: " + doc.GetElement(new ElementId(50L)).UniqueId,
                    "R: Room Area: 150.26", "R: Room Perimeter: 49", "R: Room Volume: 1202.05", ""), data);
            }
        }
    }
}
