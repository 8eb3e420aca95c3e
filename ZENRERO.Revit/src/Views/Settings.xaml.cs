/*
 * Code-behind for a WPF settings dialog in a Revit add-in. Almost all of its state lives in
 * dependency properties, so XAML bindings read and write the same values that the command handlers
 * use. Add commands for units, handings and level aliases open an editor dialog on a new blank
 * object; only when the editor returns true is the edited object created and the bound list
 * reloaded. Edit and delete commands work on the matching Sel* collections. Delete asks for
 * confirmation, removes each selected item, then reloads once. OK saves two settings groups before
 * closing the window with a true result.
 */
#region Namespaces
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using ZENRERO.Revit.Views.Helpers;
using static ZENRERO.Revit.App;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Business.Model;
using static ZENRERO.Revit.App.Logging;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Component = ZENRERO.Revit.Business.Component;
using Range = ZENRERO.Revit.Business.Range;
#endregion


namespace ZENRERO.Revit.Views
{
    using Unit = ZENRERO.Revit.Business.Unit;
    public partial class Settings : Window
    {
        #region Constants
        /// <summary>
        /// File-name suffixes for the JSON settings stores. Each keeps a leading backslash, so it
        /// can be appended straight to a folder path with no trailing separator: folder + UnitJson
        /// gives "&lt;folder&gt;\Units.json".
        /// </summary>
        public const string UnitJson             = @"\Units.json";
        public const string HandingJson          = @"\Handings.json";
        public const string LevelAliasJson       = @"\LevelAlias.json";
        public const string ConditionGroupsJson  = @"\ConditionGroups.json";
        public const string RangeGroupJson       = @"\RangeGroups.json";
        public const string QuantityFormulaJson  = @"\QuantityFormulas.json";
        public const string PipelineValueJson    = @"\PipelineValues.json";
        public const string TypeAliasJson        = @"\TypeAlias.json";
        public const string ParameterAliasJson   = @"\ParameterAlias.json";
        public const string RoomAbbreviationJson = @"\RoomAbbreviations.json";
        #endregion
        #region Member variables.

        /// <summary>
        /// Revit document the dialog works against; the add-level-alias command hands it to the
        /// level alias editor.
        /// </summary>
        public Document doc;
        /// <summary>
        /// Revit UI document for the same model, kept beside the database-level Document.
        /// </summary>
        public UIDocument uidoc;

