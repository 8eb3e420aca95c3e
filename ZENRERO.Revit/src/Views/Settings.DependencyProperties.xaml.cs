/*
 * Registers the WPF dependency properties that the Settings window exposes to its XAML bindings.
 * They cover database state, units and rounding, the swing, level, type, parameter and pipeline
 * alias tables, condition and range groups, formulas, room abbreviations, pipeline connection
 * details and export choices. Each field ties a registered name and value type to Settings as
 * owner, and WPF stores the values separately for each window instance. None of these
 * registrations supplies a default, so strings and collections start as null, bools as false and
 * ints as 0 until other code sets them. Only SelRoundingUnit carries metadata, a static change
 * callback.
 */
using Autodesk.Revit.UI;
using Microsoft.Win32;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Business.Model;
using ZENRERO.Revit.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ZENRERO.Revit.Views
{
    public partial class Settings : Window
    {
        #region DependencyProperties ///////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Register throws if a name is registered twice for the same owner type, so every name
        /// string in this region must stay unique within Settings; bindings find a property by this
        /// string, not by the field name.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(Settings));
        public static readonly DependencyProperty DatabasePathProperty =
            DependencyProperty.Register("DatabasePath", typeof(string), typeof(Settings));
        /// <summary>
        /// NeedUpgrade and NeedDatabase are separate flags and both start false, so anything bound
        /// to them reports neither state until code sets one.
        /// </summary>
        public static readonly DependencyProperty NeedUpgradeProperty =
            DependencyProperty.Register("NeedUpgrade", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty NeedDatabaseProperty =
            DependencyProperty.Register("NeedDatabase", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty UnitFormatProperty =
            DependencyProperty.Register("UnitFormat", typeof(string), typeof(Settings));
        /// <summary>
        /// GlobalRoundingUnit is a plain int that starts at 0, while the rounding choices further
        /// down are EnumModel objects; nothing in these registrations links the int to them.
        /// </summary>
        public static readonly DependencyProperty GlobalRoundingUnitProperty =
            DependencyProperty.Register("GlobalRoundingUnit", typeof(int), typeof(Settings));
        /// <summary>
        /// IsMetric and IsImperial are two independent bools: registration does not keep them
        /// opposite, so both read false until code sets one.
        /// </summary>
        public static readonly DependencyProperty IsMetricProperty =
            DependencyProperty.Register("IsMetric", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty IsImperialProperty =
            DependencyProperty.Register("IsImperial", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty VersionNumberProperty =
            DependencyProperty.Register("VersionNumber", typeof(string), typeof(Settings));
        /// <summary>
        /// The property holds a reference to the collection. Assigning a new collection raises a
        /// property change, while items added to or removed from the current one are reported only
        /// through the collection's own CollectionChanged event.
        /// </summary>
        public static readonly DependencyProperty CategoriesProperty =
            DependencyProperty.Register("Categories", typeof(ObservableCollection<ZENRERO.Revit.Business.Component>), typeof(Settings));
        public static readonly DependencyProperty UnitsListProperty =
            DependencyProperty.Register("UnitsList", typeof(ObservableCollection<ZENRERO.Revit.Business.Unit>), typeof(Settings));
        /// <summary>
        /// SelUnits has the same element type as UnitsList but is a property of its own with its
        /// own collection reference, and it starts as null rather than as an empty collection.
        /// </summary>
        public static readonly DependencyProperty SelUnitsProperty =
            DependencyProperty.Register("SelUnits", typeof(ObservableCollection<ZENRERO.Revit.Business.Unit>), typeof(Settings));
        public static readonly DependencyProperty SwingAliasProperty =
            DependencyProperty.Register("SwingAlias", typeof(ObservableCollection<ZENRERO.Revit.Business.SwingAlias>), typeof(Settings));
        /// <summary>
        /// Handings and SelHandings hold the same SwingAlias item type as the SwingAlias property,
        /// while ModifyHanding holds a single SwingAlias instead of a collection.
        /// </summary>
        public static readonly DependencyProperty HandingsProperty =
            DependencyProperty.Register("Handings", typeof(ObservableCollection<ZENRERO.Revit.Business.SwingAlias>), typeof(Settings));
        public static readonly DependencyProperty SelHandingsProperty =
            DependencyProperty.Register("SelHandings", typeof(ObservableCollection<ZENRERO.Revit.Business.SwingAlias>), typeof(Settings));
        public static readonly DependencyProperty ModifyHandingProperty =
            DependencyProperty.Register("ModifyHanding", typeof(ZENRERO.Revit.Business.SwingAlias), typeof(Settings));
        public static readonly DependencyProperty RoundingUnitProperty =
            DependencyProperty.Register("RoundingUnit", typeof(ObservableCollection<ZENRERO.Revit.Business.Model.EnumModel>), typeof(Settings));
        /// <summary>
        /// WPF calls the static OnSelRoundingUnitChanged whenever the effective value of
        /// SelRoundingUnit changes on a Settings instance, passing that instance with the old and
        /// new EnumModel; assigning the value it already holds raises no callback. Because the
        /// callback is static, it must cast its DependencyObject argument back to Settings to reach
        /// instance state.
        /// </summary>
        public static readonly DependencyProperty SelRoundingUnitProperty =
            DependencyProperty.Register("SelRoundingUnit", typeof(ZENRERO.Revit.Business.Model.EnumModel), typeof(Settings), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSelRoundingUnitChanged)));
        /// <summary>
        /// SelRoundingValue is a collection of EnumModel, unlike SelRoundingUnit above, which holds
        /// one EnumModel.
        /// </summary>
        public static readonly DependencyProperty SelRoundingValueProperty =
            DependencyProperty.Register("SelRoundingValue", typeof(ObservableCollection<ZENRERO.Revit.Business.Model.EnumModel>), typeof(Settings));
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(Settings));
        public static readonly DependencyProperty LevelAliasesProperty =
            DependencyProperty.Register("LevelAliases", typeof(ObservableCollection<ZENRERO.Revit.Business.LevelAlias>), typeof(Settings));
        public static readonly DependencyProperty SelLevelAliasesProperty =
            DependencyProperty.Register("SelLevelAliases", typeof(ObservableCollection<ZENRERO.Revit.Business.LevelAlias>), typeof(Settings));
        /// <summary>
        /// LevelAliasTableExists and the other TableExists flags below all start false, so any view
        /// bound to them reads false until code sets them.
        /// </summary>
        public static readonly DependencyProperty LevelAliasTableExistsProperty =
            DependencyProperty.Register("LevelAliasTableExists", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty ConditionGroupsProperty =
            DependencyProperty.Register("ConditionGroups", typeof(ObservableCollection<ZENRERO.Revit.Business.ConditionGroup>), typeof(Settings));
        public static readonly DependencyProperty SelConditionGroupsProperty =
            DependencyProperty.Register("SelConditionGroups", typeof(ObservableCollection<ZENRERO.Revit.Business.ConditionGroup>), typeof(Settings));
        public static readonly DependencyProperty ConditionGroupsTableExistsProperty =
            DependencyProperty.Register("ConditionGroupsTableExists", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty RangeGroupsTableExistsProperty =
            DependencyProperty.Register("RangeGroupsTableExists", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty RangeGroupsProperty =
            DependencyProperty.Register("RangeGroups", typeof(ObservableCollection<ZENRERO.Revit.Business.RangeGroup>), typeof(Settings));
        /// <summary>
        /// SelRangeGroup holds one RangeGroup, and SelRanges below is a separate collection of
        /// Range items; these registrations do not derive one from the other.
        /// </summary>
        public static readonly DependencyProperty SelRangeGroupProperty =
            DependencyProperty.Register("SelRangeGroup", typeof(ZENRERO.Revit.Business.RangeGroup), typeof(Settings));
        public static readonly DependencyProperty SelRangesProperty =
            DependencyProperty.Register("SelRanges", typeof(ObservableCollection<ZENRERO.Revit.Business.Range>), typeof(Settings));
        public static readonly DependencyProperty FormulasTableExistsProperty =
            DependencyProperty.Register("FormulasTableExists", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty FormulasProperty =
            DependencyProperty.Register("Formulas", typeof(ObservableCollection<ZENRERO.Revit.Business.Formula>), typeof(Settings));
        public static readonly DependencyProperty SelFormulasProperty =
            DependencyProperty.Register("SelFormulas", typeof(ObservableCollection<ZENRERO.Revit.Business.Formula>), typeof(Settings));
        /// <summary>
        /// The field is named PipelineSitePathProperty but registers the name "PipelinePath". XAML
        /// bindings must use "PipelinePath", while code reaches the value through this field.
        /// </summary>
        public static readonly DependencyProperty PipelineSitePathProperty =
            DependencyProperty.Register("PipelinePath", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineUserProperty =
            DependencyProperty.Register("PipelineUser", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelinePassProperty =
            DependencyProperty.Register("PipelinePass", typeof(string), typeof(Settings));
        /// <summary>
        /// IsHouseType and IsJobType are independent bools; registration alone lets both be true or
        /// both be false.
        /// </summary>
        public static readonly DependencyProperty IsHouseTypeProperty =
            DependencyProperty.Register("IsHouseType", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty IsJobTypeProperty =
            DependencyProperty.Register("IsJobType", typeof(bool), typeof(Settings));
        /// <summary>
        /// PipelineAssetID is an int and starts at 0 until code sets it, while the code, name and
        /// type of the asset below are strings that start as null.
        /// </summary>
        public static readonly DependencyProperty PipelineAssetIDProperty =
            DependencyProperty.Register("PipelineAssetID", typeof(int), typeof(Settings));
        public static readonly DependencyProperty PipelineAssetCodeProperty =
            DependencyProperty.Register("PipelineAssetCode", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineAssetNameProperty =
            DependencyProperty.Register("PipelineAssetName", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineAssetTypeProperty =
            DependencyProperty.Register("PipelineAssetType", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineAuthenticationProperty =
            DependencyProperty.Register("PipelineAuthentication", typeof(string), typeof(Settings));
        /// <summary>
        /// PipelineConnected and PipelineMinReqMet are separate flags, so one can be true while the
        /// other is false.
        /// </summary>
        public static readonly DependencyProperty PipelineConnectedProperty =
            DependencyProperty.Register("PipelineConnected", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty PipelineVersionNumberProperty =
            DependencyProperty.Register("PipelineVersionNumber", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineMinReqMetProperty =
            DependencyProperty.Register("PipelineMinReqMet", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty PipelineErrorMessageProperty =
            DependencyProperty.Register("PipelineErrorMessage", typeof(string), typeof(Settings));
        public static readonly DependencyProperty PipelineAliasTableExistsProperty =
            DependencyProperty.Register("PipelineAliasTableExists", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty AliasCategoriesProperty =
            DependencyProperty.Register("AliasCategories", typeof(ObservableCollection<ZENRERO.Revit.Business.Component>), typeof(Settings));
        /// <summary>
        /// SelPipelineCategory holds one Component, the same type as the items of Categories and
        /// AliasCategories.
        /// </summary>
        public static readonly DependencyProperty SelPipelineCategoryProperty =
            DependencyProperty.Register("SelPipelineCategory", typeof(ZENRERO.Revit.Business.Component), typeof(Settings));
        public static readonly DependencyProperty PipelineAliasesProperty =
            DependencyProperty.Register("PipelineAliases", typeof(ObservableCollection<ZENRERO.Revit.Business.PipelineParameterAlias>), typeof(Settings));
        public static readonly DependencyProperty SelPipelineAliasesProperty =
            DependencyProperty.Register("SelPipelineAliases", typeof(ObservableCollection<ZENRERO.Revit.Business.PipelineParameterAlias>), typeof(Settings));
        /// <summary>
        /// The short type name Business.Component resolves through the enclosing namespace to the
        /// same ZENRERO.Revit.Business.Component used in the fully qualified registrations.
        /// </summary>
        public static readonly DependencyProperty SelTypeCategoryProperty =
        DependencyProperty.Register("SelTypeCategory", typeof(Business.Component), typeof(Settings));
        public static readonly DependencyProperty TypeAliasesProperty =
            DependencyProperty.Register("TypeAliases", typeof(ObservableCollection<ZENRERO.Revit.Business.TypeAlias>), typeof(Settings));
        public static readonly DependencyProperty SelTypeAliasesProperty =
            DependencyProperty.Register("SelTypeAliases", typeof(ObservableCollection<ZENRERO.Revit.Business.TypeAlias>), typeof(Settings));
        public static readonly DependencyProperty SelParameterCategoryProperty =
        DependencyProperty.Register("SelParameterCategory", typeof(Business.Component), typeof(Settings));
        public static readonly DependencyProperty ParameterAliasesProperty =
            DependencyProperty.Register("ParameterAliases", typeof(ObservableCollection<ZENRERO.Revit.Business.ParameterAlias>), typeof(Settings));
        public static readonly DependencyProperty SelParameterAliasesProperty =
            DependencyProperty.Register("SelParameterAliases", typeof(ObservableCollection<ZENRERO.Revit.Business.ParameterAlias>), typeof(Settings));
        public static readonly DependencyProperty RoomAbbreviationsProperty =
            DependencyProperty.Register("RoomAbbreviations", typeof(ObservableCollection<ZENRERO.Revit.Business.RoomAbbreviation>), typeof(Settings));
        public static readonly DependencyProperty SelRoomAbbreviationsProperty =
            DependencyProperty.Register("SelRoomAbbreviations", typeof(ObservableCollection<ZENRERO.Revit.Business.RoomAbbreviation>), typeof(Settings));
        /// <summary>
        /// AutoUploadPLYes and AutoUploadPLNo are two independent bools; nothing here keeps them
        /// opposite.
        /// </summary>
        public static readonly DependencyProperty AutoUploadPLYesProperty =
            DependencyProperty.Register("AutoUploadPLYes", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty AutoUploadPLNoProperty =
            DependencyProperty.Register("AutoUploadPLNo", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty UseAliasAsPhaseCodeProperty =
            DependencyProperty.Register("UseAliasAsPhaseCode", typeof(bool), typeof(Settings));
        /// <summary>
        /// The LotSpec, RDO, XML and Excel flags are independent bools, so any number of them can
        /// be true at once.
        /// </summary>
        public static readonly DependencyProperty LotSpecIsCheckedProperty =
            DependencyProperty.Register("LotSpecIsChecked", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty RDOIsCheckedProperty =
            DependencyProperty.Register("RDOIsChecked", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty XMLIsCheckedProperty =
            DependencyProperty.Register("XMLIsChecked", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty ExcelIsCheckedProperty =
            DependencyProperty.Register("ExcelIsChecked", typeof(bool), typeof(Settings));
        /// <summary>
        /// OptionSetCodeIsChecked and OptionSetNameIsChecked are likewise independent, and neither
        /// excludes the other.
        /// </summary>
        public static readonly DependencyProperty OptionSetCodeIsCheckedProperty =
            DependencyProperty.Register("OptionSetCodeIsChecked", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty OptionSetNameIsCheckedProperty =
            DependencyProperty.Register("OptionSetNameIsChecked", typeof(bool), typeof(Settings));
        /// <summary>
        /// IsLotSpecInstalled and IsMultiHouse start false like every bool registered here.
        /// </summary>
        public static readonly DependencyProperty IsLotSpecInstalledProperty =
            DependencyProperty.Register("IsLotSpecInstalled", typeof(bool), typeof(Settings));
        public static readonly DependencyProperty IsMultiHouseProperty =
            DependencyProperty.Register("IsMultiHouse", typeof(bool), typeof(Settings));
        #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////
    }
}
