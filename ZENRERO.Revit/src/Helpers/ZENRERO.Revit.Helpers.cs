/*
 * Static helpers for a Revit add-in that read and change the open model, talk to the add-in's data
 * managers, and show dialogs. UpdateHanding writes handing values onto door-like family instances,
 * and ViewObjectParameters builds a text report of one selected element's instance, type, material
 * and room values. ConditionFromElement and ConditionsFromModel turn picked or model-wide elements
 * into stored conditions, through dialogs and the manager classes. GrossAreaSupport measures host
 * objects with their inserts deleted inside a transaction that is always rolled back, with
 * FailureHandler dropping warnings and stopping on errors. RoomSupport.roomAvailableKeys is shared
 * state that supplies the label text for every room line in the report. The nested classes also
 * cover regex calls with match timeouts, null-tolerant value conversion, per-user string
 * protection, shared-parameter creation and small lab-style dialog and collector helpers.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZENRERO.Revit.Views;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using ZENRERO.Revit.ScanningEngine;
using Binding = Autodesk.Revit.DB.Binding;
using Form = System.Windows.Forms.Form;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using TaskDialogIcon = Autodesk.Revit.UI.TaskDialogIcon;

namespace ZENRERO.Revit.Helpers
{

    /// <summary>
    /// Holds no instance state of its own; the only mutable statics are LabUtils' cached category
    /// bounds and the public roomAvailableKeys list, and the helpers that edit the model either
    /// open their own transaction or expect the caller to have one open.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Runs once over every row of the swing-alias table inside a single transaction named
        /// "Handing", so the whole pass is committed or discarded together. For each row it finds
        /// placed family instances of the row's category, sorts them into two handing groups by
        /// their flip flags, and writes the row's "L" text to one group and its "R" text to the
        /// other, into the instance parameter named by the row's "Name" column.
        /// </summary>
        public static void UpdateHanding(Document doc)
        {
            Logger.LogDebug("Utils.UpdateHanding");

            // These three values are overwritten at the start of every row, so after the loop they
            // only hold the last row's data.
            string str1 = "";
            string str2 = "";
            string componentName = "";
            // Counts successful parameter writes across all rows; it is not reset between rows.
            int count = 0;

            using (Transaction trans = new Transaction(doc))
            {
                // The transaction must be started before any Set call, because Revit rejects model
                // changes outside an open transaction.
                trans.Start("Handing");

                foreach (DataRow componentRow in SwingAliasManager.GetAll().Rows)
                {
                    // The Component is built from the row only to read its category text for the
                    // collector filter.
                    Component component = new Component(componentRow);
                    str1 = Convert.ToString(componentRow["L"]);
                    str2 = Convert.ToString(componentRow["R"]);
                    componentName = Convert.ToString(componentRow["Name"]);
                    // When the row's category text matches no enum name, FindOSTByString gives
                    // BuiltInCategory.INVALID and the collector is filtered with that value.
                    BuiltInCategory categoryByString = Utils.FindOSTByString(component.BuiltInCategory);

                    // Both OfCategory and OfClass narrow this same collector in place, so the
                    // query yields only placed (non-type) FamilyInstance elements of that
                    // category.
                    FilteredElementCollector que = new FilteredElementCollector(doc).WhereElementIsNotElementType();
                        que.OfCategory(categoryByString);
                        que.OfClass(typeof (FamilyInstance));

                    List<FamilyInstance> list1 = new List<FamilyInstance>();
                    List<FamilyInstance> list2 = new List<FamilyInstance>();

                    // The split is an exclusive-or of the two flags: exactly one flag set goes to
                    // list1, both or neither go to list2. For example, FacingFlipped true and
                    // HandFlipped false lands in list1 and receives the "L" value, while both true
                    // lands in list2 and receives "R".
                    foreach (FamilyInstance fl in que)
                    {
                        if (fl.FacingFlipped)
                        {
                            if (fl.HandFlipped)
                            {
                                list2.Add(fl);
                            }
                            else
                            {
                                list1.Add(fl);
                            }
                        }
                        else
                        {
                            if (fl.HandFlipped)
                            {
                                list1.Add(fl);
                            }
                            else
                            {
                                list2.Add(fl);
                            }
                        }
                    }
                    // Instances in list1 get the row's "L" text.
                    foreach (FamilyInstance fi1 in list1)
                    {
                        try
                        {
                            // If the instance has no parameter of that name, or the parameter
                            // refuses a string value, the exception is logged and only this
                            // instance is skipped; the rest of the row and the transaction carry
                            // on.
                            fi1.ParametersMap[componentName].Set(str1);
                            count++;
                        }
                        catch (Exception exn)
                        {
                            Logger.LogWarning(exn);
                        }
                    }

                    // Instances in list2 get the row's "R" text, with the same per-instance error
                    // handling.
                    foreach (FamilyInstance fi1 in list2)
                    {
                        try
                        {
                            fi1.ParametersMap[componentName].Set(str2);
                            count++;
                        }
                        catch (Exception exn)
                        {
                            Logger.LogWarning(exn);
                        }
                    }
                }

                // A failed commit is only logged; the using block then disposes the started
                // transaction, which rolls back every write made in this pass.
                try
                {
                    trans.Commit();
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                }
            }
        }

        /// <summary>
        /// Needs exactly one selected element; zero or several show a message box and return. The
        /// report is built as one string: sorted instance parameters prefixed "I:", then, for
        /// elements that have a type, sorted type parameters "T:", each non-paint material with its
        /// sorted parameters "M:", four room lines "R:" and extra room data. The result opens in a
        /// modeless StringViewer window owned by Revit's main window.
        /// </summary>
        public static void ViewObjectParameters(UIDocument _uidoc)
        {
            Logger.LogDebug("Utils.ViewObjectParameters");

            Document document1 = _uidoc.Document;
            Selection selection = _uidoc.Selection;
            ICollection<ElementId> elementIds = selection.GetElementIds();

            // Empty selection is checked before the single-selection rule so the two cases get
            // different messages and icons.
            if (elementIds.Count < 1)
            {
                MessageBox.Show("Please select an object first.", "View Object Parameters", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                if (elementIds.Count > 1)
                {
                    MessageBox.Show("Please select 1 object only.", "View Object Parameters", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    Element element = document1.GetElement(elementIds.ElementAt<ElementId>(0));
                    // The report header carries the element name and its category name, followed
                    // by a blank line.
                    string data = "Type: " + element.Name + Environment.NewLine;

                    data += "Category: " + element.Category.Name + Environment.NewLine + Environment.NewLine;

                    List<Parameter> parameterList1 = new List<Parameter>();

                        // The ParameterSet is copied into a List so it can be ordered by
                        // definition name with LINQ.
                        foreach (Parameter pobj in element.Parameters) parameterList1.Add(pobj);
                    
                    
                    IOrderedEnumerable<Parameter> list1 = parameterList1.OrderBy<Parameter, string>(p => p.Definition.Name);

                    foreach (Parameter parameter in list1)
                    {
                        // Only the text part (Item1) of the tuple from GetParameterInformation
                        // goes into the report; each parameter becomes one line such as "I:
                        // Comments: value".
                        data = data + "I: " + parameter.Definition.Name + ": " + ParameterCollector.GetParameterInformation(parameter, document1, "", new Condition() { Value = "repl" }).Item1 + Environment.NewLine;
                    }
                    data = data + Environment.NewLine + Environment.NewLine;

                    ElementId typeId = element.GetTypeId();

                    // Only a positive type id leads into the type, material and room sections; an
                    // element without a type ends the report after its instance parameters.
                    if (typeId.Value() > 0)
                    {
                        ElementType elementType = document1.GetElement(typeId) as ElementType;

                        List<Parameter> parameterList2 = new List<Parameter>();

                        foreach (Parameter param in elementType.Parameters)
                        {
                            parameterList2.Add(param);
                        }

                        
                        // Type parameters are sorted by name the same way as instance parameters
                        // so both sections read alphabetically.
                        var list2 = parameterList2.OrderBy<Parameter, string>(p => p.Definition.Name);

                        foreach (Parameter parameter in list2)
                        {
                            data = data + "T: " + parameter.Definition.Name + ": " + ParameterCollector.GetParameterInformation(parameter, document1, "", new Condition() { Value = "repl" }).Item1 + Environment.NewLine;
                        }
                        data = data + Environment.NewLine + Environment.NewLine;

                        // Passing false asks Revit for the element's non-paint materials only;
                        // painted-on materials are not listed.
                        ICollection<ElementId> materialIds = element.GetMaterialIds(false);

                        foreach (ElementId matId in materialIds)
                        {
                            Material mat = document1.GetElement(matId) as Material;

                            // Each material gets a "Material:" header, its sorted "M:" parameter
                            // lines and one blank line after them.
                            data = data + "Material: " + mat.Name + Environment.NewLine;

                            List<Parameter> parameterList3 = new List<Parameter>();

                            foreach (Parameter param in mat.Parameters)
                            {
                                parameterList3.Add(param);
                            }

                            
                            var list3 = parameterList3.OrderBy<Parameter, string>(p => p.Definition.Name);

                            foreach (Parameter parameter in list3)
                            {
                                data = data + "M: " + parameter.Definition.Name + ": " + ParameterCollector.GetParameterInformation(parameter, document1, "", new Condition() { Value = "repl" }).Item1 + Environment.NewLine;
                            }
                            data += Environment.NewLine;
                        }

                        // All four room lookups return null for an element that is not a
                        // FamilyInstance or when Revit throws, so in those cases each room line
                        // below prints its label with an empty value.
                        Room room = RoomSupport.GetAssociatedRoomForElement(ref element, document1);
                        Room unifiedRoomForElement = RoomSupport.GetUnifiedRoomForElement(ref element, document1);
                        Room associatedToRoomForElement = RoomSupport.GetAssociatedToRoomForElement(ref element, document1);
                        Room associatedFromRoomForElement = RoomSupport.GetAssociatedFromRoomForElement(ref element, document1);

                        // The label after "R:" is looked up from roomAvailableKeys by ScanType, so
                        // renaming a key there changes the report text. With a unified room named
                        // "Office 101" and numbered "101", stripNumberFromName gives "Office" and
                        // the line reads "R: Room Name: Office".
                        if (unifiedRoomForElement != null && unifiedRoomForElement.Name != null)
                            data = data + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>) RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.anyRoomName)).Key + ": " + RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(unifiedRoomForElement)) + Environment.NewLine;
                        else
                            data = data + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>) RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.anyRoomName)).Key + ": " + Environment.NewLine;


                        // Explicit room comes from the instance's Room property only, with no
                        // fallback to the from/to rooms.
                        if (room != null && room.Name != null)
                            data = data + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>) RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x =>  x.Value == RoomSupport.ScanType.explicitRoomName)).Key + ": " + RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(room)) + Environment.NewLine;
                        else
                            data = data + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>) RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.explicitRoomName)).Key + ": " + Environment.NewLine;


                        // To-room line, filled from the instance's ToRoom.
                        if (associatedToRoomForElement != null && associatedToRoomForElement.Name!=null)
                            data = data + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>) RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.toRoomName)).Key + ": " + RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(associatedToRoomForElement)) + Environment.NewLine;
                        else
                            data = data + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>) RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.toRoomName)).Key + ": " + Environment.NewLine;


                        // From-room line, filled from the instance's FromRoom.
                        if (associatedFromRoomForElement != null && associatedFromRoomForElement.Name != null)
                            data = data + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>) RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.fromRoomName)).Key + ": " + RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(associatedFromRoomForElement)) + Environment.NewLine;
                        else
                            data = data + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>) RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.fromRoomName)).Key + ": " + Environment.NewLine;


                        // Abbreviation, number, id, area, perimeter and volume are listed only
                        // when a named unified room was found.
                        if (unifiedRoomForElement != null && unifiedRoomForElement.Name != null)
                            data += ListOtherRoomData(unifiedRoomForElement);
                    }
                    // Manual start location keeps the window where WPF places it by default
                    // position values; the size is fixed at 650 by 800 device-independent units.
                    StringViewer stringViewer = new StringViewer("Object Parameters", data, System.Windows.WindowStartupLocation.Manual);
                        stringViewer.Width = 650.0;
                        stringViewer.Height = 800.0;
                    // Setting the owner through WindowInteropHelper ties the WPF window to Revit's
                    // main window handle so it stays above Revit; Show is modeless, so this method
                    // returns while the window is still open.
                    WindowInteropHelper windowInteropHelper = new WindowInteropHelper((System.Windows.Window) stringViewer);
                        windowInteropHelper.Owner = _uidoc.Application.MainWindowHandle;
                        ((System.Windows.Window)stringViewer).Show();
                }
            }
        }

        /// <summary>
        /// Builds six "R:" lines for the given room: abbreviation, number, unique id, then area,
        /// perimeter and volume. The three measures are Revit internal values (square feet, feet,
        /// cubic feet) rounded to GlobalRoundingValue decimal places; for example an area of
        /// 215.4567 with a setting of 2 prints "215.46".
        /// </summary>
        private static string ListOtherRoomData(Room arg)
        {
            Logger.LogDebug("Utils.ListOtherRoomData");

            string str = "";

            // GetRoomAbbreviation prefers the room's own "Room Abbreviation" parameter and falls
            // back to the abbreviation table.
            str = str + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>)RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.roomAbbreviation)).Key + ": " + RoomSupport.GetRoomAbbreviation(arg) + Environment.NewLine;
            str = str + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>)RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.roomNumber)).Key + ": " + arg.Number + Environment.NewLine;
            str = str + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>)RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.roomUniqueId)).Key + ": " + arg.UniqueId + Environment.NewLine;
            str = str + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>)RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.roomArea)).Key + ": " + Math.Round(arg.Area, ZENRERO.Revit.Properties.Settings.Default.GlobalRoundingValue).ToString() + Environment.NewLine;
            str = str + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>)RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.roomPerimeter)).Key + ": " + Math.Round(arg.Perimeter, ZENRERO.Revit.Properties.Settings.Default.GlobalRoundingValue).ToString() + Environment.NewLine;
            str = str + "R: " + ((IEnumerable<KeyValuePair<string, RoomSupport.ScanType>>)RoomSupport.roomAvailableKeys).First<KeyValuePair<string, RoomSupport.ScanType>>((Func<KeyValuePair<string, RoomSupport.ScanType>, bool>)(x => x.Value == RoomSupport.ScanType.roomVolume)).Key + ": " + Math.Round(arg.Volume, ZENRERO.Revit.Properties.Settings.Default.GlobalRoundingValue).ToString() + Environment.NewLine;

            return str;
        }

        /// <summary>
        /// Compares the text against the name of every BuiltInCategory value, case-sensitively and
        /// exactly; the first match wins and INVALID is returned when nothing matches. For example
        /// "OST_Doors" returns BuiltInCategory.OST_Doors, while "ost_doors" returns INVALID.
        /// </summary>
        internal static BuiltInCategory FindOSTByString(string OST)
        {
            Logger.LogDebug("Utils.FindOSTByString");

            BuiltInCategory builtInCategory = BuiltInCategory.INVALID;

            foreach (BuiltInCategory item in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (item.ToString() == OST)
                {
                    builtInCategory = item;
                    break;
                }
            }

            return builtInCategory;
        }

        /// <summary>
        /// Lets the user pick one element, prefills a Condition from it, and opens the
        /// EditCondition dialog. Only when the dialog returns true is the edited condition stored
        /// and then linked to its scanning option, condition groups and optional range group, after
        /// which the condition browser pane is refreshed.
        /// </summary>
        public static void ConditionFromElement(Document doc)
        {
            Logger.LogDebug("Utils.ConditionFromElement");

            // A UIDocument is built around the document so its Selection can prompt for a pick.
            UIDocument activeUiDocument = new UIDocument(doc);
            Reference reference = null;

            try
            {
                // Pressing Escape during the pick makes Revit throw; the exception is logged and
                // reference stays null, so the method ends without doing anything.
                reference = activeUiDocument.Selection.PickObject(ObjectType.Element);
            }
            catch (Exception exn)
            {
                Logger.LogWarning(exn);
            }

            if (reference != null)
            {
                Element element = doc.GetElement(reference.ElementId);
                DataTable components = ComponentsManager.GetComponents();
                Component component = new Component();

                foreach (DataRow componentRow in components.Rows)
                {
                    // The component is the first components row whose Components_Type equals the
                    // element's category name exactly; with no match the default Component stays
                    // in place.
                    if (element.Category.Name == Convert.ToString(componentRow["Components_Type"]))
                    {
                        component = new Component(componentRow);
                        break;
                    }
                }

                // The name is wrapped in double quotes, so an element named Basic Wall gives a
                // condition name of "Basic Wall" with the quote characters included, and the value
                // text becomes "Type = Basic Wall".
                Condition condition1 = new Condition()
                {
                    DescSrc = 1,
                    Name = '"' + element.Name + '"',
                    Value = "Type = " + element.Name,
                    Component = component
                };
                ElementId typeId = element.GetTypeId();
                ObservableCollection<Material> observableCollection = new ObservableCollection<Material>();
                ICollection<ElementId> materialIds = element.GetMaterialIds(false);

                foreach (ElementId matId in materialIds)
                {
                    Material material = doc.GetElement(matId) as Material;
                    observableCollection.Add(material);
                }

                // The dialog receives the element's type and its non-paint materials so it can
                // offer them for the condition.
                EditCondition editCondition = new EditCondition(condition1, element);
                    editCondition.SelElementType = doc.GetElement(typeId) as ElementType;
                    editCondition.SelElementMaterials = observableCollection;
                    editCondition.doc = doc;

                // ShowDialog returns a nullable bool; GetValueOrDefault turns null into false, so
                // only an explicit accept continues.
                if (editCondition.ShowDialog().GetValueOrDefault())
                {
                    Condition condition2 = editCondition.ModifiedCondition;
                        // Create stores the condition and its returned id is written back, because
                        // every mapping call below is keyed on that id.
                        condition2.Id = condition2.Create();

                    // The scanning option with id 1 is mapped when gross area is requested and
                    // unmapped otherwise; a mapping result of zero or less is reported to the user
                    // but does not stop the remaining steps.
                    if (condition2.UseGrossArea)
                    {
                        if (ScanningOptionsManager.MapConditionToScanningOption(1, condition2.Id) <= 0)
                        {
                            MessageBox.Show("The scanning parameter could not be changed for this condition.", "Error");
                        }
                    }
                    else
                        ScanningOptionsManager.UnmapConditionToScanningOption(1, condition2.Id);

                    // Each condition group chosen in the dialog is linked to the new condition,
                    // one call per group.
                    foreach (ConditionGroup conditionGroup in condition2.ConditionGroups)
                        ConditionGroupsManager.MapConditionToConditionGroup(condition2.Id, conditionGroup.Id);

                    // The range group from the dialog is read only when UseRangeGroup is set.
                    if (condition2.UseRangeGroup)
                        RangeGroupsManager.MapConditionToRangeGroup(condition2.Id, editCondition.SelRangeGroup.Id);

                    App.dpConditionBrowser.RefreshAll();
                }
            }
        }

        /// <summary>
        /// Collects every placed element whose category reports material quantities, keeps one
        /// element per name, and shows the bulk dialog. Checked types become "Type = name"
        /// conditions; checked materials are gathered from the chosen elements, reduced to one per
        /// material name and shown in a second dialog whose checked rows become "Material = name"
        /// conditions. Conditions whose value text already exists are never created twice.
        /// </summary>
        public static void ConditionsFromModel(Document doc)
        {
            Logger.LogDebug("Utils.ConditionsFromModel");

            List<Element> list1 = new List<Element>();

            FilteredElementCollector que = new FilteredElementCollector(doc).WhereElementIsNotElementType();

            foreach (Element element in que)
            {
                // Elements without a category are skipped before HasMaterialQuantities is read.
                if (element.Category != null && element.Category.HasMaterialQuantities)
                    list1.Add(element);
            }

            // GroupBy keeps groups in first-seen order and FirstOrDefault takes the first element
            // met for each name, so three walls all named "Generic - 200mm" show up once,
            // represented by whichever was collected first.
            List<Element> list2 = (from g in (from e in list1
                                              select e)
                                              .GroupBy(n => n.Name)
                                   select g.FirstOrDefault<Element>()).ToList<Element>();

            var bulkConditionsDialog = new CreateBulkConditions(list2);
            
            if (bulkConditionsDialog.ShowDialog().GetValueOrDefault())
            {
                // Rows with neither the type nor the material box checked are dropped here.
                IEnumerable<ElementModel> elems = bulkConditionsDialog.Elems
                    .Where<ElementModel>(em => em.IsMaterialChecked || em.IsTypeChecked);

                List<ElementModel> elementModelList = new List<ElementModel>();

                DataTable components = ComponentsManager.GetComponents();
                List<Condition> conditionList = new List<Condition>();
                // Existing conditions are loaded once so the duplicate check below can compare
                // against both stored and newly created conditions in this run.
                DataTable conditions = ConditionsManager.GetConditions();

                foreach (DataRow conditionRow in conditions.Rows)
                {
                    Condition condition = new Condition(conditionRow);
                    conditionList.Add(condition);
                }

                foreach (ElementModel elementModel1 in elems)
                {
                    // Component lookup matches the element's category name against
                    // Components_Type; the default Component is kept when no row matches.
                    Component component = new Component();
                    foreach (DataRow componentRow in components.Rows)
                    {
                        if (elementModel1.Elem.Category.Name == Convert.ToString(componentRow["Components_Type"]))
                        {
                            component = new Component(componentRow);
                            break;
                        }
                    }

                    // Type conditions are created in this first pass, straight from the first
                    // dialog's rows.
                    if (elementModel1.IsTypeChecked)
                    {
                        // When the item's own description is to be used, any typed description is
                        // cleared before saving.
                        if (elementModel1.UseItemDescription == 1)
                            elementModel1.Description = "";

                        // Active is 1 only when KeyMeasureID, Quantity and Unit are all non-blank
                        // and there is either a description or the item-description flag. For
                        // example, all three filled with a blank description and flag 0 gives
                        // Active 0; the condition is still created, just inactive.
                        int num1 = 0;

                        if (!string.IsNullOrWhiteSpace(elementModel1.KeyMeasureID))
                            if (!string.IsNullOrWhiteSpace(elementModel1.Quantity))
                                if (!string.IsNullOrWhiteSpace(elementModel1.Unit))
                                    if (!string.IsNullOrWhiteSpace(elementModel1.Description) || elementModel1.UseItemDescription == 1)
                                        num1 = 1;

                        // Every bulk condition is tied to the "LEVEL" parameter with the row's
                        // chosen level value.
                        Condition condition = new Condition()
                        {
                            Active = num1,
                            DescSrc = elementModel1.UseItemDescription,
                            Desc = elementModel1.Description,
                            Name = elementModel1.KeyMeasureID,
                            Value = "Type = " + elementModel1.Elem.Name,
                            Component = component,
                            Quantity = elementModel1.Quantity,
                            Unit = elementModel1.Unit,
                            ParameterValue = elementModel1.LevelParam,
                            ParameterName = "LEVEL"
                        };

                        // Duplicates are judged on the Value text alone, so an existing "Type = X"
                        // blocks a new one even if its other fields differ.
                        IEnumerable<Condition> list3 = conditionList.Where<Condition>(c => c.Value == condition.Value);

                        if (list3.Count<Condition>() == 0)
                        {
                            condition.Id = condition.Create();
                            // The new condition is added to the list so a later row with the same
                            // value text in this run is treated as a duplicate.
                            conditionList.Add(condition);
                        }
                    }

                    // Material rows are only collected here; their conditions are created after
                    // the second dialog.
                    if (elementModel1.IsMaterialChecked)
                    {
                        ICollection<ElementId> materialIds = elementModel1.Elem.GetMaterialIds(false);
                        foreach (ElementId materialId in materialIds)
                        {
                            // Each material element carries the component of the element it came
                            // from.
                            Element element = doc.GetElement(materialId);
                            ElementModel elementModel2 = new ElementModel()
                            {
                                Elem = element,
                                Component = component
                            };
                            elementModelList.Add(elementModel2);
                        }
                    }
                }
                if (elementModelList.Count > 0)
                {
                    // Materials are reduced to one per material name, keeping the first
                    // occurrence, so a material used in several categories keeps the component of
                    // the first element that listed it.
                    List<ElementModel> list4 = (
                        from g in (from e in elementModelList
                                   select e)
                                  .GroupBy(n => n.Elem.Name)
                        select g.FirstOrDefault<ElementModel>()).ToList<ElementModel>();

                    var conditionsDialog = new BulkConditionMaterials(list4);

                    // If the second dialog is cancelled, no material conditions are created, but
                    // the type conditions from the first pass remain stored.
                    if (conditionsDialog.ShowDialog().GetValueOrDefault())
                    {
                        // Only rows still checked for material in the second dialog are turned
                        // into conditions.
                        IEnumerable<ElementModel> list5 = conditionsDialog.Elems
                            .Where<ElementModel>(em => em.IsMaterialChecked);

                        foreach (ElementModel elementModel1 in list5)
                        {
                            if (elementModel1.UseItemDescription == 1)
                                elementModel1.Description = "";

                            int num1 = 0;

                            if (!string.IsNullOrWhiteSpace(elementModel1.KeyMeasureID))
                                if (!string.IsNullOrWhiteSpace(elementModel1.Quantity))
                                    if (!string.IsNullOrWhiteSpace(elementModel1.Unit))
                                        if (!string.IsNullOrWhiteSpace(elementModel1.Description) || elementModel1.UseItemDescription == 1)
                                            num1 = 1;

                            // Same Active rule as for types, with the value text built as
                            // "Material = " plus the material name.
                            Condition condition = new Condition()
                            {
                                Active = num1,
                                DescSrc = elementModel1.UseItemDescription,
                                Desc = elementModel1.Description,
                                Name = elementModel1.KeyMeasureID,
                                Value = "Material = " + elementModel1.Elem.Name,
                                Component = elementModel1.Component,
                                Quantity = elementModel1.Quantity,
                                Unit = elementModel1.Unit,
                                ParameterValue = elementModel1.LevelParam,
                                ParameterName = "LEVEL"
                            };

                            IEnumerable<Condition> list3 = conditionList.Where<Condition>(c => c.Value == condition.Value);

                            if (list3.Count<Condition>() == 0)
                            {
                                condition.Id = condition.Create();
                                conditionList.Add(condition);
                            }
                        }
                    }
                }
                // The refresh runs whenever the first dialog was accepted, whether or not anything
                // new was created.
                App.dpConditionBrowser.RefreshAll();
            }
        }

        /// <summary>
        /// Prompts for one element and returns it, or null when the pick is cancelled or fails; the
        /// failure is only logged.
        /// </summary>
        public static Element SelectElementFromModel(Document doc)
        {
            Logger.LogDebug("Utils.SelectElementFromModel");

            UIDocument activeUiDocument = new UIDocument(doc);

            Reference reference = null;
            try
            {
                reference = activeUiDocument.Selection.PickObject(ObjectType.Element);
            }
            catch (Exception exn)
            {
                Logger.LogWarning(exn);
            }
            if (reference != null)
            {
                return doc.GetElement(reference.ElementId);
            }
            else
                return null;
        }

        /// <summary>
        /// Wraps writing the OptionsSupport user setting.
        /// </summary>
        internal class OptionSupportSettings
        {
            /// <summary>
            /// Assigns the setting and saves it at once, so the new value persists without waiting
            /// for another save elsewhere.
            /// </summary>
            internal static void OverwriteOptionSupportSetting(string value)
            {
                Logger.LogDebug("Utils.OptionSupportSettings.OverwriteOptionSupportSetting");

                ZENRERO.Revit.Properties.Settings.Default.OptionsSupport = value;
                ZENRERO.Revit.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Small helpers for WinForms windows, grids and bound rows.
        /// </summary>
        internal class WindowsForms
        {
            /// <summary>
            /// Returns false for a null form or one that cannot take focus. Otherwise it sets the
            /// window state to Normal, which restores a minimized or a maximized form alike, gives
            /// it focus and returns true.
            /// </summary>
            internal static bool RestoreFormFocus(Form form)
            {
                Logger.LogDebug("Utils.WindowsForms.RestoreFormFocus");

                if (form != null && form.CanFocus)
                {
                    form.WindowState = FormWindowState.Normal;
                    form.Focus();
                    return true;
                }
                
                return false;
            }

            /// <summary>
            /// Every column sizes to its full cell content except the last, which fills the
            /// remaining width; with no columns nothing changes. The grid is passed by ref but
            /// never reassigned.
            /// </summary>
            internal static void AutoSizeColumns(ref DataGridView dgv)
            {
                Logger.LogDebug("Utils.WindowsForms.AutoSizeColumns");

                for (int index = 0; index < dgv.Columns.Count; ++index)
                {
                    if (index == dgv.Columns.Count - 1)
                        dgv.Columns[index].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                    else
                        dgv.Columns[index].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                }
            }

            /// <summary>
            /// Null gives 0. A DataRowView (exact type match) gives its first column converted to
            /// int, and anything else is converted directly, so a boxed 7 or the string "7" both
            /// give 7; a DBNull or non-numeric value makes Convert.ToInt32 throw.
            /// </summary>
            public static int GetIdFromDataRowItem(object arg)
            {
                Logger.LogDebug("Utils.WindowsForms.GetIdFromDataRowItem");

                if (arg == null)
                    return 0;

                else if (arg.GetType() == typeof(DataRowView))
                {
                    DataRowView drv = (DataRowView)arg;
                    return Convert.ToInt32(drv[0]);
                }
                else
                    return Convert.ToInt32(arg);
            }
        }

        /// <summary>
        /// Measures host objects as if their inserts were absent, and tells whether a condition
        /// asks for that measurement.
        /// </summary>
        internal static class GrossAreaSupport
        {
            /// <summary>
            /// Throws NonHostObjectException unless the host element is a HostObject. With no
            /// inserts it reads the value directly; with inserts it deletes them inside a temporary
            /// transaction, regenerates, reads the value and always rolls back in finally, so the
            /// model is left unchanged. The value is the parameter element's area for the given
            /// material when materialId is non-null (result material), otherwise the parameter's
            /// raw double (result direct), returned as text in the current culture with the scan
            /// result.
            /// </summary>
            internal static (string, ProductToScanResult.ScanResult) CalculateGrossArea(Document doc, Parameter para, ElementId materialId, ElementId hostObject, Condition cond)
            {
                Logger.LogDebug("Utils.GrossAreaSupport.CalculateGrossArea");

                // Unspecified
                ProductToScanResult.ScanResult result = ProductToScanResult.ScanResult.unspecified;
                Element elem = doc.GetElement(hostObject);

                // IsAssignableFrom accepts HostObject and every subclass, such as walls, floors
                // and roofs.
                if (typeof(HostObject).IsAssignableFrom(elem.GetType()))
                {
                    // The four true flags ask for rectangular openings, shadows, embedded walls
                    // and shared embedded inserts, so every kind of insert counts.
                    IList<ElementId> inserts = ((HostObject)elem).FindInserts(true, true, true, true);

                    if (inserts.Count > 0)
                    {
                        // The transaction name is given both here and in Start; Start uses its own
                        // argument.
                        using (Transaction transaction = new Transaction(doc, "GROSSCALC_TEMP"))
                        {
                            // The failure preprocessor is attached before Start so the deletions
                            // and regeneration cannot raise warning dialogs;
                            // SetClearAfterRollback(true) discards the collected failures once the
                            // rollback happens.
                            FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
                            FailureHandler failureHandler = new FailureHandler();

                            failureHandlingOptions.SetFailuresPreprocessor(failureHandler);
                            failureHandlingOptions.SetClearAfterRollback(true);
                            transaction.SetFailureHandlingOptions(failureHandlingOptions);
                            transaction.Start("GROSSCALC_TEMP");

                            try
                            {
                                // The insert list is read again inside the transaction; a failed
                                // delete is logged and the loop moves on to the next insert.
                                foreach (ElementId id in ((HostObject)elem).FindInserts(true, true, true, true))
                                {
                                    try
                                    {
                                        doc.Delete(id);
                                    }
                                    catch (Exception exn)
                                    {
                                        Logger.LogWarning(exn);

                                        // Error
                                        result = ProductToScanResult.ScanResult.error;

                                        continue;
                                    }
                                }

                                // Regenerate makes Revit recompute geometry and parameter values
                                // after the deletions; reading before it would still see the
                                // openings.
                                doc.Regenerate();

                                double itemValue = 0.0;

                                // Material
                                if (materialId != (ElementId)null)
                                {
                                    // GetMaterialArea with false measures the material's non-paint
                                    // area on the parameter's element, in square feet.
                                    itemValue = para.Element.GetMaterialArea(materialId, false);
                                    result = ProductToScanResult.ScanResult.material;
                                }
                                else
                                {
                                    itemValue = para.AsDouble();
                                    result = ProductToScanResult.ScanResult.direct;
                                }

                                // The value text is built before finally runs the rollback, so the
                                // returned number reflects the model without inserts.
                                return (itemValue.ToString(), result);
                            }
                            catch (Exception exn)
                            {
                                Logger.LogWarning(exn);

                                // Any exception while reading yields "0.0" with the error result
                                // instead of propagating.
                                return ("0.0", ProductToScanResult.ScanResult.error);
                            }
                            finally
                            {
                                // Rollback is the only way this transaction ends; it undoes every
                                // deletion whether the read succeeded or threw.
                                transaction.RollBack();
                            }
                        }
                    }
                    else
                    {
                        // Without inserts no transaction is needed, and the same
                        // material-or-direct choice is made on the live model.
                        double itemValue = 0.0;

                        // Material
                        if (materialId != (ElementId)null)
                        {
                            itemValue = para.Element.GetMaterialArea(materialId, false);
                            result = ProductToScanResult.ScanResult.material;
                        }
                        else
                        {
                            itemValue = para.AsDouble();
                            result = ProductToScanResult.ScanResult.direct;
                        }

                        return (itemValue.ToString(), result);
                    }
                }
                else
                {
                    // A non-host element is reported by a dedicated exception type so callers can
                    // tell it apart from other failures.
                    throw new NonHostObjectException(
                        "The item is not a host object (i.e. an object that can host other objects). "
                        + "Examples of a host object would be walls, roofs, and floors etc.");
                }
            }

            /// <summary>
            /// Looks up the condition's id by name, loads its scanning options and returns true
            /// when any option name equals "report gross area" ignoring case; "Report Gross Area"
            /// counts, "Report Gross Area Only" does not. No rows or no match give false.
            /// </summary>
            internal static bool ShouldReturnGrossArea(string conditionName)
            {
                Logger.LogDebug("Utils.GrossAreaSupport.ShouldReturnGrossArea");

                bool result = false;

                // Get Scanning Options for a given condition
                DataRowCollection dataRowCollection = ScanningOptionsManager.GetAllScanningOptionsForCondition(ConditionsManager.GetConditionId(conditionName)).Rows;

                if (dataRowCollection.Count > 0)
                {
                    foreach (DataRow dataRow in dataRowCollection)
                    {
                        // Empty cells come back as DBNull, whose text is empty, so the
                        // IsNullOrEmpty check skips them before the comparison.
                        if ((dataRow != null) &&
                            (dataRow["ScanningOptions_Name"] != null) &&
                            !string.IsNullOrEmpty(dataRow["ScanningOptions_Name"].ToString()))
                        {
                            if (dataRow["ScanningOptions_Name"].ToString().ToLower() == "report gross area")
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Raised only by CalculateGrossArea for elements that are not host objects.
            /// </summary>
            public class NonHostObjectException : Exception
            {
                public NonHostObjectException(string message) : base(message)
                {
                }
            }
        }

        /// <summary>
        /// Failure preprocessor for Revit transactions: it records the text and severity of the
        /// failures it reads, deletes warnings, and asks for rollback on the first failure of any
        /// other severity.
        /// </summary>
        public class FailureHandler : IFailuresPreprocessor
        {
            /// <summary>
            /// These hold the last failure read, overwritten on each message; both start as empty
            /// strings.
            /// </summary>
            public string ErrorMessage { get; set; }
            public string ErrorSeverity { get; set; }

            public FailureHandler()
            {
                ErrorMessage = "";
                ErrorSeverity = "";
            }

            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                Logger.LogDebug("Utils.FailureHandler.PreprocessFailures");

                // Each pending failure message is examined in the order Revit lists them.
                IList<FailureMessageAccessor> fmas = failuresAccessor.GetFailureMessages();

                foreach (FailureMessageAccessor fma in fmas)
                {
                    FailureDefinitionId id = fma.GetFailureDefinitionId();

                    try
                    {
                        // If the description cannot be read, the message becomes "Unknown Error"
                        // and processing continues with the severity step.
                        this.ErrorMessage = fma.GetDescriptionText();
                    }
                    catch (Exception exn)
                    {
                        Logger.LogError("PreprocessFailures", exn);
                        this.ErrorMessage = "Unknown Error";
                    }

                    try
                    {
                        FailureSeverity fSeverity = fma.GetSeverity();
                        this.ErrorSeverity = fSeverity.ToString();

                        // Warnings are deleted so they never reach the user; any other severity
                        // returns ProceedWithRollBack at once, leaving later messages unexamined.
                        if (fSeverity == FailureSeverity.Warning)
                        {
                            failuresAccessor.DeleteWarning(fma);
                        }
                        else
                        {
                            return FailureProcessingResult.ProceedWithRollBack;
                        }
                    }
                    catch (Exception exn)
                    {
                        // An exception while reading the severity or deleting the warning is
                        // logged and the loop continues with the next message.
                        Logger.LogWarning(exn);
                    }
                }

                // Continue is returned only when every message was a warning or failed to be read.
                return FailureProcessingResult.Continue;
            }
        }


        /// <summary>
        /// Room lookups for family instances, room name and abbreviation formatting, and the key
        /// list used as labels in room reports.
        /// </summary>
        internal static class RoomSupport
        {
            /// <summary>
            /// Strips the room number from the name, then compares the rest case-insensitively with
            /// RoomAbbreviations_Name in the abbreviation table; the first matching row's
            /// abbreviation is returned. For example "Kitchen 12" numbered "12" becomes "Kitchen",
            /// which matches a row named "KITCHEN". No match, a blank abbreviation or any exception
            /// gives "Room_Abbreviation_Not_Defined".
            /// </summary>
            internal static string GetAbbreviationOld(Room room)
            {
                Logger.LogDebug("Utils.RoomSupport.GetAbbreviationOld");

                try
                {
                    string str1 = stripNumberFromName(room);
                    string str2 = "";

                    foreach (DataRow row in RoomAbbreviationsManager.GetAll().Rows)
                    {
                        string str3 = Convert.ToString(row["RoomAbbreviations_Name"]);

                        if (str3.ToLower() == str1.ToLower())
                        {
                            str2 = Convert.ToString(row["RoomAbbreviations_Abbreviation"]);
                            break;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(str2))
                    {
                        return str2;
                    }
                    else
                        return "Room_Abbreviation_Not_Defined";
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return "Room_Abbreviation_Not_Defined";
                }
            }

            /// <summary>
            /// Returns the value of the room's "Room Abbreviation" parameter when the room has one,
            /// even if that value is null or empty; only rooms without such a parameter fall back
            /// to the table lookup.
            /// </summary>
            internal static string GetRoomAbbreviation(Room room)
            {
                Logger.LogDebug("Utils.RoomSupport.GetRoomAbbreviation");

                foreach (Parameter p in room.Parameters)
                {
                    if (p != null && p.Definition != null && p.Definition.Name != null
                        && p.Definition.Name == "Room Abbreviation")
                        return p.AsString();
                }

                return GetAbbreviationOld(room);
            }

            /// <summary>
            /// Prefers the instance's Room, then FromRoom, then ToRoom, taking the first that is
            /// non-null with a non-empty name. For example a door with no Room, FromRoom "Hall" and
            /// ToRoom "Office" gives "Hall". Non-FamilyInstance elements, no named room or any
            /// exception give null; the ref argument is never reassigned.
            /// </summary>
            internal static Room GetUnifiedRoomForElement(ref ElementId elem, Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.GetUnifiedRoomForElement");

                try
                {
                    FamilyInstance element = doc.GetElement(elem) as FamilyInstance;

                    if (element != null)
                    {
                        Room room = element.Room;
                        Room fromRoom = element.FromRoom;
                        Room toRoom = element.ToRoom;

                        if (room != null && !string.IsNullOrEmpty(room.Name))
                            return room;
                        else if (fromRoom != null && !string.IsNullOrEmpty(fromRoom.Name))
                            return fromRoom;
                        else if (toRoom != null && !string.IsNullOrEmpty(toRoom.Name))
                            return toRoom;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return null;
                }
            }

            /// <summary>
            /// Same priority as the ElementId overload, applied to an element already in hand.
            /// </summary>
            internal static Room GetUnifiedRoomForElement(ref Element elem, Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.GetUnifiedRoomForElement");

                try
                {
                    FamilyInstance element = elem as FamilyInstance;

                    if (element != null)
                    {
                        Room room = element.Room;
                        Room fromRoom = element.FromRoom;
                        Room toRoom = element.ToRoom;

                        if (room != null && !string.IsNullOrEmpty(room.Name))
                            return room;
                        else if (fromRoom != null && !string.IsNullOrEmpty(fromRoom.Name))
                            return fromRoom;
                        else if (toRoom != null && !string.IsNullOrEmpty(toRoom.Name))
                            return toRoom;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return null;
                }
            }

            /// <summary>
            /// Returns only the instance's Room property, with no name check and no fallback to
            /// from/to rooms; null for non-FamilyInstance elements or on error.
            /// </summary>
            internal static Room GetAssociatedRoomForElement(ref ElementId elem, Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.GetAssociatedRoomForElement");

                try
                {
                    FamilyInstance element = doc.GetElement(elem) as FamilyInstance;

                    if (element != null)
                    {
                        Room room = element.Room;

                        if (room != null)
                            return room;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return null;
                }
            }

            /// <summary>
            /// Element overload of the Room lookup, with the same null rules.
            /// </summary>
            internal static Room GetAssociatedRoomForElement(ref Element elem, Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.GetAssociatedRoomForElement");

                try
                {
                    FamilyInstance element = elem as FamilyInstance;

                    if (element != null)
                    {
                        Room room = element.Room;

                        if (room != null)
                            return room;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return null;
                }
            }

            /// <summary>
            /// Returns only the instance's ToRoom; null for non-FamilyInstance elements or on
            /// error.
            /// </summary>
            internal static Room GetAssociatedToRoomForElement(ref ElementId elem, Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.GetAssociatedToRoomForElement");

                try
                {
                    FamilyInstance element = doc.GetElement(elem) as FamilyInstance;

                    if (element != null)
                    {
                        Room room = element.ToRoom;

                        if (room != null)
                            return room;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return null;
                }
            }

            /// <summary>
            /// Element overload of the ToRoom lookup.
            /// </summary>
            internal static Room GetAssociatedToRoomForElement(ref Element elem, Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.GetAssociatedToRoomForElement");

                try
                {
                    FamilyInstance element = elem as FamilyInstance;

                    if (element != null)
                    {
                        Room room = element.ToRoom;

                        if (room != null)
                            return room;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return null;
                }
            }

            /// <summary>
            /// Returns only the instance's FromRoom; null for non-FamilyInstance elements or on
            /// error.
            /// </summary>
            internal static Room GetAssociatedFromRoomForElement(ref ElementId elem, Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.GetAssociatedFromRoomForElement");

                try
                {
                    FamilyInstance element = doc.GetElement(elem) as FamilyInstance;

                    if (element != null)
                    {
                        Room room = element.FromRoom;

                        if (room != null)
                            return room;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return null;
                }
            }

            /// <summary>
            /// Element overload of the FromRoom lookup.
            /// </summary>
            internal static Room GetAssociatedFromRoomForElement(ref Element elem, Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.GetAssociatedFromRoomForElement");

                try
                {
                    FamilyInstance element = elem as FamilyInstance;

                    if (element != null)
                    {
                        Room room = element.FromRoom;

                        if (room != null)
                            return room;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return null;
                }
            }

            /// <summary>
            /// Collects every SpatialElement but keeps only Room instances, so spaces and areas are
            /// skipped; each room becomes one string from ListRoomData.
            /// </summary>
            public static List<string> enumerateRoomsData(Document doc)
            {
                Logger.LogDebug("Utils.RoomSupport.enumerateRoomsData");

                List<string> output = new List<string>();
                FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(SpatialElement));

                foreach (Element e in collector)
                {
                    Room room = e as Room;

                    if (room != null)
                        output.Add(ListRoomData(ref room));
                }

                return output;
            }

            /// <summary>
            /// Produces text such as named 'Office 101' from the room's full name, number included.
            /// </summary>
            public static string ListRoomData(ref Room room)
            {
                Logger.LogDebug("Utils.RoomSupport.ListRoomData");

                string name = room.Name;

                return string.Format("named '{0}'", name);
            }

            /// <summary>
            /// Removes every occurrence of the room number from the name and trims only the ends.
            /// "Office 101" numbered "101" becomes "Office", while "Lab 1 Room 1" numbered "1"
            /// becomes "Lab  Room" with the inner double space kept.
            /// </summary>
            public static string stripNumberFromName(Room room)
            {
                return room.Name.Replace(room.Number, "").Trim();
            }

            /// <summary>
            /// Replaces each Environment.NewLine sequence with the marker "(newline)", so "Main" CR
            /// LF "Hall" becomes "Main(newline)Hall"; a lone line feed is not a NewLine on Windows
            /// and is left as is. Null or empty input is returned unchanged.
            /// </summary>
            public static string revealNewlinesFriendly(string roomName)
            {
                Logger.LogDebug("Utils.RoomSupport.revealNewlinesFriendly");

                if (!string.IsNullOrEmpty(roomName))
                {
                    if (roomName.Contains(Environment.NewLine))
                        return roomName.Replace(Environment.NewLine, "(newline)");
                    else
                        return roomName;
                }
                else
                    return roomName;
            }

            /// <summary>
            /// Pairs display labels with ScanType values; each of the ten ScanType values appears
            /// exactly once. Report code finds a label with First on the ScanType, so removing an
            /// entry makes those lookups throw InvalidOperationException.
            /// </summary>
            public static List<KeyValuePair<string, RoomSupport.ScanType>> roomAvailableKeys = new List<KeyValuePair<string, RoomSupport.ScanType>>()
            {
                new KeyValuePair<string, RoomSupport.ScanType>("Room Number", RoomSupport.ScanType.roomNumber),
                new KeyValuePair<string, RoomSupport.ScanType>("Room Name", RoomSupport.ScanType.anyRoomName),
                new KeyValuePair<string, RoomSupport.ScanType>("To Room Name", RoomSupport.ScanType.toRoomName),
                new KeyValuePair<string, RoomSupport.ScanType>("From Room Name", RoomSupport.ScanType.fromRoomName),
                new KeyValuePair<string, RoomSupport.ScanType>("Explicit Room Name", RoomSupport.ScanType.explicitRoomName),
                new KeyValuePair<string, RoomSupport.ScanType>("Room Volume", RoomSupport.ScanType.roomVolume),
                new KeyValuePair<string, RoomSupport.ScanType>("Room Perimeter", RoomSupport.ScanType.roomPerimeter),
                new KeyValuePair<string, RoomSupport.ScanType>("Room Area", RoomSupport.ScanType.roomArea),
                new KeyValuePair<string, RoomSupport.ScanType>("Room UniqueId", RoomSupport.ScanType.roomUniqueId),
                new KeyValuePair<string, RoomSupport.ScanType>("Room Abbreviation", RoomSupport.ScanType.roomAbbreviation),
            };

            /// <summary>
            /// The list order above differs from this declaration order; the underlying numbers
            /// follow the declaration, from explicitRoomName as 0 to anyRoomName as 9.
            /// </summary>
            public enum ScanType
            {
                explicitRoomName,
                roomNumber,
                toRoomName,
                fromRoomName,
                roomVolume,
                roomPerimeter,
                roomArea,
                roomUniqueId,
                roomAbbreviation,
                anyRoomName
            }

            /// <summary>
            /// Private helpers kept apart from the main room lookups.
            /// </summary>
            public class Experimental
            {
                /// <summary>
                /// Copies a ParameterSet into a List so it can be sorted or filtered with LINQ.
                /// </summary>
                private static List<Parameter> CopyParamsIntoModifiableList(ParameterSet arg)
                {
                    Logger.LogDebug("Utils.Experimental.CopyParamsIntoModifiableList");

                    List<Parameter> output = new List<Parameter>();

                    foreach (Parameter pobj in arg) output.Add(pobj);

                    return output;
                }

                /// <summary>
                /// Binds the "RoomName" shared parameter as an instance parameter for an empty
                /// category set, runs setupSharedParameters, makes sure a "RoomName" text
                /// definition exists in the "Group" group, then writes the element's associated
                /// room name into its first "RoomName" parameter. These steps change the document,
                /// so a transaction must be open; any exception, including a missing parameter or
                /// room, is logged and null is returned.
                /// </summary>
                private static Parameter ScanRoomDataAndReturnAsParameter(Element elem, Document doc)
                {
                    Logger.LogDebug("Utils.Experimental.ScanRoomDataAndReturnAsParameter");

                    try
                    {
                        ForgeTypeId groupTypeId = new ForgeTypeId();
                        ForgeTypeId objectEqualsBuiltInParameterGroup = groupTypeId.GetObjectEqualsBuiltInParameterGroupINVALID();

                        Utils.ParameterCreation.RawCreateProjectParameterFromExistingSharedParameter(doc.Application, "RoomName", new CategorySet(), objectEqualsBuiltInParameterGroup, true);
                        Utils.ParameterCreation.setupSharedParameters(doc);
                        Utils.ParameterCreation.RawCreateSharedParameter(doc.Application, "RoomName", "Group", SpecTypeId.String.Text, true);
                        
                        Room associatedRoom = RoomSupport.GetAssociatedRoomForElement(ref elem, doc);
                        // First throws when the element has no "RoomName" parameter, which lands
                        // in the catch and returns null.
                        Parameter param = elem.GetParameters("RoomName").First<Parameter>();
                        
                        param.SetValueString(associatedRoom.Name);

                        return param;
                    }
                    catch (Exception exn)
                    {
                        Logger.LogWarning(exn);
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Geometry helpers that work in Revit's internal units (feet).
        /// </summary>
        internal static class Calculations
        {
            /// <summary>
            /// Walks the curve's tessellation points, always keeps the curve's start point, then
            /// keeps a point each time the distance summed along the points since the last kept
            /// point reaches 5.0 feet. For tessellated points at 0, 2, 4, 6 and 8 feet along a line
            /// the result is the points at 0 and 6; the end point is only kept if the running
            /// distance reaches 5 there.
            /// </summary>
            internal static List<XYZ> CalculateTesselation(LocationCurve locCurve)
            {
                Logger.LogDebug("Utils.Calculations.CalculateTesselation");

                IList<XYZ> source = locCurve.Curve.Tessellate();
                List<XYZ> output = new List<XYZ>(1);
                double num1 = 5.0;
                double num2 = 0.0;
                XYZ endPoint1 = locCurve.Curve.GetEndPoint(0);

                foreach (XYZ endPoint2 in source)
                {
                    // On the first pass the curve's start point is added instead of the
                    // tessellated point and endPoint1 is not advanced, so the first tessellated
                    // point (the start itself) adds zero distance.
                    if (output.Count == 0)
                    {
                        output.Add(endPoint1);
                        num2 = 0.0;
                    }
                    else
                    {
                        num2 += endPoint1.DistanceTo(endPoint2);

                        // After a point is kept the running distance restarts at zero, so spacing
                        // is measured from the last kept point along the polyline, not in a
                        // straight line.
                        if (num2 >= num1)
                        {
                            output.Add(endPoint2);
                            num2 = 0.0;
                        }
                        endPoint1 = endPoint2;
                    }
                }

                return output;
            }

            /// <summary>
            /// True only when the absolute value is strictly below eps (1e-9 by default); a NaN
            /// input gives false.
            /// </summary>
            internal static bool IsZero(double val, double eps = 1E-09)
            {
                Logger.LogDebug("Utils.Calculations.IsZero");

                return Math.Abs(val) < eps;
            }
        }

        /// <summary>
        /// Runs a delegate and catches any exception into an EvalResult, so callers get the outcome
        /// and the exception from one object instead of a throw.
        /// </summary>
        internal class Evaluate
        {
            /// <summary>
            /// On success result holds the delegate's value. On failure the exception is logged and
            /// stored in ex, and result is set to default(T) only when nonNullable is true;
            /// otherwise result keeps EvalResult's initial value.
            /// </summary>
            internal EvalResult Function<T>(bool nonNullable, Func<T> func)
            {
                Logger.LogDebug("Utils.Evaluate.Function");

                EvalResult evalResult = new EvalResult();

                try
                {
                    evalResult.result = func();
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    evalResult.ex = exn;

                    if (nonNullable)
                        evalResult.result = default(T);
                }

                return evalResult;
            }

            /// <summary>
            /// The overloads for one to seven arguments all take arguments of the same type T as
            /// the result; on failure they store the exception and leave result untouched.
            /// </summary>
            internal EvalResult Function<T>(Func<T, T> func, T arg)
            {
                Logger.LogDebug("Utils.Evaluate.Function");

                EvalResult evalResult = new EvalResult();

                try
                {
                    evalResult.result = func(arg);
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    evalResult.ex = exn;
                }
                return evalResult;
            }

            /// <summary>
            /// Two-argument form, same behaviour as the one-argument overload.
            /// </summary>
            internal EvalResult Function<T>(Func<T, T, T> func, T arg1, T arg2)
            {
                Logger.LogDebug("Utils.Evaluate.Function");

                EvalResult evalResult = new EvalResult();

                try
                {
                    evalResult.result = func(arg1, arg2);
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    evalResult.ex = exn;
                }
                return evalResult;
            }

            /// <summary>
            /// Three-argument form.
            /// </summary>
            internal EvalResult Function<T>(Func<T, T, T, T> func, T arg1, T arg2, T arg3)
            {
                Logger.LogDebug("Utils.Evaluate.Function");

                EvalResult evalResult = new EvalResult();

                try
                {
                    evalResult.result = func(arg1, arg2, arg3);
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    evalResult.ex = exn;
                }
                return evalResult;
            }

            /// <summary>
            /// Four-argument form.
            /// </summary>
            internal EvalResult Function<T>(Func<T, T, T, T, T> func, T arg1, T arg2, T arg3, T arg4)
            {
                Logger.LogDebug("Utils.Evaluate.Function");

                EvalResult evalResult = new EvalResult();

                try
                {
                    evalResult.result = func(arg1, arg2, arg3, arg4);
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    evalResult.ex = exn;
                }
                return evalResult;
            }

            /// <summary>
            /// Five-argument form.
            /// </summary>
            internal EvalResult Function<T>(Func<T, T, T, T, T, T> func, T arg1, T arg2, T arg3, T arg4, T arg5)
            {
                Logger.LogDebug("Utils.Evaluate.Function");

                EvalResult evalResult = new EvalResult();

                try
                {
                    evalResult.result = func(arg1, arg2, arg3, arg4, arg5);
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    evalResult.ex = exn;
                }
                return evalResult;
            }

            /// <summary>
            /// Six-argument form.
            /// </summary>
            internal EvalResult Function<T>(Func<T, T, T, T, T, T, T> func, T arg1, T arg2, T arg3, T arg4, T arg5, T arg6)
            {
                Logger.LogDebug("Utils.Evaluate.Function");

                EvalResult evalResult = new EvalResult();

                try
                {
                    evalResult.result = func(arg1, arg2, arg3, arg4, arg5, arg6);
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    evalResult.ex = exn;
                }
                return evalResult;
            }

            /// <summary>
            /// Seven-argument form.
            /// </summary>
            internal EvalResult Function<T>(Func<T, T, T, T, T, T, T, T> func, T arg1, T arg2, T arg3, T arg4, T arg5, T arg6, T arg7)
            {
                Logger.LogDebug("Utils.Evaluate.Function");

                EvalResult evalResult = new EvalResult();

                try
                {
                    evalResult.result = func(arg1, arg2, arg3, arg4, arg5, arg6, arg7);
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    evalResult.ex = exn;
                }
                return evalResult;
            }
        }

        /// <summary>
        /// Diagnostic writers for group contents and text logs.
        /// </summary>
        internal class XDebug
        {
            /// <summary>
            /// Builds a listing with a "GROUP:" line per group, an "ELEMENT:" line per element name
            /// and three line breaks after each group, then writes it to groups.txt under a random
            /// folder name in the temp path. The stream is opened with DeleteOnClose, so the file
            /// is removed when the stream is disposed.
            /// </summary>
            public static void DEBUG_writeElemsInGroups(Document doc, List<ElemsInGroup> elemsInGroups)
            {
                Logger.LogDebug("Utils.XDebug.DEBUG_writeElemsInGroups");

                string text = "";

                foreach (ElemsInGroup group in elemsInGroups)
                {
                    text += "GROUP: " + group.groupName + Environment.NewLine;

                    foreach (ElementId id in group.elementIdsInGroup)
                    {
                        // GetElement is called per id; the element's Name is what is listed.
                        text += "ELEMENT: " + doc.GetElement(id).Name + Environment.NewLine;
                    }

                    text += Environment.NewLine + Environment.NewLine + Environment.NewLine;
                }

                string tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "groups.txt");

                using (FileStream stream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, System.IO.FileOptions.DeleteOnClose))
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(text);
                    }
                }
            }

            /// <summary>
            /// Returns every BuiltInCategory value ordered by its name text with the default string
            /// comparer.
            /// </summary>
            private IOrderedEnumerable<BuiltInCategory> AllOST_Categories()
            {
                Logger.LogDebug("Utils.XDebug.AllOST_Categories");

                List<BuiltInCategory> wrapper = new List<BuiltInCategory>();
                foreach (BuiltInCategory item in Enum.GetValues(typeof(BuiltInCategory))) wrapper.Add(item);
                return wrapper.OrderBy(item => item.ToString());
            }

            /// <summary>
            /// Appends one line of the form local timestamp, "  ---  ", message to log.txt in the
            /// folder of the executing assembly; the folder comes from the last backslash in the
            /// assembly path. Returns false when the append throws, true otherwise.
            /// </summary>
            internal static bool writeToLog(string message)
            {
                Logger.LogDebug("Utils.XDebug.writeToLog");

                try
                {
                    string location = Assembly.GetExecutingAssembly().Location;
                    string logPath = location.Substring(0, location.LastIndexOf("\\")) + "\\log.txt";

                    System.IO.File.AppendAllText(logPath, DateTime.Now.ToString() + "  ---  " + message + Environment.NewLine);

                    return true;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    return false;
                }
            }

            /// <summary>
            /// With debugMode false nothing is written and true is returned; with it true the line
            /// goes to debugger.txt beside the assembly in the same format as writeToLog, and false
            /// is returned if writing throws.
            /// </summary>
            internal static bool writeToDebug(bool debugMode, string message)
            {
                Logger.LogDebug("Utils.XDebug.writeToDebug");

                if (debugMode)
                {
                    try
                    {
                        string location = Assembly.GetExecutingAssembly().Location;
                        string debugLogPath = location.Substring(0, location.LastIndexOf("\\")) + "\\debugger.txt";

                        System.IO.File.AppendAllText(debugLogPath, DateTime.Now.ToString() + "  ---  " + message + Environment.NewLine);

                        return true;
                    }
                    catch (Exception exn)
                    {
                        Logger.LogWarning(exn);
                        return false;
                    }
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Every regex here is built with a match timeout, two seconds unless the caller passes
        /// one.
        /// </summary>
        internal static class RegexProcessing
        {
            /// <summary>
            /// True only for a non-blank string whose first character is an ASCII letter or
            /// underscore and whose rest are ASCII letters, digits or underscores. "_a1" passes,
            /// "1a" and "a-b" fail, and null or whitespace fails before the regex runs.
            /// </summary>
            internal static bool IsValidIdentifier(string identifier, TimeSpan? timeout = null)
            {
                Logger.LogDebug("Formatting.IsValidIdentifier");

                Regex regex = Utils.RegexProcessing.CreateRegexWithTimeout("^[a-zA-Z_][a-zA-Z0-9_]*$", RegexOptions.Compiled, timeout);
                TimeSpan actualTimeout = timeout ?? TimeSpan.FromSeconds(2); // Default timeout

                using var cts = new CancellationTokenSource();
                cts.CancelAfter(actualTimeout);

                try
                {
                    return !string.IsNullOrWhiteSpace(identifier) && regex.IsMatch(identifier);
                }
                catch (OperationCanceledException exn)
                {
                    Logger.LogWarning(exn);
                    return false;
                }
            }

            /// <summary>
            /// The timeout is given to the Regex constructor, so it limits each matching call on
            /// the returned instance. An invalid pattern or a timeout that is not positive makes
            /// the constructor throw; the exception is logged and rethrown with its original stack.
            /// </summary>
            internal static Regex CreateRegexWithTimeout(string pattern, RegexOptions options, TimeSpan? timeout = null)
            {
                Logger.LogDebug("RegexProcessing.CreateRegexWithTimeout");

                TimeSpan actualTimeout = timeout ?? TimeSpan.FromSeconds(2); // Default timeout
                try
                {
                    return new Regex(pattern, options, actualTimeout);
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);
                    throw;
                }
            }

            /// <summary>
            /// The delimiter is a regex pattern, not literal text, so "," splits "a,b,,c" into "a",
            /// "b", "", "c", while "." would match every character; literal delimiters with special
            /// characters must be escaped by the caller. Captured groups in the pattern are also
            /// returned in the output array, as Regex.Split does.
            /// </summary>
            internal static string[] SplitStringWithTimeout(
                                        string stringToSplit,
                                        string delimiter,
                                        TimeSpan? timeout = null)
            {
                Logger.LogDebug("RegexProcessing.SplitStringWithTimeout");

                TimeSpan actualTimeout = timeout ?? TimeSpan.FromSeconds(2); // Default timeout

                // Create a regex with a timeout
                Regex regex = Utils.RegexProcessing.CreateRegexWithTimeout(delimiter, RegexOptions.Compiled, timeout);

                using var cts = new CancellationTokenSource();
                cts.CancelAfter(actualTimeout);

                try
                {
                    // Perform the split operation
                    return regex.Split(stringToSplit);
                }
                catch (OperationCanceledException exn)
                {
                    Logger.LogWarning(exn);
                    throw new TimeoutException("Regex.Split operation timed out.", exn);
                }
            }

            /// <summary>
            /// Returns the matches of pattern in the text. A MatchCollection is filled lazily as it
            /// is read, so a match timeout can surface later, where the caller enumerates it.
            /// </summary>
            internal static MatchCollection GetRegexMatches(
                                            string theLookUpValue,
                                            string pattern,
                                            TimeSpan? timeout = null)
            {
                Logger.LogDebug("RegexProcessing.GetRegexMatches");

                // Create a Regex instance with a timeout
                Regex regex = Utils.RegexProcessing.CreateRegexWithTimeout(pattern, RegexOptions.Compiled, timeout);

                // Determine the actual timeout to use
                TimeSpan actualTimeout = timeout ?? TimeSpan.FromSeconds(2); // Default timeout

                using var cts = new CancellationTokenSource();
                cts.CancelAfter(actualTimeout);

                try
                {
                    return regex.Matches(theLookUpValue);
                }
                catch (OperationCanceledException exn)
                {
                    Logger.LogWarning(exn);
                    throw new TimeoutException("Regex.Matches operation timed out.", exn);
                }
            }
        }

        /// <summary>
        /// String cleanup and null-tolerant conversions for values coming from data rows.
        /// </summary>
        internal class Formatting
        {
            /// <summary>
            /// Escapes the five XML special characters. The ampersand is replaced first so the
            /// entities added afterwards are not escaped again; "a&lt;b &amp; 'c'" becomes
            /// "a&amp;lt;b &amp;amp; &amp;apos;c&amp;apos;".
            /// </summary>
            internal static string CleanTextForXML(string str)
            {
                Logger.LogDebug("Utils.Formatting.CleanTextForXML");

                str = str.Replace("&", "&amp;");
                str = str.Replace("<", "&lt;");
                str = str.Replace(">", "&gt;");
                str = str.Replace("'", "&apos;");
                str = str.Replace("\"", "&quot;");
                return str;
            }

            /// <summary>
            /// Returns the text inside each pair of single quotes, using a non-greedy pattern so
            /// quoted parts stay separate: "Type = 'Wall' or 'Floor'" gives "Wall" and "Floor". A
            /// final unmatched quote is ignored, and a quoted part containing a line break does not
            /// match because the dot excludes newlines.
            /// </summary>
            internal static string[] regexTheString(string theLookUpValue)
            {
                Logger.LogDebug("Utils.Formatting.regexTheString");

                // Utilize the RegexProcessing class to get matches with a timeout
                MatchCollection theMatches = RegexProcessing.GetRegexMatches(theLookUpValue, @"'(.*?)'");

                string[] results = new string[theMatches.Count];
                for (int counter = 0; counter < results.Length; counter++)
                {
                    results[counter] = theMatches[counter].Groups[1].Value;
                }

                return results;
            }

            /// <summary>
            /// Shows the value in a message box on a long-running background task so the caller is
            /// not blocked; a null value shows nothing and the result is always true.
            /// </summary>
            private static bool outputXValue(string xVal)
            {
                Logger.LogDebug("Utils.Formatting.outputXValue");

                if (xVal != null)
                    Task.Factory.StartNew<DialogResult>(() => System.Windows.Forms.MessageBox.Show(xVal), TaskCreationOptions.LongRunning);
                return true;
            }
            
            /// <summary>
            /// Strips the twelve characters listed below, wherever they occur; "A/B:1.5" becomes
            /// "AB15". Null or empty text is returned unchanged.
            /// </summary>
            internal static string RemoveIllegalCharacters(string text)
            {
                Logger.LogDebug("Utils.Formatting.RemoveIllegalCharacters");

                if (string.IsNullOrEmpty(text))
                {
                    return text;
                }
                else
                {
                    text = text.Replace(":", string.Empty);
                    text = text.Replace("/", string.Empty);
                    text = text.Replace("?", string.Empty);
                    text = text.Replace("#", string.Empty);
                    text = text.Replace("[", string.Empty);
                    text = text.Replace("]", string.Empty);
                    text = text.Replace("@", string.Empty);
                    text = text.Replace(".", string.Empty);
                    text = text.Replace("\\", string.Empty);
                    text = text.Replace("&", string.Empty);
                    text = text.Replace("'", string.Empty);
                    text = text.Replace("*", string.Empty);
                }

                return text;
            }

            /// <summary>
            /// DBNull gives an empty string; any other value, null included, goes through
            /// Convert.ToString and is trimmed, so "  abc " becomes "abc".
            /// </summary>
            internal static string myCStr(object value)
            {
                Logger.LogDebug("Utils.Formatting.myCStr");

                if (Convert.IsDBNull(value))
                {
                    return "";
                }
                else
                {
                    return Convert.ToString(value).Trim();
                }
            }

            /// <summary>
            /// DBNull, null and values whose text is empty give zero; anything else goes to
            /// Convert.ToDecimal, which parses strings with the current culture and throws on
            /// non-numeric text.
            /// </summary>
            internal static Decimal myCDec(object value)
            {
                Logger.LogDebug("Utils.Formatting.myCDec");

                if (Convert.IsDBNull(value))
                {
                    return Decimal.Zero;
                }
                else
                {
                    if (string.IsNullOrEmpty(Convert.ToString(value)))
                    {
                        return Decimal.Zero;
                    }
                    else
                    {
                        return Convert.ToDecimal(value);
                    }
                }
            }

            /// <summary>
            /// Same rules as myCDec, returning a double.
            /// </summary>
            internal static double myCDoub(object value)
            {
                Logger.LogDebug("Utils.Formatting.myCDoub");

                if (Convert.IsDBNull(value))
                {
                    return 0.0;
                }
                else
                {
                    if (string.IsNullOrEmpty(Convert.ToString(value)))
                    {
                        return 0.0;
                    }
                    else
                    {
                        return Convert.ToDouble(value);
                    }
                }
            }

            /// <summary>
            /// Same rules, returning an int; Convert.ToInt32 rounds fractional numbers to the
            /// nearest even integer (2.5 gives 2) but throws on a string like "2.5".
            /// </summary>
            internal static int myCInt(object value)
            {
                Logger.LogDebug("Utils.Formatting.myCInt");

                if (Convert.IsDBNull(value))
                {
                    return 0;
                }
                else
                {
                    if (string.IsNullOrEmpty(Convert.ToString(value)))
                    {
                        return 0;
                    }
                    else
                    {
                        return Convert.ToInt32(value);
                    }
                }
            }

            /// <summary>
            /// DBNull gives DateTime's default value, midnight of year 1; other values go through
            /// Convert.ToDateTime with the current culture.
            /// </summary>
            internal static DateTime myCDateTime(object value)
            {
                Logger.LogDebug("Utils.Formatting.myCDateTime");

                if (Convert.IsDBNull(value))
                {
                    return new DateTime();
                }
                else
                {
                    return Convert.ToDateTime(value);
                }
            }

            /// <summary>
            /// Doubles each single quote, the form SQL string literals use, so O'Brien becomes
            /// O''Brien; DBNull, null and empty text give an empty string.
            /// </summary>
            internal static string ReplaceApos(object value)
            {
                Logger.LogDebug("Utils.Formatting.ReplaceApos");

                if (Convert.IsDBNull(value) || value == null || value.ToString() == string.Empty)
                {
                    return "";
                }
                else
                {
                    return value.ToString().Replace("'", "''");
                }
            }
            
            /// <summary>
            /// Drops every single quote instead of doubling it; O'Brien becomes OBrien.
            /// </summary>
            internal static string RemoveApos(object value)
            {
                Logger.LogDebug("Utils.Formatting.RemoveApos");

                if (Convert.IsDBNull(value) || value == null || value.ToString() == string.Empty)
                {
                    return "";
                }
                else
                {
                    return value.ToString().Replace("'", "");
                }
            }            

            /// <summary>
            /// Same result as ReplaceApos for every input.
            /// </summary>
            internal static string ReplaceApos_2(object value)
            {
                Logger.LogDebug("Utils.Formatting.ReplaceApos_2");

                if (Convert.IsDBNull(value) || value == null || value.ToString() == string.Empty)
                {
                    return "";
                }
                else
                {
                    return value.ToString().Replace("'", "''");
                }
            }

            /// <summary>
            /// Adds one extra single quote only when the text already starts with one, so "'123"
            /// becomes "''123" and "123" is returned unchanged; DBNull, null and empty give "".
            /// </summary>
            internal static string checkForFirstApos(object value)
            {
                Logger.LogDebug("Utils.Formatting.checkForFirstApos");

                if (Convert.IsDBNull(value) || value == null || value.ToString() == string.Empty)
                {
                    return "";
                }
                else
                {
                    if (value.ToString().StartsWith("'"))
                    {
                        return "'" + value.ToString();
                    }
                    else
                    {
                        return value.ToString();
                    }
                }
            }

        }

        /// <summary>
        /// Unit, collection, table and string-protection conversions.
        /// </summary>
        internal class Conversion
        {
            /// <summary>
            /// These UTF-16 bytes are passed as extra entropy to both Protect and Unprotect;
            /// changing them makes every previously stored value fail to decrypt, which
            /// DecryptString turns into an empty result.
            /// </summary>
            private static byte[] entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");
            /// <summary>
            /// One inch expressed in feet, Revit's internal length unit; the next constant is a
            /// sixteenth of that, 1/192 foot.
            /// </summary>
            private const double _inch = 1.0 / 12.0;
            private const double _sixteenth = _inch / 16.0;

            
            /// <summary>
            /// Skips the first skipCount items and appends each remaining item followed by the
            /// separator, the last one included. ["a","b","c"] with skipCount 1 and "\n" gives
            /// "b\nc\n"; a skipCount at or above the item count gives "".
            /// </summary>
            internal static string convertStringsToString_SkipIterations(string[] items, int skipCount, string newlineSeparator)
            {
                Logger.LogDebug("Utils.Conversion.convertStringsToString_SkipIterations");

                string theResult = "";
                int theCount = 0;

                foreach (string item in items)
                {
                    if (theCount >= skipCount)
                    {
                        theResult += item + newlineSeparator;
                    }

                    theCount += 1;
                }

                return theResult;
            }

            /// <summary>
            /// Returns the volume of the face's material in the element the face references, in
            /// cubic feet, not a volume derived from the face itself; the face must come from
            /// geometry that carries a Reference.
            /// </summary>
            internal static double ConvertFaceToVolume(Document doc, Face arg)
            {
                Logger.LogDebug("Utils.Conversion.ConvertFaceToVolume");

                Element element = doc.GetElement(arg.Reference.ElementId);
                return element.GetMaterialVolume(arg.MaterialElementId);
            }

            /// <summary>
            /// Multiplies by 0.092903 square metres per square foot and rounds to two places with
            /// banker's rounding; 100 square feet gives 9.29.
            /// </summary>
            internal static double sqFootToSquareM(double sqFoot)
            {
                Logger.LogDebug("Utils.Conversion.sqFootToSquareM");

                return Math.Round(sqFoot * 0.092903, 2);
            }
            
            /// <summary>
            /// Copies the current selection's elements, as returned by the compatibility helper,
            /// into a new list.
            /// </summary>
            internal static IList<Element> SelElementsSetToIList(UIDocument uiDoc)
            {
                Logger.LogDebug("Utils.Conversion.SelElementsSetToIList");

                IList<Element> elements = new List<Element>();
                
                foreach (Element elem in Revit2016_CompatibilityPatches.SelectionToElems(uiDoc))
                {
                    elements.Add(elem);
                }

                return elements;
            }

            /// <summary>
            /// Materializes any element sequence into a new list; a lazy collector is run once
            /// here.
            /// </summary>
            internal static IList<Element> ToIList(IEnumerable<Element> collection)
            {
                Logger.LogDebug("Utils.Conversion.ToIList");

                IList<Element> ilist = new List<Element>();
                
                foreach (Element element in collection)
                {
                    ilist.Add(element);
                }

                return ilist;
            }

            /// <summary>
            /// Builds the table with CreateTable and adds one row per item, filling each column
            /// from the property of the same name; null property values are stored as DBNull. A
            /// list of two items of a type with Id and Name properties yields two rows with Id and
            /// Name columns.
            /// </summary>
            internal static System.Data.DataTable ConvertTo<T>(IList<T> list)
            {
                Logger.LogDebug("Utils.Conversion.ConvertTo");

                System.Data.DataTable table = CreateTable<T>();
                Type entityType = typeof(T);

                System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(entityType);

                foreach (T item in list)
                {
                    DataRow row = table.NewRow();

                    foreach (System.ComponentModel.PropertyDescriptor prop in properties)
                    {
                        row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                    }

                    table.Rows.Add(row);
                }

                return table;
            }
            
            /// <summary>
            /// The table is named after T, with one column per property TypeDescriptor reports;
            /// Nullable properties get their underlying type, so an int? property becomes an int
            /// column that accepts DBNull.
            /// </summary>
            internal static System.Data.DataTable CreateTable<T>()
            {
                Logger.LogDebug("Utils.Conversion.CreateTable");

                Type entityType = typeof(T);
                System.Data.DataTable table = new System.Data.DataTable(entityType.Name);
                System.ComponentModel.PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(entityType);
                
                foreach (System.ComponentModel.PropertyDescriptor prop in properties)
                {
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }

                return table;
            }

            /// <summary>
            /// Turns the SecureString into a plain string, encodes it as UTF-16, protects it with
            /// the Windows data protection API for the current user and returns Base64 text. Only
            /// the same Windows user account can decrypt it; the plain text exists briefly as a
            /// managed string.
            /// </summary>
            internal static string EncryptString(System.Security.SecureString input)
            {
                Logger.LogDebug("Utils.Conversion.EncryptString");

                byte[] encryptedData = System.Security.Cryptography.ProtectedData.Protect(
                                                System.Text.Encoding.Unicode.GetBytes(Utils.Conversion.ToInsecureString(input)),
                                                Utils.Conversion.entropy,
                                                DataProtectionScope.CurrentUser); 

                return Convert.ToBase64String(encryptedData);
            }

            /// <summary>
            /// Null or empty input gives an empty read-only SecureString. Otherwise the Base64 text
            /// is decoded and unprotected with the same entropy and user scope; bad Base64, another
            /// user's data or altered bytes are logged and give a new empty SecureString that is
            /// not read-only.
            /// </summary>
            internal static System.Security.SecureString DecryptString(string encryptedData)
            {
                Logger.LogDebug("Utils.Conversion.DecryptString");

                try
                {
                    if (!String.IsNullOrEmpty(encryptedData))
                    {
                        byte[] decryptedData = System.Security.Cryptography.ProtectedData.Unprotect(
                                                        System.Convert.FromBase64String(encryptedData),
                                                        Utils.Conversion.entropy,
                                                        DataProtectionScope.CurrentUser);
                        return Utils.Conversion.ToSecureString(System.Text.Encoding.Unicode.GetString(decryptedData));
                    }
                    else
                    {
                        return Utils.Conversion.ToSecureString("");
                    }
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return new System.Security.SecureString();
                }
            }

            /// <summary>
            /// Appends each character, then makes the result read-only so it cannot be changed
            /// later; a null input throws when its length is read.
            /// </summary>
            internal static System.Security.SecureString ToSecureString(string input)
            {
                Logger.LogDebug("Utils.Conversion.ToSecureString");

                System.Security.SecureString secureString = new System.Security.SecureString();

                for (int index = 0; index < input.Length; ++index)
                {
                    char c = input[index];
                    secureString.AppendChar(c);
                }

                secureString.MakeReadOnly();

                return secureString;
            }

            /// <summary>
            /// Copies the secure text into an unmanaged BSTR, reads it into a managed string, and
            /// zeroes and frees the BSTR in finally even if the read throws.
            /// </summary>
            internal static string ToInsecureString(System.Security.SecureString input)
            {
                Logger.LogDebug("Utils.Conversion.ToInsecureString");

                string str = string.Empty;
                IntPtr bstr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(input);

                try
                {
                    str = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(bstr);
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(bstr);
                }

                return str;
            }

            /// <summary>
            /// Reads the project's display unit for the given spec and converts the internal value
            /// into it; a length of 10 feet in a project that shows metres returns 3.048. The spec
            /// must be one that has format options in the project units.
            /// </summary>
            internal static double AutoConvertValueUnitFromInternalToProjectSetting(double value, ForgeTypeId type, Document doc)
            {
                Logger.LogDebug("Utils.Conversion.AutoConvertValueUnitFromInternalToProjectSetting");

                ForgeTypeId fti = doc.GetUnits().GetFormatOptions(type).GetUnitTypeId();
                return UnitUtils.ConvertFromInternalUnits(value, fti);
            }
        }

        /// <summary>
        /// Creates shared-parameter files, definitions and document bindings; the binding calls
        /// change the document, so a transaction must be open when they run.
        /// </summary>
        internal class ParameterCreation
        {
            /// <summary>
            /// The file path is the plain concatenation of directory and file name, with no
            /// separator added. An existing file is simply selected; otherwise the directory is
            /// created if needed and an empty file is created, and in both cases the application's
            /// shared-parameter file is pointed at it and true is returned.
            /// </summary>
            private static bool createSharedParameterFile(Document doc, string paramFileDir, string paramFileName)
            {
                Logger.LogDebug("Utils.ParameterCreation.createSharedParameterFile");

                string paramFilePath = paramFileDir + paramFileName;

                if (System.IO.File.Exists(paramFilePath))
                {
                    doc.Application.SharedParametersFilename = paramFilePath;

                    return true;
                }
                else
                {
                    if (!System.IO.Directory.Exists(paramFileDir))
                        System.IO.Directory.CreateDirectory(paramFileDir);

                    FileStream paramFileStream = System.IO.File.Create(paramFilePath);
                    
                    paramFileStream.Close();

                    doc.Application.SharedParametersFilename = paramFilePath;

                    return true;
                }
            }

            /// <summary>
            /// Compares names case-insensitively by lower-casing both sides, so "roomname" finds a
            /// definition called "RoomName".
            /// </summary>
            public static bool containsDefinition(DefinitionGroup grp, string paramName)
            {
                Logger.LogDebug("Utils.ParameterCreation.containsDefinition");

                paramName = paramName.ToLower();
                    foreach (Definition definition in grp.Definitions)
                        if (string.Equals(definition.Name.ToLower(), paramName))
                            return true;

                return false;
            }

            /// <summary>
            /// Creates a fresh shared-parameter file under a random temp name on each call and
            /// makes it the application's current file, so definitions from earlier calls are not
            /// in it. It builds an instance binding for one category, finds or creates the
            /// definition group, returns true early if the name already exists there, else creates
            /// the definition and inserts the binding into the document. Any exception is logged
            /// and gives false.
            /// </summary>
            public static bool addSharedParameter(Document doc, BuiltInCategory paramCategory, string paramName, ForgeTypeId paramType, string definitionGroup = "APIGroup", bool isParamVisible = true)
            {
                Logger.LogDebug("Utils.ParameterCreation.addSharedParameter");

                try
                {
                    string paramFileDir = System.IO.Path.Combine(Environment.GetEnvironmentVariable("TEMP"), System.IO.Path.GetRandomFileName());

                    if (!createSharedParameterFile(doc, paramFileDir, "PARAM_FILE_NAME.txt")) return (false);

                    DefinitionFile f = doc.Application.OpenSharedParameterFile();
                    CategorySet cats = doc.Application.Create.NewCategorySet();

                    cats.Insert(doc.Settings.Categories.get_Item(paramCategory));
                    
                    InstanceBinding instanceBinding = doc.Application.Create.NewInstanceBinding(cats);
                    DefinitionGroup defGroup = f.Groups.get_Item(definitionGroup);

                    if (defGroup == null)
                        defGroup = f.Groups.Create(definitionGroup);

                    if (containsDefinition(defGroup, paramName)) return (true);

                    BindingMap bindingMap = doc.ParameterBindings;
                    Definition definition = defGroup.Definitions.Create(new ExternalDefinitionCreationOptions(paramName, paramType));

                    bindingMap.Insert(definition, instanceBinding);
                    
                    return true;
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    return false;
                }
            }

            /// <summary>
            /// Binds a "RoomName" text instance parameter to the model-group category in group
            /// "APIGroup". An exception that escapes is logged and shown in a task dialog with a
            /// message from the logger's message provider, and false is returned.
            /// </summary>
            public static bool setupSharedParameters(Document doc)
            {
                Logger.LogDebug("Utils.ParameterCreation.setupSharedParameters");

                try
                {
                    addSharedParameter(doc, BuiltInCategory.OST_IOSModelGroups, "RoomName", SpecTypeId.String.Text, "APIGroup", true);
                    
                    return true;
                }
                catch (Exception exn)
                {
                    Logger.LogError("setupSharedParameters", exn);

                    string result = Logger.messageLogProvider.GetErrorMessageWhenUnhandledExceptionWithErrorLevel("setting up shared parameters");

                    TaskDialog.Show("", result);
                    
                    return false;
                }
            }

            /// <summary>
            /// Works in a family document: adds a family parameter with the given group and
            /// category, sets its value for family type ft when a value is given, and labels the
            /// dimension with it when one is given.
            /// </summary>
            public static void RawAddFamilyParamterAndSetValue(Dimension dim, FamilyManager famMan, FamilyType ft, string name, ForgeTypeId groupTypeId, Category type, bool isInstance, object value)
            {
                Logger.LogDebug("Utils.ParameterCreation.RawAddFamilyParamterAndSetValue");

                FamilyParameter param = famMan.AddParameter(name, groupTypeId, type, isInstance);

                if (value != null)
                    RawSetFamilyParameterValue(famMan, ft, param, value);

                if (dim != null)
                    dim.FamilyLabel = param;
            }

            /// <summary>
            /// Switches FamilyManager.CurrentType to ft so Set applies to that type, and restores
            /// the previous type in finally. Values are converted by storage type: strings are
            /// parsed with the current culture, so "2.5" on a double parameter stores 2.5 in
            /// internal units; ElementId accepts an ElementId, numeric text or a number; None does
            /// nothing. A null value or any conversion or Set failure is logged and rethrown as
            /// InvalidOperationException "Invalid Value Input!".
            /// </summary>
            public static void RawSetFamilyParameterValue(FamilyManager fm, FamilyType ft, FamilyParameter fp, object value)
            {
                Logger.LogDebug("Utils.ParameterCreation.RawSetFamilyParameterValue");

                FamilyType current = fm.CurrentType;

                fm.CurrentType = ft;

                try
                {
                    switch (fp.StorageType)
                    {
                        case StorageType.Double:
                            if (value.GetType().Equals(typeof(string)))
                                fm.Set(fp, double.Parse(value as string));
                            else
                                fm.Set(fp, Convert.ToDouble(value));

                            break;

                        case StorageType.Integer:
                            if (value.GetType().Equals(typeof(string)))
                                fm.Set(fp, int.Parse(value as string));
                            else
                                fm.Set(fp, Convert.ToInt32(value));

                            break;

                        case StorageType.ElementId:
                            if (value.GetType().Equals(typeof(ElementId)))
                                fm.Set(fp, value as ElementId);
                            else if (value.GetType().Equals(typeof(string)))
                                fm.Set(fp, new ElementId(long.Parse(value as string)));
                            else
                                fm.Set(fp, new ElementId(Convert.ToInt64(value)));

                            break;

                        case StorageType.String:
                            fm.Set(fp, value.ToString());

                            break;

                        case StorageType.None:
                            break;

                    }
                }
                catch (Exception exn)
                {
                    Logger.LogWarning(exn);

                    throw new InvalidOperationException("Invalid Value Input!");
                }
                finally
                {
                    fm.CurrentType = current;
                }
            }
            
            /// <summary>
            /// Casts every item of the non-generic set to T and returns them as a list; an item of
            /// another type throws InvalidCastException while the list is built.
            /// </summary>
            public static List<T> RawConvertSetToList<T>(System.Collections.IEnumerable set)
            {
                Logger.LogDebug("Utils.ParameterCreation.RawConvertSetToList");

                List<T> list = System.Linq.Enumerable.Select<T, T>(System.Linq.Enumerable.Cast<T>(set), item => item).ToList<T>();

                return list;
            }
            
            /// <summary>
            /// Uses the application's current shared-parameter file and throws
            /// FileNotFoundException when none is open. The group is found by exact name or
            /// created, and an existing definition of the same name is returned as is, whatever its
            /// type; otherwise a new definition is created and written to the file.
            /// </summary>
            public static Definition RawCreateSharedParameter(Autodesk.Revit.ApplicationServices.Application app, string name, string group, ForgeTypeId type, bool visible)
            {
                Logger.LogDebug("Utils.ParameterCreation.RawCreateSharedParameter");

                DefinitionFile defs = app.OpenSharedParameterFile();
                if (defs == null) throw new FileNotFoundException("No SharedParameter File!");
                
                DefinitionGroup grp = RawConvertSetToList<DefinitionGroup>(defs.Groups).FirstOrDefault(g => g.Name == group);
                if (grp == null) grp = defs.Groups.Create(group);

                Definition definition = RawConvertSetToList<Definition>(grp.Definitions).FirstOrDefault(d => d.Name == name);
                if (definition != null) return (definition);

                definition = grp.Definitions.Create(new ExternalDefinitionCreationOptions(name, type));

                return (definition);
            }
            
            /// <summary>
            /// Searches every group of the current shared-parameter file for a definition with
            /// exactly this name, throwing FileNotFoundException with no file and
            /// InvalidOperationException with no match. The first match is bound to the categories,
            /// as an instance binding when inst is true and as a type binding otherwise, in the
            /// active UI document and under the given parameter group.
            /// </summary>
            public static void RawCreateProjectParameterFromExistingSharedParameter(Autodesk.Revit.ApplicationServices.Application app, string name, CategorySet cats, ForgeTypeId groupTypeId, bool inst)
            {
                Logger.LogDebug("Utils.ParameterCreation.RawCreateProjectParameterFromExistingSharedParameter");

                DefinitionFile defs = app.OpenSharedParameterFile();
                if (defs == null) throw new FileNotFoundException("No SharedParameter File!");
                
                var exs = from g in defs.Groups.Cast<DefinitionGroup>()
                          from d in g.Definitions.Cast<ExternalDefinition>()
                          where d.Name == name select d;

                if (exs == null || exs.Count() < 1) throw new InvalidOperationException("Invalid Name Input!");

                ExternalDefinition ex = exs.First();
                Binding bind = app.Create.NewTypeBinding(cats);
                if (inst) bind = app.Create.NewInstanceBinding(cats);

                Document doc = new UIApplication(app).ActiveUIDocument.Document;
                BindingMap map = doc.ParameterBindings;

                map.Insert(ex, bind, groupTypeId);
            }

            /// <summary>
            /// Creates a new group and definition in the current shared-parameter file, then binds
            /// it to the categories of the active UI document, instance or type as inst selects,
            /// without a parameter group.
            /// </summary>
            public static void RawCreateProjectParameterFromNewSharedParameter(Autodesk.Revit.ApplicationServices.Application app, string defGroup, string name, ForgeTypeId type, bool visible, CategorySet cats, bool inst)
            {
                Logger.LogDebug("Utils.ParameterCreation.RawCreateProjectParameterFromNewSharedParameter");

                DefinitionFile defs = app.OpenSharedParameterFile();
                if (defs == null) throw new FileNotFoundException("No SharedParameter File!");
                
                ExternalDefinition ex = app.OpenSharedParameterFile().Groups.Create(defGroup).Definitions.Create(new ExternalDefinitionCreationOptions(name, type)) as ExternalDefinition;
                Binding bind = app.Create.NewTypeBinding(cats);
                if (inst) bind = app.Create.NewInstanceBinding(cats);

                Document doc = new UIApplication(app).ActiveUIDocument.Document;
                BindingMap map = doc.ParameterBindings;

                map.Insert(ex, bind);

            }

            /// <summary>
            /// Points the application at a new empty file with a random name in the process's
            /// current directory, creates the definition there in "TemporaryDefintionGroup",
            /// restores the original file name and deletes the temporary file. The definition
            /// object from that file is then bound to the active UI document, instance or type as
            /// inst selects.
            /// </summary>
            public static void RawCreateProjectParameter(Autodesk.Revit.ApplicationServices.Application app, string name, ForgeTypeId type, bool visible, CategorySet cats, bool inst)
            {
                Logger.LogDebug("Utils.ParameterCreation.RawCreateProjectParameter");

                string origFileName = app.SharedParametersFilename;
                string tempFileName = Path.GetRandomFileName() + ".txt";

                File.Create(tempFileName).Dispose();
                app.SharedParametersFilename = tempFileName;
                
                ExternalDefinition ex = app.OpenSharedParameterFile().Groups.Create("TemporaryDefintionGroup").Definitions.Create(new ExternalDefinitionCreationOptions(name, type)) as ExternalDefinition;
                app.SharedParametersFilename = origFileName;

                File.Delete(tempFileName);

                Binding bind = app.Create.NewTypeBinding(cats);
                if (inst) bind = app.Create.NewInstanceBinding(cats);

                Document doc = new UIApplication(app).ActiveUIDocument.Document;
                BindingMap map = doc.ParameterBindings;

                map.Insert(ex, bind);
            }
        }

        /// <summary>
        /// Message dialogs, string formatting and element collectors; every dialog uses Caption as
        /// its title.
        /// </summary>
        internal static class LabUtils
        {
            internal const string Caption = "Revit API Labs";
            /// <summary>
            /// Cached lowest and highest BuiltInCategory values; zero in the minimum means they
            /// have not been computed yet.
            /// </summary>
            private static int _min_bic;
            private static int _max_bic;

            /// <summary>
            /// Returns "" only for exactly 1, so 0 and 2 both get "s".
            /// </summary>
            internal static string PluralSuffix(int n)
            {
                return 1 == n ? "" : "s";
            }

            /// <summary>
            /// Positive counts end with a colon, zero or negative with a period.
            /// </summary>
            internal static string DotOrColon(int n)
            {
                return 0 < n ? ":" : ".";
            }

            /// <summary>
            /// Up to two decimals with trailing zeros dropped, in the current culture: 3.14159
            /// gives "3.14" and 2.0 gives "2".
            /// </summary>
            internal static string RealString(double a)
            {
                return a.ToString("0.##");
            }

            /// <summary>
            /// Formats a point as (x,y,z) with RealString for each coordinate, for example
            /// (1,2.5,0).
            /// </summary>
            internal static string PointString(XYZ p)
            {
                return string.Format("({0},{1},{2})",
                                     RealString(p.X),
                                     RealString(p.Y),
                                     RealString(p.Z));
            }

            /// <summary>
            /// Starts with the category name, or the .NET type name when the element has no
            /// category, then appends the family name for family instances and the element name,
            /// each in single quotes. A door instance of family F named T gives "Doors 'F' 'T'".
            /// </summary>
            internal static string ElementDescription(Element e)
            {
                Logger.LogDebug("Utils.LabUtils.ElementDescription");

                string desc = null == e.Category
                                ? e.GetType().Name
                                : e.Category.Name;

                FamilyInstance fi = e as FamilyInstance;

                if (null != fi)
                {
                    desc += " '" + fi.Symbol.Family.Name + "'";
                }
                if (null != e.Name)
                {
                    desc += " '" + e.Name + "'";
                }
                return desc;
            }

            /// <summary>
            /// Appends the element id value after a space when includeId is true.
            /// </summary>
            internal static string ElementDescription(
                Element e,
                bool includeId)
            {
                Logger.LogDebug("Utils.LabUtils.ElementDescription");

                string s = ElementDescription(e);

                if (includeId)
                {
                    s += " "
                      + Extensions.Value(e.Id);
                }

                return s;
            }

            /// <summary>
            /// Shows the message in a task dialog with a single OK button.
            /// </summary>
            internal static void InfoMsg(string msg)
            {
                Logger.LogDebug("Utils.LabUtils.InfoMsg");

                TaskDialog.Show(Caption, msg, TaskDialogCommonButtons.Ok);
            }

            /// <summary>
            /// Shows msg as the main instruction and content as the body text.
            /// </summary>
            internal static void InfoMsg(string msg, string content)
            {
                Logger.LogDebug("Utils.LabUtils.InfoMsg");

                TaskDialog d = new TaskDialog(Caption);
                d.MainInstruction = msg;
                d.MainContent = content;
                d.Show();
            }

            /// <summary>
            /// msg is a format string: {0} gets the item count, {1} the plural suffix and {2} a
            /// colon or period, and the items become the body joined by line feeds. "{0} wall{1}
            /// found{2}" gives "3 walls found:" for three items and "0 walls found." for none.
            /// </summary>
            internal static void InfoMsg(
              string msg,
              List<string> content)
            {
                Logger.LogDebug("Utils.LabUtils.InfoMsg");

                int n = content.Count;

                InfoMsg(string.Format(
                    msg,
                    n,
                    PluralSuffix(n),
                    DotOrColon(n)),
                  string.Join("\n", content.ToArray()));
            }

            /// <summary>
            /// Warning-icon dialog with the message as main instruction and Revit's default close
            /// button.
            /// </summary>
            internal static void ErrorMsg(string msg)
            {
                Logger.LogDebug("Utils.LabUtils.ErrorMsg");

                TaskDialog d = new Autodesk.Revit.UI.TaskDialog(Caption);

                d.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                d.MainInstruction = msg;
                d.Show();
            }

            /// <summary>
            /// Yes/No dialog defaulting to Yes; returns true only when Yes is clicked, so No or
            /// closing the dialog gives false.
            /// </summary>
            internal static bool QuestionMsg(string msg)
            {
                Logger.LogDebug("Utils.LabUtils.QuestionMsg");

                TaskDialog d = new TaskDialog(Caption);

                d.MainIcon = TaskDialogIcon.TaskDialogIconNone;
                d.MainInstruction = msg;
                d.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
                d.DefaultButton = TaskDialogResult.Yes;
                
                return TaskDialogResult.Yes == d.Show();
            }

            /// <summary>
            /// Yes/No/Cancel dialog defaulting to Yes, returning the raw result so the caller can
            /// tell No from Cancel.
            /// </summary>
            internal static TaskDialogResult QuestionCancelMsg(string msg)
            {
                Logger.LogDebug("Utils.LabUtils.QuestionCancelMsg");

                TaskDialog d = new TaskDialog(Caption);

                d.MainIcon = TaskDialogIcon.TaskDialogIconNone;
                d.MainInstruction = msg;
                d.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No | TaskDialogCommonButtons.Cancel;
                d.DefaultButton = TaskDialogResult.Yes;

                return d.Show();
            }

            /// <summary>
            /// Halfway point between p and q; (0,0,0) and (2,4,6) give (1,2,3).
            /// </summary>
            internal static XYZ Midpoint(XYZ p, XYZ q)
            {
                return p + .5 * (q - p);
            }

            /// <summary>
            /// If exactly one element is already selected and its type is the requested type or a
            /// subclass, it is returned without prompting. Otherwise the user picks with a
            /// TypeSelectionFilter, which admits only the exact type; a cancelled or failed pick is
            /// logged and null is returned.
            /// </summary>
            internal static Element
              GetSingleSelectedElementOrPrompt(
              UIDocument uidoc,
              Type type)
            {
                Logger.LogDebug("Utils.LabUtils.GetSingleSelectedElementOrPrompt");

                Element e = null;

                ElementSet eSet = Revit2016_CompatibilityPatches.SelectionToElementSet(uidoc);

                if (1 == eSet.Size)
                {
                    ElementSetIterator i = eSet.ForwardIterator();
                    i.MoveNext();
                    // The type test runs on the selected element's runtime type, so subclasses of
                    // the requested type pass here.
                    Type t = i.Current.GetType();

                    if (t.Equals(type) || t.IsSubclassOf(type))
                    {
                        e = i.Current as Element;
                    }
                }

                if (null == e)
                {
                    try
                    {
                        Reference r = uidoc.Selection.PickObject(
                          ObjectType.Element,
                          new TypeSelectionFilter(type),
                          string.Format("Please pick a {0} element", type.Name));

                        e = uidoc.Document.GetElement(r);
                    }
                    catch (Exception exn)
                    {
                        Logger.LogWarning(exn);
                    }
                }
                return e;
            }

            /// <summary>
            /// Pick filter that admits elements whose runtime type equals the stored type exactly;
            /// subclasses are refused.
            /// </summary>
            internal class TypeSelectionFilter : ISelectionFilter
            {
                Type _type;

                internal TypeSelectionFilter(Type type)
                {
                    _type = type;
                }

                /// <summary>
                /// Every reference is allowed; filtering happens only at the element level.
                /// </summary>
                [System.Runtime.InteropServices.ComVisible(false)]
                public bool AllowElement(Element e)
                {
                    return e.GetType().Equals(_type);
                }

                [System.Runtime.InteropServices.ComVisible(false)]
                public bool AllowReference(
                  Reference r,
                  XYZ p)
                {
                    return true;
                }
            }

            /// <summary>
            /// Applies both a category and a class filter to one collector; whether types or
            /// instances come back depends on the class passed.
            /// </summary>
            internal static FilteredElementCollector
              GetElementsOfType(
              Document doc,
              Type type,
              BuiltInCategory bic)
            {
                Logger.LogDebug("Utils.LabUtils.GetElementsOfType");

                FilteredElementCollector collector
                  = new FilteredElementCollector(doc);

                collector.OfCategory(bic);
                collector.OfClass(type);

                return collector;
            }

            /// <summary>
            /// Family instances of one category.
            /// </summary>
            internal static FilteredElementCollector
              GetFamilyInstances(
              Document doc,
              BuiltInCategory bic)
            {
                return GetElementsOfType(
                  doc, typeof(FamilyInstance), bic);
            }

            /// <summary>
            /// Family symbols (types) of one category.
            /// </summary>
            internal static FilteredElementCollector
              GetFamilySymbols(
              Document doc,
              BuiltInCategory bic)
            {
                Logger.LogDebug("Utils.LabUtils.GetFamilySymbols");

                return GetElementsOfType(
                  doc, typeof(FamilySymbol), bic);
            }

            /// <summary>
            /// FirstElement gives null when the category has no symbols, and the cast keeps it
            /// null.
            /// </summary>
            internal static FamilySymbol
              GetFirstFamilySymbol(
              Document doc,
              BuiltInCategory bic)
            {
                Logger.LogDebug("Utils.LabUtils.GetFirstFamilySymbol");

                return GetFamilySymbols(doc, bic).FirstElement() as FamilySymbol;
            }

            /// <summary>
            /// Wraps Family.FamilyCategory so it can be used inside the query below.
            /// </summary>
            private static Category FamilyCategory(Family f)
            {
                Logger.LogDebug("Utils.LabUtils.FamilyCategory");

                return f.FamilyCategory;
            }

            /// <summary>
            /// Keeps families whose category id equals the built-in category's number; families
            /// without a category are dropped. The query runs lazily, when the result is
            /// enumerated.
            /// </summary>
            internal static IEnumerable<Family>
              GetFamilies(
              Document doc,
              BuiltInCategory bic)
            {
                Logger.LogDebug("Utils.LabUtils.GetFamilies");

                FilteredElementCollector collector
                  = new FilteredElementCollector(doc);

                collector.OfClass(typeof(Family));

                IEnumerable<Element> families
                  = from Element f in collector
                    let cat = FamilyCategory(f as Family)
                    where null != cat && (int)bic == cat.Id.Value()
                    select f;

                return families.Cast<Family>();
            }

            /// <summary>
            /// Exact, case-sensitive name match.
            /// </summary>
            internal static IEnumerable<Family> GetFamilies(Document doc, string family_name)
            {
                Logger.LogDebug("Utils.LabUtils.GetFamilies");

                FilteredElementCollector collector = new FilteredElementCollector(doc);

                collector.OfClass(typeof(Family));

                IEnumerable<Element> families = from Element f in collector where (f.Name.Equals(family_name)) select f;

                return families.Cast<Family>();
            }

            /// <summary>
            /// With search_for_substring the name only has to contain the text, case-sensitively;
            /// otherwise it must equal it.
            /// </summary>
            internal static IEnumerable<Family>
              GetFamilies(
              Document doc,
              string family_name,
              bool search_for_substring)
            {
                FilteredElementCollector collector
                  = new FilteredElementCollector(doc);

                collector.OfClass(typeof(Family));

                IEnumerable<Element> families
                  = from Element f in collector
                    where search_for_substring
                    ? f.Name.Contains(family_name)
                    : f.Name.Equals(family_name)
                    select f;

                return families.Cast<Family>();
            }

            /// <summary>
            /// Finds the family named "Single-Flush" and lists the names of its symbols in a
            /// message box, one per line; First throws InvalidOperationException when no family has
            /// that name.
            /// </summary>
            internal static void MyTest(Document doc)
            {
                Logger.LogDebug("Utils.LabUtils.MyTest");

                string familyName = "Single-Flush";

                FilteredElementCollector familyCollector
                  = new FilteredElementCollector(doc);

                familyCollector.OfClass(typeof(Autodesk.Revit.DB.Family));

                Autodesk.Revit.DB.Family f
                  = familyCollector.First<Element>(
                    (Element e) =>
                    {
                        return e.Name.Equals(familyName);
                    })
                    as Autodesk.Revit.DB.Family;

                FilteredElementCollector symbolCollector
                  = new FilteredElementCollector(doc);

                Autodesk.Revit.DB.FamilySymbolFilter familySymbolFilter = new FamilySymbolFilter(f.Id);

                symbolCollector = new FilteredElementCollector(doc);
                symbolCollector.WherePasses(familySymbolFilter);

                string s = string.Join("\n",
                  symbolCollector.Select<Element, string>((Element e) =>
                  {
                      return e.Name;
                  })
                  .ToArray<string>());

                MessageBox.Show(s,
                  "FamilySymbols of " + familyName);
            }

            /// <summary>
            /// Takes the first two levels the collector returns, not the lowest and highest of all
            /// levels, then swaps them so levelBottom has the lower elevation. Levels returned as
            /// L2 at 3.0 then L1 at 0.0 give bottom L1 and top L2. Values already in the ref
            /// arguments are respected, and the result is true only when both end up set.
            /// </summary>
            internal static bool
              GetBottomAndTopLevels(
              Document doc,
              ref Level levelBottom,
              ref Level levelTop)
            {
                Logger.LogDebug("Utils.LabUtils.GetBottomAndTopLevels");

                FilteredElementCollector collector
                  = GetElementsOfType(doc, typeof(Level),
                    BuiltInCategory.OST_Levels);

                foreach (Level level in collector)
                {
                    if (null == levelBottom)
                    {
                        levelBottom = level;
                    }
                    else if (null == levelTop)
                    {
                        levelTop = level;
                    }
                    else
                    {
                        break;
                    }
                }

                if (null != levelBottom && null != levelTop && levelTop.Elevation < levelBottom.Elevation)
                {
                    Level temp = levelTop;
                    levelTop = levelBottom;
                    levelBottom = temp;
                }

                return null != levelBottom && null != levelTop;
            }

            /// <summary>
            /// A string is treated as a category name and every element in that category is
            /// returned, types included. Any other argument must be a boxed BuiltInCategory; then
            /// only placed elements whose category reports material quantities are returned.
            /// </summary>
            internal static List<Element> GetTargetInstances(Document doc, object targetCategory)
            {
                Logger.LogDebug("Utils.LabUtils.GetTargetInstances");

                List<Element> elementWrapper;
                bool isCategory = targetCategory.GetType().Equals(typeof(string));

                if (isCategory)
                {
                    Category c = doc.Settings.Categories[targetCategory as string];

                    FilteredElementCollector collector = new FilteredElementCollector(doc);

                    collector.OfCategoryId(c.Id);

                    elementWrapper = new List<Element>(collector);
                }
                else
                {
                    FilteredElementCollector collector = new FilteredElementCollector(doc).WhereElementIsNotElementType();

                    collector.OfCategory((BuiltInCategory)targetCategory);

                    var elements = from e in collector
                                   where e.Category != null
                                   && e.Category.HasMaterialQuantities
                                   select e;

                    elementWrapper = elements.ToList<Element>();
                }

                return elementWrapper;
            }

            /// <summary>
            /// Returns the first element in the project-information category, or null when there is
            /// none.
            /// </summary>
            internal static Element GetProjectInfoElem(Document doc)
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);

                collector.OfCategory(BuiltInCategory.OST_ProjectInformation);

                return collector.FirstElement();
            }

            /// <summary>
            /// Formats the value by storage type: doubles through RealString, integers as text,
            /// strings as stored (possibly null), element ids as their numeric value; None gives
            /// "?NONE?" and any other storage type "?ELSE?".
            /// </summary>
            internal static string GetParameterValue(Parameter param)
            {
                Logger.LogDebug("Utils.LabUtils.GetParameterValue");

                string s;
                switch (param.StorageType)
                {
                    case StorageType.Double:
                        s = RealString(param.AsDouble());
                        break;

                    case StorageType.Integer:
                        s = param.AsInteger().ToString();
                        break;

                    case StorageType.String:
                        s = param.AsString();
                        break;

                    case StorageType.ElementId:
                        s = param.AsElementId().Value().ToString();
                        break;

                    case StorageType.None:
                        s = "?NONE?";
                        break;

                    default:
                        s = "?ELSE?";
                        break;
                }
                return s;
            }

            /// <summary>
            /// Scans every BuiltInCategory value as an int and caches the smallest and largest.
            /// </summary>
            private static void SetMinAndMaxBuiltInCategory()
            {
                Logger.LogDebug("Utils.LabUtils.SetMinAndMaxBuiltInCategory");

                Array a = Enum.GetValues(typeof(BuiltInCategory));

                _max_bic = a.Cast<int>().Max();
                _min_bic = a.Cast<int>().Min();
            }

            /// <summary>
            /// Computes the bounds on first use, then returns a space and the enum name when i lies
            /// strictly between them, else an empty string. The id of OST_Walls gives " OST_Walls".
            /// </summary>
            private static string BuiltInCategoryString(long i)
            {
                Logger.LogDebug("Utils.LabUtils.BuiltInCategoryString");

                if (0 == _min_bic)
                {
                    SetMinAndMaxBuiltInCategory();
                }
                return (_min_bic < i && i < _max_bic)
                  ? " " + ((BuiltInCategory)i).ToString()
                  : string.Empty;
            }

            /// <summary>
            /// For element-id parameters with a document, negative ids print the number plus a
            /// built-in category name when one applies, and other ids print the referenced
            /// element's description with its id. Everything else falls back to GetParameterValue.
            /// </summary>
            internal static string GetParameterValue2(Parameter param, Document doc)
            {
                Logger.LogDebug("Utils.LabUtils.GetParameterValue2");

                string s;

                if (StorageType.ElementId == param.StorageType && null != doc)
                {
                    ElementId id = param.AsElementId();
                    long i = id.Value();

                    if (0 > i)
                    {
                        s = i.ToString() + BuiltInCategoryString(i);
                    }
                    else
                    {
                        Element e = doc.GetElement(id);
                        s = ElementDescription(e, true);
                    }
                }
                else
                {
                    s = GetParameterValue(param);
                }
                return s;
            }

            /// <summary>
            /// Returns the named group, creating it when missing; a failed creation is logged and
            /// gives null.
            /// </summary>
            internal static DefinitionGroup
              GetOrCreateSharedParamsGroup(
              DefinitionFile sharedParametersFile,
              string groupName)
            {
                Logger.LogDebug("Utils.LabUtils.GetOrCreateSharedParamsGroup");

                DefinitionGroup defGroup = sharedParametersFile.Groups.get_Item(groupName);

                if (null == defGroup)
                {
                    try
                    {
                        defGroup = sharedParametersFile.Groups.Create(groupName);
                    }
                    catch (Exception exn)
                    {
                        Logger.LogWarning(exn);

                        defGroup = null;
                    }
                }
                return defGroup;
            }

            /// <summary>
            /// Returns an existing definition with this name whatever its type; otherwise creates
            /// one of defType, and a failed creation is logged and gives null.
            /// </summary>
            internal static Definition
              GetOrCreateSharedParamsDefinition(
              DefinitionGroup defGroup,
              ForgeTypeId defType,
              string defName,
              bool visible)
            {
                Logger.LogDebug("Utils.LabUtils.GetOrCreateSharedParamsDefinition");

                Definition definition = defGroup.Definitions.get_Item(defName);

                if (null == definition)
                {
                    try
                    {
                        ExternalDefinitionCreationOptions opt
                          = new ExternalDefinitionCreationOptions(defName, defType);

                        definition = defGroup.Definitions.Create(opt);
                    }
                    catch (Exception exn)
                    {
                        Logger.LogWarning(exn);

                        definition = null;
                    }
                }
                return definition;
            }
        }

        /// <summary>
        /// Instance-level project helpers.
        /// </summary>
        internal class ProjectTools
        {
            /// <summary>
            /// Returns the parent of a nested family instance, which Revit reports as null for
            /// top-level instances; any element that is not a FamilyInstance also gives null.
            /// </summary>
            internal Element GetSuperComponent(Element elem)
            {
                Logger.LogDebug("Utils.ProjectTools.GetSuperComponent");

                Element elemRet = null;

                if (elem is FamilyInstance)
                {
                    FamilyInstance fi = (FamilyInstance)elem;
                    elemRet = fi.SuperComponent;
                }

                return elemRet;
            }
        }
    }
}
