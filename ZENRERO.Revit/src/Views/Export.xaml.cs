/*
 * Runs a WPF window inside Revit where the user picks an export scope, categories, condition
 * groups and a report-by option, then asks for a quantity report to be generated, previewed or
 * sent. The user's choices live in dependency properties. Changing a scope, a checked category or
 * group, or a report-by choice clears ElemCollector, which disables the generate and send commands
 * until it is filled again. Each action that needs Revit (refresh, generate, preview, send, link)
 * sets WaitingForRevit, stores this window and a request kind on the shared handler, and raises
 * the external event, so the work runs later in Revit's context. The constructor reads
 * project-information storage for asset details and report-by options, then hides every rendering
 * extension except pdf, excel and word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZENRERO.Revit.Views {
    public partial class Export : Window {
        public System.Windows.Forms.BindingSource bs;
        /// <summary>
        /// The Revit document that GetPipelineAssetInfo and GetReportByInfo read project
        /// information from through a FilteredElementCollector.
        /// </summary>
        public Autodesk.Revit.DB.Document doc;
        /// <summary>
        /// Shared request slot: every request method writes vExport and request here before raising
        /// m_ExEvent. It is set to null when the window closes.
        /// </summary>
        public External_Event_Handlers.ExportHandler m_Handler;
        /// <summary>
        /// Raising this queues m_Handler to run in Revit's context. Window_Closed disposes it and
        /// sets it to null.
        /// </summary>
        public Autodesk.Revit.UI.ExternalEvent m_ExEvent;
        /// <summary>
        /// Saved row heights for ExpanderGrid, indexed by grid row. Collapsing an expander stores
        /// its row's current height here, and expanding restores it.
        /// </summary>
        System.Windows.GridLength[] starHeight;

        #region DependencyProperties
        /// <summary>
        /// The change callback runs RefreshAll, so assigning a different path queues a Revit
        /// refresh. WPF calls it only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty DocPathProperty = DependencyProperty.Register("DocPath", typeof(string), typeof(Export), new FrameworkPropertyMetadata(OnDocPathChanged));
        public string DocPath {
            get => (string)GetValue(DocPathProperty);
            set => SetValue(DocPathProperty, value);
        }
        static void OnDocPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((Export)d).RefreshAll();

        /// <summary>
        /// A null value means there is no current element collection. The generate and send
        /// commands need a non-null value, and every scope or selection change sets it back to
        /// null.
        /// </summary>
        public static readonly DependencyProperty ElemCollectorProperty = DependencyProperty.Register("ElemCollector", typeof(ScanningEngine.ElementCollector), typeof(Export));
        public ScanningEngine.ElementCollector ElemCollector {
            get => (ScanningEngine.ElementCollector)GetValue(ElemCollectorProperty);
            set => SetValue(ElemCollectorProperty, value);
        }
        /// <summary>
        /// ExportByCategory also decides whether PreviewQtyReportCommand checks categories.
        /// Generate and send both require it to be true.
        /// </summary>
        public static readonly DependencyProperty ExportByCategoryProperty = DependencyProperty.Register("ExportByCategory", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool ExportByCategory {
            get => (bool)GetValue(ExportByCategoryProperty);
            set => SetValue(ExportByCategoryProperty, value);
        }
        public static readonly DependencyProperty ExportBySelectedObjectsProperty = DependencyProperty.Register("ExportBySelectedObjects", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool ExportBySelectedObjects {
            get => (bool)GetValue(ExportBySelectedObjectsProperty);
            set => SetValue(ExportBySelectedObjectsProperty, value);
        }
        /// <summary>
        /// Shared change callback for the scope and report-by options. It drops the collector so a
        /// collection built for earlier choices can't be reused.
        /// </summary>
        static void ResetElemCollector(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((Export)d).ElemCollector = null;
        public static readonly DependencyProperty ExportByViewProperty = DependencyProperty.Register("ExportByView", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool ExportByView {
            get => (bool)GetValue(ExportByViewProperty);
            set => SetValue(ExportByViewProperty, value);
        }

        /// <summary>
        /// Set to true just before each external event is raised. The constructor starts it at
        /// false.
        /// </summary>
        public static readonly DependencyProperty WaitingForRevitProperty = DependencyProperty.Register("WaitingForRevit", typeof(bool), typeof(Export));
        public bool WaitingForRevit {
            get => (bool)GetValue(WaitingForRevitProperty);
            set => SetValue(WaitingForRevitProperty, value);
        }

        public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register("Categories", typeof(System.Collections.ObjectModel.ObservableCollection<Business.Component>), typeof(Export));
        public System.Collections.ObjectModel.ObservableCollection<Business.Component> Categories {
            get => (System.Collections.ObjectModel.ObservableCollection<Business.Component>)GetValue(CategoriesProperty);
            set => SetValue(CategoriesProperty, value);
        }
        public static readonly DependencyProperty SelCategoryProperty = DependencyProperty.Register("SelCategory", typeof(Business.Component), typeof(Export));
        public Business.Component SelCategory {
            get => (Business.Component)GetValue(SelCategoryProperty);
            set => SetValue(SelCategoryProperty, value);
        }
        /// <summary>
        /// The "Checked" properties hold the user's choice and clear the collector when changed.
        /// The plain IsHouseRDO-style properties further down have no callback, and GetReportByInfo
        /// sets them.
        /// </summary>
        public static readonly DependencyProperty IsHouseRDOCheckedProperty = DependencyProperty.Register("IsHouseRDOChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool IsHouseRDOChecked {
            get => (bool)GetValue(IsHouseRDOCheckedProperty);
            set => SetValue(IsHouseRDOCheckedProperty, value);
        }
        public static readonly DependencyProperty IsJobRDOCheckedProperty = DependencyProperty.Register("IsJobRDOChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool IsJobRDOChecked {
            get => (bool)GetValue(IsJobRDOCheckedProperty);
            set => SetValue(IsJobRDOCheckedProperty, value);
        }
        public static readonly DependencyProperty IsBaseRDOCheckedProperty = DependencyProperty.Register("IsBaseRDOChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool IsBaseRDOChecked {
            get => (bool)GetValue(IsBaseRDOCheckedProperty);
            set => SetValue(IsBaseRDOCheckedProperty, value);
        }

        public static readonly DependencyProperty ConditionGroupsProperty = DependencyProperty.Register("ConditionGroups", typeof(System.Collections.ObjectModel.ObservableCollection<Business.ConditionGroup>), typeof(Export));
        public System.Collections.ObjectModel.ObservableCollection<Business.ConditionGroup> ConditionGroups {
            get => (System.Collections.ObjectModel.ObservableCollection<Business.ConditionGroup>)GetValue(ConditionGroupsProperty);
            set => SetValue(ConditionGroupsProperty, value);
        }
        public static readonly DependencyProperty SelConditionGroupProperty = DependencyProperty.Register("SelConditionGroup", typeof(Business.ConditionGroup), typeof(Export));
        public Business.ConditionGroup SelConditionGroup {
            get => (Business.ConditionGroup)GetValue(SelConditionGroupProperty);
            set => SetValue(SelConditionGroupProperty, value);
        }

        /// <summary>
        /// Read from project storage. It is -1 when that read fails, and
        /// SendQtyReportToPipelineCommand needs a value above 0.
        /// </summary>
        public static readonly DependencyProperty AssetIdProperty = DependencyProperty.Register("AssetId", typeof(int), typeof(Export));
        public int AssetId {
            get => (int)GetValue(AssetIdProperty);
            set => SetValue(AssetIdProperty, value);
        }
        /// <summary>
        /// GetReportByInfo picks its branches on "House", "Job" or any other value. A failed read
        /// leaves it as an empty string, which takes the other branch.
        /// </summary>
        public static readonly DependencyProperty AssetTypeProperty = DependencyProperty.Register("AssetType", typeof(string), typeof(Export));
        public string AssetType {
            get => (string)GetValue(AssetTypeProperty);
            set => SetValue(AssetTypeProperty, value);
        }
        public static readonly DependencyProperty AssetCodeProperty = DependencyProperty.Register("AssetCode", typeof(string), typeof(Export));
        public string AssetCode {
            get => (string)GetValue(AssetCodeProperty);
            set => SetValue(AssetCodeProperty, value);
        }
        public static readonly DependencyProperty AssetNameProperty = DependencyProperty.Register("AssetName", typeof(string), typeof(Export));
        public string AssetName {
            get => (string)GetValue(AssetNameProperty);
            set => SetValue(AssetNameProperty, value);
        }
        /// <summary>
        /// Set only by GetReportByInfo and not tied to ElemCollector, so changing these never
        /// clears the collection.
        /// </summary>
        public static readonly DependencyProperty IsHouseRDOProperty = DependencyProperty.Register("IsHouseRDO", typeof(bool), typeof(Export));
        public bool IsHouseRDO {
            get => (bool)GetValue(IsHouseRDOProperty);
            set => SetValue(IsHouseRDOProperty, value);
        }
        public static readonly DependencyProperty IsBaseRDOProperty = DependencyProperty.Register("IsBaseRDO", typeof(bool), typeof(Export));
        public bool IsBaseRDO {
            get => (bool)GetValue(IsBaseRDOProperty);
            set => SetValue(IsBaseRDOProperty, value);
        }
        public static readonly DependencyProperty IsJobRDOProperty = DependencyProperty.Register("IsJobRDO", typeof(bool), typeof(Export));
        public bool IsJobRDO {
            get => (bool)GetValue(IsJobRDOProperty);
            set => SetValue(IsJobRDOProperty, value);
        }
        public static readonly DependencyProperty ExportLinkedModelsProperty = DependencyProperty.Register("ExportLinkedModels", typeof(bool), typeof(Export));
        public bool ExportLinkedModels {
            get => (bool)GetValue(ExportLinkedModelsProperty);
            set => SetValue(ExportLinkedModelsProperty, value);
        }
        public static readonly DependencyProperty IsHouseLSCheckedProperty = DependencyProperty.Register("IsHouseLSChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool IsHouseLSChecked {
            get => (bool)GetValue(IsHouseLSCheckedProperty);
            set => SetValue(IsHouseLSCheckedProperty, value);
        }
        public static readonly DependencyProperty IsJobLSCheckedProperty = DependencyProperty.Register("IsJobLSChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool IsJobLSChecked {
            get => (bool)GetValue(IsJobLSCheckedProperty);
            set => SetValue(IsJobLSCheckedProperty, value);
        }
        public static readonly DependencyProperty IsBaseLSCheckedProperty = DependencyProperty.Register("IsBaseLSChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool IsBaseLSChecked {
            get => (bool)GetValue(IsBaseLSCheckedProperty);
            set => SetValue(IsBaseLSCheckedProperty, value);
        }
        public static readonly DependencyProperty IsHouseLSProperty = DependencyProperty.Register("IsHouseLS", typeof(bool), typeof(Export));
        public bool IsHouseLS {
            get => (bool)GetValue(IsHouseLSProperty);
            set => SetValue(IsHouseLSProperty, value);
        }
        public static readonly DependencyProperty IsBaseLSProperty = DependencyProperty.Register("IsBaseLS", typeof(bool), typeof(Export));
        public bool IsBaseLS {
            get => (bool)GetValue(IsBaseLSProperty);
            set => SetValue(IsBaseLSProperty, value);
        }
        public static readonly DependencyProperty IsJobLSProperty = DependencyProperty.Register("IsJobLS", typeof(bool), typeof(Export));
        public bool IsJobLS {
            get => (bool)GetValue(IsJobLSProperty);
            set => SetValue(IsJobLSProperty, value);
        }

        /// <summary>
        /// The three report-by methods. GetReportByInfo loads LotSpec and RDO from storage and sets
        /// NoOpt when neither is checked.
        /// </summary>
        public static readonly DependencyProperty LotSpecIsCheckedProperty = DependencyProperty.Register("LotSpecIsChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool LotSpecIsChecked {
            get => (bool)GetValue(LotSpecIsCheckedProperty);
            set => SetValue(LotSpecIsCheckedProperty, value);
        }
        public static readonly DependencyProperty RDOIsCheckedProperty = DependencyProperty.Register("RDOIsChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool RDOIsChecked {
            get => (bool)GetValue(RDOIsCheckedProperty);
            set => SetValue(RDOIsCheckedProperty, value);
        }
        public static readonly DependencyProperty NoOptIsCheckedProperty = DependencyProperty.Register("NoOptIsChecked", typeof(bool), typeof(Export), new FrameworkPropertyMetadata(ResetElemCollector));
        public bool NoOptIsChecked {
            get => (bool)GetValue(NoOptIsCheckedProperty);
            set => SetValue(NoOptIsCheckedProperty, value);
        }
        /// <summary>
        /// True only when AssetType is "House", in every branch of GetReportByInfo.
        /// </summary>
        public static readonly DependencyProperty IsHouseProperty = DependencyProperty.Register("IsHouse", typeof(bool), typeof(Export));
        public bool IsHouse {
            get => (bool)GetValue(IsHouseProperty);
            set => SetValue(IsHouseProperty, value);
        }
        #endregion
        #region Functions
        /// <summary>
        /// vExport and request must be set before Raise, because the handler reads them when the
        /// event runs. This also applies to the four command executors below.
        /// </summary>
        public void RefreshAll() {
            Logger.LogDebug("Export.RefreshAll");
            WaitingForRevit = true;
            m_Handler.vExport = this;
            m_Handler.request = External_Event_Handlers.ExportRequest.RefreshAll;
            m_ExEvent.Raise();
        }
        /// <summary>
        /// Releases the external event and clears App.thisApp.vExport, so the application no longer
        /// holds a reference to this window.
        /// </summary>
        void Window_Closed(object sender, EventArgs e) {
            m_ExEvent.Dispose();
            m_ExEvent = null;
            m_Handler = null;
            App.thisApp.vExport = null;
        }
        /// <summary>
        /// Changing IsChecked on an item does not trigger any dependency-property callback here, so
        /// the collector is cleared explicitly.
        /// </summary>
        void CheckAllCats_Click(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.CheckAllCats_Click");
            foreach(var c in Categories) { c.IsChecked = true; }
            ElemCollector = null;
        }
        void UncheckAllCats_Click(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.UncheckAllCats_Click");
            foreach(var c in Categories) { c.IsChecked = false; }
            ElemCollector = null;
        }
        /// <summary>
        /// Matches by reference against SelCategory. When nothing is selected, SelCategory is null
        /// and every category ends up unchecked.
        /// </summary>
        void CheckOnlyCat_Click(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.CheckOnlyCat_Click");
            foreach(var c in Categories) {
                if(c == SelCategory) { c.IsChecked = true; }
                else { c.IsChecked = false; }
            }
            ElemCollector = null;
        }
        void Category_Checked(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.Category_Checked");
            ElemCollector = null;
        }
        /// <summary>
        /// Turns off linked models and preselects the job-level option of the active method:
        /// IsJobLSChecked when LotSpec is on, otherwise IsJobRDOChecked. Either setter may clear
        /// the collector, and the final line clears it even when neither value changed.
        /// </summary>
        void ExportBySelectedObjects_Checked(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.ExportBySelectedObjects_Checked");
            ExportLinkedModels = false;
            if (LotSpecIsChecked) { IsJobLSChecked = true; }
            else { IsJobRDOChecked = true; }
            ElemCollector = null;
        }
        /// <summary>
        /// Makes WPF re-query CanExecute on every command, which refreshes button states after code
        /// outside the window changes the properties those checks read.
        /// </summary>
        public void EvalCommands() {
            Logger.LogDebug("Export.EvalCommands");
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        void CheckAllGroups_Click(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.CheckAllGroups_Click");
            foreach (var c in ConditionGroups) { c.IsChecked = true; }
            ElemCollector = null;
        }
        void UncheckAllGroups_Click(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.UncheckAllGroups_Click");
            foreach (var c in ConditionGroups) { c.IsChecked = false; }
            ElemCollector = null;
        }
        /// <summary>
        /// Same reference match as CheckOnlyCat_Click. A null SelConditionGroup leaves every group
        /// unchecked.
        /// </summary>
        void CheckOnlyGroup_Click(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.CheckOnlyGroup_Click");
            foreach (var c in ConditionGroups) {
                if (c == SelConditionGroup) { c.IsChecked = true; }
                else { c.IsChecked = false; }
            }
            ElemCollector = null;
        }
        void Group_Checked(object sender, RoutedEventArgs e) {
            Logger.LogDebug("Export.Group_Checked");
            ElemCollector = null;
        }

        /// <summary>
        /// Reads the pipeline asset fields from the entity stored on the first project-information
        /// element.
        /// </summary>
        void GetPipelineAssetInfo() {
            Logger.LogDebug("Export.GetPipelineAssetInfo");
            Autodesk.Revit.DB.FilteredElementCollector eleCollector = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            eleCollector.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_ProjectInformation);
            var projInfoElement = eleCollector.ToList()[0];

            try {
                // Any exception while reading the entity or its four fields jumps to the fallback
                // below, which sets the values together.
                var projInfoEnt = projInfoElement.GetEntity(MySchemas.PipelineAssetSchema());
                AssetType = projInfoEnt.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                AssetId = projInfoEnt.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                AssetCode = projInfoEnt.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
                AssetName = projInfoEnt.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
            }
            catch (Exception ex) {
                // Fallback values: AssetId -1 keeps the send command disabled, and the empty
                // AssetType sends GetReportByInfo into its "other" branches.
                AssetType = "";
                AssetId = -1;
                AssetCode = "Not Set";
                AssetName = "Not Set";
                Logger.LogWarning(ex);
            }
        }
        /// <summary>
        /// Works in two phases. It loads the LotSpec and RDO flags from the option-methods entity,
        /// then sets the per-option availability and preselection flags from the chosen method and
        /// AssetType. It expects AssetType to be loaded already.
        /// </summary>
        void GetReportByInfo() {
            Logger.LogDebug("Export.GetReportByInfo");
            Autodesk.Revit.DB.FilteredElementCollector eleCollector = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            eleCollector.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_ProjectInformation);
            var projInfoElement = eleCollector.ToList()[0];

            try {
                var projInfoEnt = projInfoElement.GetEntity(MySchemas.ProjectOptionMethodsSchema());
                // If the entity is valid, populate the OptionMethods variables set the checkbox's
                if (projInfoEnt.IsValid()) {
                    // Each stored method entity is matched by name: "LotSpec" sets
                    // LotSpecIsChecked, "RDO" sets RDOIsChecked, and any other name is ignored. If
                    // storage has both checked, both flags come out true.
                    foreach (var method in projInfoEnt.Get<IList<Autodesk.Revit.DB.ExtensibleStorage.Entity>>("Methods")) {
                        if (method.Get<string>(MySchemas.ProjectOptionMethodSchema().GetField("OptionMethodName")) == "LotSpec") {
                            LotSpecIsChecked = method.Get<bool>(MySchemas.ProjectOptionMethodSchema().GetField("IsChecked"));
                        }
                        else if (method.Get<string>(MySchemas.ProjectOptionMethodSchema().GetField("OptionMethodName")) == "RDO") {
                            RDOIsChecked = method.Get<bool>(MySchemas.ProjectOptionMethodSchema().GetField("IsChecked"));
                        }
                    }
                }
            }
            catch (Exception ex) { Logger.LogWarning(ex); }

            // Set the report by ontions
            if (LotSpecIsChecked) {
                // LotSpec wins over RDO. For example, with LotSpec and RDO both stored as true and
                // AssetType "Job", RDOIsChecked becomes false, IsJobLS is the only available
                // option, and IsJobLSChecked is preselected.
                RDOIsChecked = false;
                NoOptIsChecked = false;
                // A house offers the base and house lot-spec options and preselects the base one.
                if (AssetType == "House") {
                    IsHouse = true;
                    IsBaseLS = true;
                    IsHouseLS = true;
                    IsJobLS = false;
                    IsBaseRDO = false;
                    IsHouseRDO = false;
                    IsJobRDO = false;
                    IsBaseLSChecked = true;
                }
                else if (AssetType == "Job") {
                    IsHouse = false;
                    IsBaseLS = false;
                    IsHouseLS = false;
                    IsJobLS = true;
                    IsBaseRDO = false;
                    IsHouseRDO = false;
                    IsJobRDO = false;
                    IsJobLSChecked = true;
                }
                else {
                    // An unknown or empty asset type makes all three lot-spec options available
                    // and preselects the job option.
                    IsHouse = false;
                    IsBaseLS = true;
                    IsHouseLS = true;
                    IsJobLS = true;
                    IsBaseRDO = false;
                    IsHouseRDO = false;
                    IsJobRDO = false;
                    IsJobLSChecked = true;
                }
            }
            else if (RDOIsChecked) {
                // An RDO house makes the base and house options available but preselects neither,
                // unlike the job and unknown branches.
                if (AssetType == "House") {
                    IsHouse = true;
                    IsBaseLS = false;
                    IsHouseLS = false;
                    IsJobLS = false;
                    IsBaseRDO = true;
                    IsHouseRDO = true;
                    IsJobRDO = false;
                }
                else if (AssetType == "Job") {
                    IsHouse = false;
                    IsBaseLS = false;
                    IsHouseLS = false;
                    IsJobLS = false;
                    IsBaseRDO = false;
                    IsHouseRDO = false;
                    IsJobRDO = true;
                    IsJobRDOChecked = true;
                }
                else {
                    IsHouse = false;
                    IsBaseLS = false;
                    IsHouseLS = false;
                    IsJobLS = false;
                    IsBaseRDO = true;
                    IsHouseRDO = true;
                    IsJobRDO = true;
                    IsJobRDOChecked = true;
                }
            }
            else {
                // With no method checked, NoOptIsChecked is turned on. A house then offers only
                // base RDO, a job only job RDO, and any other type both of those with job
                // preselected.
                NoOptIsChecked = true;
                if (AssetType == "House") {
                    IsHouse = true;
                    IsBaseLS = false;
                    IsHouseLS = false;
                    IsJobLS = false;
                    IsBaseRDO = true;
                    IsHouseRDO = false;
                    IsJobRDO = false;
                }
                else if (AssetType == "Job") {
                    IsHouse = false;
                    IsBaseLS = false;
                    IsHouseLS = false;
                    IsJobLS = false;
                    IsBaseRDO = false;
                    IsHouseRDO = false;
                    IsJobRDO = true;
                    IsJobRDOChecked = true;
                }
                else {
                    IsHouse = false;
                    IsBaseLS = false;
                    IsHouseLS = false;
                    IsJobLS = false;
                    IsBaseRDO = true;
                    IsHouseRDO = false;
                    IsJobRDO = true;
                    IsJobRDOChecked = true;
                }
            }
        }

        /// <summary>
        /// Expose the two readers as delegates so other code can run them again. Each access
        /// creates a new Action.
        /// </summary>
        public Action InvokeGetPipelineAssetInfo => new Action(GetPipelineAssetInfo);
        public Action InvokeGetReportByInfo => new Action(GetReportByInfo);

        /// <summary>
        /// Extension names are lowercased, so any name containing pdf, excel or word stays visible.
        /// The others are hidden by setting their non-public m_isVisible field to false. If the
        /// field isn't found, that extension is left as it is.
        /// </summary>
        void FilterExportOptions() {
            Logger.LogDebug("Export.FilterExportOptions");
            // Remove the unwanted reporting options
            foreach (Microsoft.Reporting.WinForms.RenderingExtension extension in rv.LocalReport.ListRenderingExtensions()) {
                string extName = extension.Name.ToLower();
                if (extName.Contains("pdf") || extName.Contains("excel") || extName.Contains("word")) {
                    continue; // skip
                }
                else {
                    // hiding extensions via reflection
                    System.Reflection.FieldInfo fieldInfo = extension.GetType().GetField("m_isVisible", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    if (fieldInfo != null) {
                        fieldInfo.SetValue(extension, false);
                    }
                }
            }
        }
        #endregion
        #region Commands
        /// <summary>
        /// Each get returns a new RelayCommand. Its CanExecute needs a built collector and category
        /// mode.
        /// </summary>
        public System.Windows.Input.ICommand GenerateQtyReportCommand =>
            new Helpers.RelayCommand(GenerateQtyReportCommand_Execute, GenerateQtyReportCommand_CanExecute);
        bool GenerateQtyReportCommand_CanExecute(object obj) {
            if (ElemCollector == null) return false;
            if (!ExportByCategory) return false;
            return true;
        }
        void GenerateQtyReportCommand_Execute(object obj) {
            Logger.LogDebug("Export.GenerateQtyReportCommand_Execute");
            WaitingForRevit = true;
            m_Handler.vExport = this;
            m_Handler.request = External_Event_Handlers.ExportRequest.GenerateQtyReport;
            m_ExEvent.Raise();
        }

        public System.Windows.Input.ICommand SendQtyReportToPipelineCommand =>
            new Helpers.RelayCommand(SendQtyReportToPipelineCommand_Execute, SendQtyReportToPipelineCommand_CanExecute);
        /// <summary>
        /// Sending needs a built collector, a non-blank PipelineSitePath setting, a linked asset
        /// (AssetId above 0) and category mode. For example, after a failed asset read, AssetId is
        /// -1 and this returns false.
        /// </summary>
        bool SendQtyReportToPipelineCommand_CanExecute(object obj) {
            if (ElemCollector == null) return false;
            if (string.IsNullOrWhiteSpace(ZENRERO.Revit.Properties.Settings.Default.PipelineSitePath)) return false;
            if (AssetId <= 0) return false;
            if (!ExportByCategory) return false;
            return true;
        }
        void SendQtyReportToPipelineCommand_Execute(object obj) {
            Logger.LogDebug("Export.SendQtyReportToPipelineCommand_Execute");
            WaitingForRevit = true;
            m_Handler.vExport = this;
            m_Handler.request = External_Event_Handlers.ExportRequest.SendQtyReportToPipeline;
            m_ExEvent.Raise();
        }

        public System.Windows.Input.ICommand PreviewQtyReportCommand =>
            new Helpers.RelayCommand(PreviewQtyReportCommand_Execute, PreviewQtyReportCommand_CanExecute);
        /// <summary>
        /// In category mode, at least one checked category is needed, or an empty category list
        /// with linked models turned on. Other modes always allow a preview. For example, three
        /// categories with none checked returns false even when linked models is on.
        /// </summary>
        bool PreviewQtyReportCommand_CanExecute(object obj) {
            if (ExportByCategory) {
                foreach (var c in Categories) { if (c.IsChecked) return true; }
                if (Categories.Count() == 0 && ExportLinkedModels) { return true; }
            }
            else { return true; }
            return false;
        }
        void PreviewQtyReportCommand_Execute(object obj) {
            Logger.LogDebug("Export.PreviewQtyReportCommand_Execute");
            WaitingForRevit = true;
            m_Handler.vExport = this;
            m_Handler.request = External_Event_Handlers.ExportRequest.PreviewQtyReport;
            m_ExEvent.Raise();
        }

        public System.Windows.Input.ICommand LinkPipelineAssetCommand => 
            new Helpers.RelayCommand(LinkPipelineAssetCommand_Execute, LinkPipelineAssetCommand_CanExecute);
        /// <summary>
        /// Linking an asset is always allowed, whatever the window's state.
        /// </summary>
        bool LinkPipelineAssetCommand_CanExecute(object obj) { return true;}
        void LinkPipelineAssetCommand_Execute(object obj) {
            Logger.LogDebug("Export.LinkPipelineAssetCommand_Execute");
            WaitingForRevit = true;
            m_Handler.vExport = this;
            m_Handler.request = External_Event_Handlers.ExportRequest.LinkPipelineAsset;
            m_ExEvent.Raise();
        }
        #endregion

        /// <summary>
        /// InitializeComponent must run before ExpanderGrid and the expanders are used. The readers
        /// run before DataContext is assigned last, so bindings attach to values that are already
        /// loaded.
        /// </summary>
        public Export(Autodesk.Revit.DB.Document _doc) {
            bs = new System.Windows.Forms.BindingSource();
            InitializeComponent();
            doc = _doc;
            // The change callback clears ElemCollector, which is already null at this point, so it
            // has no effect.
            ExportByCategory = true;
            Categories = new System.Collections.ObjectModel.ObservableCollection<Business.Component>();
            ConditionGroups = new System.Collections.ObjectModel.ObservableCollection<Business.ConditionGroup>();
            WaitingForRevit = false;
            ExportLinkedModels = false;

            // Remember the original heights of each RowDefinition
            starHeight = new GridLength[ExpanderGrid.RowDefinitions.Count];
            // Only rows 0 and 2 get saved heights here. ExpandedOrCollapsed finds an expander's
            // entry by its grid row.
            starHeight[0] = ExpanderGrid.RowDefinitions[0].Height;
            starHeight[2] = ExpanderGrid.RowDefinitions[2].Height;

            // Applies each expander's starting state once before subscribing, so an expander that
            // starts collapsed shrinks its row right away.
            ExpandedOrCollapsed(CatExpander);
            ExpandedOrCollapsed(GroupExpander);
            CatExpander.Expanded += new RoutedEventHandler(ExpandedOrCollapsed);
            CatExpander.Collapsed += new RoutedEventHandler(ExpandedOrCollapsed);
            GroupExpander.Expanded += new RoutedEventHandler(ExpandedOrCollapsed);
            GroupExpander.Collapsed += new RoutedEventHandler(ExpandedOrCollapsed);
            // Must run before GetReportByInfo, whose branches depend on the AssetType set here.
            GetPipelineAssetInfo();
            GetReportByInfo();
            FilterExportOptions();

            DataContext = this;
        }
        /// <summary>
        /// Routed-event adapter. The sender is cast to Expander and passed to the overload below.
        /// </summary>
        void ExpandedOrCollapsed(object sender, RoutedEventArgs e) {
            ExpandedOrCollapsed(sender as System.Windows.Controls.Expander);
        }
        /// <summary>
        /// Collapsing saves the row's current height, which may already be resized by the splitter,
        /// then sets it to Auto with minimum height 0. Expanding restores the saved height with
        /// minimum height 200. For example, a 2* row that is collapsed becomes Auto and returns to
        /// 2* when expanded again.
        /// </summary>
        void ExpandedOrCollapsed(System.Windows.Controls.Expander expander) {
            int row = System.Windows.Controls.Grid.GetRow(expander);
            var rowDef = ExpanderGrid.RowDefinitions[row];
            if (expander.IsExpanded) {
                rowDef.Height = starHeight[row];
                rowDef.MinHeight = 200;
            }
            else {
                starHeight[row] = rowDef.Height;
                rowDef.Height = GridLength.Auto;
                rowDef.MinHeight = 0;
            }

            // The splitter is visible only when both expanders are open, since that is the only
            // case where there are two sized rows to adjust.
            bool bothExpanded = CatExpander.IsExpanded && GroupExpander.IsExpanded;
            ExpanderSplitter.Visibility = bothExpanded ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
