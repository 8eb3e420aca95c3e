using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Microsoft.Win32;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        #region Import
        /// <summary>
        /// Lets the user pick a JSON file, starting in the database folder where ExportJSONFile
        /// writes, and hands it to the importer for the chosen table. Read or parse errors are
        /// reported once here.
        /// </summary>
        private void ImportJSONFile(string type)
        {
            Logger.LogDebug("Settings.ImportJSONFile", null);

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Import Data";
            dlg.Filter = "JSON files (*.json)|*.json";
            // The file name the export writes for this type is offered first, without its
            // leading backslash.
            string fileName = type switch
            {
                "Unit" => UnitJson,
                "Handing" => HandingJson,
                "LevelAlias" => LevelAliasJson,
                "ConditionGroups" => ConditionGroupsJson,
                "RangeGroups" => RangeGroupJson,
                "QuantityFormulas" => QuantityFormulaJson,
                "PipelineAlias" => PipelineValueJson,
                "TypeAlias" => TypeAliasJson,
                "ParameterAlias" => ParameterAliasJson,
                "RoomAbbreviation" => RoomAbbreviationJson,
                _ => ""
            };
            dlg.FileName = fileName.TrimStart('\\');

            if (!string.IsNullOrEmpty(DatabasePath))
            {
                FileInfo fileInfo = new FileInfo(DatabasePath);
                dlg.InitialDirectory = fileInfo.Directory.FullName;
            }

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    ProcessImportJsonFile(type, dlg.FileName);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Unable to Import Data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Logger.LogError("ImportJSONFile", e);
                }
            }
        }

        /// <summary>
        /// Imports handings keyed by category and parameter name. A new key is created; a known
        /// key with different L or R values is offered for overwrite; an exact match is skipped.
        /// </summary>
        private void ProcessHanding(string filecontents)
        {
            Logger.LogDebug("Settings.ProcessHanding", null);

            ObservableCollection<Business.SwingAlias> tempHandings = JsonHelpers.DeserializeObservableCollection<Business.SwingAlias>(filecontents);

            // A handing row belongs to a component, so entries without a category are dropped.
            var handings = new ObservableCollection<Business.SwingAlias>(tempHandings.Where(h => h.Category != null));

            if (!VerifyImport(handings)) return;

            var existingHandings = new ObservableCollection<Business.SwingAlias>();
            JsonHelpers.AddDistinctOrCollectOverwrite(
                        handings,
                        SwingAlias,
                        existingHandings,
                        h => (h.Category.Id, h.Name),
                        h => (h.Category.Id, h.Name, h.L, h.R),
                        h => h.Create(),
                        // Create already reads the new row's id back.
                        h => h.Id,
                        (h, id) => h.Id = id);

            JsonHelpers.PromptAndApplyOverwrites(
                        existingHandings,
                        SwingAlias,
                        h => (h.Category.Id, h.Name),
                        (existing, incoming) =>
                        {
                            existing.L = incoming.L;
                            existing.R = incoming.R;
                        },
                        existing => existing.Save(),
                        title: "Question",
                        message: "Handings already exist.");

            RefreshHandingCategories();
        }

        /// <summary>
        /// Imports range groups with their ranges. Groups are matched by Name, like condition
        /// groups; a group whose name is already loaded is skipped together with its ranges.
        /// </summary>
        private void ProcessRangeGroups(string filecontents)
        {
            Logger.LogDebug("Settings.ProcessRangeGroups", null);

            ObservableCollection<RangeGroup> rangeGroups = JsonHelpers.DeserializeObservableCollection<RangeGroup>(filecontents);

            if (!VerifyImport(rangeGroups)) return;

            JsonHelpers.AddDistinctBy(rangeGroups, RangeGroups, rg => rg.Name, rangeGroup =>
            {
                // The group is inserted first, because its new Id is what ties the ranges to it.
                rangeGroup.Create();
                if (rangeGroup.Id > 0 && rangeGroup.Ranges != null)
                {
                    foreach (Business.Range range in rangeGroup.Ranges)
                    {
                        range.RangeGroupId = rangeGroup.Id;
                        range.Create();
                    }
                }
            });

            RefreshRangeGroups();
        }

        /// <summary>
        /// Imports pipeline values keyed by (Component, Type), for the categories the user picks.
        /// Works like ProcessParameterAlias.
        /// </summary>
        private void ProcessPipelineAlias(string filecontents)
        {
            Logger.LogDebug("Settings.ProcessPipelineAlias", null);

            var ppas = new ObservableCollection<PipelineParameterAlias>();

            ObservableCollection<PipelineParameterAlias> tempAliases = JsonHelpers.DeserializeObservableCollection<PipelineParameterAlias>(filecontents);

            JsonHelpers.SelectCategoriesAndAdd<PipelineParameterAlias, Component>
                        (tempAliases,
                        ppas,
                        Categories,
                        cats => new SelectCategories(cats.ToList<Component>(), title: "Select Categories"),
                        cat => cat.IsChecked,
                        cat => tempAliases.Where(pa => pa.Component == cat.Id),
                        hasChildrenCheck: true);

            var existingPipelineAliases = new ObservableCollection<PipelineParameterAlias>();
            JsonHelpers.AddDistinctOrCollectOverwrite(
                        ppas,
                        PipelineAliases,
                        existingPipelineAliases,
                        c => (c.Component, c.Type),
                        c => (c.Component, c.Type, c.Alias, c.DescriptionAlias),
                        c => c.Create(),
                        c => PipelineAliasManager.GetAliasIDByCompAndType(c.Component, c.Type),
                        (c, id) => c.Id = id);

            if (!VerifyImport(ppas)) return;

            JsonHelpers.PromptAndApplyOverwrites(
                        existingPipelineAliases,
                        PipelineAliases,
                        p => (p.Component, p.Type),
                        (existing, incoming) =>
                        {
                            existing.Alias = incoming.Alias;
                            existing.DescriptionAlias = incoming.DescriptionAlias;
                        },
                        existing => existing.Save(),
                        title: "Question",
                        message: "Pipeline Values already exist.");

            RefreshPipelineAliases();
        }

        /// <summary>
        /// Imports type aliases keyed by (Component, Type), for the categories the user picks.
        /// Works like ProcessParameterAlias.
        /// </summary>
        private void ProcessTypeAlias(string filecontents)
        {
            Logger.LogDebug("Settings.ProcessTypeAlias", null);

            var tas = new ObservableCollection<TypeAlias>();

            ObservableCollection<TypeAlias> tempAliases = JsonHelpers.DeserializeObservableCollection<TypeAlias>(filecontents);

            JsonHelpers.SelectCategoriesAndAdd<TypeAlias, Component>
                        (tempAliases,
                        tas,
                        Categories,
                        cats => new SelectCategories(cats.ToList<Component>(), title: "Select Categories"),
                        cat => cat.IsChecked,
                        cat => tempAliases.Where(ta => ta.Component == cat.Id),
                        hasChildrenCheck: true);

            var existingTypeAliases = new ObservableCollection<TypeAlias>();
            JsonHelpers.AddDistinctOrCollectOverwrite(
                        tas,
                        TypeAliases,
                        existingTypeAliases,
                        c => (c.Component, c.Type),
                        c => (c.Component, c.Type, c.Alias),
                        c => c.Create(),
                        c => TypeAliasManager.GetAliasIDByCompAndType(c.Component, c.Type),
                        (c, id) => c.Id = id);

            if (!VerifyImport(tas)) return;

            JsonHelpers.PromptAndApplyOverwrites(
                        existingTypeAliases,
                        TypeAliases,
                        p => (p.Component, p.Type),
                        (existing, incoming) =>
                        {
                            existing.Alias = incoming.Alias;
                        },
                        existing => existing.Save(),
                        title: "Question",
                        message: "Type Aliases already exist.");

            RefreshTypeAliases();
        }
        #endregion

        #region Parameter Aliases
        private void CheckForDuplicateParameterAlias(ParameterAlias pa)
        {
            Logger.LogDebug("Settings.CheckForDuplicateParameterAlias");
            // Same rule as the pipeline and type aliases: " (Duplicate)" is appended to the
            // Parameter until no loaded alias has it.
            IEnumerable<ParameterAlias> dupcheck = ParameterAliases.Cast<ParameterAlias>().Where(epa => epa.Parameter == pa.Parameter);
            if (dupcheck.Count() > 0)
            {
                pa.Parameter += " (Duplicate)";
                CheckForDuplicateParameterAlias(pa);
            }
        }

        /// <summary>
        /// Lists the parameter names of the selected category's elements and of their types that
        /// have no alias in that category yet. The ticked names are added as aliases of themselves,
        /// ready to be edited.
        /// </summary>
        private void GetAllTypesForParameterAlias()
        {
            Logger.LogDebug("Settings.GetAllTypesForParameterAlias");
            List<Element> ale = new List<Element>();
            FilteredElementCollector fec = new FilteredElementCollector(doc).WhereElementIsNotElementType();
            foreach (var fe in fec)
            {
                // Elements are matched by category name, ignoring case, like the other bulk
                // builds.
                if (fe.Category != null && fe.Category.Name.ToLower() == SelParameterCategory.Name.ToLower())
                {
                    ale.Add(fe);
                    Element type = doc.GetElement(fe.GetTypeId());
                    if (type != null)
                        ale.Add(type);
                }
            }

            HashSet<string> aliased = new HashSet<string>(ParameterAliases.Where(pa => pa.Component == SelParameterCategory.Id).Select(pa => pa.Parameter));
            HashSet<string> names = new HashSet<string>();
            foreach (Element e in ale)
            {
                foreach (Parameter p in e.Parameters)
                {
                    if (p != null && p.Definition != null && !string.IsNullOrWhiteSpace(p.Definition.Name) && !aliased.Contains(p.Definition.Name))
                        names.Add(p.Definition.Name);
                }
            }

            if (names.Count == 0)
            {
                MessageBox.Show("No parameters without an alias found for " + SelParameterCategory.Name + ".", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The category picker doubles as the parameter picker; each name rides on a
            // Component, which starts ticked.
            List<Component> choices = names.Select(n => new Component() { Name = n }).ToList();
            SelectCategories sp = new SelectCategories(choices, "Select Parameters", "Parameters of " + SelParameterCategory.Name + " without an alias. Each ticked parameter is added with its own name as alias.");
            if (sp.ShowDialog() == true)
            {
                foreach (Component c in choices.Where(c => c.IsChecked))
                {
                    var pa = new ParameterAlias()
                    {
                        Component = SelParameterCategory.Id,
                        Parameter = c.Name,
                        Alias = c.Name
                    };
                    pa.Create();
                }
                RefreshParameterAliases();
            }
        }
        #endregion

        #region Room Abbreviations
        public void RefreshRoomAbbreviations()
        {
            Logger.LogDebug("Settings.RefreshRoomAbbreviations");
            List<RoomAbbreviation> ra = new List<RoomAbbreviation>();
            foreach (DataRow dr in RoomAbbreviationsManager.GetAll().Rows)
            {
                var single_ra = new RoomAbbreviation();
                single_ra.Id = Convert.ToInt32(dr["RoomAbbreviations_Id"]);
                single_ra.Name = Convert.ToString(dr["RoomAbbreviations_Name"]);
                single_ra.Abbreviation = Convert.ToString(dr["RoomAbbreviations_Abbreviation"]);
                ra.Add(single_ra);
            }
            RoomAbbreviations = new ObservableCollection<RoomAbbreviation>(ra.OrderBy(r => r.Name).ToList());
        }

        private void AddNewRoomAbbreviation(RoomAbbreviation raAdd)
        {
            Logger.LogDebug("Settings.AddNewRoomAbbreviation");
            EditRoomAbbreviation era = new EditRoomAbbreviation(raAdd, RoomAbbreviations);
            if (era.ShowDialog() == true)
            {
                RoomAbbreviation ra = era.ModifiedRoomAbbreviation;
                ra.Create();
                RefreshRoomAbbreviations();
                // Room names must be unique, so save-and-new opens an empty entry rather than a
                // copy of the one just saved.
                if (era.SaveAndNew)
                {
                    AddNewRoomAbbreviation(new RoomAbbreviation());
                }
            }
        }

        private void EditSelectedRoomAbbreviation()
        {
            Logger.LogDebug("Settings.EditSelectedRoomAbbreviation");
            if (SelRoomAbbreviations.Count() > 0)
            {
                EditRoomAbbreviation era = new EditRoomAbbreviation(SelRoomAbbreviations[0], RoomAbbreviations);
                if (era.ShowDialog() == true)
                {
                    RoomAbbreviation ra = era.ModifiedRoomAbbreviation;
                    ra.Save();
                    RefreshRoomAbbreviations();
                    if (era.SaveAndNew)
                    {
                        AddNewRoomAbbreviation(new RoomAbbreviation());
                    }
                }
            }
        }

        private void DgRoomAbbreviations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.DgRoomAbbreviations_SelectionChanged");
            SelRoomAbbreviations = new ObservableCollection<RoomAbbreviation>();
            foreach (RoomAbbreviation sra in dgRoomAbbreviations.SelectedItems)
            {
                SelRoomAbbreviations.Add(sra);
            }
        }

        private void DgRoomAbbreviations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.DgRoomAbbreviations_MouseDoubleClick");
            EditSelectedRoomAbbreviation();
        }

        /// <summary>
        /// Appends " (Duplicate)" to the Name until no loaded room has it. Names are compared
        /// ignoring case, as the room editor and the abbreviation lookup do.
        /// </summary>
        private void CheckForDuplicateRoomAbbreviation(RoomAbbreviation ra)
        {
            Logger.LogDebug("Settings.CheckForDuplicateRoomAbbreviation");
            IEnumerable<RoomAbbreviation> dupcheck = RoomAbbreviations.Cast<RoomAbbreviation>().Where(era => string.Equals(era.Name, ra.Name, StringComparison.OrdinalIgnoreCase));
            if (dupcheck.Count() > 0)
            {
                ra.Name += " (Duplicate)";
                CheckForDuplicateRoomAbbreviation(ra);
            }
        }

        /// <summary>
        /// Adds every room name of the model (without its number) that is not listed yet. The new
        /// rows have no abbreviation; the user sets one by editing each row.
        /// </summary>
        private void GetAllRooms()
        {
            Logger.LogDebug("Settings.GetAllRooms");
            FilteredElementCollector fec = new FilteredElementCollector(doc);
            fec.OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType();

            List<string> names = new List<string>();
            foreach (Element e in fec)
            {
                Room room = e as Room;
                if (room == null || string.IsNullOrWhiteSpace(room.Name))
                    continue;
                string name = string.IsNullOrEmpty(room.Number) ? room.Name.Trim() : ZENRERO.Revit.Helpers.Utils.RoomSupport.stripNumberFromName(room);
                if (string.IsNullOrWhiteSpace(name))
                    continue;
                if (names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                if (RoomAbbreviations.Any(ra => string.Equals(ra.Name, name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                names.Add(name);
            }

            if (names.Count == 0)
            {
                MessageBox.Show("No new room names found in the model.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (MessageBox.Show($"Add ({names.Count}) room names from the model? Their abbreviations are left empty to be filled in.", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                foreach (string name in names.OrderBy(n => n))
                {
                    var ra = new RoomAbbreviation()
                    {
                        Name = name,
                        Abbreviation = ""
                    };
                    ra.Create();
                }
                RefreshRoomAbbreviations();
            }
        }
        #endregion
    }
}