        #endregion
        #region Properties and methods
        /// <summary>
        /// Each wrapper below only forwards to GetValue/SetValue on its registered dependency
        /// property, so bindings, styles and change notifications all go through the WPF property
        /// system instead of a plain field. The getter casts the stored object back to the declared
        /// type.
        /// </summary>
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }
        public string DatabasePath
        {
            get { return (string)GetValue(DatabasePathProperty); }
            set { SetValue(DatabasePathProperty, value); }
        }
        /// <summary>
        /// Upgrade flag stored as a bindable bool; the unboxing cast in the getter needs the
        /// registered default to be a bool, not null.
        /// </summary>
        public bool NeedUpgrade
        {
            get { return (bool)GetValue(NeedUpgradeProperty); }
            set { SetValue(NeedUpgradeProperty, value); }
        }
        public bool NeedDatabase
        {
            get { return (bool)GetValue(NeedDatabaseProperty); }
            set { SetValue(NeedDatabaseProperty, value); }
        }
        public string UnitFormat
        {
            get { return (string)GetValue(UnitFormatProperty); }
            set { SetValue(UnitFormatProperty, value); }
        }
        /// <summary>
        /// Unboxed with an (int) cast, so the stored value must be a boxed int; a boxed long or
        /// double would throw InvalidCastException.
        /// </summary>
        public int GlobalRoundingUnit
        {
            get { return (int)GetValue(GlobalRoundingUnitProperty); }
            set { SetValue(GlobalRoundingUnitProperty, value); }
        }
        /// <summary>
        /// Metric and imperial are held as two separate bools rather than one enum, so keeping them
        /// mutually exclusive is up to whatever sets them.
        /// </summary>
        public bool IsMetric
        {
            get { return (bool)GetValue(IsMetricProperty); }
            set { SetValue(IsMetricProperty, value); }
        }
        public bool IsImperial
        {
            get { return (bool)GetValue(IsImperialProperty); }
            set { SetValue(IsImperialProperty, value); }
        }
        public string VersionNumber
        {
            get { return (string)GetValue(VersionNumberProperty); }
            set { SetValue(VersionNumberProperty, value); }
        }
        public ObservableCollection<Component> Categories
        {
            get { return (ObservableCollection<Component>)GetValue(CategoriesProperty); }
            set { SetValue(CategoriesProperty, value); }
        }
        public ObservableCollection<Unit> UnitsList
        {
            get { return (ObservableCollection<Unit>)GetValue(UnitsListProperty); }
            set { SetValue(UnitsListProperty, value); }
        }
        /// <summary>
        /// Current unit selection; EditUnitCommand is enabled only when it holds exactly one item,
        /// and DeleteUnitCommand when it holds one or more.
        /// </summary>
        public ObservableCollection<Unit> SelUnits
        {
            get { return (ObservableCollection<Unit>)GetValue(SelUnitsProperty); }
            set { SetValue(SelUnitsProperty, value); }
        }
        public ObservableCollection<SwingAlias> SwingAlias
        {
            get { return (ObservableCollection<SwingAlias>)GetValue(SwingAliasProperty); }
            set { SetValue(SwingAliasProperty, value); }
        }
        public ObservableCollection<SwingAlias> Handings
        {
            get { return (ObservableCollection<SwingAlias>)GetValue(HandingsProperty); }
            set { SetValue(HandingsProperty, value); }
        }
       
