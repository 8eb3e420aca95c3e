/*
 * Moves settings lists between JSON files and this window, and saves project-level export choices
 * into Revit extensible storage on the Project Information element. For import,
 * ProcessImportJsonFile reads the file, switches on a type key, deserializes into a collection and
 * merges it into the matching bound collection by a key; some types first ask the user to pick
 * categories or confirm overwrites. The list is then refreshed. For export, ExportJSONFile goes to
 * AnalyzeJsonType, which either dumps a whole collection through UtilizeStreamWriter or goes
 * through ExportSelection to let the user pick categories or range groups first. Output files are
 * written into the folder that holds DatabasePath. The constructor must set doc before reading
 * project storage and before RefreshAll.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Newtonsoft.Json;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Shapes;
using Window = System.Windows.Window;

namespace ZENRERO.Revit.Views
{
    using Unit = ZENRERO.Revit.Business.Unit;
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// Filters the imported aliases by categories the user checks, merges the result into
        /// ParameterAliases keyed on component and parameter, and asks before changing aliases
        /// whose text differs.
        /// </summary>
        private void ProcessParameterAlias(string filecontents)
        {
            Logger.LogDebug("Settings.ProcessParameterAlias", null);

            // Receives only the imported aliases whose Component equals the Id of a checked
            // category. Every later step works on this filtered set, not on tempAliases.
            var pas = new ObservableCollection<ParameterAlias>();

            // Deserialize data from JSON
            ObservableCollection<ParameterAlias> tempAliases = JsonHelpers.DeserializeObservableCollection<ParameterAlias>(filecontents);

            // Collect the aliases of the selected categories
            JsonHelpers.SelectCategoriesAndAdd<ParameterAlias, Component>
                        (tempAliases,
                        pas,
                        Categories,
                        cats => new SelectCategories(cats.ToList<Component>(), title: "Select Categories"),
                        cat => cat.IsChecked,
                        cat => tempAliases.Where(pa => pa.Component == cat.Id),
                        hasChildrenCheck: true);

            // Second: Check if those aliases already exist or have different information, then prompt accordingly
            var existingParameterAliases = new ObservableCollection<ParameterAlias>();
            // The first key lambda, (Component, Parameter), identifies an alias, and the second,
            // (Component, Parameter, Alias), is the full match. New items are created and their Id
            // is read back from ParameterAliasManager by component and parameter.
            JsonHelpers.AddDistinctOrCollectOverwrite(
                        pas,
                        ParameterAliases,
                        existingParameterAliases,
                        c => (c.Component, c.Parameter),
                        c => (c.Component, c.Parameter, c.Alias),
                        c => c.Create(), // original, non-prompt, save unique code
                        c => ParameterAliasManager.GetAliasIDByCompAndType(c.Component, c.Parameter),
                        (c, id) => c.Id = id);

            // The empty check runs on the category-filtered set, after the merge call. If no
            // category was checked or none matched, the user is warned and the overwrite prompt
            // and refresh are skipped.
            if (!VerifyImport(pas)) return;

            // Prompt to overwrite existing parameter aliases with new ones
            JsonHelpers.PromptAndApplyOverwrites(
                        existingParameterAliases,
                        ParameterAliases,
                        p => (p.Component, p.Parameter),
                        (existing, incoming) =>
                        {
                            // Only the alias text is copied. Component and Parameter are the
                            // matching key, so they are already equal, and the existing Id is kept
                            // for Save.
                            existing.Alias = incoming.Alias;
                        },
                        existing => existing.Save(),
                        title: "Question",
                        message: "Parameter Aliases already exist.");

            // Reloads the list so the grid shows rows created or overwritten above.
            RefreshParameterAliases();
        }
        /// <summary>
        /// Merges imported room abbreviations into RoomAbbreviations by room name. Unknown names
        /// are created at once, and known names with a different abbreviation wait for an overwrite
        /// prompt.
        /// </summary>
        private void ProcessRoomAbbreviation(string filecontents)
        {
            Logger.LogDebug("Settings.ProcessRoomAbbreviation", null);

            // Deserialize data from JSON
            ObservableCollection<RoomAbbreviation> rooms = JsonHelpers.DeserializeObservableCollection<RoomAbbreviation>(filecontents);

            // Runs before the loop, so an empty or unusable file changes nothing and shows a
            // warning.
            if (!VerifyImport(rooms)) return;

            // Holds imported rows whose Name already exists but whose Abbreviation differs; only
            // these reach the overwrite prompt.
            var existingRoomAbbreviations = new ObservableCollection<RoomAbbreviation>();

            // Example: RoomAbbreviations holds {Kitchen, KIT}. Importing {Kitchen, KIT} is skipped
            // as identical, {Kitchen, KT} is queued for overwrite, and {Bath, BA} is created and
            // added.
            foreach (RoomAbbreviation room in rooms)
            {
                // Check if the abbreviated name already exists
                IEnumerable<RoomAbbreviation> existing = RoomAbbreviations.Cast<RoomAbbreviation>().Where(ra => room.Name == ra.Name);

                // If the room name doesn't exist
                if (existing.Count() == 0)
                {
                    // Create stores the row, and the Id is then read back from the manager by
                    // name, so the object added to the list carries its stored Id.
                    room.Create();
                    room.Id = RoomAbbreviationsManager.GetRoomAbbreviationIDByname(room.Name);
                    // Add the room abbreviation to the RoomAbbreviations collection
                    RoomAbbreviations.Add(room);

                    // Continue to the next room abbreviation
                    continue;
                }

                // Check if the abbreviated version of that room name doesn't already exist
                IEnumerable<RoomAbbreviation> existingAbbrev = RoomAbbreviations.Cast<RoomAbbreviation>().Where(ra => room.Name == ra.Name && room.Abbreviation == ra.Abbreviation);
                
                // Empty means the name exists but with another abbreviation. An exact match on
                // both fields falls through and is ignored.
                if (existingAbbrev.Count() == 0)
                {
                    // Save imported room abbreviation to a temp collection
                    existingRoomAbbreviations.Add(room);
                }
            }
            
            // Prompt to overwrite existing room abbreviations with new ones
            JsonHelpers.PromptAndApplyOverwrites(
                        existingRoomAbbreviations,
                        RoomAbbreviations,
                        p => p.Name,
                        (existing, incoming) =>
                        {
                            // Only the abbreviation is copied. Name is the matching key, and the
                            // existing row keeps its Id for Save.
                            existing.Abbreviation = incoming.Abbreviation;
                        },
                        existing => existing.Save(),
                        title: "Question",
                        message: "Room Abbreviations already exist.");

            RefreshRoomAbbreviations();
        }
        /// <summary>
        /// Reads the whole import file and sends its text to the merge for the given type key;
        /// these keys are the same strings AnalyzeJsonType uses for export. A key with no case is
        /// ignored. Read or parse errors are not caught here.
        /// </summary>
        private void ProcessImportJsonFile(string type, string importFile)
        {
            Logger.LogDebug("Settings.ProcessImportJsonFile", null);

            string filecontents = File.ReadAllText(importFile);

            switch (type)
            {
                case "Unit":
                    {
                        var units = JsonHelpers.DeserializeObservableCollection<Unit>(filecontents);
                        // Units count as duplicates when both Format and Name match. Create is
                        // handed the unit itself, and LoadUnits then reloads the list.
                        JsonHelpers.AddDistinctBy(units, UnitsList, u => (u.Format, u.Name), unit => unit.Create(unit));
                        LoadUnits();
                        break;
                    }
                case "Handing":
                    {
                        ProcessHanding(filecontents);
                        break;
                    }
                case "LevelAlias":
                    {
                        var levelAliases = JsonHelpers.DeserializeObservableCollection<LevelAlias>(filecontents);
                        // The key is (Name, Alias), so a level name paired with a new alias is
                        // added as another row rather than replacing the old one.
                        JsonHelpers.AddDistinctBy(levelAliases, LevelAliases, la => (la.Name, la.Alias), levelAlias => levelAlias.Create());
                        RefreshLevelAliases();
                        break;
                    }
                case "ConditionGroups":
                    {
                        var conditionGroups = JsonHelpers.DeserializeObservableCollection<ConditionGroup>(filecontents);
                        // Condition groups are matched on Name only.
                        JsonHelpers.AddDistinctBy(conditionGroups, ConditionGroups, cg => cg.Name, conditionGroup => conditionGroup.Create());
                        RefreshConditionGroups();
                        // The condition browser on App keeps its own group list, so it is
                        // refreshed as well as this window's list.
                        App.dpConditionBrowser.RefreshConditionGroups();
                        break;
                    }
                case "RangeGroups":
                    {
                        ProcessRangeGroups(filecontents);
                        break;
                    }
                case "QuantityFormulas":
                    {
                        var quantityFormulas = JsonHelpers.DeserializeObservableCollection<Formula>(filecontents);
                        // Formulas are matched on their Value text, so two formulas with the same
                        // expression count as one.
                        JsonHelpers.AddDistinctBy(quantityFormulas, Formulas, qf => qf.Value, quantityFormula => quantityFormula.Create());
                        RefreshFormulas();
                        break;
                    }
                case "PipelineAlias":
                    {
                        ProcessPipelineAlias(filecontents);
                        break;
                    }
                case "TypeAlias":
                    {
                        ProcessTypeAlias(filecontents);
                        break;
                    }
                case "ParameterAlias":
                    {
                        ProcessParameterAlias(filecontents);
                        break;
                    }
                case "RoomAbbreviation":
                    {
                        ProcessRoomAbbreviation(filecontents);
                        break;
                    }
            }

            return;
        }
        /// <summary>
        /// Exports one settings type to JSON. Nothing happens when DatabasePath is null or empty,
        /// because output files are written next to that path.
        /// </summary>
        private void ExportJSONFile(string type)
        {
            Logger.LogDebug("Settings.ExportJSONFile", null);

            if (!string.IsNullOrEmpty(DatabasePath))
            {
                FileInfo fileInfo = new FileInfo(DatabasePath);

                try
                {
                    // False means nothing was written: the key is unknown, the user cancelled, or
                    // the selection was empty. In those cases no success message is shown.
                    bool isJson = AnalyzeJsonType(type);

                    if (isJson)
                    {
                        MessageBox.Show("Data export complete.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception e)
                {
                    // Any exception while writing, such as an I/O error or an unwritable folder,
                    // is shown to the user and logged instead of reaching the caller.
                    MessageBox.Show("Unable to Export Data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.LogError("ExportJSONFile", e);
                }
            }

            return;
        }
        /// <summary>
        /// Chooses how each type is exported. Whole collections are written directly and return
        /// true. Category- and group-based types return ExportSelection's result, which is false on
        /// cancel or an empty selection. Unknown keys return false.
        /// </summary>
        private bool AnalyzeJsonType(string type)
        {
            Logger.LogDebug("Settings.AnalyzeJsonType", null);

            switch (type)
            {
                case "Unit":
                    {
                        // Save the units into a file.
                        UtilizeStreamWriter(UnitJson, UnitsList);
                        break;
                    }
                case "Handing":
                    {
                        // Save the swing aliases into a file
                        UtilizeStreamWriter(HandingJson, SwingAlias);
                        break;
                    }
                case "LevelAlias":
                    {
                        // Save the level aliases into a file.
                        UtilizeStreamWriter(LevelAliasJson, LevelAliases);
                        break;
                    }
                case "ConditionGroups":
                    {
                        // Save the condition groups into a file.
                        UtilizeStreamWriter(ConditionGroupsJson, ConditionGroups);
                        break;
                    }
                case "RangeGroups":
                    {
                        // Save the range groups into a file.
                        return ExportSelection(RangeGroupJson);
                    }
                case "QuantityFormulas":
                    {
                        // Save the quantity formulas into a file.
                        UtilizeStreamWriter(QuantityFormulaJson, Formulas);
                        break;
                    }
                case "PipelineAlias":
                    {
                        // Save the pipeline value aliases into a file.
                        return ExportSelection(PipelineValueJson);
                    }
                case "TypeAlias":
                    {
                        // Save the type aliases into a file.
                        return ExportSelection(TypeAliasJson);
                    }
                case "ParameterAlias":
                    {
                        // Save the parameter aliases into a file.
                        return ExportSelection(ParameterAliasJson);
                    }
                case "RoomAbbreviation":
                    {
                        // Save the room abbreviations into a file.
                        UtilizeStreamWriter(RoomAbbreviationJson, RoomAbbreviations);
                        break;
                    }
                default:
                    {
                        // Unknown type, so nothing to do.
                        return false;
                    }
            }

            return true;
        }
        /// <summary>
        /// Writes the given collection as JSON to a file in DatabasePath's directory.
        /// File.CreateText replaces any existing file of that name.
        /// </summary>
        private void UtilizeStreamWriter(string fileName, object List)
        {
            Logger.LogDebug("Settings.UtilizeStreamWriter", null);

            FileInfo fileInfo = new FileInfo(DatabasePath);
            // The file name is appended straight to the directory path, with no separator inserted
            // here.
            using (StreamWriter file = File.CreateText(fileInfo.Directory.FullName + fileName))
            {
                JsonSerializer serializer = new JsonSerializer();

                // Prevent type name storage on units export
                if (fileName == UnitJson)
                {
                    // Sets no type-name metadata on the unit export.
                    serializer.TypeNameHandling = TypeNameHandling.None;
                }

                // Collections are written as a JSON array of their items, which is the shape
                // DeserializeObservableCollection reads back on import.
                serializer.Serialize(file, List);
            }
        }
        /// <summary>
        /// Builds the export set for the selection-based types and writes it, returning true only
        /// when at least one item was written. Range groups come from HandleRangeGroups and the
        /// three alias kinds from ExportAliases.
        /// </summary>
        private bool ExportSelection(string fileName)
        {
            Logger.LogDebug("Settings.ExportSelection", null);

            if (fileName == RangeGroupJson)
            {
                ObservableCollection<RangeGroup> rgs = new ObservableCollection<RangeGroup>();

                HandleRangeGroups(fileName, rgs);

                // An empty set, whether from cancelling the dialog or from no checked groups,
                // shows a message instead of writing an empty file.
                if (rgs.Count > 0)
                {
                    UtilizeStreamWriter(fileName, rgs);
                    return true;
                }
                else
                {
                    MessageBox.Show("No Range Groups found for selected categories. Unable to export.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            else
            {
                // Case labels must be constants, so these file-name fields are const strings. Any
                // other name falls through and returns false.
                switch (fileName)
                {
                    case PipelineValueJson:
                        return ExportAliases<PipelineParameterAlias>(fileName, "No Pipeline Parameter Aliases found for selected categories. Unable to export.");

                    case TypeAliasJson:
                        return ExportAliases<TypeAlias>(fileName, "No Type Aliases found for selected categories. Unable to export.");

                    case ParameterAliasJson:
                        return ExportAliases<ParameterAlias>(fileName, "No Parameter Aliases found for selected categories. Unable to export.");
                }
            }
            return false;
        }
        /// <summary>
        /// Gathers the aliases of type T from the categories the user checks and writes them to
        /// fileName. When nothing is gathered, including when the dialog is cancelled, it shows
        /// emptyMessage and returns false.
        /// </summary>
        private bool ExportAliases<T>(string fileName, string emptyMessage)
        {
            ObservableCollection<T> combinedList = new ObservableCollection<T>();
            HandleCategories(fileName, combinedList);

            if (combinedList.Count > 0)
            {
                UtilizeStreamWriter(fileName, combinedList);
                return true;
            }
            else
            {
                MessageBox.Show(emptyMessage, "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
        }

        /// <summary>
        /// Handle the selection of categories for alias export.
        /// </summary>
        private void HandleCategories<T>(string fileName, ObservableCollection<T> oc)
        {
            Logger.LogDebug("Settings.HandleCategories", null);

            // The dialog gets a list made from Categories, and the checked flags are read back
            // from frm.Categories after it closes.
            SelectCategories frm = new SelectCategories(Categories.ToList(), title: "Select Categories");
            frm.ShowDialog();

            // DialogResult is a nullable bool, so this check treats both false and null as cancel
            // and leaves oc empty.
            if (frm.DialogResult == true)
            {
                foreach (Component cat in frm.Categories)
                {
                    if (cat.IsChecked)
                    {
                        System.Collections.IList list = QueryItems(fileName, cat);

                        // Each item is cast to T. ExportSelection pairs each file name with the
                        // matching T, since a mismatched pair would throw InvalidCastException
                        // here.
                        foreach (T item in list)
                        {
                            oc.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle the selection of Range Groups.
        /// </summary>
        private void HandleRangeGroups(string fileName, ObservableCollection<RangeGroup> oc)
        {
            Logger.LogDebug("Settings.HandleRangeGroups", null);

            // The picker is shown only when there are at least two groups. With one group it is
            // exported without asking; with none, oc stays empty and ExportSelection reports that.
            if (RangeGroups.Count > 1)
            {
                SelectRangeGroups frm = new SelectRangeGroups(RangeGroups.ToList());
                frm.ShowDialog();

                if (frm.DialogResult == true)
                {
                    // Save the checked items
                    foreach (RangeGroup rg in frm.RangeGroups)
                    {
                        // Only the groups left checked in the dialog are exported.
                        if (rg.IsChecked)
                            oc.Add(rg);
                    }
                }
            }
            else
            {
                foreach (RangeGroup rg in RangeGroups)
                {
                    oc.Add(rg);
                }
            }
        }

        /// <summary>
        /// Filter the loaded aliases by category.
        /// </summary>
        /// <returns>List object of PipelineAliases, TypeAlias, or ParameterAlias classes</returns>
        private System.Collections.IList QueryItems(string fileName, Component cat)
        {
            Logger.LogDebug("Settings.QueryItems", null);

            // Returns the loaded aliases whose Component equals the category Id, as a new list.
            // Any other file name gives null; HandleCategories is only reached with the three
            // alias names.
            switch (fileName)
            {
                case PipelineValueJson:
                    return PipelineAliases.Cast<PipelineParameterAlias>().Where(ppa => ppa.Component == cat.Id).ToList();
                case TypeAliasJson:
                    return TypeAliases.Cast<TypeAlias>().Where(ta => ta.Component == cat.Id).ToList();
                case ParameterAliasJson:
                    return ParameterAliases.Cast<ParameterAlias>().Where(pa => pa.Component == cat.Id).ToList();
                default:
                    return null;
            }
        }

        // Check to make sure the ObservableCollection contains at least one item.
        private bool VerifyImport(IEnumerable<object> source)
        {
            // Collections of reference types such as RoomAbbreviation pass here through
            // IEnumerable covariance. An empty source logs a warning and tells the user before
            // returning false.
            if (!source.Any())
            {
                Logger.LogWarning("Import file contained no valid data.");
                MessageBox.Show("The import file contained no valid data.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Copies the current flag into the user setting UseLevelAsPhase and saves it at once, so
        /// the choice persists without a project save.
        /// </summary>
        private void UseAliasAsPhaseCode_Checked(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("Settings.UseAliasAsPhaseCode_Checked", null);

            Properties.Settings.Default.UseLevelAsPhase = UseAliasAsPhaseCode;
            Properties.Settings.Default.Save();
        }
        private void SaveOptionManagementMethodSettings()
        {
            Logger.LogDebug("Settings.SaveOptionManagementMethodSettings", null);

            // Each option method becomes a sub-entity with its name and checked flag; both are
            // then stored as a list in the Methods field of the parent schema.
            Entity entityLotSpec = new Entity(MySchemas.ProjectOptionMethodSchema());
            entityLotSpec.Set("OptionMethodName", "LotSpec");
            entityLotSpec.Set("IsChecked", LotSpecIsChecked);

            Entity entityRDO = new Entity(MySchemas.ProjectOptionMethodSchema());
            entityRDO.Set("OptionMethodName", "RDO");
            entityRDO.Set("IsChecked", RDOIsChecked);

            List<Entity> Entities = new List<Entity>();
            Entities.Add(entityLotSpec);
            Entities.Add(entityRDO);

            Schema schema = MySchemas.ProjectOptionMethodsSchema();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Storage lives on the first Project Information element the collector returns.
            Element propertyElement = collector.ToList()[0];

            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(doc, "Save option management methods"))
            {
                t.Start();
                // Any earlier entity for this schema is deleted before the new one is set, so the
                // stored list is replaced rather than merged. Both calls change the document and
                // must stay inside the started transaction.
                if (propertyElement.GetEntity(schema).IsValid()) propertyElement.DeleteEntity(schema);
                IList<Entity> list = Entities;
                Entity entity = new Entity(schema);
                entity.Set("Methods", list);
                propertyElement.SetEntity(entity);
                t.Commit();
            }
        }
        /// <summary>
        /// Writes export file types first and then naming types. Both go into document storage, so
        /// the message reminds the user to save the project for them to persist.
        /// </summary>
        private void SaveFileGenerationSettings()
        {
            Logger.LogDebug("Settings.SaveFileGenerationSettings", null);

            // File Type Export
            SaveFileExportSettings();

            // File Type Naming Conventions
            SaveFileNamingSettings();

            System.Windows.MessageBox.Show("Please save project to ensure File Exports, File Naming, and Linked Pipeline Asset information is saved to project.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);

        }
        private void SaveFileNamingSettings()
        {
            Logger.LogDebug("Settings.SaveFileNamingSettings", null);

            // Builds one sub-entity per naming option, holding its label and checked flag, for the
            // FileNamingTypes list.
            Entity entityOptionSetCode = new Entity(MySchemas.FileNamingTypeSchema());
            entityOptionSetCode.Set("FileNamingType", "Option Set Code");
            entityOptionSetCode.Set("IsChecked", OptionSetCodeIsChecked);

            Entity entityOptionSetName = new Entity(MySchemas.FileNamingTypeSchema());
            entityOptionSetName.Set("FileNamingType", "Option Set Name");
            entityOptionSetName.Set("IsChecked", OptionSetNameIsChecked);

            List<Entity> Entities = new List<Entity>();
            Entities.Add(entityOptionSetCode);
            Entities.Add(entityOptionSetName);

            Schema schema = MySchemas.FileNameGenerationTypesSchema();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Element propertyElement = collector.ToList()[0];

            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(doc, "Save file generation types"))
            {
                t.Start();
                // Replaces any earlier stored naming entity inside the transaction, in the same
                // order as the other save methods: delete, then set.
                if (propertyElement.GetEntity(schema).IsValid()) propertyElement.DeleteEntity(schema);
                IList<Entity> list = Entities;
                Entity entity = new Entity(schema);
                entity.Set("FileNamingTypes", list);
                propertyElement.SetEntity(entity);
                t.Commit();
            }
        }
        private void SaveFileExportSettings()
        {
            Logger.LogDebug("Settings.SaveFileExportSettings", null);

            // Builds one sub-entity per export file type, holding its label and checked flag, for
            // the FileTypes list.
            Entity entityXML = new Entity(MySchemas.FileTypeSchema());
            entityXML.Set("FileType", "XML");
            entityXML.Set("IsChecked", XMLIsChecked);

            Entity entityExcel = new Entity(MySchemas.FileTypeSchema());
            entityExcel.Set("FileType", "Excel");
            entityExcel.Set("IsChecked", ExcelIsChecked);

            List<Entity> Entities = new List<Entity>();
            Entities.Add(entityXML);
            Entities.Add(entityExcel);

            Schema schema = MySchemas.FileGenerationTypesSchema();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Element propertyElement = collector.ToList()[0];

            using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(doc, "Save file generation types"))
            {
                t.Start();
                // Replaces any earlier stored file-type entity for this schema rather than adding
                // a second one.
                if (propertyElement.GetEntity(schema).IsValid()) propertyElement.DeleteEntity(schema);
                IList<Entity> list = Entities;
                Entity entity = new Entity(schema);
                entity.Set("FileTypes", list);
                propertyElement.SetEntity(entity);
                t.Commit();
            }
        }

        /// <summary>
        /// Path to units.xml in the folder of the running assembly.
        /// </summary>
        internal string xmlpath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "units.xml");
        /// <summary>
        /// Sets doc and uidoc first, because the multi-house check and RefreshAll both read the
        /// document.
        /// </summary>
        public Settings(Document _doc, ref UIDocument _uidoc)
        {
            InitializeComponent();

            doc = _doc;
            uidoc = _uidoc;

            IsMultiHouse = false;

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Element propertyElement = collector.ToList()[0];

            try
            {
                var multiHouseEntity = propertyElement.GetEntity(MySchemas.PipelineMultiHousesSchema());
                // The project counts as multi-house when a valid entity of the pipeline
                // multi-house schema is stored on Project Information.
                if (multiHouseEntity.IsValid())
                {
                    IsMultiHouse = true;
                }
                else
                {
                    IsMultiHouse = false;
                }
            }
            catch (Exception e)
            {
                // Any error while reading that storage is logged, and the window continues in
                // single-house mode.
                IsMultiHouse = false;
                Logger.LogWarning(e);
            }
            
            RefreshAll();

            // The window is its own binding source, so XAML bindings resolve against the
            // properties loaded by RefreshAll.
            DataContext = this;
        }
    }
}
