/*
 * Shows, in a WPF window inside Revit, the BIM material imports of one house or of several houses:
 * pending imports read from the local database and uploaded imports fetched from Pipeline, with
 * the selected import's products in a grid. The constructor reads the asset or house list stored
 * on the model's Project Information, and a later DocPath change runs RefreshAll, which loads both
 * lists and then filters them by AssetId. Commands act on checked rows of the filtered lists to
 * preview, upload, delete or compare imports. Select, isolate and reset requests go to Revit
 * through an external event, so m_Handler and m_ExEvent must be assigned from outside.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.Business.Model;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using ZENRERO.Revit.Properties;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    using Pipeline = ZENRERO.Revit.PipelineAPI.Pipeline;
    /// <summary>
    /// Interaction logic for PipelineHouseMaterialFileManagement.xaml
    /// </summary>
    public partial class PipelineHouseMaterialFileManagement : Window
    {
        #region Dependency Properties

        /// <summary>
        /// Registered with a change callback, so giving DocPath a new value reloads the window's
        /// lists. WPF only calls the callback when the value actually changes, so setting the same
        /// path twice does not run a second RefreshAll.
        /// </summary>
        public static readonly
        DependencyProperty DocPathProperty = DependencyProperty.Register("DocPath", typeof(string), typeof(PipelineHouseMaterialFileManagement), new FrameworkPropertyMetadata(OnDocPathChanged));

        /// <summary>
        /// The path itself is never read in this class. Only the change notification it raises
        /// matters.
        /// </summary>
        public string DocPath
        {
            get { return (string)GetValue(DocPathProperty); }
            set { SetValue(DocPathProperty, value); }
        }

        /// <summary>
        /// Static WPF callback. The instance whose DocPath changed arrives as the dependency object
        /// and is cast back to this window type before its lists are rebuilt.
        /// </summary>
        private static void OnDocPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.OnDocPathChanged");

            // Update the user control
            PipelineHouseMaterialFileManagement control = (PipelineHouseMaterialFileManagement)d;
            // A DocPath change is what triggers the first load. The constructor does not call
            // RefreshAll.
            control.RefreshAll();
        }

        /// <summary>
        /// Set to true by each of the three Revit request methods just before the external event is
        /// raised. This class sets it to false only in the constructor.
        /// </summary>
        public static readonly
        DependencyProperty WaitingForRevitProperty = DependencyProperty.Register("WaitingForRevit", typeof(bool), typeof(PipelineHouseMaterialFileManagement));

        public bool WaitingForRevit
        {
            get { return (bool)GetValue(WaitingForRevitProperty); }
            set { SetValue(WaitingForRevitProperty, value); }
        }

        /// <summary>
        /// Holds the asset id used for Pipeline and local database lookups, and the id that
        /// filtering compares against. A positive value is a real house or asset, 0 is the "All
        /// Houses" entry, and -1 is the value left when the stored asset data can't be read.
        /// </summary>
        public static readonly
        DependencyProperty AssetIdProperty = DependencyProperty.Register("AssetId", typeof(int), typeof(PipelineHouseMaterialFileManagement));

        public int AssetId
        {
            get { return (int)GetValue(AssetIdProperty); }
            set { SetValue(AssetIdProperty, value); }
        }

        /// <summary>
        /// "House" makes IsHouse true. The value is also stamped onto every pending import that
        /// GetPendingImports builds, including those of each house in multi-house mode.
        /// </summary>
        public static readonly
        DependencyProperty AssetTypeProperty = DependencyProperty.Register("AssetType", typeof(string), typeof(PipelineHouseMaterialFileManagement));

        public string AssetType
        {
            get { return (string)GetValue(AssetTypeProperty); }
            set { SetValue(AssetTypeProperty, value); }
        }

        /// <summary>
        /// In single-asset mode this code, with AssetName and AssetId, is written into each pending
        /// import built from the local database. In multi-house mode it follows the house chosen in
        /// the combo box.
        /// </summary>
        public static readonly
        DependencyProperty AssetCodeProperty = DependencyProperty.Register("AssetCode", typeof(string), typeof(PipelineHouseMaterialFileManagement));

        public string AssetCode
        {
            get { return (string)GetValue(AssetCodeProperty); }
            set { SetValue(AssetCodeProperty, value); }
        }

        /// <summary>
        /// Shown with AssetCode. It is "Not Set" when reading the stored asset data fails.
        /// </summary>
        public static readonly
        DependencyProperty AssetNameProperty = DependencyProperty.Register("AssetName", typeof(string), typeof(PipelineHouseMaterialFileManagement));

        public string AssetName
        {
            get { return (string)GetValue(AssetNameProperty); }
            set { SetValue(AssetNameProperty, value); }
        }

        /// <summary>
        /// Derived only from AssetType at the end of GetPipelineAssetInfo, and not read anywhere
        /// else in this class.
        /// </summary>
        public static readonly
        DependencyProperty IsHouseProperty = DependencyProperty.Register("IsHouse", typeof(bool), typeof(PipelineHouseMaterialFileManagement));

        public bool IsHouse
        {
            get { return (bool)GetValue(IsHouseProperty); }
            set { SetValue(IsHouseProperty, value); }
        }

        /// <summary>
        /// The full list of uploaded imports. It can hold files of several houses at once, and
        /// GetImportFiles appends to it without clearing it.
        /// </summary>
        public static readonly
        DependencyProperty BIMImportFilesProperty = DependencyProperty.Register("BIMImportFiles", typeof(ObservableCollection<BIMImportFileModel>), typeof(PipelineHouseMaterialFileManagement));

        public ObservableCollection<BIMImportFileModel> BIMImportFiles
        {
            get { return (ObservableCollection<BIMImportFileModel>)GetValue(BIMImportFilesProperty); }
            set { SetValue(BIMImportFilesProperty, value); }
        }

        /// <summary>
        /// The uploaded files the grid shows and the uploaded commands work on: check and uncheck
        /// all, preview, delete, compare, and their CanExecute checks. It is either a narrowed copy
        /// or the very same instance as BIMImportFiles.
        /// </summary>
        public static readonly
        DependencyProperty FilteredBIMImportFilesProperty = DependencyProperty.Register("FilteredBIMImportFiles", typeof(ObservableCollection<BIMImportFileModel>), typeof(PipelineHouseMaterialFileManagement));

        public ObservableCollection<BIMImportFileModel> FilteredBIMImportFiles
        {
            get { return (ObservableCollection<BIMImportFileModel>)GetValue(FilteredBIMImportFilesProperty); }
            set { SetValue(FilteredBIMImportFilesProperty, value); }
        }

        /// <summary>
        /// The uploaded file chosen in the grid. It is replaced by an empty model whenever the
        /// uploaded list is rebuilt or files are deleted, so it never points at a removed entry.
        /// </summary>
        public static readonly
        DependencyProperty SelBIMImportFileProperty = DependencyProperty.Register("SelBIMImportFile", typeof(BIMImportFileModel), typeof(PipelineHouseMaterialFileManagement));

        public BIMImportFileModel SelBIMImportFile
        {
            get { return (BIMImportFileModel)GetValue(SelBIMImportFileProperty); }
            set { SetValue(SelBIMImportFileProperty, value); }
        }

        /// <summary>
        /// The first config of the displayed import, or a placeholder whose fields all read "None"
        /// when the import has no config.
        /// </summary>
        public static readonly
        DependencyProperty SelBIMImportFileConfigProperty = DependencyProperty.Register("SelBIMImportFileConfig", typeof(SharedBIMImportConfig), typeof(PipelineHouseMaterialFileManagement));

        public SharedBIMImportConfig SelBIMImportFileConfig
        {
            get { return (SharedBIMImportConfig)GetValue(SelBIMImportFileConfigProperty); }
            set { SetValue(SelBIMImportFileConfigProperty, value); }
        }

        /// <summary>
        /// Filled once in the constructor. Each entry's FieldName is the name of a product
        /// property, which the search compares with nameof to pick the field to test.
        /// </summary>
        public static readonly
        DependencyProperty SearchFieldsProperty = DependencyProperty.Register("SearchFields", typeof(ObservableCollection<SearchField>), typeof(PipelineHouseMaterialFileManagement));

        public ObservableCollection<SearchField> SearchFields
        {
            get { return (ObservableCollection<SearchField>)GetValue(SearchFieldsProperty); }
            set { SetValue(SearchFieldsProperty, value); }
        }

        /// <summary>
        /// The field the product search tests, defaulting to the product name field.
        /// </summary>
        public static readonly
        DependencyProperty SelSearchFieldProperty = DependencyProperty.Register("SelSearchField", typeof(SearchField), typeof(PipelineHouseMaterialFileManagement));

        public SearchField SelSearchField
        {
            get { return (SearchField)GetValue(SelSearchFieldProperty); }
            set { SetValue(SelSearchFieldProperty, value); }
        }

        /// <summary>
        /// One entry per SearchOperator value. Each entry's Value is the enum's integer, which the
        /// search compares against the enum cast to int.
        /// </summary>
        public static readonly
        DependencyProperty SearchOperatorsProperty = DependencyProperty.Register("SearchOperators", typeof(ObservableCollection<EnumModel>), typeof(PipelineHouseMaterialFileManagement));

        public ObservableCollection<EnumModel> SearchOperators
        {
            get { return (ObservableCollection<EnumModel>)GetValue(SearchOperatorsProperty); }
            set { SetValue(SearchOperatorsProperty, value); }
        }

        /// <summary>
        /// Chooses the comparison the search applies. The constructor defaults it to the first enum
        /// value.
        /// </summary>
        public static readonly
        DependencyProperty SelSearchOperatorProperty = DependencyProperty.Register("SelSearchOperator", typeof(EnumModel), typeof(PipelineHouseMaterialFileManagement));

        public EnumModel SelSearchOperator
        {
            get { return (EnumModel)GetValue(SelSearchOperatorProperty); }
            set { SetValue(SelSearchOperatorProperty, value); }
        }

        /// <summary>
        /// Search is enabled only when this holds a non-blank value. Comparisons lower-case both
        /// this value and the product field.
        /// </summary>
        public static readonly
        DependencyProperty SearchValueProperty = DependencyProperty.Register("SearchValue", typeof(string), typeof(PipelineHouseMaterialFileManagement));

        public string SearchValue
        {
            get { return (string)GetValue(SearchValueProperty); }
            set { SetValue(SearchValueProperty, value); }
        }

        /// <summary>
        /// A plain List with no change notification of its own, so the grid refreshes only when the
        /// property is given a different list. Setting the same list again raises no change.
        /// </summary>
        public static readonly
        DependencyProperty DisplayProductsProperty = DependencyProperty.Register("DisplayProducts", typeof(List<SharedBIMImportProduct>), typeof(PipelineHouseMaterialFileManagement));

        public List<SharedBIMImportProduct> DisplayProducts
        {
            get { return (List<SharedBIMImportProduct>)GetValue(DisplayProductsProperty); }
            set { SetValue(DisplayProductsProperty, value); }
        }

        /// <summary>
        /// The product row selected in the grid. The select, isolate and reset commands are enabled
        /// only while it is non-null.
        /// </summary>
        public static readonly
        DependencyProperty SelDisplayProductProperty = DependencyProperty.Register("SelDisplayProduct", typeof(SharedBIMImportProduct), typeof(PipelineHouseMaterialFileManagement));

        public SharedBIMImportProduct SelDisplayProduct
        {
            get { return (SharedBIMImportProduct)GetValue(SelDisplayProductProperty); }
            set { SetValue(SelDisplayProductProperty, value); }
        }

        /// <summary>
        /// This class only ever clears this message: on product selection change and when a reset
        /// is raised.
        /// </summary>
        public static readonly
        DependencyProperty ElementCountMessageProperty = DependencyProperty.Register("ElementCountMessage", typeof(string), typeof(PipelineHouseMaterialFileManagement));

        public string ElementCountMessage
        {
            get { return (string)GetValue(ElementCountMessageProperty); }
            set { SetValue(ElementCountMessageProperty, value); }
        }

        /// <summary>
        /// Pending imports rebuilt from the local database by GetPendingBIMImportFIles. Upload and
        /// local delete work from the filtered view of this list.
        /// </summary>
        public static readonly
        DependencyProperty PendingBIMImportFilesProperty = DependencyProperty.Register("PendingBIMImportFiles", typeof(ObservableCollection<BIMImportFileModel>), typeof(PipelineHouseMaterialFileManagement));

        public ObservableCollection<BIMImportFileModel> PendingBIMImportFiles
        {
            get { return (ObservableCollection<BIMImportFileModel>)GetValue(PendingBIMImportFilesProperty); }
            set { SetValue(PendingBIMImportFilesProperty, value); }
        }

        /// <summary>
        /// The pending files the grid shows. Check all, uncheck all, upload and pending delete act
        /// only on these, so files hidden by the house filter are never touched.
        /// </summary>
        public static readonly
        DependencyProperty FilteredPendingBIMImportFilesProperty = DependencyProperty.Register("FilteredPendingBIMImportFiles", typeof(ObservableCollection<BIMImportFileModel>), typeof(PipelineHouseMaterialFileManagement));

        public ObservableCollection<BIMImportFileModel> FilteredPendingBIMImportFiles
        {
            get { return (ObservableCollection<BIMImportFileModel>)GetValue(FilteredPendingBIMImportFilesProperty); }
            set { SetValue(FilteredPendingBIMImportFilesProperty, value); }
        }

        /// <summary>
        /// The active tab of tcFileTabs. Search and reset search compare its Header text to
        /// "Uploaded" to decide which selected import feeds the product grid.
        /// </summary>
        public static readonly
        DependencyProperty SelFileTabProperty = DependencyProperty.Register("SelFileTab", typeof(TabItem), typeof(PipelineHouseMaterialFileManagement));

        public TabItem SelFileTab
        {
            get { return (TabItem)GetValue(SelFileTabProperty); }
            set { SetValue(SelFileTabProperty, value); }
        }

        /// <summary>
        /// True while the Pending tab is active. It decides which selection the grid selection
        /// handler passes to UpdateDisplayProducts.
        /// </summary>
        public static readonly
        DependencyProperty IsPendingSelectedProperty = DependencyProperty.Register("IsPendingSelected", typeof(bool), typeof(PipelineHouseMaterialFileManagement));

        public bool IsPendingSelected
        {
            get { return (bool)GetValue(IsPendingSelectedProperty); }
            set { SetValue(IsPendingSelectedProperty, value); }
        }

        /// <summary>
        /// The pending file chosen in the grid. It is reset to an empty model when the pending list
        /// is rebuilt or entries are deleted.
        /// </summary>
        public static readonly
        DependencyProperty SelPendingBIMImportFileProperty = DependencyProperty.Register("SelPendingBIMImportFile", typeof(BIMImportFileModel), typeof(PipelineHouseMaterialFileManagement));

        public BIMImportFileModel SelPendingBIMImportFile
        {
            get { return (BIMImportFileModel)GetValue(SelPendingBIMImportFileProperty); }
            set { SetValue(SelPendingBIMImportFileProperty, value); }
        }

        /// <summary>
        /// When true, RefreshAll fetches uploaded files from Pipeline; when false, it keeps the
        /// uploaded list it already has. The value stays as last set by the constructor or by the
        /// latest Yes/No prompt, so one "No" affects every later refresh until another prompt
        /// answers Yes.
        /// </summary>
        public static readonly
        DependencyProperty getUploadedProperty = DependencyProperty.Register("getUploaded", typeof(bool), typeof(PipelineHouseMaterialFileManagement));

        public bool getUploaded
        {
            get { return (bool)GetValue(getUploadedProperty); }
            set { SetValue(getUploadedProperty, value); }
        }

        /// <summary>
        /// Set to true by GetImportFiles when Pipeline returns its time-out entry. This class never
        /// sets it back to false, and RefreshAll checks it after every load.
        /// </summary>
        public static readonly
        DependencyProperty PipelineTimedOutProperty = DependencyProperty.Register("PipelineTimedOut", typeof(bool), typeof(PipelineHouseMaterialFileManagement));

        public bool PipelineTimedOut
        {
            get { return (bool)GetValue(PipelineTimedOutProperty); }
            set { SetValue(PipelineTimedOutProperty, value); }
        }

        /// <summary>
        /// Set to true by GetImportFiles when Pipeline reports it can't be reached. RefreshAll
        /// shows its message only when PipelineTimedOut is false.
        /// </summary>
        public static readonly
        DependencyProperty PipelineNotFoundProperty = DependencyProperty.Register("PipelineNotFound", typeof(bool), typeof(PipelineHouseMaterialFileManagement));

        public bool PipelineNotFound
        {
            get { return (bool)GetValue(PipelineNotFoundProperty); }
            set { SetValue(PipelineNotFoundProperty, value); }
        }

        /// <summary>
        /// Built by GetPipelineAssetInfo: the "All Houses" entry first, then one entry per stored
        /// house. It stays null in single-asset mode.
        /// </summary>
        public static readonly
        DependencyProperty MultiHouseListProperty = DependencyProperty.Register("MultiHouseList", typeof(ObservableCollection<HouseModel>), typeof(PipelineHouseMaterialFileManagement));

        public ObservableCollection<HouseModel> MultiHouseList
        {
            get { return (ObservableCollection<HouseModel>)GetValue(MultiHouseListProperty); }
            set { SetValue(MultiHouseListProperty, value); }
        }

        /// <summary>
        /// The house chosen in the combo box. The comparison command reads its Name only when
        /// IsMultiHouse is true, so it may stay null in single-asset mode.
        /// </summary>
        public static readonly
        DependencyProperty SelMultiHouseProperty = DependencyProperty.Register("SelMultiHouse", typeof(HouseModel), typeof(PipelineHouseMaterialFileManagement));

        public HouseModel SelMultiHouse
        {
            get { return (HouseModel)GetValue(SelMultiHouseProperty); }
            set { SetValue(SelMultiHouseProperty, value); }
        }

        /// <summary>
        /// Chooses between the per-house loops and the single AssetId path when lists are loaded.
        /// It is set once, from the stored entities.
        /// </summary>
        public static readonly
        DependencyProperty IsMultiHouseProperty = DependencyProperty.Register("IsMultiHouse", typeof(bool), typeof(PipelineHouseMaterialFileManagement));

        public bool IsMultiHouse
        {
            get { return (bool)GetValue(IsMultiHouseProperty); }
            set { SetValue(IsMultiHouseProperty, value); }
        }

        #endregion

        /// <summary>
        /// The Revit document given to the constructor. In this class it is read only by
        /// GetPipelineAssetInfo.
        /// </summary>
        public Document doc;
        /// <summary>
        /// Neither this field nor m_ExEvent is set by this class. Both are used without a null
        /// check by SelectModelElements, IsolateModelElements and ResetModelView, so they must be
        /// assigned before any of those runs.
        /// </summary>
        public PipelineHouseMatFileHandler m_Handler;
        /// <summary>
        /// Raising the event only queues the handler. Revit runs it later in a valid API context,
        /// which a modeless window's own event handlers do not have.
        /// </summary>
        public ExternalEvent m_ExEvent;

        /// <summary>
        /// Rebuilds both file lists in a fixed order: clear the product grid, load the uploaded
        /// files if asked, load the pending files, filter both by AssetId, then report any Pipeline
        /// failure. Filtering has to come after both loads, because each load replaces the
        /// collections it filters.
        /// </summary>
        public void RefreshAll()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.RefreshAll");

            // Products and config are cleared first so the grid doesn't show an import from the
            // lists that are about to be rebuilt.
            DisplayProducts = new List<SharedBIMImportProduct>();
            SelBIMImportFileConfig = new SharedBIMImportConfig();

            // Uploaded files are fetched from Pipeline only when asked for. Otherwise the last
            // uploaded list is kept, or an empty one is created so filtering can enumerate it.
            if (getUploaded)
            {
                // This replaces BIMImportFiles with a new list, so files removed in Pipeline since
                // the last fetch disappear.
                GetPipelineBIMImportFiles();
            }
            else
            {
                if (BIMImportFiles == null)
                {
                    BIMImportFiles = new ObservableCollection<BIMImportFileModel>();
                }
            }

            // The pending list is read from the local database on every refresh, whatever
            // getUploaded says.
            GetPendingBIMImportFIles();
            
            // For example, with AssetId 12 only imports whose AssetId is 12 stay visible. With
            // AssetId 0 both filtered properties become the full lists themselves.
            FilterBIMImportLists();

            // The timeout and not-found flags are set inside GetImportFiles; only one message is
            // shown, and timeout is checked first.
            if (PipelineTimedOut)
            {
                // The Pipeline failure is reported only after the lists are built, so any pending
                // files are already on screen behind the message.
                MessageBox.Show("Unable to retrieve uploaded files due Pipeline connection time out.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (PipelineNotFound)
            {
                MessageBox.Show("Unable to reach Pipeline site to retrieve uploaded files. Please validate Pipeline connection and try again.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Starts from new, empty collections rather than clearing the old ones, so a filtered
        /// property that was the same instance as the old full list is dropped with it. The
        /// selection is reset as well.
        /// </summary>
        public void GetPipelineBIMImportFiles()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.GetPipelineBIMImportFiles");

            BIMImportFiles = new ObservableCollection<BIMImportFileModel>();
            FilteredBIMImportFiles = new ObservableCollection<BIMImportFileModel>();
            SelBIMImportFile = new BIMImportFileModel();

            // In multi-house mode, files for every real house are gathered into one list and then
            // filtered by the selected house.
            if (IsMultiHouse)
            {
                // One Pipeline request per house: three real houses mean three sequential calls,
                // all appending to the same BIMImportFiles.
                foreach (HouseModel h in MultiHouseList)
                {
                    if (h.HouseId > 0)
                    {
                        GetImportFiles(h.HouseId.ToString());
                    }
                }

                FilterBIMImportLists();
            }
            else
            {
                // In single-asset mode the one asset id is sent. After a failed asset read this is
                // the string "-1".
                GetImportFiles(AssetId.ToString());
            }

            // The filtered list is the same instance as the full list here, and RefreshAll calls
            // FilterBIMImportLists afterwards to narrow it to the selected house.
            FilteredBIMImportFiles = BIMImportFiles;

        }

        /// <summary>
        /// Appends the files Pipeline returns for one asset id to BIMImportFiles. It never clears
        /// the list, so the caller must create a fresh one first.
        /// </summary>
        private void GetImportFiles(string id)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.GetImportFiles");

            // ToList reads the whole Pipeline result before the loop starts, so the marker entries
            // below are checked in the order Pipeline returned them.
            List<SharedBIMImportFile> files = Pipeline.GetBIMImportFiles(id).ToList();

            foreach (SharedBIMImportFile importFile in files)
            {
                // Pipeline reports failures as a file entry whose FileName holds a fixed message,
                // not as an exception. The break stops reading any further entries for this id.
                if (importFile.FileName == "Pipeline timed out")
                {
                    PipelineTimedOut = true;
                    break;
                }

                // The unreachable-site message is handled the same way: a flag is set and the loop
                // ends, and RefreshAll shows the matching warning afterwards.
                if (importFile.FileName == "Unable to reach Pipeline site")
                {
                    PipelineNotFound = true;
                    break;
                }

                // Each Pipeline file is wrapped in a BIMImportFileModel so the grid can bind to it
                // and show a check box per row.
                BIMImportFileModel bifm = new BIMImportFileModel(importFile);
                BIMImportFiles.Add(bifm);
            }
        }

        /// <summary>
        /// Requests a preview from Pipeline for each checked visible uploaded file, one request per
        /// file, and keeps only previews that report missing options or missing products. If any
        /// are kept they are shown together in one modal dialog; otherwise a message says nothing
        /// is missing.
        /// </summary>
        public void ImportPreview()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.ImportPreview");

            // The query is deferred, so the IsChecked test runs when the foreach below walks it.
            IEnumerable<BIMImportFileModel> imports = from bifm in FilteredBIMImportFiles.Cast<BIMImportFileModel>()
                                                      where bifm.IsChecked
                                                      select bifm;

            ObservableCollection<SharedBIMImportPreview> previewList = new ObservableCollection<SharedBIMImportPreview>();

            foreach (BIMImportFileModel bifm in imports)
            {
                // The preview is requested by the Pipeline import Id, sent as a string.
                SharedBIMImportPreview preview = Pipeline.GetBIMImportPreview(bifm.ImportFile.BIMImport.Id.ToString());

                // For example, with three files checked and only one reporting a missing product,
                // previewList ends with one entry and the dialog shows that one.
                if (preview.BIMImportPreviewMissingOptions.Count > 0 || preview.BIMImportPreviewMissingProducts.Count > 0)
                {
                    previewList.Add(preview);
                }
            }

            if (previewList.Count > 0)
            {
                PipelineImportPreview importPreview = new PipelineImportPreview(previewList);
                // ShowDialog blocks this window until the preview window is closed.
                importPreview.ShowDialog();
            }
            else
            {
                MessageBox.Show("No missing options or products found in selected import file.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Reads the bound selection properties instead of the event arguments, so the grid's
        /// binding must already have stored the newly selected file.
        /// </summary>
        private void BIMImportFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.BIMImportFile_SelectionChanged");

            // IsPendingSelected decides whether the uploaded or the pending selection fills the
            // product grid.
            if (!IsPendingSelected)
            {
                // While the Uploaded tab is active, the uploaded selection fills the product grid.
                UpdateDisplayProducts(SelBIMImportFile);
            }
            else
            {
                UpdateDisplayProducts(SelPendingBIMImportFile);
            }
        }

        /// <summary>
        /// Shows the config and products of one import. With a null model, the config read throws
        /// and the "None" placeholder is used; then the product read throws too, and the outer
        /// catch leaves the empty list set just before it. The result is a "None" config and an
        /// empty grid.
        /// </summary>
        private void UpdateDisplayProducts(BIMImportFileModel bifm)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.UpdateDisplayProducts");

            try
            {
                try
                {
                    // A missing or empty Configs list throws here, and the catch shows a "None"
                    // placeholder config instead.
                    SelBIMImportFileConfig = bifm.ImportFile.BIMImport.Configs[0];
                }
                catch (Exception x)
                {
                    // No configs
                    SelBIMImportFileConfig = new SharedBIMImportConfig { Name = "None", Code = "None", Description = "None" };
                    Logger.LogWarning(x);
                }

                // Setting an empty list first makes the next assignment a real change even when
                // the import's own Products list is already shown, so the grid is always told to
                // reload.
                DisplayProducts = new List<SharedBIMImportProduct>();
                // DisplayProducts refers to the import's own Products list, not a copy. Searching
                // replaces it with a new list, so the import's data is left unchanged.
                DisplayProducts = bifm.ImportFile.BIMImport.Products;
            }
            catch (Exception x)
            {
                // No products
                Logger.LogWarning(x);
            }
        }

        /// <summary>
        /// Reads the asset identity saved in extensible storage on the Project Information element.
        /// Multi-house data wins when present; otherwise the single-asset fields are used, and any
        /// read failure falls back to "Not Set" values. IsHouse is derived last from AssetType.
        /// </summary>
        private void GetPipelineAssetInfo()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.GetPipelineAssetInfo");

            FilteredElementCollector pipelineCollector = new FilteredElementCollector(doc);
            // The collector is narrowed to the Project Information category, which a Revit project
            // normally holds as a single element.
            pipelineCollector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // The asset entities are read from the Project Information element; this indexer sits
            // outside the try, so an empty collection is not caught by the fallback below.
            Element pipeline = pipelineCollector.ToElements()[0];

            try
            {
                // Both entities are read first, and the multi-house entity takes precedence when
                // it is valid.
                Entity entityMulti = pipeline.GetEntity(MySchemas.PipelineMultiHousesSchema());
                Entity entitySingle = pipeline.GetEntity(MySchemas.PipelineAssetSchema());

                MultiHouseList = new ObservableCollection<HouseModel>();

                // GetEntity returns an invalid entity when no data of that schema is stored on the
                // element, so IsValid separates multi-house models from single-asset ones.
                if (entityMulti.IsValid())
                {
                    // The synthetic "All Houses" entry has HouseId 0. The loops in this class skip
                    // it by testing HouseId > 0, and filtering treats 0 as show-all.
                    HouseModel allHouses = new HouseModel();
                    allHouses.HouseId = 0;
                    allHouses.Name = "All Houses";
                    allHouses.Code = "All";
                    allHouses.OptSetCode = "All Houses";
                    MultiHouseList.Add(allHouses);

                    // The multi-house entity stores a list of sub-entities, one per house, in the
                    // field named by PipelineMultiHouses.
                    List<Entity> entities = entityMulti.Get<IList<Entity>>(nameof(ProjectInfoSchema.PipelineMultiHouses)).ToList();

                    foreach (Entity e in entities)
                    {
                        HouseModel h = new HouseModel();

                        // Each field is looked up on the per-house schema by the name of the
                        // matching ProjectInfoSchema member. Type and name must match what was
                        // stored, or Get throws into the catch.
                        h.HouseId = e.Get<int>(MySchemas.PipelineMultiHouseSchema().GetField(nameof(ProjectInfoSchema.PipelineAssetID)));
                        h.Code = e.Get<string>(MySchemas.PipelineMultiHouseSchema().GetField(nameof(ProjectInfoSchema.PipelineAssetCode)));
                        h.Name = e.Get<string>(MySchemas.PipelineMultiHouseSchema().GetField(nameof(ProjectInfoSchema.PipelineAssetName)));
                        h.OptSetCode = e.Get<string>(MySchemas.PipelineMultiHouseSchema().GetField(nameof(ProjectInfoSchema.LotSpecOptSetCode)));

                        MultiHouseList.Add(h);
                    }

                    AssetType = "House";
                    // In multi-house mode AssetType is fixed to "House" and the window starts on
                    // "All Houses".
                    AssetId = allHouses.HouseId;
                    AssetCode = allHouses.Code;
                    AssetName = allHouses.Name;
                    SelMultiHouse = allHouses;
                    // IsMultiHouse is set after MultiHouseList holds every house, so the per-house
                    // loops never see a partly built list.
                    IsMultiHouse = true;
                }
                else
                {
                    // In single-asset mode the four values come from the asset schema. If
                    // entitySingle holds no data, the read throws and the fallback values in the
                    // catch are used.
                    AssetType = entitySingle.Get<string>(MySchemas.PipelineAssetSchema().GetField(nameof(ProjectInfoSchema.PipelineAssetType)));
                    AssetId = entitySingle.Get<int>(MySchemas.PipelineAssetSchema().GetField(nameof(ProjectInfoSchema.PipelineAssetID)));
                    AssetCode = entitySingle.Get<string>(MySchemas.PipelineAssetSchema().GetField(nameof(ProjectInfoSchema.PipelineAssetCode)));
                    AssetName = entitySingle.Get<string>(MySchemas.PipelineAssetSchema().GetField(nameof(ProjectInfoSchema.PipelineAssetName)));
                    IsMultiHouse = false;
                }

            }
            catch (Exception x)
            {
                // These are the fallback values when the entities can't be read. AssetId -1 skips
                // house filtering, and the empty type leaves IsHouse false.
                AssetType = "";
                AssetId = -1;
                AssetCode = "Not Set";
                AssetName = "Not Set";
                Logger.LogWarning(x);
            }

            // Reached on every path, the fallback included. Multi-house mode always gives true
            // here, and the fallback's empty type gives false.
            if (AssetType == "House")
            {
                IsHouse = true;
            }
            else
            {
                IsHouse = false;
            }
        }

        /// <summary>
        /// Runs when the window closes. The app-level property that refers to it is set to null
        /// here.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // The app-level reference is cleared so a new window can be created after this one
            // closes.
            App.thisApp.vPipelineHouseMaterialFileManagement = null;
        }

        /// <summary>
        /// Syncs IsPendingSelected and SelFileTab with whatever tab the TabControl shows once the
        /// window is loaded, because a SelectionChanged from before load may not have run the
        /// handler's logic.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.Window_Loaded - Start");

            // Force selection to Pending tab if nothing is selected
            TabItem selectedTab = tcFileTabs.SelectedItem as TabItem;
            Logger.LogDebug("selectedTab: " + (selectedTab?.Name ?? "null"));

            if (selectedTab != null)
            {
                Logger.LogDebug("selectedTab.Header: " + selectedTab.Header);

                // The tab is recognised by its header text, so renaming the "Pending" or
                // "Uploaded" headers changes this logic.
                if (selectedTab.Header.ToString() == "Pending")
                {
                    // A "Pending" header means the pending selection will drive the product grid.
                    IsPendingSelected = true;
                    Logger.LogDebug("Set IsPendingSelected = true in Window_Loaded");
                }
                else
                {
                    IsPendingSelected = false;
                    Logger.LogDebug("Set IsPendingSelected = false in Window_Loaded");
                }

                // SelFileTab is stored here because search and reset search read its Header and
                // would fail if it were still null.
                SelFileTab = selectedTab;
            }
            else
            {
                // Force TabControl to select first tab (Pending)
                Logger.LogDebug("selectedTab is still null in Window_Loaded - forcing selection");
                if (tcFileTabs.Items.Count > 0)
                {
                    // Selecting index 0 assumes Pending is the first tab, which is the one
                    // IsPendingSelected is set to match.
                    tcFileTabs.SelectedIndex = 0;
                    IsPendingSelected = true;
                }
            }
        }

        /// <summary>
        /// Double-clicking a product row raises the select request directly, without the command's
        /// check that a product is selected.
        /// </summary>
        private void DgProducts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.DgProducts_MouseDoubleClick");

            SelectModelElements();
        }

        /// <summary>
        /// Selects model elements in Revit by raising the external event.
        /// </summary>
        private void SelectModelElements()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.SelectModelElements");

            // WaitingForRevit shows the "Waiting for Revit..." label. The request is carried out
            // later by the external event handler inside Revit's API context.
            WaitingForRevit = true;
            // The handler is given this window and the request kind before Raise, so both are in
            // place whenever the queued handler runs.
            m_Handler.vPipelineHouseMaterialFileManagement = this;
            m_Handler.request = PipelineHouseMatFileRequest.SelectElements;
            m_ExEvent.Raise();
        }

        /// <summary>
        /// Isolates model elements in Revit by raising the external event.
        /// </summary>
        private void IsolateModelElements()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.IsolateModelElements");

            // Same pattern as selecting: the flag is set first, then the handler's target and
            // request, then the event is raised.
            WaitingForRevit = true;
            m_Handler.vPipelineHouseMaterialFileManagement = this;
            m_Handler.request = PipelineHouseMatFileRequest.IsolateElements;
            m_ExEvent.Raise();
        }

        /// <summary>
        /// Resets model elements in Revit by raising the external event.
        /// </summary>
        private void ResetModelView()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.ResetModelView");

            WaitingForRevit = true;
            // The reset request follows the same order as select and isolate, with ResetIsolate as
            // the request kind.
            m_Handler.vPipelineHouseMaterialFileManagement = this;
            m_Handler.request = PipelineHouseMatFileRequest.ResetIsolate;
            m_ExEvent.Raise();
            // The element count message is cleared as soon as the reset is raised, without waiting
            // for Revit.
            ElementCountMessage = "";
        }

        /// <summary>
        /// Any change of the selected product row clears the element count message.
        /// </summary>
        private void DgProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ElementCountMessage = "";
        }

        /// <summary>
        /// Rebuilds the pending list from the local database, per house in multi-house mode or for
        /// the single AssetId otherwise. New collections are created, and the selection is reset to
        /// an empty model.
        /// </summary>
        private void GetPendingBIMImportFIles()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.GetPendingBIMImportFIles");

            PendingBIMImportFiles = new ObservableCollection<BIMImportFileModel>();
            FilteredPendingBIMImportFiles = new ObservableCollection<BIMImportFileModel>();
            SelPendingBIMImportFile = new BIMImportFileModel();

            if (IsMultiHouse)
            {
                foreach (HouseModel h in MultiHouseList)
                {
                    if (h.HouseId > 0)
                    {
                        // Each house is queried separately, and its own id, code and name are
                        // stamped onto its imports, so later filtering by AssetId can tell them
                        // apart.
                        ObservableCollection<BIMImportFileModel> houseFiles = GetPendingImports(h.HouseId, h.Code, h.Name);

                        foreach (BIMImportFileModel importFile in houseFiles)
                        {
                            PendingBIMImportFiles.Add(importFile);
                        }
                    }
                }

                // The filtered property starts as the full list itself, and FilterBIMImportLists
                // then narrows it to the current house.
                FilteredPendingBIMImportFiles = PendingBIMImportFiles;

                FilterBIMImportLists();
            }
            else
            {
                // In single-asset mode the returned collection becomes PendingBIMImportFiles
                // itself, and the filtered property is the same instance.
                PendingBIMImportFiles = GetPendingImports(AssetId, AssetCode, AssetName);

                FilteredPendingBIMImportFiles = PendingBIMImportFiles;
            }
        }

        /// <summary>
        /// Rebuilds full import objects from local tables: the import rows for one house, then, for
        /// each import, its config, options and products, and for each product its element ids.
        /// This costs one query per import for each of the three child tables plus one per product;
        /// for example, two imports with ten products each take 1 + 2×3 + 20 = 27 queries.
        /// </summary>
        private ObservableCollection<BIMImportFileModel> GetPendingImports(int id, string code, string name)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.GetPendingImports");

            ObservableCollection<BIMImportFileModel> bifmList = new ObservableCollection<BIMImportFileModel>();

            // Every import row stored for this house id, one row per import.
            DataTable dtImports = BIMImportManager.GetBIMImportByHouseId(id);

            foreach (DataRow drImport in dtImports.Rows)
            {
                // Setup SharedBIMImport
                SharedBIMImport imp = new SharedBIMImport();

                // Convert.ToInt32 throws on a DBNull Id, while Convert.ToString turns a DBNull
                // column into an empty string. A null name or date therefore shows as blank
                // instead of failing.
                imp.Id = Convert.ToInt32(drImport["BIMImport_Id"]);
                imp.ImportName = Convert.ToString(drImport["BIMImport_Name"]);
                imp.ImportDate = Convert.ToString(drImport["BIMImport_ImportDate"]);
                imp.AssetName = name;
                imp.AssetNumber = code;
                imp.AssetId = id;
                imp.AssetType = AssetType;
                // The source name comes from the add-in's QtySrc setting, not from the database
                // row.
                imp.SourceName = Properties.Settings.Default.QtySrc;
                // The type is set to "Pending" so that pending files show it as their TypeName.
                imp.ImportType = "Pending";

                // Get BIMImportConfigs
                DataTable dtImportConfigs = BIMImportConfigManager.GetBIMImportConfigByImportId(imp.Id);

                // Defensive: Only expecting 1 row per BIMImport, but handle edge case
                if (dtImportConfigs.Rows.Count < 1)
                {
                    // Log and skip if no config found (should not happen)
                    Logger.LogWarning($"No BIMImportConfig found for BIMImport Id={imp.Id}. Skipping.");
                    // An import without a config row is left out of the pending list entirely, so
                    // the user never sees it.
                    continue;
                }
                else
                {
                    // Use only the first config row (1:1 assumption)
                    DataRow dr = dtImportConfigs.Rows[0];

                    SharedBIMImportConfig config = new SharedBIMImportConfig();

                    config.Name = Convert.ToString(dr["BIMImportConfig_Name"]);
                    config.Code = Convert.ToString(dr["BIMImportConfig_Code"]);
                    config.Description = Convert.ToString(dr["BIMImportConfig_Description"]);

                    // Exactly one config is attached. Display and comparison read only Configs[0].
                    imp.Configs = new();
                    imp.Configs.Add(config);
                }

                // Get BIMImportOptions
                DataTable dtImportOptions = BIMImportOptionManager.GetBIMImportOptionByImportId(imp.Id);

                // Options is always a list, empty when the import has no option rows.
                imp.Options = new List<SharedBIMImportOption>();

                foreach (DataRow drImportOption in dtImportOptions.Rows)
                {
                    SharedBIMImportOption importOption = new SharedBIMImportOption();

                    importOption.Abbreviation = Convert.ToString(drImportOption["BIMImportOption_Abbreviation"]);
                    importOption.Code = Convert.ToString(drImportOption["BIMImportOption_Code"]);
                    importOption.Description = Convert.ToString(drImportOption["BIMImportOption_Description"]);
                    importOption.Name = Convert.ToString(drImportOption["BIMImportOption_Name"]);
                    importOption.Condition = Convert.ToString(drImportOption["BIMImportOption_Condition"]);

                    imp.Options.Add(importOption);
                }

                // Get BIMImportProducts
                DataTable dtImportProducts = BIMImportProductManager.GetBIMImportProductsByImportId(imp.Id);

                imp.Products = new List<SharedBIMImportProduct>();

                foreach (DataRow drImportProduct in dtImportProducts.Rows)
                {
                    SharedBIMImportProduct importProduct = new SharedBIMImportProduct();

                    // Name, description, unit and level use Convert.ToString, so DBNull columns
                    // become empty strings, which the search's lower-casing can handle.
                    importProduct.Name = Convert.ToString(drImportProduct["BIMImportProduct_Name"]);
                    importProduct.Description = Convert.ToString(drImportProduct["BIMImportProduct_Description"]);
                    // Convert.ToDecimal throws on a DBNull quantity, and nothing in this method
                    // catches it.
                    importProduct.Quantity = Convert.ToDecimal(drImportProduct["BIMImportProduct_Quantity"]);
                    importProduct.Unit = Convert.ToString(drImportProduct["BIMImportProduct_Unit"]);
                    importProduct.Level = Convert.ToString(drImportProduct["BIMImportProduct_Level"]);
                    // Parameters is always a list, so code reading it never meets null.
                    importProduct.Parameters = new List<SharedBIMImportParameter>();
                    // A LEVEL parameter is added only for a non-blank level, so products without a
                    // level carry no parameters.
                    if (!string.IsNullOrWhiteSpace(importProduct.Level))
                    {
                        SharedBIMImportParameter p = new SharedBIMImportParameter();
                        p.Name = "LEVEL";
                        p.Value = importProduct.Level;
                        importProduct.Parameters.Add(p);
                    }

                    // Get BIMImportProductElementIds
                    DataTable dtProductElements = BIMImportProductElementIdsManager.GetBIMImportElementIdsByProductId(
                                                                    Convert.ToInt32(drImportProduct["BIMImportProduct_Id"]));

                    // Element ids are looked up by the product row's own Id, which is used only
                    // here and not kept on the product object.
                    importProduct.ElementIds = new List<SharedBIMImportProductElementIds>();

                    foreach (DataRow drProductElement in dtProductElements.Rows)
                    {
                        SharedBIMImportProductElementIds productElements = new SharedBIMImportProductElementIds();

                        // Element id values are kept as the strings stored in the database.
                        productElements.Value = Convert.ToString(drProductElement["BIMImportProductElementIds_Value"]);

                        importProduct.ElementIds.Add(productElements);
                    }

                    imp.Products.Add(importProduct);
                }

                // Create BIMImportFile and BIMImportModel
                SharedBIMImportFile file = new SharedBIMImportFile();
                // The file's name, type and date are copied from the import, so a pending file's
                // TypeName is always "Pending".
                file.FileName = imp.ImportName;
                file.TypeName = imp.ImportType;
                file.ImportDate = imp.ImportDate;
                file.BIMImport = imp;
                // The finished file is wrapped in the same model type the uploaded list uses, so
                // both grids and all commands treat pending and uploaded files alike.
                BIMImportFileModel bifmNew = new BIMImportFileModel(file);
                bifmList.Add(bifmNew);
            }

            return bifmList;
        }

        /// <summary>
        /// Runs for tab changes, but SelectionChanged is a bubbling routed event, so selection
        /// changes in grids and combo boxes inside the tabs reach this handler as well.
        /// </summary>
        private void SelFileTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.SelFileTab_SelectionChanged - Start");
            Logger.LogDebug("e.OriginalSource type: " + e.OriginalSource?.GetType().Name);

            // Check if event originated from THIS TabControl
            if (e.OriginalSource is TabControl)
            {
                // The tab is read from tcFileTabs directly rather than from the event arguments.
                TabItem selectedTab = tcFileTabs.SelectedItem as TabItem;
                Logger.LogDebug("selectedTab from tcFileTabs: " + (selectedTab?.Name ?? "null"));

                if (selectedTab == null)
                {
                    Logger.LogDebug("selectedTab is null - exiting");
                    return;
                }

                Logger.LogDebug("selectedTab.Header: " + selectedTab.Header);

                // Only the exact header "Uploaded" counts as the uploaded tab. Any other header is
                // treated as Pending.
                if (selectedTab.Header.ToString() == "Uploaded")
                {
                    Logger.LogDebug("Setting IsPendingSelected = false");
                    IsPendingSelected = false;

                    // Switching tabs swaps the product grid to that tab's own selected file.
                    UpdateDisplayProducts(SelBIMImportFile);
                }
                else
                {
                    Logger.LogDebug("Setting IsPendingSelected = true");
                    IsPendingSelected = true;

                    UpdateDisplayProducts(SelPendingBIMImportFile);
                }

                SelFileTab = selectedTab; // Store for later use
            }
            else
            {
                Logger.LogDebug("e.OriginalSource is NOT TabControl, skipping logic");
            }
        }

        /// <summary>
        /// Sends each checked visible pending import to Pipeline, one request per import, and
        /// deletes the local copy of each import that was sent successfully. When at least one
        /// succeeds, the user is asked whether to fetch uploaded files, and the window is
        /// refreshed.
        /// </summary>
        private void UploadPendingFiles()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.UploadPendingFiles");

            // The query is deferred: Count() below walks it once and the foreach walks it again,
            // re-testing IsChecked each time.
            IEnumerable<BIMImportFileModel> imports = from bifm in FilteredPendingBIMImportFiles.Cast<BIMImportFileModel>()
                                                      where bifm.IsChecked
                                                      select bifm;

            ObservableCollection<SharedBIMImportPreview> previewList = new ObservableCollection<SharedBIMImportPreview>();

            if (imports.Count() > 0)
            {
                bool hDone = false;

                foreach (BIMImportFileModel bifm in imports)
                {
                    // These fields are changed on the in-memory import and stay changed even if
                    // the send fails. "As Built" is also the import type the comparison command
                    // requires.
                    bifm.ImportFile.BIMImport.ImportSourceType = "API_Call";
                    bifm.ImportFile.BIMImport.ImportType = "As Built";
                    int importId = bifm.ImportFile.BIMImport.Id;
                    // The upload is sent with Id 0, and the local Id is put back after the send so
                    // the local copy is deleted after a successful send, or after a retry or delete of a failed one.
                    bifm.ImportFile.BIMImport.Id = 0;

                    // A false result counts as a failed upload. That import keeps its local copy
                    // and stays pending.
                    bool isDone = Pipeline.SendProductsToPipeline(bifm.ImportFile.BIMImport);
                    bifm.ImportFile.BIMImport.Id = importId;

                    if (isDone)
                    {
                        hDone = true;
                        // Delete local import if exportded
                        BIMImportManager.DeleteBIMImport(importId);
                    }
                }

                // The refresh prompt appears only if at least one upload succeeded. If none did,
                // the lists are left as they were.
                if (hDone)
                {
                    // Answering No still refreshes, but reuses the uploaded list already held
                    // instead of fetching it again.
                    MessageBoxResult mbr = MessageBox.Show("Upload completed, would you like to get uploaded files from Pipeline? Please note that this may take a few minutes for larger projects.", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (mbr == MessageBoxResult.Yes)
                    {
                        getUploaded = true;
                    }
                    else
                    {
                        getUploaded = false;
                    }

                    // RefreshAll reloads the pending list, so the imports just deleted locally
                    // drop out.
                    RefreshAll();
                }
            }
            else
            {
                MessageBox.Show("No checked pending uploads found. Please ensure that at least one file is checked.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Starts a Pipeline comparison for the checked visible uploaded files that are not yet
        /// processed and that have a matching comparison group for the current house. Everything
        /// else checked is counted and reported as skipped, and all eligible Ids go to Pipeline in
        /// one request.
        /// </summary>
        private void InitiatePipelineComparison()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.InitiatePipelineComparison");

            SharedBIMImportCalculateComparisonData compData = new SharedBIMImportCalculateComparisonData();
            compData.BIMImportIds = new List<int>();
            compData.ElevationOptions = new List<SharedBIMImportCalculateComparisonElevationOptionsData>();
            compData.UnmodifiedOptions = new List<SharedBIMImportCalculateComparisonUnmodifiedOptionsData>();

            // Comparison groups are fetched for the current AssetId. The command can't run while
            // "All Houses" (id 0) is selected, so this is always a single house.
            ObservableCollection<ComparisonGroupModel> comparisonGroups = Pipeline.GetHouseComparisonGroupsFromPipeline(AssetId.ToString());

            // Gather selected imports that do not have the importTypeName delimited file
            int skippedFileCount = 0;

            // Only files shown in the uploaded grid are considered, so checked files hidden by the
            // house filter are ignored.
            foreach (BIMImportFileModel bifm in FilteredBIMImportFiles)
            {
                // Files whose TypeName contains "Processed" are counted as skipped, so a file that
                // has already been compared is not sent again.
                if (bifm.IsChecked && !bifm.ImportFile.TypeName.Contains("Processed"))
                {
                    // A file matches when a group's first option Code equals the file's first
                    // config Name. For example, a config named "A" matches any group whose first
                    // option has Code "A".
                    IEnumerable<ComparisonGroupModel> cgroups = from cgm in comparisonGroups.Cast<ComparisonGroupModel>()
                                                                where cgm.Options[0].Code == bifm.ImportFile.BIMImport.Configs[0].Name
                                                                select cgm;

                    // With no matching group the file is skipped rather than sent, and it adds to
                    // the count in the message below.
                    if (cgroups.Count() > 0)
                    {
                        compData.BIMImportIds.Add(bifm.ImportFile.BIMImport.Id);
                    }
                    else
                    {
                        skippedFileCount++;
                    }
                }
                else if (bifm.IsChecked)
                {
                    // Checked files of the processed type are counted as skipped rather than sent.
                    skippedFileCount++;
                }
            }

            // One message covers both skip reasons. For example, four checked files with one
            // already processed and one without a group give "( 2 )".
            if (skippedFileCount > 0)
            {
                MessageBox.Show("( " + skippedFileCount.ToString() + " ) Selected files were unable to be processed. Please ensure a comparison group is setup and the file has not already been processed.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            if (compData.BIMImportIds.Count > 0)
            {
                // All eligible Ids are sent together as one comparison request.
                Pipeline.InitiateComparisonInPipeline(compData);

                MessageBoxResult mbr = MessageBox.Show("Comparison complete, would you like to get uploaded files from Pipeline? Please note that this may take a few minutes for larger projects.", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (mbr == MessageBoxResult.Yes)
                {
                    // The refetch replaces the uploaded list; FilterBIMImportLists below then
                    // re-applies the house filter.
                    GetPipelineBIMImportFiles();
                }
            }

            // The lists are re-filtered whether or not anything was sent.
            FilterBIMImportLists();
        }

        /// <summary>
        /// Switching houses only changes the Asset fields and re-filters. Both full lists already
        /// hold every house's files, so nothing is fetched again.
        /// </summary>
        private void MultiHouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.MultiHouse_SelectionChanged");

            // A new HouseModel is built from the selected item, so changing AssetId and the other
            // fields never touches the list entry.
            HouseModel hm = new HouseModel(cbMultiHouseList.SelectedItem as HouseModel);

            // AssetId is the value FilterBIMImportLists compares with. Choosing "All Houses" gives
            // 0, which shows every house.
            AssetId = hm.HouseId;
            AssetCode = hm.Code;
            AssetName = hm.Name;

            // Changing the house only re-filters the lists already loaded; nothing is fetched
            // again.
            FilterBIMImportLists();
        }

        /// <summary>
        /// Rebuilds both filtered views from the full lists using AssetId. For example, with
        /// AssetId 7 only imports whose AssetId is 7 are copied in; with 0 or -1 the filtered
        /// properties become the full lists themselves.
        /// </summary>
        private void FilterBIMImportLists()
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.FilterBIMImportLists");

            // Reset Filtered lists
            FilteredPendingBIMImportFiles = new ObservableCollection<BIMImportFileModel>();
            FilteredBIMImportFiles = new ObservableCollection<BIMImportFileModel>();

            // AssetId 0 is the "All Houses" entry and -1 is the value set when asset info can't be
            // read. Any id that is not positive shows every import instead of filtering by house.
            if (AssetId > 0)
            {
                // Only show imports that match the selected house
                foreach (BIMImportFileModel bifm in PendingBIMImportFiles)
                {
                    // A pending import's AssetId was stamped in GetPendingImports, and an uploaded
                    // import's comes from the Pipeline data.
                    if (bifm.ImportFile.BIMImport.AssetId == AssetId)
                    {
                        FilteredPendingBIMImportFiles.Add(bifm);
                    }
                }

                foreach (BIMImportFileModel bifm in BIMImportFiles)
                {
                    if (bifm.ImportFile.BIMImport.AssetId == AssetId)
                    {
                        FilteredBIMImportFiles.Add(bifm);
                    }
                }
            }
            else
            {
                // Show all imports
                FilteredPendingBIMImportFiles = PendingBIMImportFiles;
                // In the show-all case the filtered properties point at the same collections as
                // the full lists, so adding to or removing from one also changes the other.
                FilteredBIMImportFiles = BIMImportFiles;
            }
        }

        #region Commands

        public ICommand RefreshBIMImportFilesCommand
        {
            get
            {
                // A new RelayCommand is returned on every get, and CanExecute reads the current
                // state each time it is asked.
                return new RelayCommand(RefreshBIMImportFilesCommand_Execute, RefreshBIMImportFilesCommand_CanExecute);
            }
        }

        /// <summary>
        /// The refresh command is always enabled.
        /// </summary>
        private bool RefreshBIMImportFilesCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Asks whether to fetch uploaded files, stores the answer in getUploaded, and reloads. The
        /// pending list is reloaded whichever answer is given.
        /// </summary>
        private void RefreshBIMImportFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.RefreshBIMImportFilesCommand_Execute");

            MessageBoxResult mbr = MessageBox.Show("Would you like to get uploaded files from Pipeline? Please note that this may take a few minutes for larger projects.", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (mbr == MessageBoxResult.Yes)
            {
                getUploaded = true;
            }
            else
            {
                getUploaded = false;
            }

            RefreshAll();
        }

        public ICommand ImportPreviewBIMImportFileCommand
        {
            get
            {
                // Preview is enabled only while at least one visible uploaded file is checked.
                return new RelayCommand(ImportPreviewBIMImportFileCommand_Execute, HasCheckedFilteredBIMImportItems);
            }
        }

        private void ImportPreviewBIMImportFileCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.ImportPreviewBIMImportFileCommand_Execute");

            ImportPreview();
        }

        public ICommand UploadPendingBIMImportFileCommand
        {
            get
            {
                // Upload is enabled only while at least one visible pending file is checked.
                return new RelayCommand(UploadPendingBIMImportFileCommand_Execute, HasCheckedFilteredPendingBIMImportItems);
            }
        }

        private void UploadPendingBIMImportFileCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.UploadPendingBIMImportFileCommand_Execute");

            UploadPendingFiles();
        }

        public ICommand DeleteBIMImportFileCommand
        {
            get
            {
                // Delete uses the same check as preview: at least one visible uploaded file must
                // be checked.
                return new RelayCommand(DeleteBIMImportFileCommand_Execute, HasCheckedFilteredBIMImportItems);
            }
        }

        /// <summary>
        /// Returns true as soon as the count of checked files in the filtered uploaded list is
        /// above zero. Files hidden by the house filter are not counted.
        /// </summary>
        private bool HasCheckedFilteredBIMImportItems(object obj)
        {
            int count = 0;

            foreach (BIMImportFileModel bife in FilteredBIMImportFiles)
            {
                if (bife.IsChecked)
                    count++;
            }

            if (count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// After confirmation, deletes each checked visible uploaded file in Pipeline, one request
        /// per file, and counts failures. Only the Ids whose delete succeeded are then removed from
        /// the full uploaded list, and the selection, product grid and config are cleared.
        /// </summary>
        private void DeleteBIMImportFileCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.DeleteBIMImportFileCommand_Execute");

            MessageBoxResult mbr = MessageBox.Show("This will delete the checked house material files from Pipeline, do you wish to continue?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (mbr == MessageBoxResult.Yes)
            {
                ObservableCollection<int> checkedIds = new ObservableCollection<int>();
                int statusResult = 0;

                foreach (BIMImportFileModel bifm in FilteredBIMImportFiles)
                {
                    if (bifm.IsChecked)
                    {
                        int pipelineId = bifm.ImportFile.BIMImport.Id;

                        // A false result leaves the file in the list and adds one to the failure
                        // count in the warning.
                        bool isDone = Pipeline.DeleteBIMImportById(pipelineId.ToString());

                        if (!isDone)
                        {
                            statusResult++;
                        }
                        else
                        {
                            checkedIds.Add(bifm.ImportFile.BIMImport.Id);
                        }
                    }
                }

                if (statusResult > 0)
                {
                    MessageBox.Show($"Unable to delete ({statusResult}) checked house material files.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Refresh Uploaded list
                for (int i = BIMImportFiles.Count - 1; i >= 0; i--)
                {
                    // The full list is walked from the end, so removing an entry never shifts an
                    // index not yet visited.
                    IEnumerable<int> ids = from id in checkedIds.Cast<int>()
                                           where id == BIMImportFiles[i].ImportFile.BIMImport.Id
                                           select id;

                    // An import is removed only when its Id appears exactly once among the
                    // successfully deleted Ids.
                    if (ids.Count() == 1)
                    {
                        // When the filtered property is the same collection as the full list, the
                        // removal shows at once. Otherwise FilterBIMImportLists below rebuilds the
                        // view.
                        BIMImportFiles.Remove(BIMImportFiles[i]);
                    }
                }

                // The selection is reset because the selected file may have just been removed.
                SelBIMImportFile = new BIMImportFileModel();
                DisplayProducts = new List<SharedBIMImportProduct>();
                SelBIMImportFileConfig = new SharedBIMImportConfig();

                // Rebuilds both filtered views from the updated full lists.
                FilterBIMImportLists();
            }
        }

        public ICommand DeletePendingBIMImportFileCommand
        {
            get
            {
                return new RelayCommand(DeletePendingBIMImportFileCommand_Execute, HasCheckedFilteredPendingBIMImportItems);
            }
        }

        private bool HasCheckedFilteredPendingBIMImportItems(object obj)
        {
            int count = 0;

            foreach (BIMImportFileModel bife in FilteredPendingBIMImportFiles)
            {
                if (bife.IsChecked)
                    count++;
            }

            if (count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// After confirmation, deletes each checked visible pending import from the local database
        /// and removes the successful ones from the full pending list. Pipeline is not contacted.
        /// </summary>
        private void DeletePendingBIMImportFileCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.DeletePendingBIMImportFileCommand_Execute");

            MessageBoxResult mbr = MessageBox.Show("This will delete the checked pending house material files from the Pending list, do you wish to continue?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (mbr == MessageBoxResult.Yes)
            {
                ObservableCollection<int> checkedIds = new ObservableCollection<int>();
                int statusResult = 0;

                foreach (BIMImportFileModel bifm in FilteredPendingBIMImportFiles)
                {
                    if (bifm.IsChecked)
                    {
                        int result = BIMImportManager.DeleteBIMImport(bifm.ImportFile.BIMImport.Id);

                        // A zero result from the local delete is treated as failure, and the
                        // import stays in the list.
                        if (result == 0)
                        {
                            statusResult++;
                        }
                        else
                        {
                            checkedIds.Add(bifm.ImportFile.BIMImport.Id);
                        }
                    }
                }

                if (statusResult > 0)
                {
                    MessageBox.Show($"Unable to delete ({statusResult}) checked pending house material files.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Refresh Pending list
                for (int i = PendingBIMImportFiles.Count - 1; i >= 0; i--)
                {
                    // Removing from the end keeps the remaining indices valid while entries are
                    // removed.
                    IEnumerable<int> ids = from id in checkedIds.Cast<int>()
                                           where id == PendingBIMImportFiles[i].ImportFile.BIMImport.Id
                                           select id;

                    if (ids.Count() == 1)
                    {
                        PendingBIMImportFiles.Remove(PendingBIMImportFiles[i]);
                    }
                }

                // The pending selection, product grid and config are cleared, since the shown
                // import may be gone.
                SelPendingBIMImportFile = new BIMImportFileModel();
                DisplayProducts = new List<SharedBIMImportProduct>();
                SelBIMImportFileConfig = new SharedBIMImportConfig();

                FilterBIMImportLists();
            }
        }

        public ICommand SearchBIMImportProductsCommand
        {
            get
            {
                return new RelayCommand(SearchBIMImportProductsCommand_Execute, SearchBIMImportProductsCommand_CanExecute);
            }
        }

        /// <summary>
        /// Searching needs a value that is not null, empty or whitespace.
        /// </summary>
        private bool SearchBIMImportProductsCommand_CanExecute(object obj)
        {
            if (!string.IsNullOrWhiteSpace(SearchValue))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads the selected import's full product list for the active tab, then keeps the
        /// products whose chosen field passes the chosen operator against SearchValue, ignoring
        /// case. For example, Contains on Name with "ab" keeps "Abc" and drops "xyz".
        /// </summary>
        private void SearchBIMImportProductsCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.SearchBIMImportProductsCommand_Execute");

            // The tab is compared by header text; SelFileTab is set in Window_Loaded or when the
            // tab changes.
            if (SelFileTab.Header.ToString() == "Uploaded")
            {
                if (SelBIMImportFile != null)
                {
                    if (SelBIMImportFile.ImportFile.BIMImport != null)
                    {
                        DisplayProducts = SelBIMImportFile.ImportFile.BIMImport.Products;
                    }
                }
            }
            else
            {
                if (SelPendingBIMImportFile != null)
                {
                    if (SelPendingBIMImportFile.ImportFile.BIMImport != null)
                    {
                        DisplayProducts = SelPendingBIMImportFile.ImportFile.BIMImport.Products;
                    }
                }
            }

            // Each search starts again from the selected import's full product list, so successive
            // searches never narrow earlier results.
            if (DisplayProducts.Count > 0)
            {
                // If the selected field matches none of the four names, the result stays empty and
                // the grid is cleared.
                List<SharedBIMImportProduct> products = new List<SharedBIMImportProduct>();

                // The operator is matched by the integer of its SearchOperator value. Exactly one
                // of the four branches runs, and inside it only the field whose name matches fills
                // the result.
                if (SelSearchOperator.Value == (int)SearchOperator.Contains)
                {
                    // Contains
                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Name))
                    {
                        // The comparison ignores case by lowering both sides. A null field on a
                        // product throws here.
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Name.ToLower().Contains(SearchValue.ToLower())
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Description))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Description.ToLower().Contains(SearchValue.ToLower())
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Unit))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Unit.ToLower().Contains(SearchValue.ToLower())
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Level))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Level.ToLower().Contains(SearchValue.ToLower())
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }
                }
                else if (SelSearchOperator.Value == (int)SearchOperator.DoesNotContain)
                {
                    // DoesNotContain
                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Name))
                    {
                        // DoesNotContain keeps the products left out by Contains. For example,
                        // with "ab" it keeps "xyz" and drops "Abc".
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where !p.Name.ToLower().Contains(SearchValue.ToLower())
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Description))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where !p.Description.ToLower().Contains(SearchValue.ToLower())
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Unit))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where !p.Unit.ToLower().Contains(SearchValue.ToLower())
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Level))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where !p.Level.ToLower().Contains(SearchValue.ToLower())
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }
                }
                else if (SelSearchOperator.Value == (int)SearchOperator.EqualTo)
                {
                    // EqualTo
                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Name))
                    {
                        // EqualTo compares the whole lowered text. For example, "ABC" matches the
                        // search "abc", but "ABCD" does not.
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Name.ToLower() == SearchValue.ToLower()
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Description))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Description.ToLower() == SearchValue.ToLower()
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Unit))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Unit.ToLower() == SearchValue.ToLower()
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Level))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Level.ToLower() == SearchValue.ToLower()
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }
                }
                else if (SelSearchOperator.Value == (int)SearchOperator.NotEqualTo)
                {
                    // NotEqualTo
                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Name))
                    {
                        // NotEqualTo keeps every product whose lowered field differs from the
                        // lowered search value.
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Name.ToLower() != SearchValue.ToLower()
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Description))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Description.ToLower() != SearchValue.ToLower()
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Unit))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Unit.ToLower() != SearchValue.ToLower()
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }

                    if (SelSearchField.FieldName == nameof(SharedBIMImportProduct.Level))
                    {
                        IEnumerable<SharedBIMImportProduct> query = from p in DisplayProducts
                                                                    where p.Level.ToLower() != SearchValue.ToLower()
                                                                    select p;

                        products = query.ToList<SharedBIMImportProduct>();
                    }
                }

                // A new list replaces the old one, so the grid is notified and shows only the
                // matches. The import's own Products list is left as it was.
                DisplayProducts = products;
            }
        }

        public ICommand ResetSearchCommand
        {
            get
            {
                return new RelayCommand(ResetSearchCommand_Execute, ResetSearchCommand_CanExecute);
            }
        }

        private bool ResetSearchCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Clears the search value, which also disables the search command, and puts back the
        /// selected import's full product list for the active tab.
        /// </summary>
        private void ResetSearchCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.ResetSearchCommand_Execute");

            SearchValue = "";

            // The empty list is set first, so the following assignment always counts as a change
            // and the grid reloads, even when the same Products list is assigned again.
            DisplayProducts = new List<SharedBIMImportProduct>();

            if (SelFileTab.Header.ToString() == "Uploaded")
            {
                if (SelBIMImportFile != null)
                {
                    if (SelBIMImportFile.ImportFile.BIMImport != null)
                    {
                        DisplayProducts = SelBIMImportFile.ImportFile.BIMImport.Products;
                    }
                }
            }
            else
            {
                if (SelPendingBIMImportFile != null)
                {
                    if (SelPendingBIMImportFile.ImportFile.BIMImport != null)
                    {
                        DisplayProducts = SelPendingBIMImportFile.ImportFile.BIMImport.Products;
                    }
                }
            }
        }

        public ICommand SelectModelElementsCommand
        {
            get
            {
                return new RelayCommand(SelectModelElementsCommand_Execute, SelectModelElementsCommand_CanExecute);
            }
        }

        /// <summary>
        /// Select, isolate and reset are enabled only while a product row is selected.
        /// </summary>
        private bool SelectModelElementsCommand_CanExecute(object obj)
        {
            if (SelDisplayProduct != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Raises the select request through the external event.
        /// </summary>
        private void SelectModelElementsCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.SelectModelElementsCommand_Execute");

            SelectModelElements();
        }

        public ICommand IsolateModelElementsCommand
        {
            get
            {
                return new RelayCommand(IsolateModelElementsCommand_Execute, IsolateModelElementsCommand_CanExecute);
            }
        }

        private bool IsolateModelElementsCommand_CanExecute(object obj)
        {
            if (SelDisplayProduct != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void IsolateModelElementsCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.IsolateModelElementsCommand_Execute");

            // Raises the isolate request through the external event.
            IsolateModelElements();
        }

        public ICommand ResetModelViewCommand
        {
            get
            {
                return new RelayCommand(ResetModelViewCommand_Execute, ResetModelViewCommand_CanExecute);
            }
        }

        private bool ResetModelViewCommand_CanExecute(object obj)
        {
            if (SelDisplayProduct != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ResetModelViewCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.ResetModelViewCommand_Execute");

            // Raises the reset request, which also clears the element count message.
            ResetModelView();
        }

        public ICommand CheckAllPendingFilesCommand
        {
            get
            {
                return new RelayCommand(CheckAllPendingFilesCommand_Execute, CheckAllPendingFilesCommand_CanExecute);
            }
        }

        private bool CheckAllPendingFilesCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Only visible pending files are checked, so files of other houses keep their state.
        /// </summary>
        private void CheckAllPendingFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.CheckAllPendingFilesCommand_Execute");

            foreach (BIMImportFileModel bifm in FilteredPendingBIMImportFiles)
            {
                bifm.IsChecked = true;
            }
        }

        public ICommand UncheckAllPendingFilesCommand
        {
            get
            {
                return new RelayCommand(UncheckAllPendingFilesCommand_Execute, UncheckAllPendingFilesCommand_CanExecute);
            }
        }

        private bool UncheckAllPendingFilesCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Only visible pending files are unchecked.
        /// </summary>
        private void UncheckAllPendingFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.UncheckAllPendingFilesCommand_Execute");

            foreach (BIMImportFileModel bifm in FilteredPendingBIMImportFiles)
            {
                bifm.IsChecked = false;
            }
        }

        public ICommand CheckAllUploadedFilesCommand
        {
            get
            {
                return new RelayCommand(CheckAllUploadedFilesCommand_Execute, CheckAllUploadedFilesCommand_CanExecute);
            }
        }

        private bool CheckAllUploadedFilesCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Only files in the filtered uploaded list are checked.
        /// </summary>
        private void CheckAllUploadedFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.CheckAllUploadedFilesCommand_Execute");

            foreach (BIMImportFileModel bifm in FilteredBIMImportFiles)
            {
                bifm.IsChecked = true;
            }
        }

        public ICommand UncheckAllUploadedFilesCommand
        {
            get
            {
                return new RelayCommand(UncheckAllUploadedFilesCommand_Execute, UncheckAllUploadedFilesCommand_CanExecute);
            }
        }

        private bool UncheckAllUploadedFilesCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Only files in the filtered uploaded list are unchecked.
        /// </summary>
        private void UncheckAllUploadedFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.UncheckAllUploadedFilesCommand_Execute");

            foreach (BIMImportFileModel bifm in FilteredBIMImportFiles)
            {
                bifm.IsChecked = false;
            }
        }

        public ICommand InitiateComparisonInPipelineCommand
        {
            get
            {
                return new RelayCommand(InitiateComparisonInPipelineCommand_Execute, InitiateComparisonInPipelineCommand_CanExecute);
            }
        }

        /// <summary>
        /// Enabled only for a single house with at least one checked "As Built" import and no
        /// checked "No Modifications" import. For example, two checked As Built imports give true,
        /// while one As Built plus one No Modifications give false.
        /// </summary>
        private bool InitiateComparisonInPipelineCommand_CanExecute(object obj)
        {
            if (IsMultiHouse)
            {
                // Comparison is disabled while the combined "All Houses" entry is selected,
                // because groups are looked up per house.
                if (SelMultiHouse.Name == "All Houses")
                {
                    return false;
                }
            }

            int importTypeAsBuiltCount = 0;
            int importTypeNoModificationsCount = 0;

            foreach (BIMImportFileModel bifm in FilteredBIMImportFiles)
            {
                // Only checked files are counted, and an import of any other type affects neither
                // count.
                if (bifm.ImportFile.BIMImport.ImportType == "As Built" && bifm.IsChecked)
                {
                    importTypeAsBuiltCount++;
                }

                if (bifm.ImportFile.BIMImport.ImportType == "No Modifications" && bifm.IsChecked)
                {
                    importTypeNoModificationsCount++;
                }
            }

            // Multiple checks required to ensure Init button appears appropriately
            // Must have at least one As Built import type checked
            // Must not have any No Modifications import type checked
            if (importTypeAsBuiltCount == 0 || importTypeNoModificationsCount > 0)
            {
                return false;
            }

            return true;
        }

        private void InitiateComparisonInPipelineCommand_Execute(object obj)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement.InitiateComparisonInPipelineCommand_Execute");

            InitiatePipelineComparison();
        }

        #endregion

        /// <summary>
        /// Sets up the window without loading any file list: it stores the document and the
        /// uploaded flag, reads the asset info, builds the search choices and binds the window to
        /// itself. Loading waits until DocPath is set.
        /// </summary>
        public PipelineHouseMaterialFileManagement(Document _doc, bool _getUploaded)
        {
            Logger.LogDebug("PipelineHouseMaterialFileManagement - Constructor Start");

            InitializeComponent();
            Logger.LogDebug("PipelineHouseMaterialFileManagement - After InitializeComponent");

            doc = _doc;
            // Stored here and used by the first RefreshAll, which runs when DocPath is set.
            getUploaded = _getUploaded;

            WaitingForRevit = false;

            ElementCountMessage = "";

            // Empty filtered lists exist from the start, so CanExecute checks and bindings that
            // enumerate them never meet null before the first load.
            FilteredBIMImportFiles = new ObservableCollection<BIMImportFileModel>();
            FilteredPendingBIMImportFiles = new ObservableCollection<BIMImportFileModel>();

            // Asset info has to be loaded before any list is filtered, because filtering and the
            // per-house loops depend on AssetId and IsMultiHouse.
            GetPipelineAssetInfo();

            // Each search field pairs a product property name, which the search compares with, and
            // the label shown for it.
            SearchFields = new ObservableCollection<SearchField>();
            SearchFields.Add(new SearchField(nameof(SharedBIMImportProduct.Name), "Key Measure ID"));
            SearchFields.Add(new SearchField(nameof(SharedBIMImportProduct.Description), "Description"));
            SearchFields.Add(new SearchField(nameof(SharedBIMImportProduct.Unit), "Unit"));
            SearchFields.Add(new SearchField(nameof(SharedBIMImportProduct.Level), "Level"));
            // The first field, the product name, is selected by default.
            SelSearchField = SearchFields[0];

            SearchOperators = new ObservableCollection<EnumModel>();
            // One entry is built per enum value. The four known operators get readable labels, and
            // any other value shows its enum name.
            foreach (SearchOperator so in Enum.GetValues(typeof(SearchOperator)))
            {
                EnumModel enm = new EnumModel();
                enm.Value = (int)so;

                if (so == SearchOperator.Contains)
                {
                    enm.Name = "Contains";
                }
                else if (so == SearchOperator.DoesNotContain)
                {
                    enm.Name = "Does not contain";
                }
                else if (so == SearchOperator.EqualTo)
                {
                    enm.Name = "Is equal to";
                }
                else if (so == SearchOperator.NotEqualTo)
                {
                    enm.Name = "Is not equal to";
                }
                else
                {
                    enm.Name = so.ToString();
                }

                SearchOperators.Add(enm);
            }
            // The first operator in enum order is the default.
            SelSearchOperator = SearchOperators[0];

            // Pending is the first tab, and this matches the tab selected by default.
            IsPendingSelected = true; // set pending as initial selected tab
            Logger.LogDebug("PipelineHouseMaterialFileManagement - Set IsPendingSelected = true");

            // DataContext is set last, so bindings first read values that are already initialised.
            this.DataContext = this;
            Logger.LogDebug("PipelineHouseMaterialFileManagement - After DataContext set");
            Logger.LogDebug("PipelineHouseMaterialFileManagement - Constructor End");
        }
    }
}