        /// <summary>
        /// Current handing selection; the edit and delete handing commands count it in the same way
        /// as SelUnits.
        /// </summary>
        public ObservableCollection<SwingAlias> SelHandings
        {
            get { return (ObservableCollection<SwingAlias>)GetValue(SelHandingsProperty); }
            set { SetValue(SelHandingsProperty, value); }
        }
        /// <summary>
        /// Single handing object exposed for binding, separate from the SelHandings
        /// multi-selection.
        /// </summary>
        public SwingAlias ModifyHanding
        {
            get { return (SwingAlias)GetValue(ModifyHandingProperty); }
            set { SetValue(ModifyHandingProperty, value); }
        }
        /// <summary>
        /// Choices offered for the rounding unit; SelRoundingUnit holds the one currently picked.
        /// </summary>
        public ObservableCollection<EnumModel> RoundingUnit
        {
            get { return (ObservableCollection<EnumModel>)GetValue(RoundingUnitProperty); }
            set { SetValue(RoundingUnitProperty, value); }
        }
        /// <summary>
        /// Changes to this value can trigger OnSelRoundingUnitChanged, which lets the dialog
        /// refresh dependent data whenever the picked rounding unit changes.
        /// </summary>
        public EnumModel SelRoundingUnit
        {
            get { return (EnumModel)GetValue(SelRoundingUnitProperty); }
            set { SetValue(SelRoundingUnitProperty, value); }
        }
        /// <summary>
        /// Static because PropertyChangedCallback delegates are static. The changed object arrives
        /// as d and is cast back to Settings, so the per-instance RoundingUnitUpdate can run; a
        /// property registered on any other owner type would make this cast throw.
        /// </summary>
        static void OnSelRoundingUnitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (Settings)d;
            owner.RoundingUnitUpdate();
        }
        /// <summary>
        /// Collection of EnumModel values, despite the singular Sel prefix; the code here never
        /// assigns it.
        /// </summary>
        public ObservableCollection<EnumModel> SelRoundingValue
        {
            get { return (ObservableCollection<EnumModel>)GetValue(SelRoundingValueProperty); }
            set { SetValue(SelRoundingValueProperty, value); }
        }
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        public ObservableCollection<LevelAlias> LevelAliases
        {
            get { return (ObservableCollection<LevelAlias>)GetValue(LevelAliasesProperty); }
            set { SetValue(LevelAliasesProperty, value); }
        }
        public ObservableCollection<LevelAlias> SelLevelAliases
        {
            get { return (ObservableCollection<LevelAlias>)GetValue(SelLevelAliasesProperty); }
            set { SetValue(SelLevelAliasesProperty, value); } 
        }
        /// <summary>
        /// Bindable bool flag, one per alias or group table, so the view can react to whether that
        /// table is present.
        /// </summary>
        public bool LevelAliasTableExists
        {
            get { return (bool)GetValue(LevelAliasTableExistsProperty); }
            set { SetValue(LevelAliasTableExistsProperty, value); }
        }
        public ObservableCollection<ConditionGroup> ConditionGroups
        {
            get { return (ObservableCollection<ConditionGroup>)GetValue(ConditionGroupsProperty); }
            set { SetValue(ConditionGroupsProperty, value); }
        }
        public ObservableCollection<ConditionGroup> SelConditionGroups
        {
            get { return (ObservableCollection<ConditionGroup>)GetValue(SelConditionGroupsProperty); }
            set { SetValue(SelConditionGroupsProperty, value); }
        }
        public bool ConditionGroupsTableExists
        {
            get { return (bool)GetValue(ConditionGroupsTableExistsProperty); }
            set { SetValue(ConditionGroupsTableExistsProperty, value); }
        }
        public bool RangeGroupsTableExists
        {
            get { return (bool)GetValue(RangeGroupsTableExistsProperty); }
            set { SetValue(RangeGroupsTableExistsProperty, value); }
        }
        
        public ObservableCollection<RangeGroup> RangeGroups
        {
            get { return (ObservableCollection<RangeGroup>)GetValue(RangeGroupsProperty); }
            set { SetValue(RangeGroupsProperty, value); }
        }
        /// <summary>
        /// Single selected range group, while SelRanges holds the ranges selection as a collection.
        /// </summary>
        public RangeGroup SelRangeGroup
        {
            get { return (RangeGroup)GetValue(SelRangeGroupProperty); }
            set { SetValue(SelRangeGroupProperty, value); }
        }
        public ObservableCollection<Range> SelRanges
        {
            get { return (ObservableCollection<Range>)GetValue(SelRangesProperty); }
            set { SetValue(SelRangesProperty, value); }
        }
        public bool FormulasTableExists
        {
            get { return (bool)GetValue(FormulasTableExistsProperty); }
            set { SetValue(FormulasTableExistsProperty, value); }
        }
        public ObservableCollection<Formula> Formulas
        {
            get { return (ObservableCollection<Formula>)GetValue(FormulasProperty); }
            set { SetValue(FormulasProperty, value); }
        }
        
        public ObservableCollection<Formula> SelFormulas
        {
            get { return (ObservableCollection<Formula>)GetValue(SelFormulasProperty); }
            set { SetValue(SelFormulasProperty, value); }
        }
        public string PipelineSitePath
        {
            get { return (string)GetValue(PipelineSitePathProperty); }
            set { SetValue(PipelineSitePathProperty, value); }
        }
        public string PipelineUser
        {
            get { return (string)GetValue(PipelineUserProperty); }
            set { SetValue(PipelineUserProperty, value); }
        }
        /// <summary>
        /// Bindable password string, separate from the PipelinePWBox control that the save-site
        /// validation reads.
        /// </summary>
        public string PipelinePass
        {
            get { return (string)GetValue(PipelinePassProperty); }
            set { SetValue(PipelinePassProperty, value); }
        }
        public bool IsHouseType
        {
            get { return (bool)GetValue(IsHouseTypeProperty); }
            set { SetValue(IsHouseTypeProperty, value); }
        }
        public bool IsJobType
        {
            get { return (bool)GetValue(IsJobTypeProperty); }
            set { SetValue(IsJobTypeProperty, value); }
        }
        /// <summary>
        /// Numeric asset identifier; the getter unboxes with an (int) cast, so the registered
        /// default must be an int.
        /// </summary>
        public int PipelineAssetID
        {
            get { return (int)GetValue(PipelineAssetIDProperty); }
            set { SetValue(PipelineAssetIDProperty, value); }
        }
        public string PipelineAssetCode
        {
            get { return (string)GetValue(PipelineAssetCodeProperty); }
            set { SetValue(PipelineAssetCodeProperty, value); }
        }
        public string PipelineAssetName
        {
            get { return (string)GetValue(PipelineAssetNameProperty); }
            set { SetValue(PipelineAssetNameProperty, value); }
        }
        public string PipelineAssetType
        {
            get { return (string)GetValue(PipelineAssetTypeProperty); }
            set { SetValue(PipelineAssetTypeProperty, value); }
        }
        public string PipelineAuthentication
        {
            get { return (string)GetValue(PipelineAuthenticationProperty); }
            set { SetValue(PipelineAuthenticationProperty, value); }
        }
        /// <summary>
        /// Bindable connection flag, kept apart from PipelineErrorMessage, which the save-site
        /// validation writes.
        /// </summary>
        public bool PipelineConnected
        {
            get { return (bool)GetValue(PipelineConnectedProperty); }
            set { SetValue(PipelineConnectedProperty, value); }
        }
        public string PipelineVersionNumber
        {
            get { return (string)GetValue(PipelineVersionNumberProperty); }
            set { SetValue(PipelineVersionNumberProperty, value); }
        }
        public bool PipelineMinReqMet
        {
            get { return (bool)GetValue(PipelineMinReqMetProperty); }
            set { SetValue(PipelineMinReqMetProperty, value); }
        }
        /// <summary>
        /// Text written as a side effect of SavePipelineSiteCommand_CanExecute, so it changes each
        /// time WPF re-queries that command.
        /// </summary>
        public string PipelineErrorMessage
        {
            get { return (string)GetValue(PipelineErrorMessageProperty); }
            set { SetValue(PipelineErrorMessageProperty, value); }
        }
        public bool PipelineAliasTableExists
        {
            get { return (bool)GetValue(PipelineAliasTableExistsProperty); }
            set { SetValue(PipelineAliasTableExistsProperty, value); }
        }
        public ObservableCollection<Component> AliasCategories
        {
            get { return (ObservableCollection<Component>)GetValue(AliasCategoriesProperty); }
            set { SetValue(AliasCategoriesProperty, value); }
        }
        /// <summary>
        /// Category whose pipeline parameter aliases are in focus. SelTypeCategory and
        /// SelParameterCategory below do the same for type and parameter aliases.
        /// </summary>
        public Component SelPipelineCategory
        {
            get { return (Component)GetValue(SelPipelineCategoryProperty); }
            set { SetValue(SelPipelineCategoryProperty, value); }
        }
        public ObservableCollection<PipelineParameterAlias> PipelineAliases
        {
            get { return (ObservableCollection<PipelineParameterAlias>)GetValue(PipelineAliasesProperty); }
            set { SetValue(PipelineAliasesProperty, value); }
        }
        public ObservableCollection<PipelineParameterAlias> SelPipelineAliases
        {
            get { return (ObservableCollection<PipelineParameterAlias>)GetValue(SelPipelineAliasesProperty); }
            set { SetValue(SelPipelineAliasesProperty, value); }
        }
        public Component SelTypeCategory
        {
            get { return (Component)GetValue(SelTypeCategoryProperty); }
            set { SetValue(SelTypeCategoryProperty, value); }
        }
        public ObservableCollection<TypeAlias> TypeAliases
        {
            get { return (ObservableCollection<TypeAlias>)GetValue(TypeAliasesProperty); }
            set { SetValue(TypeAliasesProperty, value); }
        }
        public ObservableCollection<TypeAlias> SelTypeAliases
        {
            get { return (ObservableCollection<TypeAlias>)GetValue(SelTypeAliasesProperty); }
            set { SetValue(SelTypeAliasesProperty, value); }
        }

        public Component SelParameterCategory
        {
            get { return (Component)GetValue(SelParameterCategoryProperty); }
            set { SetValue(SelParameterCategoryProperty, value); }
        }
        public ObservableCollection<ParameterAlias> ParameterAliases
        {
            get { return (ObservableCollection<ParameterAlias>)GetValue(ParameterAliasesProperty); }
            set { SetValue(ParameterAliasesProperty, value); }
        }
        public ObservableCollection<ParameterAlias> SelParameterAliases
        {
            get { return (ObservableCollection<ParameterAlias>)GetValue(SelParameterAliasesProperty); }
            set { SetValue(SelParameterAliasesProperty, value); }
        }
        public ObservableCollection<RoomAbbreviation> RoomAbbreviations
        {
            get { return (ObservableCollection<RoomAbbreviation>)GetValue(RoomAbbreviationsProperty); }
            set { SetValue(RoomAbbreviationsProperty, value); }
        }
        public ObservableCollection<RoomAbbreviation> SelRoomAbbreviations
        {
            get { return (ObservableCollection<RoomAbbreviation>)GetValue(SelRoomAbbreviationsProperty); }
            set { SetValue(SelRoomAbbreviationsProperty, value); }
        }
        /// <summary>
        /// Yes and No for auto upload are two independent bools, like IsMetric and IsImperial,
        /// rather than one value.
        /// </summary>
        public bool AutoUploadPLYes
        {
            get { return (bool)GetValue(AutoUploadPLYesProperty); }
            set { SetValue(AutoUploadPLYesProperty, value); }
        }
        public bool AutoUploadPLNo
        {
            get { return (bool)GetValue(AutoUploadPLNoProperty); }
            set { SetValue(AutoUploadPLNoProperty, value); }
        }
        public bool UseAliasAsPhaseCode
        {
            get { return (bool)GetValue(UseAliasAsPhaseCodeProperty); }
            set { SetValue(UseAliasAsPhaseCodeProperty, value); }
        }
        /// <summary>
        /// Output choices held as independent check flags, so any combination of them can be true
        /// at the same time.
        /// </summary>
        public bool LotSpecIsChecked
        {
            get { return (bool)GetValue(LotSpecIsCheckedProperty); }
            set { SetValue(LotSpecIsCheckedProperty,value); }
        }
        public bool RDOIsChecked
        {
            get { return (bool)GetValue(RDOIsCheckedProperty); }
            set { SetValue(RDOIsCheckedProperty, value); }
        }
        public bool XMLIsChecked
        {
            get { return (bool)GetValue(XMLIsCheckedProperty); }
            set { SetValue(XMLIsCheckedProperty, value); }
        }
        public bool ExcelIsChecked
        {
            get { return (bool)GetValue(ExcelIsCheckedProperty); }
            set { SetValue(ExcelIsCheckedProperty, value); }
        }
        public bool OptionSetCodeIsChecked
        {
            get { return (bool)GetValue(OptionSetCodeIsCheckedProperty); }
            set { SetValue(OptionSetCodeIsCheckedProperty, value); }
        }
        public bool OptionSetNameIsChecked
        {
            get { return (bool)GetValue(OptionSetNameIsCheckedProperty); }
            set { SetValue(OptionSetNameIsCheckedProperty, value); }
        }
        public bool IsLotSpecInstalled
        {
            get { return (bool)GetValue(IsLotSpecInstalledProperty); }
            set { SetValue(IsLotSpecInstalledProperty, value); }
        }
        public bool IsMultiHouse
        {
            get { return (bool)GetValue(IsMultiHouseProperty); }
            set { SetValue(IsMultiHouseProperty, value); }
        }



        /// <summary>
        /// Ok Command
        /// </summary>
        public ICommand OkCommand
        {
            // The getter builds a new RelayCommand on every read, so bindings that read it at
            // different times get different command instances. The same holds for every command
            // property in this class.
            get { return new Views.Helpers.RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
        }
        private bool OkCommand_CanExecute(object obj)
        {
            // OK is always enabled; the handler does no validation before saving.
            return true;
        }
        private void OkCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.OkCommand_Execute");
            
            // Option management settings are saved first and file generation settings second; the
            // dialog result is set only after both calls return, so an exception in either leaves
            // the window open.
            SaveOptionManagementMethodSettings();

            SaveFileGenerationSettings();

            // Exit this form
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel Command
        /// </summary>
        public ICommand CancelCommand
        {
            get { return new Views.Helpers.RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute); }
        }
        private bool CancelCommand_CanExecute(object obj)
        {
            return true;
        }
        private void CancelCommand_Execute(object obj)
        {
            // Setting DialogResult to false closes a modal window and makes ShowDialog return
            // false; the following Close call covers the case where the window is not modal.
            this.DialogResult = false;
            this.Close();
        }



        public ICommand SavePipelineSiteCommand
        {
            // Enablement for this command runs a chain of input checks each time WPF re-queries
            // it, and each check also writes the error text shown to the user.
            get { return new Views.Helpers.RelayCommand(SavePipelineSiteCommand_Execute, SavePipelineSiteCommand_CanExecute); }
        }
        private bool SavePipelineSiteCommand_CanExecute(object obj)
        {
            // Each field is tested first with IsNullOrWhiteSpace, which also catches null, so the
            // StartsWith and EndsWith calls that follow never run on a null string. Only the first
            // failing rule sets the message: " https" passes the blank check and then fails the
            // leading-space rule.
            if (string.IsNullOrWhiteSpace(this.PipelineSitePath))
            {
                this.PipelineErrorMessage = "Pipeline URL is missing.";
                return false;
            }
            else if (this.PipelineSitePath.StartsWith(" "))
            {
                // A leading or trailing space blocks saving instead of being trimmed, so the user
                // has to remove it by hand.
                this.PipelineErrorMessage = "Pipeline URL cannot save with a space at the start.";
                return false;
            }
            else if (this.PipelineSitePath.EndsWith(" "))
            {
                this.PipelineErrorMessage = "Pipeline URL cannot save with a space at the end.";
                return false;
            }
            else if (string.IsNullOrWhiteSpace(this.PipelineUser))
            {
                // The user name is checked only after the URL passes every URL rule, so at most
                // one message is shown at a time, always for the first failing field.
                this.PipelineErrorMessage = "Pipeline Username is missing.";
                return false;
            }
            else if (this.PipelineUser.StartsWith(" "))
            {
                this.PipelineErrorMessage = "Pipeline User cannot save with a space at the start.";
                return false;
            }
            else if (this.PipelineUser.EndsWith(" "))
            {
                this.PipelineErrorMessage = "Pipeline User cannot save with a space at the end.";
                return false;
            }
            else if (string.IsNullOrWhiteSpace(PipelinePWBox.Password))
            {
                // The password is read straight from the PasswordBox control rather than from the
                // PipelinePass property, and only a blank or whitespace-only password fails. A
                // password with surrounding spaces is accepted.
                this.PipelineErrorMessage = "Pipeline User password is missing.";
                return false;
            }
            else
            {
                // Passing all checks clears any earlier message and enables the command.
                this.PipelineErrorMessage = "";
                return true;
            }
        }
        private void SavePipelineSiteCommand_Execute(object obj)
        {
            
        }



        public ICommand AddUnitCommand
        {
            // Adding a unit is always enabled; nothing has to be selected first.
            get { return new Views.Helpers.RelayCommand(AddUnitCommand_Execute, AddUnitCommand_CanExecute); }
        }
        private bool AddUnitCommand_CanExecute(object obj)
        {
            return true;
        }
        private void AddUnitCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddUnitCommand_Execute");
            // Starts from a blank Unit, so the editor opens with empty fields.
            Unit selUnit = new Unit();
            EditUnit editUnit = new EditUnit(selUnit);

            // ShowDialog returns bool?, so comparing with true treats both false and null as
            // cancel, and nothing is created.
            if (editUnit.ShowDialog() == true)
            {
                // The result is taken from the editor's ModifiedUnit rather than from selUnit, so
                // the object passed in is not assumed to be the one edited.
                var unitMod = editUnit.ModifiedUnit;
                // Unit's Create takes the unit as an argument, so the edited object passes itself
                // in.
                unitMod.Create(unitMod);
                // The unit list is reloaded only after Create returns, so the grid shows the
                // stored units including the new one.
                LoadUnits();
            }
        }

        public ICommand EditUnitCommand
        {
            get { return new Views.Helpers.RelayCommand(EditUnitCommand_Execute, EditUnitCommand_CanExecute); }
        }
        private bool EditUnitCommand_CanExecute(object obj)
        {
            // Editing needs exactly one selected unit; with zero or with two or more selected the
            // command stays disabled.
            if (SelUnits.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditUnitCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditUnitCommand_Execute");
            // The real work is delegated to EditSelectedUnit, so the edit flow can be shared with
            // other triggers.
            EditSelectedUnit();
        }




        public ICommand DeleteUnitCommand
        {
            get { return new Views.Helpers.RelayCommand(DeleteUnitCommand_Execute, DeleteUnitCommand_CanExecute); }
        }
        private bool DeleteUnitCommand_CanExecute(object obj)
        {
            // Deleting works on one or more selected units; an empty selection disables the
            // command.
            if (SelUnits.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteUnitCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteUnitCommand_Execute");
            // The count in the prompt comes from SelUnits at the moment of asking: three selected
            // gives "Delete (3) Units?".
            MessageBoxResult result = System.Windows.MessageBox.Show("Delete (" + SelUnits.Count.ToString() + ") Units?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Process message box results 
            switch (result)
            {
                case MessageBoxResult.Yes:

                    // Every selected unit is deleted one by one, and LoadUnits runs once after the
                    // loop rather than after each delete.
                    foreach (Unit unitDel in SelUnits)
                    {
                        unitDel.Delete(unitDel);
                    }
                    LoadUnits();
                    break;

                // Choosing No leaves the data and the selection unchanged.
                case MessageBoxResult.No:


                    break;
            }
        }



        public ICommand AddHandingCommand
        {
            get { return new Views.Helpers.RelayCommand(AddHandingCommand_Execute, AddHandingCommand_CanExecute); }
        }
        /// <summary>
        /// Adding a handing is always enabled.
        /// </summary>
        private bool AddHandingCommand_CanExecute(object obj)
        {
            return true;
        }
        private void AddHandingCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddHandingCommand_Execute");
            // Handings are modelled as SwingAlias objects; a blank one seeds the editor dialog.
            SwingAlias selHanding = new SwingAlias();
            EditHanding editHanding = new EditHanding(selHanding);

            // As with units, only an explicit true from the editor leads to Create; false or null
            // discards the edit.
            if (editHanding.ShowDialog() == true)
            {
                var handMod = editHanding.ModifiedHanding;
                // Unlike Unit, SwingAlias has a Create that takes no arguments and acts on the
                // object itself.
                handMod.Create();
                // Reloading goes through RefreshHandingCategories rather than a plain list reload.
                RefreshHandingCategories();
            }
        }

        public ICommand EditHandingCommand
        {
            get { return new Views.Helpers.RelayCommand(EditHandingCommand_Execute, EditHandingCommand_CanExecute); }
        }
        private bool EditHandingCommand_CanExecute(object obj)
        {
            // Editing needs exactly one selected handing.
            if (SelHandings.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditHandingCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditHandingCommand_Execute");
            // After the edit returns, keyboard focus goes back to the handings grid so the user
            // can keep working in it.
            EditSelectedHanding();
            dgHandings.Focus();

        }

       

        public ICommand DeleteHandingCommand
        {
            get { return new Views.Helpers.RelayCommand(DeleteHandingCommand_Execute, DeleteHandingCommand_CanExecute); }
        }
        private bool DeleteHandingCommand_CanExecute(object obj)
        {
            // Deleting needs at least one selected handing.
            if (SelHandings.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void DeleteHandingCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.DeleteHandingCommand_Execute");
            // The prompt shows the selection count, so two selected reads "Delete (2) Handing?".
            MessageBoxResult result = System.Windows.MessageBox.Show("Delete (" + SelHandings.Count.ToString() + ") Handing?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Process message box results 
            switch (result)
            {
                case MessageBoxResult.Yes:

                    // Each selected handing deletes itself through the no-argument Delete, then
                    // the handing data is refreshed once after the loop.
                    foreach (SwingAlias handDel in SelHandings)
                    {
                        handDel.Delete();
                    }
                    RefreshHandingCategories();
                    break;

                // No closes the prompt without touching the handings.
                case MessageBoxResult.No:


                    break;
            }
        }



        public ICommand AddLevelAliasCommand
        {
            get { return new Views.Helpers.RelayCommand(AddLevelAliasCommand_Execute, AddLevelAliasCommand_CanExecute); }
        }
        /// <summary>
        /// Adding a level alias is always enabled.
        /// </summary>
        private bool AddLevelAliasCommand_CanExecute(object obj)
        {
            return true;
        }
        private void AddLevelAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.AddLevelAliasCommand_Execute");
            LevelAlias selLevelAlias = new LevelAlias();
            // Besides the blank alias, the editor gets the Revit document and the current alias
            // collection, so it can use both the model and the existing aliases while editing.
            EditLevelAlias edit = new EditLevelAlias(selLevelAlias, doc, LevelAliases);

            // Only a true result from the editor leads to Create and a refresh; a cancel leaves
            // the stored aliases unchanged.
            if (edit.ShowDialog() == true)
            {
                var Mod = edit.ModifiedLevelAlias;
                // The edited alias creates itself without arguments, and RefreshLevelAliases then
                // reloads the bound collection.
                Mod.Create();
                RefreshLevelAliases();
            }
        }

        public ICommand EditLevelAliasCommand
        {
            get { return new Views.Helpers.RelayCommand(EditLevelAliasCommand_Execute, EditLevelAliasCommand_CanExecute); }
        }
        private bool EditLevelAliasCommand_CanExecute(object obj)
        {
            // Editing needs exactly one selected level alias.
            if (SelLevelAliases.Count == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void EditLevelAliasCommand_Execute(object obj)
        {
            Logger.LogDebug("Settings.EditLevelAliasCommand_Execute");
            // Work is delegated to EditSelectedLevelAlias, the same way as for units.
            EditSelectedLevelAlias();
        }


        public ICommand DeleteLevelAliasCommand
        {
            get { return new Views.Helpers.RelayCommand(DeleteLevelAliasCommand_Execute, DeleteLevelAliasCommand_CanExecute); }
        }
        private bool DeleteLevelAliasCommand_CanExecute(object obj)
        {
            // Deleting level aliases needs one or more selected.
            if (SelLevelAliases.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
