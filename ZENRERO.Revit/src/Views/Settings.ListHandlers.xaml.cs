/*
 * Loads and edits the settings window's state for the open Revit document. RefreshAll first
 * empties every selection collection, then reads Pipeline credentials and connection state,
 * per-document options kept in extensible-storage entities on the project information element, and
 * application settings for the database, units, rounding and upload. It finishes by calling each
 * Refresh method to rebuild the bound lists from the database tables. The grid handlers copy the
 * selected rows into Sel collections. The Edit and Delete methods act on those collections, open a
 * modal editor or confirmation, save or delete through the business model, and then re-run the
 * matching Refresh so the view reloads from storage. Ranges belong to the selected range group and
 * are reloaded per group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Business.Model;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.DataAccess.Tools;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Properties;

namespace ZENRERO.Revit.Views
{
    using Pipeline = ZENRERO.Revit.PipelineAPI.Pipeline;
    public partial class Settings : Window
    {
        #region Methods
        /// <summary>
        /// Builds the whole window state in a fixed order. The Sel collections are emptied first,
        /// so edit and delete actions issued after a reload see no selected item until a grid
        /// raises SelectionChanged again. The Database section must run before Configuration,
        /// because NeedUpgrade reads NeedDatabase.
        /// </summary>
        private void RefreshAll()
        {
            Logger.LogDebug("Settings.RefreshAll", null);
            SelHandings = new ObservableCollection<SwingAlias>();
            SelUnits = new ObservableCollection<Business.Unit>();
            SelLevelAliases = new ObservableCollection<LevelAlias>();
            SelConditionGroups = new ObservableCollection<ConditionGroup>();
            SelRangeGroup = new RangeGroup();
            SelRanges = new ObservableCollection<Business.Range>();
            SelFormulas = new ObservableCollection<Formula>(); 
            SelPipelineAliases = new ObservableCollection<PipelineParameterAlias>();
            SelTypeAliases = new ObservableCollection<TypeAlias>();
            SelParameterAliases = new ObservableCollection<ParameterAlias>();
            SelRoomAbbreviations = new ObservableCollection<RoomAbbreviation>();
            SelPipelineCategory = new Component();
            SelTypeCategory = new Component();
            SelParameterCategory = new Component();
          
            #region Integrations
            PipelineSitePath = Properties.Settings.Default.PipelineSitePath;
            PipelineUser = Properties.Settings.Default.PipelineUser;
            PipelinePWBox.Password = Properties.Settings.Default.PipelinePass;
            // AuthenticatePipeline reports its outcome as a string. Only "successful" marks the
            // connection as up; any other result, such as "InvalidUser", leaves PipelineConnected
            // false.
            PipelineAuthentication = Pipeline.AuthenticatePipeline();
            if (PipelineAuthentication == "successful")
            {
                PipelineConnected = true;
            }
            else
            {
                PipelineConnected = false;
            }
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(doc);
            filteredElementCollector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // The asset, option-method, file-type and file-naming entities are all stored on the
            // project information element. The first element the category query returns is used.
            Autodesk.Revit.DB.Element projInfoElement = filteredElementCollector.ToList()[0];
            
            // If any read of the asset entity or its fields throws, the catch sets neutral values
            // instead: both type flags false, ID 0, and name and code "Not Set". The window still
            // opens, and the exception is only logged as a warning.
            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Entity pipelineAssetTemplateEntity = projInfoElement.GetEntity(MySchemas.PipelineAssetSchema());
                PipelineAssetType = pipelineAssetTemplateEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                // Any stored type other than exactly "House", including an empty string, counts as
                // a job. For example, "Job" or "house" gives IsJobType true. Both flags are false
                // only when the catch runs.
                if (PipelineAssetType == "House")
                {
                    IsHouseType = true;
                    IsJobType = false;
                }
                else
                {
                    IsHouseType = false;
                    IsJobType = true;
                }
                PipelineAssetID = pipelineAssetTemplateEntity.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                PipelineAssetName = pipelineAssetTemplateEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                PipelineAssetCode = pipelineAssetTemplateEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
            }
            catch (Exception ex)
            {
                IsHouseType = false;
                IsJobType = false;
                PipelineAssetType = "";
                PipelineAssetID = 0;
                PipelineAssetName = "Not Set";
                PipelineAssetCode = "Not Set";
                Logger.LogWarning(ex);
            }

            #endregion

            #region Method Templates
            // The project information element is fetched again for the option-method entity, using
            // the same category query as the integrations section.
            FilteredElementCollector fec = new FilteredElementCollector(doc);
            fec.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Autodesk.Revit.DB.Element projInfo = fec.ToList()[0];

            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Entity optionMethodTemplateEntity = projInfo.GetEntity(MySchemas.ProjectOptionMethodsSchema());

                // An invalid entity means no option-method choices have been saved for this
                // document yet. In that case the else branch derives defaults from the model
                // instead of reading stored flags.
                if (optionMethodTemplateEntity.IsValid())
                {
                    // Each sub-entity holds a method name and an IsChecked flag. Only the names
                    // "LotSpec" and "RDO" are recognised and others are ignored. A flag whose name
                    // is absent keeps whatever value it had before this method ran.
                    foreach (Autodesk.Revit.DB.ExtensibleStorage.Entity e in optionMethodTemplateEntity.Get<IList<Autodesk.Revit.DB.ExtensibleStorage.Entity>>("Methods"))
                    {
                        if (e.Get<string>(MySchemas.ProjectOptionMethodSchema().GetField("OptionMethodName")) == "LotSpec") { this.LotSpecIsChecked = e.Get<bool>(MySchemas.ProjectOptionMethodSchema().GetField("IsChecked")); }
                        else if (e.Get<string>(MySchemas.ProjectOptionMethodSchema().GetField("OptionMethodName")) == "RDO") { this.RDOIsChecked = e.Get<bool>(MySchemas.ProjectOptionMethodSchema().GetField("IsChecked")); }
                        else { }
                    }
                }
                else
                {
                    //setup defaults
                    string docPath = doc.PathName;
                    FileInfo CurrentModel = new FileInfo(docPath);
                    // A file named lotspec.xml next to the model file turns LotSpec on by default.
                    // If the file is not there, the flag is left unchanged rather than set to
                    // false.
                    FileInfo lotspec = new FileInfo(CurrentModel.DirectoryName + "\\lotspec.xml");
                    if (lotspec.Exists) LotSpecIsChecked = true;

                    // The filter collects the placed room tags in the model. RDO becomes the
                    // default only when the model has more than one placed room tag.
                    ElementCategoryFilter roomTagFilter = new ElementCategoryFilter(BuiltInCategory.OST_RoomTags);
                    FilteredElementCollector collector = new FilteredElementCollector(doc);
                    IList<Autodesk.Revit.DB.Element> tags = collector.WherePasses(roomTagFilter).WhereElementIsNotElementType().ToElements();
                    // For example, one placed tag leaves RDOIsChecked unchanged, and two or more
                    // set it to true. Tag types are excluded by WhereElementIsNotElementType, so
                    // only instances are counted.
                    if (tags.Count() > 1) RDOIsChecked = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
            }
            #endregion

            #region File Generation Types
            FilteredElementCollector fec2 = new FilteredElementCollector(doc);
            fec2.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Autodesk.Revit.DB.Element projInfoFileGen = fec2.ToList()[0];

            try
            {
                Autodesk.Revit.DB.ExtensibleStorage.Entity fileTypesTemplateEntity = projInfoFileGen.GetEntity(MySchemas.FileGenerationTypesSchema());

                // As with option methods, the stored list is matched by name, so only "XML" and
                // "Excel" entries set flags. With no stored entity, both output types default to
                // on.
                if (fileTypesTemplateEntity.IsValid())
                {
                    foreach (Entity e in fileTypesTemplateEntity.Get<IList<Entity>>("FileTypes"))
                    {
                        if (e.Get<string>(MySchemas.FileTypeSchema().GetField("FileType")) == "XML") { this.XMLIsChecked = e.Get<bool>(MySchemas.FileTypeSchema().GetField("IsChecked")); }
                        else if (e.Get<string>(MySchemas.FileTypeSchema().GetField("FileType")) == "Excel") { this.ExcelIsChecked = e.Get<bool>(MySchemas.FileTypeSchema().GetField("IsChecked")); }
                        else { }
                    }
                }
                else
                {
                    XMLIsChecked = true;
                    ExcelIsChecked = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
            }

            #endregion

            #region File Naming Types
            try
            {
                // Reuses the project information element fetched for file generation types. With
                // no stored naming entity, the defaults are code on and name off, so files are
                // named by option set code.
                Autodesk.Revit.DB.ExtensibleStorage.Entity fileNameTypesTemplateEntity = projInfoFileGen.GetEntity(MySchemas.FileNameGenerationTypesSchema());

                if (fileNameTypesTemplateEntity.IsValid())
                {
                    foreach (Entity e in fileNameTypesTemplateEntity.Get<IList<Entity>>("FileNamingTypes"))
                    {
                        if (e.Get<string>(MySchemas.FileNamingTypeSchema().GetField("FileNamingType")) == "Option Set Code") { this.OptionSetCodeIsChecked = e.Get<bool>(MySchemas.FileNamingTypeSchema().GetField("IsChecked")); }
                        else if (e.Get<string>(MySchemas.FileNamingTypeSchema().GetField("FileNamingType")) == "Option Set Name") { this.OptionSetNameIsChecked = e.Get<bool>(MySchemas.FileNamingTypeSchema().GetField("IsChecked")); }
                        else { }
                    }
                }
                else
                {
                    OptionSetCodeIsChecked = true;
                    OptionSetNameIsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
            }

            #endregion

            #region Database

            DatabasePath = Properties.Settings.Default.SQLiteDbDirectory;
            // NeedDatabase is true when no database is found at the configured directory. It is
            // set before Configuration because the upgrade check there depends on it.
            if (EasyData.DatabaseExists(DatabasePath))
            { NeedDatabase = false; }
            else
            { NeedDatabase = true; }

            #endregion

            #region Configuration

            Source = Properties.Settings.Default.QtySrc;
            UnitFormat = Properties.Settings.Default.UnitFormat;

            // Both comparisons ignore case. A stored format that is neither word, such as an empty
            // string, leaves both IsImperial and IsMetric false; "Imperial" sets only IsImperial.
            if (UnitFormat.ToLower() == "imperial")
            { IsImperial = true; }
            else { IsImperial = false; }

            if (UnitFormat.ToLower() == "metric")
            { IsMetric = true; }
            else { IsMetric = false; }

            #region RoundingUnit

            GlobalRoundingUnit = Properties.Settings.Default.GlobalRoundingValue;
            // Each entry's position matches its number of decimal places: index 0 is "1", index 1
            // is ".1", index 2 is ".01" and index 3 is ".001".
            RoundingUnit = new ObservableCollection<EnumModel>();
            RoundingUnit.Add(new EnumModel("1", 0));
            RoundingUnit.Add(new EnumModel(".1", 1));
            RoundingUnit.Add(new EnumModel(".01", 2));
            RoundingUnit.Add(new EnumModel(".001", 3));
            // The saved rounding value is used directly as the list index. For example, a stored 2
            // selects the ".01" entry.
            SelRoundingUnit = RoundingUnit[GlobalRoundingUnit];

            #endregion

            // VersionNumber comes from the application setting "addin_version" and is compared
            // below with the database version stored in the user settings.
            VersionNumber = MyApplication.getSetting("addin_version");
            // An upgrade is flagged when the database's version differs from the version the
            // add-in works with. This applies only when a database exists, so a missing database
            // is never reported as an upgrade.
            if (VersionNumber != Properties.Settings.Default.CurrentDatabaseVersion && !NeedDatabase)
            { NeedUpgrade = true; }
            else { NeedUpgrade = false; }

            bool autoPush = Properties.Settings.Default.AutoUploadPipeline;
            // The single saved boolean drives two opposite flags. Exactly one of AutoUploadPLYes
            // and AutoUploadPLNo is true after this block.
            if (autoPush)
            {
                AutoUploadPLYes = true;
                AutoUploadPLNo = false;
            }
            else
            {
                AutoUploadPLYes = false;
                AutoUploadPLNo = true;
            }

            this.UseAliasAsPhaseCode = Properties.Settings.Default.UseLevelAsPhase;

            #endregion

            #region Category Management

            // Each section below delegates to its own Refresh or Load method. The same methods are
            // called again after individual edits, so they must stay safe to call repeatedly.
            RefreshCategories();

            #endregion

            #region Units of Measure

            LoadUnits();

            #endregion

            #region Handings

            RefreshHandingCategories();

            #endregion

            #region Level Aliases

            RefreshLevelAliases();

            #endregion

            #region Condition Groups

            RefreshConditionGroups();

            #endregion

            #region Range Groups

            RefreshRangeGroups();

            #endregion

            #region Formulas

            RefreshFormulas();

            #endregion

            #region Pipeline Aliases

            RefreshPipelineAliases();

            #endregion
            #region Type/Family Aliases

            RefreshTypeAliases();

            #endregion

            #region Parameter Aliases

            RefreshParameterAliases();

            #endregion

            #region Room Abbreviations

            RefreshRoomAbbreviations();

            #endregion

            // All three alias category selections start at the first entry of AliasCategories once
            // every list has been refreshed.
            SelPipelineCategory = AliasCategories[0];
            SelTypeCategory = AliasCategories[0];
            SelParameterCategory = AliasCategories[0];
        }

        #region Level Aliases
        /// <summary>
        /// The selection collection is rebuilt from the grid's SelectedItems on every change rather
        /// than updated incrementally. Its order therefore follows SelectedItems, and edit methods
        /// use the item at index 0.
        /// </summary>
        private void DgLevelAliases_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.DgLevelAliases_SelectionChanged", null);
            SelLevelAliases = new ObservableCollection<LevelAlias>();
            foreach (LevelAlias la in dgLevelAliases.SelectedItems)
            {
                SelLevelAliases.Add(la);
            }
        }

        private void DgLevelAliases_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.DgLevelAliases_MouseDoubleClick", null);
            EditSelectedLevelAlias();
        }

        /// <summary>
        /// Reads the LevelAlias rows through LevelAliasManager, maps the Name, Alias and
        /// LevelAlias_Id columns onto models, and sorts them by Name. LevelAliasTableExists is
        /// recorded separately and does not stop the query.
        /// </summary>
        public void RefreshLevelAliases()
        {
            Logger.LogDebug("Settings.RefreshLevelAliases", null);
            LevelAliasTableExists = DataAccess.Tools.EasyData.TableExists("LevelAlias");

            var levelAliases = new List<LevelAlias>();
            var aliasDT = LevelAliasManager.GetAll();
            foreach (DataRow row in aliasDT.Rows)
            {
                LevelAlias laModel = new LevelAlias();
                laModel.Name = Convert.ToString(row["Name"]);
                laModel.Alias = Convert.ToString(row["Alias"]);
                laModel.Id = Convert.ToInt32(row["LevelAlias_Id"]);
                levelAliases.Add(laModel);
            }
            IOrderedEnumerable<LevelAlias> sortedAliases = levelAliases.Cast<LevelAlias>().OrderBy(cmp => cmp.Name);
            LevelAliases = new ObservableCollection<LevelAlias>(sortedAliases.ToList());
            // After each reload the first alias is selected when any exist, so the grid always
            // shows a selected row.
            if (LevelAliases.Count > 0) dgLevelAliases.SelectedItem = LevelAliases[0];
        }

        /// <summary>
        /// Only the first selected alias is edited, even when several rows are selected. The editor
        /// also receives the full LevelAliases list. On OK the changed alias is saved and the list
        /// is reloaded from the table.
        /// </summary>
        private void EditSelectedLevelAlias()
        {
            Logger.LogDebug("Settings.EditSelectedLevelAlias", null);
            if (SelLevelAliases.Count() > 0)
            {
                EditLevelAlias editLevelAliasWindow = new EditLevelAlias(SelLevelAliases[0], doc, LevelAliases);
                if (editLevelAliasWindow.ShowDialog() == true)
                {
                    LevelAlias modifiedLevelAlias = editLevelAliasWindow.ModifiedLevelAlias;
                    modifiedLevelAlias.Save();
                    RefreshLevelAliases();
                }
            }

        }
        #endregion

        #region Condition Groups
        private void DgConditionGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.DgConditionGroups_SelectionChanged", null);
            SelConditionGroups = new ObservableCollection<ConditionGroup>();
            foreach (ConditionGroup c in dgConditionGroups.SelectedItems)
            {
                SelConditionGroups.Add(c);
            }
        }

        private void DgConditionGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.DgConditionGroups_MouseDoubleClick", null);
            EditSelectedConditionGroup();
        }

        /// <summary>
        /// Builds each ConditionGroup directly from its DataRow, sorts the groups by Name, and
        /// selects the first group when the list is not empty.
        /// </summary>
        public void RefreshConditionGroups()
        {
            Logger.LogDebug("Settings.RefreshConditionGroups", null);
            ConditionGroupsTableExists = DataAccess.Tools.EasyData.TableExists("ConditionGroups");

            var conditionGroups = new List<ConditionGroup>();
            var conditionGroupsDT = ConditionGroupsManager.GetAll();
            foreach (DataRow row in conditionGroupsDT.Rows)
            {
                var model = new ConditionGroup(row);
                conditionGroups.Add(model);
            }
            IOrderedEnumerable<ConditionGroup> sortedConditions = conditionGroups.Cast<ConditionGroup>().OrderBy(cmp => cmp.Name);
            ConditionGroups = new ObservableCollection<ConditionGroup>(sortedConditions.ToList());
            if (ConditionGroups.Count > 0) dgConditionGroups.SelectedItem = ConditionGroups[0];
        }

        /// <summary>
        /// The conditions count is checked after the dialog returns OK and before anything is
        /// saved. For example, with 3 conditions the prompt reads "( 3 ) Conditions will be
        /// updated.", and choosing Cancel discards the edit without saving.
        /// </summary>
        private void EditSelectedConditionGroup()
        {
            Logger.LogDebug("Settings.EditSelectedConditionGroup", null);
            if (SelConditionGroups.Count() > 0)
            {
                EditConditionGroup editConditionGroupWindow = new EditConditionGroup(SelConditionGroups[0]);

                if (editConditionGroupWindow.ShowDialog() == true)
                {
                    int conditionsCount = ConditionGroupsManager.GetConditionsCountByConditionGroupId(SelConditionGroups[0].Id);

                    if (conditionsCount > 0)
                    {
                        MessageBoxResult result = MessageBox.Show("( " + conditionsCount.ToString() + " ) Conditions will be updated.", "Attention", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.Cancel) return;
                    }


                    ConditionGroup modifiedConditionGroup = editConditionGroupWindow.ModifiedConditionGroup;
                    // After saving, the condition browser refreshes first and then this window's
                    // group list, so both views show the edited group.
                    modifiedConditionGroup.Save();
                    App.dpConditionBrowser.RefreshAll();
                    RefreshConditionGroups();
                }
            }
        }

        /// <summary>
        /// One Yes covers the whole selection, but each group is checked on its own. For example,
        /// if two groups are selected and one has 4 conditions, that group gets a warning and is
        /// kept, and the other is deleted. Both views refresh once, after the loop.
        /// </summary>
        private void DeleteSelectedConditionGroups()
        {
            Logger.LogDebug("Settings.DeleteSelectedConditionGroups", null);
            MessageBoxResult result = MessageBox.Show("Delete (" + SelConditionGroups.Count.ToString() + ") Condition Groups?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                foreach (ConditionGroup m in SelConditionGroups)
                {


                    int conditionsCount = ConditionGroupsManager.GetConditionsCountByConditionGroupId(m.Id);
                    if (conditionsCount > 0)
                    {
                        MessageBox.Show("( " + conditionsCount.ToString() + " ) Conditions with " + m.Name + " applied, unable to delete group.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                        m.Delete();
                }
                RefreshConditionGroups();
                App.dpConditionBrowser.RefreshAll();
            }
        }
        #endregion

        #region Range Groups
        /// <summary>
        /// Each group's Ranges are loaded through RefreshRanges as the group is built, which issues
        /// one range query per group. Unlike the other refresh methods, this one sets no selection.
        /// </summary>
        public void RefreshRangeGroups()
        {
            Logger.LogDebug("Settings.RefreshRangeGroups", null);
            RangeGroupsTableExists = DataAccess.Tools.EasyData.TableExists("RangeGroups");

            var rangeGroups = new List<RangeGroup>();
            var rangeGroupsDT = RangeGroupsManager.GetAll();
            foreach (DataRow row in rangeGroupsDT.Rows)
            {
                var model = new RangeGroup(row);
                model.Ranges = RefreshRanges(model);
                rangeGroups.Add(model);
            }
            IOrderedEnumerable<RangeGroup> sortedRangeGroups = rangeGroups.Cast<RangeGroup>().OrderBy(rg => rg.Name);
            RangeGroups = new ObservableCollection<RangeGroup>(sortedRangeGroups.ToList());
        }

        private void EditSelectedRangeGroup()
        {
            Logger.LogDebug("Settings.EditSelectedRangeGroup", null);
            // Edits SelRangeGroup directly without checking for a selection. After saving and
            // reloading, the combo box is pointed back at the edited group and its text is set
            // from SelRangeGroup.Name.
            EditRangeGroup editRangeGroupWindow = new EditRangeGroup(SelRangeGroup);
            if (editRangeGroupWindow.ShowDialog() == true)
            {
                RangeGroup modifiedRangeGroup = editRangeGroupWindow.ModifiedRangeGroup;
                modifiedRangeGroup.Save();
                RefreshRangeGroups();
                cbSelRangeGroup.SelectedItem = modifiedRangeGroup;
                cbSelRangeGroup.Text = SelRangeGroup.Name;
            }
        }

        /// <summary>
        /// A group mapped to conditions needs a second Yes. Its conditions are unmapped before the
        /// group is deleted. If the second answer is No, nothing is deleted, but the list is still
        /// reloaded.
        /// </summary>
        private void DeleteSelectedRangeGroup()
        {
            Logger.LogDebug("Settings.DeleteSelectedRangeGroup", null);
            MessageBoxResult result = MessageBox.Show("Delete '" + SelRangeGroup.Name + "' Range Group?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                if (RangeGroupsManager.GetMappedConditionsByRangeGroupId(SelRangeGroup.Id) > 0)
                {
                    MessageBoxResult result2 = MessageBox.Show("Range group currently in use by condition(s). Are you sure you wish to delete?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result2 == MessageBoxResult.Yes)
                    {
                        RangeGroupsManager.UnmapConditionsToRangeGroup(SelRangeGroup.Id);
                        SelRangeGroup.Delete();
                    }
                }
                else
                {
                    SelRangeGroup.Delete();
                }

                RefreshRangeGroups();
            }
        }

        private void DgRanges_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.DgRanges_SelectionChanged", null);
            SelRanges = new ObservableCollection<Business.Range>();
            foreach (Business.Range r in dgRanges.SelectedItems)
            {
                SelRanges.Add(r);
            }
        }

        /// <summary>
        /// Works as a loop through recursion. When the editor's Save and Add New option is used,
        /// the editor reopens seeded with the range just created. Each accepted dialog creates one
        /// record and reloads SelRangeGroup.Ranges, and the chain ends on Cancel or a plain save.
        /// </summary>
        private void AddNewRange(Business.Range rangeAdd)
        {
            Logger.LogDebug("Settings.AddNewRange", null);
            EditRange editRangeWindow = new EditRange(rangeAdd);
            if (editRangeWindow.ShowDialog() == true)
            {
                Business.Range mdl = editRangeWindow.ModifiedRange;
                mdl.Create();
                SelRangeGroup.Ranges = RefreshRanges(SelRangeGroup);
                if (editRangeWindow.SaveAddNew)
                {
                    AddNewRange(mdl);
                }
            }
        }

        /// <summary>
        /// Saves the first selected range. If Save and Add New was chosen, it hands off to
        /// AddNewRange with the just-edited range as the seed for the next one.
        /// </summary>
        private void EditSelectedRange()
        {
            Logger.LogDebug("Settings.EditSelectedRange", null);
            if (SelRanges.Count() > 0)
            {
                EditRange editRangeWindow = new EditRange(SelRanges[0]);
                if (editRangeWindow.ShowDialog() == true)
                {
                    Business.Range mdl = editRangeWindow.ModifiedRange;
                    mdl.Save();
                    SelRangeGroup.Ranges = RefreshRanges(SelRangeGroup);
                    if (editRangeWindow.SaveAddNew)
                    {
                        AddNewRange(mdl);
                    }
                }
            }
        }

        /// <summary>
        /// Each range is removed from the selected group's in-memory list and deleted from storage.
        /// The list is not reloaded from the database afterwards.
        /// </summary>
        private void DeleteSelectedRanges()
        {
            Logger.LogDebug("Settings.DeleteSelectedRanges", null);
            MessageBoxResult result = MessageBox.Show("Delete (" + SelRanges.Count.ToString() + ") Ranges?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                foreach (Business.Range m in SelRanges)
                {
                    SelRangeGroup.Ranges.Remove(m);
                    m.Delete();
                }
            }
        }

        /// <summary>
        /// Ranges are ordered by StartValue converted to double, which gives numeric rather than
        /// text order. For example, "10", "2" and "5.5" sort as 2, 5.5, 10, while a text sort would
        /// give "10", "2", "5.5".
        /// </summary>
        public ObservableCollection<Business.Range> RefreshRanges(RangeGroup selRG)
        {
            Logger.LogDebug("Settings.RefreshRanges", null);
            ObservableCollection<Business.Range> ModelCollection = new ObservableCollection<Business.Range>();
            DataTable dt = RangesManager.GetRangesByRangeGroupId(selRG.Id);
            foreach (System.Data.DataRow r in dt.Rows)
            {
                Business.Range model = new Business.Range(r);
                ModelCollection.Add(model);
            }
            List<Business.Range> sortedPhases = ModelCollection.OrderBy(c => Convert.ToDouble(c.StartValue)).ToList();
            return new ObservableCollection<Business.Range>(sortedPhases.ToList());
        }
        private void DgRanges_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.DgRanges_MouseDoubleClick", null);
            EditSelectedRange();
        }
        #endregion

        #region Formulas
        private void DgFormulas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("Settings.DgFormulas_SelectionChanged", null);
            SelFormulas = new ObservableCollection<Formula>();
            foreach (Formula cf in dgFormulas.SelectedItems)
            {
                SelFormulas.Add(cf);
            }
        }

        private void DgFormulas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("Settings.DgFormulas_MouseDoubleClick", null);
            EditSelectedFormula();
        }

        /// <summary>
        /// Opens the editor on a blank Formula. The formula is inserted with Create only when the
        /// dialog returns OK, and the list is then reloaded.
        /// </summary>
        private void AddNewFormula()
        {
            Logger.LogDebug("Settings.AddNewFormula", null);
            var conditionFormula = new Formula();
            EditConditionFormula editConditionFormulaWindow = new EditConditionFormula(conditionFormula);
            if (editConditionFormulaWindow.ShowDialog() == true)
            {
                Formula newConditionFormula = editConditionFormulaWindow.ModifiedConditionFormula;
                newConditionFormula.Create();
                RefreshFormulas();
            }
        }

        private void EditSelectedFormula()
        {
            Logger.LogDebug("Settings.EditSelectedFormula", null);
            if (SelFormulas.Count() > 0)
            {
                EditConditionFormula editConditionFormulaWindow = new EditConditionFormula(SelFormulas[0]);
                if (editConditionFormulaWindow.ShowDialog() == true)
                {
                    Formula modifiedConditionFormula = editConditionFormulaWindow.ModifiedConditionFormula;
                    modifiedConditionFormula.Save();
                    RefreshFormulas();
                }
            }
        }

        /// <summary>
        /// Deletes every selected formula after one confirmation that shows the count, then reloads
        /// the list once.
        /// </summary>
        private void DeleteSelectedFormulas()
        {
            Logger.LogDebug("Settings.DeleteSelectedFormulas", null);
            MessageBoxResult result = MessageBox.Show("Delete (" + SelFormulas.Count.ToString() + ") Condition Formulas?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                foreach (Formula cf in SelFormulas)
                {
                    cf.Delete();
                }
                RefreshFormulas();
            }
        }
        /// <summary>
        /// Rebuilds the formula list from all rows returned by ConditionFormulasManager, sorted by
        /// Value.
        /// </summary>
        public void RefreshFormulas()
        {
            Logger.LogDebug("Settings.RefreshFormulas", null);
            ObservableCollection<Formula> ModelCollection = new ObservableCollection<Formula>();
            DataTable dt = ConditionFormulasManager.GetAll();
            foreach (DataRow r in dt.Rows)
            {
                Formula model = new Formula(r);
                ModelCollection.Add(model);
            }
            IOrderedEnumerable<Formula> sortedCollection = ModelCollection.OrderBy(c => c.Value);
            Formulas = new ObservableCollection<Formula>(sortedCollection.ToList());
        }
        #endregion
        #endregion

        #region Integrations
        #region Pipeline
        /// <summary>
        /// The site path, user and password are written to the user settings and saved before
        /// AuthenticatePipeline is called, and that call takes no arguments. There are three
        /// outcomes: "successful" connects, "InvalidUser" asks the user to check credentials, and
        /// any other result points to the site path.
        /// </summary>
        private void BtnSavePipelineSite_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("Settings.BtnSavePipelineSite_Click", null);
            Properties.Settings.Default.PipelineSitePath = PipelineSitePath;
            Properties.Settings.Default.PipelineUser = PipelineUser;
            Properties.Settings.Default.PipelinePass = PipelinePWBox.Password;
            Properties.Settings.Default.Save();
            PipelineAuthentication = Pipeline.AuthenticatePipeline();
            if (PipelineAuthentication == "successful")
            {
                MessageBox.Show("Able to connect to Pipeline.", "Attention");
                PipelineConnected = true;
            }
            else
            {
                if (PipelineAuthentication == "InvalidUser")
                {
                    MessageBox.Show("Invalid User. Please check Pipeline credentials.", "Attention");
                }
                else
                {
                    MessageBox.Show("Unable to reach Pipeline site. Please check Pipeline api site path.", "Attention");
                }

                PipelineConnected = false;
            }
        }
        #endregion
        #endregion
    }
}
