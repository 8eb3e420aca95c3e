/*
 * Code-behind commands for the settings window. Each public ICommand property builds a new
 * RelayCommand on every read, pairing an Execute method with a CanExecute predicate. The
 * predicates enable buttons from selection counts (exactly one item for edit, one or more for
 * delete, copy, find/replace and duplicate) or from a selected category or group having a positive
 * Id. The Execute methods log, then open a modal dialog, call Create, Save or Delete on business
 * objects, or hand off to helper methods of the class. They end by re-reading the affected list so
 * the grids show the stored state.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
using Autodesk.Revit.DB;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.UI.Selection;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Views.Helpers;
using Range = ZENRERO.Revit.Business.Range;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        #region DeleteLevelAliasCommand
        /// <summary>
        /// Asks for confirmation first and deletes nothing unless the user answers Yes. It then
        /// deletes every selected level alias one by one and re-reads the list once, after the
        /// loop.
        /// </summary>
        private void DeleteLevelAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteLevelAliasCommand_Execute");
            // The prompt shows the selection size, so with three aliases selected it reads "Delete
            // (3) Level Alias?". No and closing the box both leave the data untouched.
            if (MessageBox.Show("Delete (" + SelLevelAliases.Count + ") Level Alias?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                foreach (LevelAlias levelAlias in SelLevelAliases)
                {
                    levelAlias.Delete();
                }
                // Runs only after all deletes have finished, so the refreshed list no longer
                // contains any of the removed aliases.
                RefreshLevelAliases();
            }
        }
        #endregion

        #region AddConditionGroupCommand
        /// <summary>
        /// Builds a new RelayCommand on every read rather than caching one, so each binding that
        /// reads the property gets its own command instance wired to the same two methods.
        /// </summary>
        public ICommand AddConditionGroupCommand
        {
            get { return new RelayCommand(this.AddConditionGroupCommand_Execute, this.AddConditionGroupCommand_CanExecute); }
        }

        /// <summary>
        /// Always enabled, because creating a condition group needs no existing selection.
        /// </summary>
        bool AddConditionGroupCommand_CanExecute(object obj)
        {
            return true;
        }

        void AddConditionGroupCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddConditionGroupCommand_Execute");
            // Starts from a blank ConditionGroup that the dialog edits. Nothing is stored unless
            // the dialog closes with a DialogResult of true, so Cancel, or a null result, leaves
            // the database unchanged.
            var conditionGroup = new ConditionGroup();
            var ecg = new EditConditionGroup(conditionGroup);
            if (ecg.ShowDialog() == true)
            {
                // The object to store is read from the dialog's ModifiedConditionGroup, not from
                // the local conditionGroup passed into the dialog.
                ConditionGroup cg = ecg.ModifiedConditionGroup;
                // Create runs before either refresh, so both lists re-read a store that already
                // contains the new group.
                cg.Create();
                RefreshConditionGroups();
                // The condition browser panel keeps its own group list, so it is refreshed too.
                // Otherwise it would not show the group just added until it reloads by some other
                // means.
                App.dpConditionBrowser.RefreshConditionGroups();
            }
        }
        #endregion

        #region EditConditionGroupCommand
        public ICommand EditConditionGroupCommand
        {
            get { return new RelayCommand(this.EditConditionGroupCommand_Execute, this.EditConditionGroupCommand_CanExecute); }
        }

        bool EditConditionGroupCommand_CanExecute(object obj)
        {
            // Editing opens a dialog for a single group, so the command is enabled only when
            // exactly one group is selected. Both zero and two or more selections disable it.
            if (SelConditionGroups.Count == 1)
            {
                return true;
            }
            return false;
        }

        void EditConditionGroupCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditConditionGroupCommand_Execute");
            EditSelectedConditionGroup();
        }
        #endregion

        #region DeleteConditionGroupCommand
        public ICommand DeleteConditionGroupCommand
        {
            get { return new RelayCommand(this.DeleteConditionGroupCommand_Execute, this.DeleteConditionGroupCommand_CanExecute); }
        }

        bool DeleteConditionGroupCommand_CanExecute(object obj)
        {
            // Deletion works on the whole selection, so any count of one or more enables it.
            if (SelConditionGroups.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The confirmation and the actual removal are left to DeleteSelectedConditionGroups. This
        /// method only logs and forwards the call.
        /// </summary>
        void DeleteConditionGroupCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteConditionGroupCommand_Execute");
            DeleteSelectedConditionGroups();
        }
        #endregion

        #region AddRangeGroupCommand
        public ICommand AddRangeGroupCommand
        {
            get { return new RelayCommand(this.AddRangeGroupCommand_Execute, this.AddRangeGroupCommand_CanExecute); }
        }

        bool AddRangeGroupCommand_CanExecute(object obj)
        {
            return true;
        }

        void AddRangeGroupCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddRangeGroupCommand_Execute");
            // Same pattern as adding a condition group. A blank RangeGroup goes into the dialog,
            // and only ModifiedRangeGroup is stored, and only when the dialog returns true.
            var rangeGroup = new RangeGroup();
            var erg = new EditRangeGroup(rangeGroup);
            if (erg.ShowDialog() == true)
            {
                RangeGroup rg = erg.ModifiedRangeGroup;
                rg.Create();
                // Refreshes before selecting, so the combo box already holds the newly created
                // group when it is made the selected item.
                RefreshRangeGroups();
                // Selects the new group in the combo box. The following line reads the name back
                // through SelRangeGroup, so it depends on SelRangeGroup following this selection.
                cbSelRangeGroup.SelectedItem = rg;
                cbSelRangeGroup.Text = SelRangeGroup.Name;
            }
        }
        #endregion

        #region EditRangeGroupCommand
        public ICommand EditRangeGroupCommand
        {
            get { return new RelayCommand(this.EditRangeGroupCommand_Execute, this.EditRangeGroupCommand_CanExecute); }
        }

        bool EditRangeGroupCommand_CanExecute(object obj)
        {
            // Both a non-null group and an Id above zero are needed. A selected group whose Id is
            // zero or negative leaves edit disabled.
            if (SelRangeGroup != null && SelRangeGroup.Id > 0)
            {
                return true;
            }
            return false;
        }

        void EditRangeGroupCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditRangeGroupCommand_Execute");
            EditSelectedRangeGroup();
        }
        #endregion

        #region DeleteRangeGroupCommand
        public ICommand DeleteRangeGroupCommand
        {
            get { return new RelayCommand(this.DeleteRangeGroupCommand_Execute, this.DeleteRangeGroupCommand_CanExecute); }
        }

        bool DeleteRangeGroupCommand_CanExecute(object obj)
        {
            // Uses the same non-null and positive-Id rule as edit, so the edit and delete buttons
            // are always enabled or disabled together.
            if (SelRangeGroup != null && SelRangeGroup.Id > 0)
            {
                return true;
            }
            return false;
        }

        void DeleteRangeGroupCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteRangeGroupCommand_Execute");
            DeleteSelectedRangeGroup();
        }
        #endregion

        #region AddRangeCommand
        public ICommand AddRangeCommand
        {
            get { return new RelayCommand(this.AddRangeCommand_Execute, this.AddRangeCommand_CanExecute); }
        }

        bool AddRangeCommand_CanExecute(object obj)
        {
            // Unlike edit and delete, this checks only for a non-null group and does not look at
            // its Id.
            if (SelRangeGroup != null)
            {
                return true;
            }
            return false;
        }

        void AddRangeCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddRangeCommand_Execute");
            // The new range is tied to the current group by copying the group's Id into
            // RangeGroupId before it is passed to AddNewRange.
            var range = new Range() { RangeGroupId = SelRangeGroup.Id };
            AddNewRange(range);
        }
        #endregion

        #region EditRangeCommand
        public ICommand EditRangeCommand
        {
            get { return new RelayCommand(this.EditRangeCommand_Execute, this.EditRangeCommand_CanExecute); }
        }

        bool EditRangeCommand_CanExecute(object obj)
        {
            // Enabled only for exactly one selected range, because EditSelectedRange edits a
            // single item.
            if (SelRanges.Count == 1)
            {
                return true;
            }
            return false;
        }

        void EditRangeCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditRangeCommand_Execute");
            EditSelectedRange();
        }
        #endregion

        #region DeleteRangeCommand
        public ICommand DeleteRangeCommand
        {
            get { return new RelayCommand(this.DeleteRangeCommand_Execute, this.DeleteRangeCommand_CanExecute); }
        }

        bool DeleteRangeCommand_CanExecute(object obj)
        {
            if (SelRanges.Count > 0)
            {
                return true;
            }
            return false;
        }

        void DeleteRangeCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteRangeCommand_Execute");
            DeleteSelectedRanges();
        }
        #endregion

        #region FindReplaceRangeCommand
        public ICommand FindReplaceRangeCommand
        {
            get { return new RelayCommand(this.FindReplaceRangeCommand_Execute, this.FindReplaceRangeCommand_CanExecute); }
        }

        bool FindReplaceRangeCommand_CanExecute(object obj)
        {
            // Find/replace works on every selected range at once, so it only needs a selection of
            // at least one.
            if (SelRanges.Count > 0)
            {
                return true;
            }
            return false;
        }

        void FindReplaceRangeCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.FindReplaceRangeCommand_Execute");
            var frr = new FindReplaceRange();
            // The replacements run only when the dialog returns true. The refresh at the end of
            // the method runs whether or not the dialog was confirmed.
            if (frr.ShowDialog() == true)
            {
                foreach (Range r in SelRanges)
                {
                    // A blank or whitespace-only find value skips the KM field entirely. Contains
                    // and Replace compare ordinally, so matching is case-sensitive, and Replace
                    // changes every occurrence. For example, KM "12+120" with find "12" and
                    // replace "13" becomes "13+130".
                    if (!String.IsNullOrWhiteSpace(frr.FindKMValue) && r.KMDisplayValue.Contains(frr.FindKMValue))
                    {
                        r.KMDisplayValue = r.KMDisplayValue.Replace(frr.FindKMValue, frr.ReplaceKMValue);
                    }
                    // The description is handled on its own, so one dialog can change the KM
                    // field, the description, both or neither on each range. If the replace value
                    // is empty, the matched text is removed.
                    if (!String.IsNullOrWhiteSpace(frr.FindDescValue) && r.DescriptionDisplayValue.Contains(frr.FindDescValue))
                    {
                        r.DescriptionDisplayValue = r.DescriptionDisplayValue.Replace(frr.FindDescValue, frr.ReplaceDescValue);
                    }
                    // Save runs for every selected range, including ranges where neither field
                    // matched and nothing changed.
                    r.Save();
                }
            }
            // Reloads the group's ranges from the store and assigns them back, so the grid shows
            // what Save persisted.
            SelRangeGroup.Ranges = RefreshRanges(SelRangeGroup);
        }
        #endregion

        #region CopyRangeSameGroupCommand
        public ICommand CopyRangeSameGroupCommand
        {
            get { return new RelayCommand(this.CopyRangeSameGroupCommand_Execute, this.CopyRangeSameGroupCommand_CanExecute); }
        }

        bool CopyRangeSameGroupCommand_CanExecute(object obj)
        {
            // Copying within the same group needs at least one selected range.
            if (SelRanges.Count > 0)
            {
                return true;
            }
            return false;
        }

        void CopyRangeSameGroupCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.CopyRangeSameGroupCommand_Execute");
            foreach (Range r in SelRanges)
            {
                // The copy constructor takes its values from the source range, including its
                // RangeGroupId, so each copy is created in the same group as its original.
                var nr = new Range(r);
                // Each copy is stored as soon as it is built. With three ranges selected, three
                // new ranges are created, and the list is reloaded once after the loop.
                nr.Create();
            }
            SelRangeGroup.Ranges = RefreshRanges(SelRangeGroup);
        }
        #endregion

        #region CopyRangeDifferentGroupCommand
        public ICommand CopyRangeDifferentGroupCommand
        {
            get { return new RelayCommand(this.CopyRangeDifferentGroupCommand_Execute, this.CopyRangeDifferentGroupCommand_CanExecute); }
        }

        bool CopyRangeDifferentGroupCommand_CanExecute(object obj)
        {
            if (SelRanges.Count > 0)
            {
                return true;
            }
            return false;
        }

        void CopyRangeDifferentGroupCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.CopyRangeDifferentGroupCommand_Execute");
            // The dialog receives a list built from every range group so the user can tick
            // targets. That list may include the group the ranges currently belong to.
            var srg = new SelectRangeGroups(RangeGroups.ToList());
            if (srg.ShowDialog() == true)
            {
                // Holds a reference to the selected-range collection, not a copy. The same set of
                // ranges is reused for every checked target group.
                ObservableCollection<Range> ranges = SelRanges;
                foreach (RangeGroup r in srg.RangeGroups)
                {
                    // Only groups the user ticked receive copies. Unticked groups are skipped and
                    // their range lists are not reloaded.
                    if (r.IsChecked)
                    {
                        foreach (Range range in ranges)
                        {
                            // Every selected range is copied into the target by overwriting
                            // RangeGroupId on the copy. With two selected ranges and three ticked
                            // groups, six ranges are created.
                            var nr = new Range(range) { RangeGroupId = r.Id };
                            nr.Create();
                        }
                        // Reloads each target group's ranges right after its copies are created,
                        // so a ticked group shows its new ranges without a full refresh.
                        r.Ranges = RefreshRanges(r);
                    }
                }
            }
        }
        #endregion

        #region AddConditionFormulaCommand
        public ICommand AddConditionFormulaCommand
        {
            get { return new RelayCommand(this.AddConditionFormulaCommand_Execute, this.AddConditionFormulaCommand_CanExecute); }
        }

        bool AddConditionFormulaCommand_CanExecute(object obj)
        {
            // Always enabled, because adding a formula needs no selection.
            return true;
        }

        void AddConditionFormulaCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddConditionFormulaCommand_Execute");
            AddNewFormula();
        }
        #endregion

        #region EditConditionFormulaCommand
        public ICommand EditConditionFormulaCommand
        {
            get { return new RelayCommand(this.EditConditionFormulaCommand_Execute, this.EditConditionFormulaCommand_CanExecute); }
        }

        bool EditConditionFormulaCommand_CanExecute(object obj)
        {
            // Uses the LINQ Count() extension rather than a Count property. As with the other edit
            // commands, it enables only for exactly one selected formula.
            if (SelFormulas.Count() == 1)
            {
                return true;
            }
            return false;
        }

        void EditConditionFormulaCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditConditionFormulaCommand_Execute");
            EditSelectedFormula();
        }
        #endregion

        #region DeleteConditionFormulaCommand
        public ICommand DeleteConditionFormulaCommand
        {
            get { return new RelayCommand(this.DeleteConditionFormulaCommand_Execute, this.DeleteConditionFormulaCommand_CanExecute); }
        }

        bool DeleteConditionFormulaCommand_CanExecute(object obj)
        {
            // Any selection of one or more formulas enables deletion. The work is done by
            // DeleteSelectedFormulas.
            if (SelFormulas.Count() > 0)
            {
                return true;
            }
            return false;
        }

        void DeleteConditionFormulaCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteConditionFormulaCommand_Execute");
            DeleteSelectedFormulas();
        }
        #endregion

        #region AddPipelineAliasCommand
        public ICommand AddPipelineAliasCommand
        {
            get { return new RelayCommand(this.AddPipelineAliasCommand_Execute, this.AddPipelineAliasCommand_CanExecute); }
        }

        bool AddPipelineAliasCommand_CanExecute(object obj)
        {
            // Adding a pipeline alias needs a selected pipeline category with an Id above zero.
            // The same test gates fetching all types for this tab.
            if (SelPipelineCategory.Id > 0)
            {
                return true;
            }
            return false;
        }

        void AddPipelineAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddPipelineAliasCommand_Execute");
            // Passes a blank PipelineParameterAlias to AddNewPipelineAlias, which fills it and
            // stores it.
            var la = new PipelineParameterAlias();
            AddNewPipelineAlias(la);
        }
        #endregion

        #region EditPipelineAliasCommand
        public ICommand EditPipelineAliasCommand
        {
            get { return new RelayCommand(this.EditPipelineAliasCommand_Execute, this.EditPipelineAliasCommand_CanExecute); }
        }

        bool EditPipelineAliasCommand_CanExecute(object obj)
        {
            // Enabled only for exactly one selected pipeline alias, because
            // EditSelectedPipelineAlias edits a single item.
            if (SelPipelineAliases.Count == 1)
            {
                return true;
            }
            return false;
        }

        void EditPipelineAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditPipelineAliasCommand_Execute");
            EditSelectedPipelineAlias();
        }
        #endregion

        #region DeletePipelineAliasCommand
        public ICommand DeletePipelineAliasCommand
        {
            get { return new RelayCommand(this.DeletePipelineAliasCommand_Execute, this.DeletePipelineAliasCommand_CanExecute); }
        }

        bool DeletePipelineAliasCommand_CanExecute(object obj)
        {
            if (SelPipelineAliases.Count > 0)
            {
                return true;
            }
            return false;
        }

        void DeletePipelineAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeletePipelineAliasCommand_Execute");
            // Same confirm-then-delete flow as level aliases. Nothing is deleted unless the answer
            // is Yes, and the list is re-read once after the loop.
            if (MessageBox.Show($"Delete ({SelPipelineAliases.Count}) Pipeline Values?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                foreach (PipelineParameterAlias pa in SelPipelineAliases)
                {
                    pa.Delete();
                }
                RefreshPipelineAliases();
            }
        }
        #endregion

        #region DuplicatePipelineAliasCommand
        public ICommand DuplicatePipelineAliasCommand
        {
            get { return new RelayCommand(this.DuplicatePipelineAliasCommand_Execute, this.DuplicatePipelineAliasCommand_CanExecute); }
        }

        bool DuplicatePipelineAliasCommand_CanExecute(object obj)
        {
            if (SelPipelineAliases.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates one new stored copy for each selected pipeline alias and refreshes the list once
        /// at the end.
        /// </summary>
        void DuplicatePipelineAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DuplicatePipelineAliasCommand_Execute");
            foreach (PipelineParameterAlias pa in SelPipelineAliases)
            {
                // Only Alias, Component, DescriptionAlias and Type are carried over. Any other
                // property of the source, including its Id, starts at the value a new
                // PipelineParameterAlias has.
                var na = new PipelineParameterAlias()
                {
                    Alias = pa.Alias,
                    Component = pa.Component,
                    DescriptionAlias = pa.DescriptionAlias,
                    Type = pa.Type
                };
                // Runs against the unsaved copy, before Create, so whatever it does to the copy is
                // in place before it is stored. No result is read from it here.
                CheckForDuplicatePipelineAlias(na);
                na.Create();
                // The copy is added to the bound collection right after it is created. The list is
                // then re-read once, after all copies are made.
                PipelineAliases.Add(na);
            }
            RefreshPipelineAliases();
        }
        #endregion

        #region GetAllTypesForPipelineAliasCommand
        public ICommand GetAllTypesForPipelineAliasCommand
        {
            get { return new RelayCommand(this.GetAllTypesForPipelineAliasCommand_Execute, this.GetAllTypesForPipelineAliasCommand_CanExecute); }
        }

        bool GetAllTypesForPipelineAliasCommand_CanExecute(object obj)
        {
            // Fetching all types needs a selected pipeline category with a positive Id, the same
            // rule as adding a pipeline alias.
            if (SelPipelineCategory.Id > 0)
            {
                return true;
            }
            return false;
        }

        void GetAllTypesForPipelineAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.GetAllTypesForPipelineAliasCommand_Execute");
            GetAllTypesForPipelineAlias();
        }
        #endregion

        #region AddTypeAliasCommand
        public ICommand AddTypeAliasCommand
        {
            get { return new RelayCommand(this.AddTypeAliasCommand_Execute, this.AddTypeAliasCommand_CanExecute); }
        }

        bool AddTypeAliasCommand_CanExecute(object obj)
        {
            // A type alias can be added only when the selected type category has an Id above zero.
            if (SelTypeCategory.Id > 0)
            {
                return true;
            }
            return false;
        }

        void AddTypeAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddTypeAliasCommand_Execute");
            var la = new TypeAlias();
            AddNewTypeAlias(la);
        }
        #endregion

        #region EditTypeAliasCommand
        public ICommand EditTypeAliasCommand
        {
            get { return new RelayCommand(this.EditTypeAliasCommand_Execute, this.EditTypeAliasCommand_CanExecute); }
        }

        bool EditTypeAliasCommand_CanExecute(object obj)
        {
            // Enabled only for exactly one selected type alias, because EditSelectedTypeAlias
            // edits a single item.
            if (SelTypeAliases.Count == 1)
            {
                return true;
            }
            return false;
        }

        void EditTypeAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditTypeAliasCommand_Execute");
            EditSelectedTypeAlias();
        }
        #endregion

        #region DeleteTypeAliasCommand
        public ICommand DeleteTypeAliasCommand
        {
            get { return new RelayCommand(this.DeleteTypeAliasCommand_Execute, this.DeleteTypeAliasCommand_CanExecute); }
        }

        bool DeleteTypeAliasCommand_CanExecute(object obj)
        {
            if (SelTypeAliases.Count > 0)
            {
                return true;
            }
            return false;
        }

        void DeleteTypeAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteTypeAliasCommand_Execute");
            // Asks before deleting. The prompt counts the selected type aliases, for example
            // "Delete (2) Type Aliases?" for two.
            if (MessageBox.Show($"Delete ({SelTypeAliases.Count}) Type Aliases?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                foreach (TypeAlias ta in SelTypeAliases)
                {
                    ta.Delete();
                }
                RefreshTypeAliases();
            }
        }
        #endregion

        #region DuplicateTypeAliasCommand
        public ICommand DuplicateTypeAliasCommand
        {
            get { return new RelayCommand(this.DuplicateTypeAliasCommand_Execute, this.DuplicateTypeAliasCommand_CanExecute); }
        }

        bool DuplicateTypeAliasCommand_CanExecute(object obj)
        {
            if (SelTypeAliases.Count > 0)
            {
                return true;
            }
            return false;
        }

        void DuplicateTypeAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DuplicateTypeAliasCommand_Execute");
            foreach (TypeAlias ta in SelTypeAliases)
            {
                // Only Alias, Component and Type are copied. Type aliases carry no
                // DescriptionAlias here, unlike the pipeline duplicate.
                var na = new TypeAlias()
                {
                    Alias = ta.Alias,
                    Component = ta.Component,
                    Type = ta.Type
                };
                // Runs the type-alias duplicate check on the copy before it is stored, following
                // the same order as the pipeline duplicate.
                CheckForDuplicateTypeAlias(na);
                na.Create();
                TypeAliases.Add(na);
            }
            RefreshTypeAliases();
        }
        #endregion

        #region GetAllTypesForTypeAliasCommand
        public ICommand GetAllTypesForTypeAliasCommand
        {
            get { return new RelayCommand(this.GetAllTypesForTypeAliasCommand_Execute, this.GetAllTypesForTypeAliasCommand_CanExecute); }
        }

        bool GetAllTypesForTypeAliasCommand_CanExecute(object obj)
        {
            // Uses the same positive-Id category rule as adding a type alias, so both buttons are
            // enabled or disabled together.
            if (SelTypeCategory.Id > 0)
            {
                return true;
            }
            return false;
        }

        void GetAllTypesForTypeAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.GetAllTypesForTypeAliasCommand_Execute");
            GetAllTypesForTypeAlias();
        }
        #endregion

        #region AddParameterAliasCommand
        public ICommand AddParameterAliasCommand
        {
            get { return new RelayCommand(this.AddParameterAliasCommand_Execute, this.AddParameterAliasCommand_CanExecute); }
        }

        bool AddParameterAliasCommand_CanExecute(object obj)
        {
            // A parameter alias can be added only when the selected parameter category has an Id
            // above zero.
            if (SelParameterCategory.Id > 0)
            {
                return true;
            }
            return false;
        }

        void AddParameterAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddParameterAliasCommand_Execute");
            var la = new ParameterAlias();
            AddNewParameterAlias(la);
        }
        #endregion

        #region EditParameterAliasCommand
        public ICommand EditParameterAliasCommand
        {
            get { return new RelayCommand(this.EditParameterAliasCommand_Execute, this.EditParameterAliasCommand_CanExecute); }
        }

        bool EditParameterAliasCommand_CanExecute(object obj)
        {
            // Enabled only for exactly one selected parameter alias, because
            // EditSelectedParameterAlias edits a single item.
            if (SelParameterAliases.Count == 1)
            {
                return true;
            }
            return false;
        }

        void EditParameterAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditParameterAliasCommand_Execute");
            EditSelectedParameterAlias();
        }
        #endregion

        #region DeleteParameterAliasCommand
        public ICommand DeleteParameterAliasCommand
        {
            get { return new RelayCommand(this.DeleteParameterAliasCommand_Execute, this.DeleteParameterAliasCommand_CanExecute); }
        }

        bool DeleteParameterAliasCommand_CanExecute(object obj)
        {
            if (SelParameterAliases.Count > 0)
            {
                return true;
            }
            return false;
        }

        void DeleteParameterAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteParameterAliasCommand_Execute");
            // Confirms with the number of selected parameter aliases. Each one is deleted only
            // after a Yes, and the list is refreshed once at the end.
            if (MessageBox.Show($"Delete ({SelParameterAliases.Count}) Parameter Aliases?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                foreach (ParameterAlias pa in SelParameterAliases)
                {
                    pa.Delete();
                }
                RefreshParameterAliases();
            }
        }
        #endregion

        #region DuplicateParameterAliasCommand
        public ICommand DuplicateParameterAliasCommand
        {
            get { return new RelayCommand(this.DuplicateParameterAliasCommand_Execute, this.DuplicateParameterAliasCommand_CanExecute); }
        }

        bool DuplicateParameterAliasCommand_CanExecute(object obj)
        {
            if (SelParameterAliases.Count > 0)
            {
                return true;
            }
            return false;
        }

        void DuplicateParameterAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DuplicateParameterAliasCommand_Execute");
            foreach (ParameterAlias pa in SelParameterAliases)
            {
                // Copies Alias, Component and Parameter from each selected parameter alias into a
                // new instance. All other properties keep the defaults of a new ParameterAlias.
                var na = new ParameterAlias()
                {
                    Alias = pa.Alias,
                    Component = pa.Component,
                    Parameter = pa.Parameter
                };
                // The duplicate check runs before Create, so the copy is checked before it reaches
                // the store.
                CheckForDuplicateParameterAlias(na);
                na.Create();
                ParameterAliases.Add(na);
            }
            RefreshParameterAliases();
        }
        #endregion

        #region GetAllTypesForParameterAliasCommand
        public ICommand GetAllTypesForParameterAliasCommand
        {
            get { return new RelayCommand(this.GetAllTypesForParameterAliasCommand_Execute, this.GetAllTypesForParameterAliasCommand_CanExecute); }
        }

        bool GetAllTypesForParameterAliasCommand_CanExecute(object obj)
        {
            // Fetching all types for parameter aliases uses the same positive-Id category rule as
            // adding one.
            if (SelParameterCategory.Id > 0)
            {
                return true;
            }
            return false;
        }

        void GetAllTypesForParameterAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.GetAllTypesForParameterAliasCommand_Execute");
            GetAllTypesForParameterAlias();
        }
        #endregion

        #region AddRoomAbbreviationCommand
        public ICommand AddRoomAbbreviationCommand
        {
            get { return new RelayCommand(this.AddRoomAbbreviationCommand_Execute, this.AddRoomAbbreviationCommand_CanExecute); }
        }

        bool AddRoomAbbreviationCommand_CanExecute(object obj)
        {
            // Always enabled. Room abbreviations are not grouped under a category, so there is no
            // category to check, unlike the alias tabs.
            return true;
        }

        void AddRoomAbbreviationCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddRoomAbbreviationCommand_Execute");
            var la = new RoomAbbreviation();
            AddNewRoomAbbreviation(la);
        }
        #endregion

        #region EditRoomAbbreviationCommand
        public ICommand EditRoomAbbreviationCommand
        {
            get { return new RelayCommand(this.EditRoomAbbreviationCommand_Execute, this.EditRoomAbbreviationCommand_CanExecute); }
        }

        bool EditRoomAbbreviationCommand_CanExecute(object obj)
        {
            // Enabled only for exactly one selected room abbreviation, because
            // EditSelectedRoomAbbreviation edits a single item.
            if (SelRoomAbbreviations.Count == 1)
            {
                return true;
            }
            return false;
        }

        void EditRoomAbbreviationCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditRoomAbbreviationCommand_Execute");
            EditSelectedRoomAbbreviation();
        }
        #endregion

        #region DeleteRoomAbbreviationCommand
        public ICommand DeleteRoomAbbreviationCommand
        {
            get { return new RelayCommand(this.DeleteRoomAbbreviationCommand_Execute, this.DeleteRoomAbbreviationCommand_CanExecute); }
        }

        bool DeleteRoomAbbreviationCommand_CanExecute(object obj)
        {
            if (SelRoomAbbreviations.Count > 0)
            {
                return true;
            }
            return false;
        }

        void DeleteRoomAbbreviationCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteRoomAbbreviationCommand_Execute");
            // The prompt counts the selected room abbreviations, for example "Delete (4) Rooms?"
            // for four. Only a Yes deletes them.
            if (MessageBox.Show($"Delete ({SelRoomAbbreviations.Count}) Rooms?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                foreach (RoomAbbreviation ra in SelRoomAbbreviations)
                {
                    ra.Delete();
                }
                RefreshRoomAbbreviations();
            }
        }
        #endregion

        #region DuplicateRoomAbbreviationCommand
        public ICommand DuplicateRoomAbbreviationCommand
        {
            get { return new RelayCommand(this.DuplicateRoomAbbreviationCommand_Execute, this.DuplicateRoomAbbreviationCommand_CanExecute); }
        }

        bool DuplicateRoomAbbreviationCommand_CanExecute(object obj)
        {
            if (SelRoomAbbreviations.Count > 0)
            {
                return true;
            }
            return false;
        }

        void DuplicateRoomAbbreviationCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DuplicateRoomAbbreviationCommand_Execute");
            foreach (RoomAbbreviation ra in SelRoomAbbreviations)
            {
                // Only Name and Abbreviation are copied into each new RoomAbbreviation.
                var na = new RoomAbbreviation()
                {
                    Name = ra.Name,
                    Abbreviation = ra.Abbreviation
                };
                // The duplicate check runs on the copy first, then the copy is stored and added to
                // the bound collection. A single refresh follows the loop.
                CheckForDuplicateRoomAbbreviation(na);
                na.Create();
                RoomAbbreviations.Add(na);
            }
            RefreshRoomAbbreviations();
        }
        #endregion

        #region GetAllRoomsCommand
        public ICommand GetAllRoomsCommand
        {
            get { return new RelayCommand(this.GetAllRoomsCommand_Execute, this.GetAllRoomsCommand_CanExecute); }
        }

        bool GetAllRoomsCommand_CanExecute(object obj)
        {
            // Always enabled, because gathering rooms does not depend on any selection in this
            // window.
            return true;
        }

        void GetAllRoomsCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.GetAllRoomsCommand_Execute");
            GetAllRooms();
        }
        #endregion

        #region ImportUnitCommand
        public ICommand ImportUnitCommand
        {
            get { return new RelayCommand(this.ImportUnitCommand_Execute, this.ImportUnitCommand_CanExecute); }
        }

        bool ImportUnitCommand_CanExecute(object obj)
        {
            return true;
        }

        void ImportUnitCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportUnitCommand_Execute");
            // The string key tells the shared ImportJSONFile routine which data set to read, here
            // "Unit".
            ImportJSONFile("Unit");
        }
        #endregion

        #region ExportUnitCommand
        public ICommand ExportUnitCommand
        {
            get { return new RelayCommand(this.ExportUnitCommand_Execute, this.ExportUnitCommand_CanExecute); }
        }

        bool ExportUnitCommand_CanExecute(object obj)
        {
            // Export is enabled only when UnitsList holds at least one unit, so an empty list
            // cannot be exported. Import is always enabled.
            if (UnitsList.Count > 0)
            {
                return true;
            }
            return false;
        }

        void ExportUnitCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ExportUnitCommand_Execute");
            // Uses the same "Unit" key as the import command, so export and import select the same
            // data set.
            ExportJSONFile("Unit");
        }
        #endregion

        #region ImportHandingCommand
        public ICommand ImportHandingCommand
        {
            get { return new RelayCommand(this.ImportHandingCommand_Execute, this.ImportHandingCommand_CanExecute); }
        }

        bool ImportHandingCommand_CanExecute(object obj)
        {
            return true;
        }

        void ImportHandingCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.ImportHandingCommand_Execute");
            // Reuses ImportJSONFile with the "Handing" key. Like the unit import, it is always
            // enabled.
            ImportJSONFile("Handing");
        }
        #endregion
    }
}
