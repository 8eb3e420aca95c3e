/*
 * Code-behind for a Revit window that compares BIM import results and lets the user review the
 * products they contain. The window binds to its own dependency properties, because the
 * constructor sets DataContext to itself. Work that needs the Revit model is queued: a method
 * stores this window and a DeltaComparisonRequest on m_Handler, sets WaitingForRevit and raises
 * m_ExEvent, and the handler does the work later. Products of the selected import are copied into
 * DisplayProducts, then narrowed by a review-status view filter and a text search. The delta check
 * finds the latest earlier import with matching config codes and passes both sets to
 * HistoricalSetViewModel.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Microsoft.Win32;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.Business.Model;
using ZENRERO.Revit.DeltaComparison;
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.DeltaComparison.ViewModels;
using ZENRERO.Revit.External_Event_Handlers;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.PipelineAPI.DataAccess;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Properties;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for DeltaComparison.xaml
    /// </summary>
    public partial class DeltaComparison : System.Windows.Window
    {
        /// <summary>
        /// Revit document given to the constructor. It is read by GetPipelineAssetInfo and passed
        /// to the preview handler.
        /// </summary>
        public Autodesk.Revit.DB.Document doc;
        /// <summary>
        /// Request object shared with the Revit side. The constructor does not set it, so the
        /// creator must assign it before DocPath is set or any command runs, because RefreshAll and
        /// the other request methods dereference it.
        /// </summary>
        public DeltaComparisonHandler m_Handler;
        /// <summary>
        /// Raising this event only queues the request; Revit runs the handler later. Code placed
        /// after a Raise call therefore runs before the requested work is done.
        /// </summary>
        public ExternalEvent m_ExEvent;
        /// <summary>
        /// Separate handler and event pair for option-set previews. Initialize must give the
        /// handler its state before m_PreviewControlExEvent is raised.
        /// </summary>
        public PreviewControlHandler m_PreviewControlHandler;
        public ExternalEvent m_PreviewControlExEvent;

        /// <summary>
        /// Snapshot of every file selected in lbBIMImportFiles, rebuilt as a new list on each
        /// selection change. It is empty, not null, from construction, so HasSelectedItems can read
        /// Count before the first selection.
        /// </summary>
        private List<BIMImportFileModel> SelBIMImportFiles;
        /// <summary>
        /// Obtained through GetInstance in the constructor, so this window holds the shared
        /// instance rather than its own copy.
        /// </summary>
        private BIMImportReviewManager bimImportReviewManager;
        private BIMImportConfigSettingsManager bimImportConfigSettingsManager;

        // Declare Dependency Properties
        public static readonly DependencyProperty HistoricalSetViewModelProperty =
                                                   DependencyProperty.Register(nameof(HistoricalSetViewModel),
                                                   typeof(HistoricalDataSetViewModel),
                                                   typeof(DeltaComparison));  // Define model
        /// <summary>
        /// Created in the constructor. The delta check fills it with historical data, and a
        /// single-file selection change hides its data again.
        /// </summary>
        public HistoricalDataSetViewModel HistoricalSetViewModel
        {
            get { return (HistoricalDataSetViewModel)GetValue(HistoricalSetViewModelProperty); }
            set { SetValue(HistoricalSetViewModelProperty, value); }
        }
        // Used to track key measure review statuses
        public static readonly DependencyProperty ReviewStatusesProperty =
                                                  DependencyProperty.Register(nameof(ReviewStatuses),
                                                  typeof(ObservableCollection<ReviewStatus>),
                                                  typeof(DeltaComparison));  // Define model
        /// <summary>
        /// Filled in the constructor with three statuses in this order: NeedReviews, Verified,
        /// RecheckRequired.
        /// </summary>
        public ObservableCollection<ReviewStatus> ReviewStatuses
        {
            get { return (ObservableCollection<ReviewStatus>)GetValue(ReviewStatusesProperty); }
            set { SetValue(ReviewStatusesProperty, value); }
        }

        // Track the path of the model
        public static readonly DependencyProperty DocPathProperty =
                                           DependencyProperty.Register(nameof(DocPath),
                                           typeof(string),
                                           typeof(DeltaComparison),
                                           new FrameworkPropertyMetadata(OnDocPathChanged));
        /// <summary>
        /// Setting a new path triggers OnDocPathChanged, which runs RefreshAll. WPF calls the
        /// callback only when the effective value changes, so assigning the same path twice
        /// refreshes once.
        /// </summary>
        public string DocPath
        {
            get { return (string)GetValue(DocPathProperty); }
            set { SetValue(DocPathProperty, value); }
        }

        // Refresh page on path change
        private static void OnDocPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with DeltaComparison as its owner,
            // so d is this window.
            DeltaComparison deltaComparisonPage = (DeltaComparison)d;
            deltaComparisonPage.RefreshAll();
        }

        public static readonly DependencyProperty WaitingForRevitProperty = DependencyProperty.Register(nameof(WaitingForRevit), typeof(bool), typeof(DeltaComparison));
        /// <summary>
        /// Set to true before each request raised on m_ExEvent. Within this window it is set back
        /// to false only in the constructor.
        /// </summary>
        public bool WaitingForRevit
        {
            get { return (bool)GetValue(WaitingForRevitProperty); }
            set { SetValue(WaitingForRevitProperty, value); }
        }

        public static readonly DependencyProperty AssetIdProperty = DependencyProperty.Register(nameof(AssetId), typeof(int), typeof(DeltaComparison));
        /// <summary>
        /// Read from the project information element's extensible storage. It is -1 when that read
        /// fails.
        /// </summary>
        public int AssetId
        {
            get { return (int)GetValue(AssetIdProperty); }
            set { SetValue(AssetIdProperty, value); }
        }
        public static readonly DependencyProperty AssetTypeProperty = DependencyProperty.Register(nameof(AssetType), typeof(string), typeof(DeltaComparison));
        public string AssetType
        {
            get { return (string)GetValue(AssetTypeProperty); }
            set { SetValue(AssetTypeProperty, value); }
        }
        public static readonly DependencyProperty AssetCodeProperty = DependencyProperty.Register(nameof(AssetCode), typeof(string), typeof(DeltaComparison));
        public string AssetCode
        {
            get { return (string)GetValue(AssetCodeProperty); }
            set { SetValue(AssetCodeProperty, value); }
        }
        public static readonly DependencyProperty AssetNameProperty = DependencyProperty.Register(nameof(AssetName), typeof(string), typeof(DeltaComparison));
        public string AssetName
        {
            get { return (string)GetValue(AssetNameProperty); }
            set { SetValue(AssetNameProperty, value); }
        }
        public static readonly DependencyProperty BIMImportFilesProperty = DependencyProperty.Register(nameof(BIMImportFiles), typeof(ObservableCollection<BIMImportFileModel>), typeof(DeltaComparison), new PropertyMetadata(null, OnBIMImportFilesChanged));
        /// <summary>
        /// The change callback fires only when a new collection instance is assigned. Adding to or
        /// removing from the current collection does not reset the file search.
        /// </summary>
        public ObservableCollection<BIMImportFileModel> BIMImportFiles
        {
            get { return (ObservableCollection<BIMImportFileModel>)GetValue(BIMImportFilesProperty); }
            set { SetValue(BIMImportFilesProperty, value); }
        }
        // Handle data when BIMImportFiles is loaded / refreshed:
        // 1. Always deactivate Search
        // 2. Always clear Search Value
        private static void OnBIMImportFilesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property's owner type is DeltaComparison.
            DeltaComparison deltaComparisonPage = (DeltaComparison)d;

            // With the flag off, BIMImportFiles_Filter accepts every file, so a freshly loaded
            // list is shown unfiltered even if search text was typed before.
            deltaComparisonPage.isBIMImportFilesFilterActive = false;
            deltaComparisonPage.BIMImportFilesSearchValue = "";
        }

        public static readonly DependencyProperty SelBIMImportFileProperty = DependencyProperty.Register(nameof(SelBIMImportFile), typeof(BIMImportFileModel), typeof(DeltaComparison));
        /// <summary>
        /// The single file whose products, config details and count are shown. After a delete it is
        /// replaced by an empty BIMImportFileModel rather than null.
        /// </summary>
        public BIMImportFileModel SelBIMImportFile
        {
            get { return (BIMImportFileModel)GetValue(SelBIMImportFileProperty); }
            set { SetValue(SelBIMImportFileProperty, value); }
        }
        public static readonly DependencyProperty SelBIMImportComparisonDetailsProperty = DependencyProperty.Register(nameof(SelBIMImportComparisonDetails), typeof(LocalComparisonGroupModel), typeof(DeltaComparison));
        /// <summary>
        /// Reset to a new empty group by RefreshAll and after a delete. The constructor leaves it
        /// null.
        /// </summary>
        public LocalComparisonGroupModel SelBIMImportComparisonDetails
        {
            get { return (LocalComparisonGroupModel)GetValue(SelBIMImportComparisonDetailsProperty); }
            set { SetValue(SelBIMImportComparisonDetailsProperty, value); }
        }
        public static readonly DependencyProperty SearchFieldsProperty = DependencyProperty.Register(nameof(SearchFields), typeof(ObservableCollection<SearchField>), typeof(DeltaComparison));
        /// <summary>
        /// The constructor fills it with four entries, the first mapping "Key Measure ID" to the
        /// Name property.
        /// </summary>
        public ObservableCollection<SearchField> SearchFields
        {
            get { return (ObservableCollection<SearchField>)GetValue(SearchFieldsProperty); }
            set { SetValue(SearchFieldsProperty, value); }
        }
        public static readonly DependencyProperty SelSearchFieldProperty = DependencyProperty.Register(nameof(SelSearchField), typeof(SearchField), typeof(DeltaComparison));
        public SearchField SelSearchField
        {
            get { return (SearchField)GetValue(SelSearchFieldProperty); }
            set { SetValue(SelSearchFieldProperty, value); }
        }
        public static readonly DependencyProperty SearchValueProperty = DependencyProperty.Register(nameof(SearchValue), typeof(string), typeof(DeltaComparison));
        /// <summary>
        /// Text for the product search. An empty value makes the search command restore the full
        /// product list.
        /// </summary>
        public string SearchValue
        {
            get { return (string)GetValue(SearchValueProperty); }
            set { SetValue(SearchValueProperty, value); }
        }
        public static readonly DependencyProperty BIMImportFilesSearchValueProperty = DependencyProperty.Register(nameof(BIMImportFilesSearchValue), typeof(string), typeof(DeltaComparison));
        /// <summary>
        /// Text for the file-list search. It is cleared whenever BIMImportFiles is replaced.
        /// </summary>
        public string BIMImportFilesSearchValue
        {
            get { return (string)GetValue(BIMImportFilesSearchValueProperty); }
            set { SetValue(BIMImportFilesSearchValueProperty, value); }
        }
        public static readonly DependencyProperty DisplayProductsProperty = DependencyProperty.Register(nameof(DisplayProducts), typeof(ObservableCollection<IBIMImportProductAdapter>), typeof(DeltaComparison));
        /// <summary>
        /// Working list of products shown for the selected file. Code refills it with Clear and Add
        /// rather than replacing it, so bindings to this instance stay attached;
        /// ClearDisplayProducts creates it only when it is null.
        /// </summary>
        public ObservableCollection<IBIMImportProductAdapter> DisplayProducts
        {
            get { return (ObservableCollection<IBIMImportProductAdapter>)GetValue(DisplayProductsProperty); }
            set { SetValue(DisplayProductsProperty, value); }
        }
        public static readonly DependencyProperty SelDisplayProductProperty = DependencyProperty.Register(nameof(SelDisplayProduct), typeof(IBIMImportProductAdapter), typeof(DeltaComparison));
        public IBIMImportProductAdapter SelDisplayProduct
        {
            get { return (IBIMImportProductAdapter)GetValue(SelDisplayProductProperty); }
            set { SetValue(SelDisplayProductProperty, value); }
        }
        public static readonly DependencyProperty ProductsOfSelBIMImportFileProperty = DependencyProperty.Register(nameof(ProductsOfSelBIMImportFile), typeof(List<IBIMImportProductAdapter>), typeof(DeltaComparison));
        /// <summary>
        /// Full wrapped product list of the selected file. It is the source for rebuilding
        /// DisplayProducts after a search or filter, the input for key-measure categorization, and
        /// the list the save command draws reviews from.
        /// </summary>
        public List<IBIMImportProductAdapter> ProductsOfSelBIMImportFile
        {
            get { return (List<IBIMImportProductAdapter>)GetValue(ProductsOfSelBIMImportFileProperty); }
            set { SetValue(ProductsOfSelBIMImportFileProperty, value); }
        }
        public static readonly DependencyProperty ElementCountMessageProperty = DependencyProperty.Register(nameof(ElementCountMessage), typeof(string), typeof(DeltaComparison));
        /// <summary>
        /// Cleared when the product selection changes and when the model view is reset.
        /// </summary>
        public string ElementCountMessage
        {
            get { return (string)GetValue(ElementCountMessageProperty); }
            set { SetValue(ElementCountMessageProperty, value); }
        }
        public static readonly DependencyProperty ComparisonGroupsProperty = DependencyProperty.Register(nameof(ComparisonGroups), typeof(ObservableCollection<LocalComparisonGroupModel>), typeof(DeltaComparison));
        /// <summary>
        /// Groups toggled by the check-all and uncheck-all commands.
        /// </summary>
        public ObservableCollection<LocalComparisonGroupModel> ComparisonGroups
        {
            get { return (ObservableCollection<LocalComparisonGroupModel>)GetValue(ComparisonGroupsProperty); }
            set { SetValue(ComparisonGroupsProperty, value); }
        }

        public static readonly DependencyProperty isPipelineEnabledProperty = DependencyProperty.Register(nameof(isPipelineEnabled), typeof(bool), typeof(DeltaComparison));
        /// <summary>
        /// Starts from the constructor argument. When true, GetPipelineAssetInfo runs, and it sets
        /// the flag to false if the asset data cannot be read.
        /// </summary>
        public bool isPipelineEnabled
        {
            get { return (bool)GetValue(isPipelineEnabledProperty); }
            set { SetValue(isPipelineEnabledProperty, value); }
        }
        public static readonly DependencyProperty isLotSpecEnabledProperty = DependencyProperty.Register(nameof(isLotSpecEnabled), typeof(bool), typeof(DeltaComparison));
        /// <summary>
        /// Set once from the constructor argument.
        /// </summary>
        public bool isLotSpecEnabled
        {
            get { return (bool)GetValue(isLotSpecEnabledProperty); }
            set { SetValue(isLotSpecEnabledProperty, value); }
        }
        public static readonly DependencyProperty DisplayProductCountProperty = DependencyProperty.Register(nameof(DisplayProductCount), typeof(string), typeof(DeltaComparison));
        /// <summary>
        /// Display text such as "Number of Products : 12". It is cleared by ClearDisplayProducts.
        /// </summary>
        public string DisplayProductCount
        {
            get { return (string)GetValue(DisplayProductCountProperty); }
            set
            {
                SetValue(DisplayProductCountProperty, value);
            }
        }

        public static readonly DependencyProperty SelBIMImportConfigNameProperty = DependencyProperty.Register(nameof(SelBIMImportConfigName), typeof(string), typeof(DeltaComparison));
        /// <summary>
        /// Taken from the first config of the selected import on each single-file selection.
        /// </summary>
        public string SelBIMImportConfigName
        {
            get { return (string)GetValue(SelBIMImportConfigNameProperty); }
            set
            {
                SetValue(SelBIMImportConfigNameProperty, value);
            }
        }

        public static readonly DependencyProperty SelBIMImportConfigCodeProperty = DependencyProperty.Register(nameof(SelBIMImportConfigCode), typeof(string), typeof(DeltaComparison));
        /// <summary>
        /// First config code of the selected file. PreviewOptionSetCommand reads the same
        /// Configs[0].Code directly from the file, not from this property.
        /// </summary>
        public string SelBIMImportConfigCode
        {
            get { return (string)GetValue(SelBIMImportConfigCodeProperty); }
            set
            {
                SetValue(SelBIMImportConfigCodeProperty, value);
            }
        }

        public static readonly DependencyProperty SelBIMImportConfigDescriptionProperty = DependencyProperty.Register(nameof(SelBIMImportConfigDescription), typeof(string), typeof(DeltaComparison));
        /// <summary>
        /// Description of the selected file's first config, refreshed together with its name and
        /// code.
        /// </summary>
        public string SelBIMImportConfigDescription
        {
            get { return (string)GetValue(SelBIMImportConfigDescriptionProperty); }
            set
            {
                SetValue(SelBIMImportConfigDescriptionProperty, value);
            }
        }

        public static readonly DependencyProperty isNeedsReviewCheckedProperty = DependencyProperty.Register(nameof(isNeedsReviewChecked), typeof(bool), typeof(DeltaComparison));
        /// <summary>
        /// When true, products with status NeedReviews pass DisplayProducts_Filter. It is set by
        /// ApplyFilterCommand, ResetFilterSelection and the context-menu alignment.
        /// </summary>
        public bool isNeedsReviewChecked
        {
            get { return (bool)GetValue(isNeedsReviewCheckedProperty); }
            set
            {
                SetValue(isNeedsReviewCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty isVerifiedCheckedProperty = DependencyProperty.Register(nameof(isVerifiedChecked), typeof(bool), typeof(DeltaComparison));
        /// <summary>
        /// When true, products with status Verified pass DisplayProducts_Filter.
        /// </summary>
        public bool isVerifiedChecked
        {
            get { return (bool)GetValue(isVerifiedCheckedProperty); }
            set
            {
                SetValue(isVerifiedCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty isRecheckRequiredCheckedProperty = DependencyProperty.Register(nameof(isRecheckRequiredChecked), typeof(bool), typeof(DeltaComparison));
        /// <summary>
        /// When true, products with status RecheckRequired pass DisplayProducts_Filter.
        /// </summary>
        public bool isRecheckRequiredChecked
        {
            get { return (bool)GetValue(isRecheckRequiredCheckedProperty); }
            set
            {
                SetValue(isRecheckRequiredCheckedProperty, value);
            }
        }

        /// <summary>
        /// True only while the select-all or select-none commands change lbBIMImportFiles. During
        /// that time BIMImportFile_SelectionChanged only syncs SelBIMImportFiles and skips loading
        /// products for a single file.
        /// </summary>
        private bool isBIMImportFileBatchSelectionInProcessing = false;

        #region Modular methods
        /// <summary>
        /// Maps a column header to the property used for sorting. "Key Measure ID" becomes Name,
        /// and any other header is used unchanged, so it must equal a product property name, for
        /// example "Unit".
        /// </summary>
        private string ConvertColumnHeaderToProperty(string columnHeader)
        {
            Logger.LogDebug("DeltaComparison.ConvertColumnHeaderToProperty", null);
            if (columnHeader == "Key Measure ID") return defaultSortingProperty;
            else return columnHeader;
        }

        private void ApplyClassificationGroup()
        {
            // Groups the product view by the Classification property, with
            // ClassificationGroupComparer deciding group order. Existing group descriptions are
            // cleared first so repeated delta checks do not nest groups, and Refresh rebuilds the
            // view.
            ICollectionView myCollectionViewSource = CollectionViewSource.GetDefaultView(dgProducts.ItemsSource);
            if (myCollectionViewSource != null && myCollectionViewSource.CanGroup == true)
            {
                myCollectionViewSource.GroupDescriptions.Clear();

                // Add grouping description sorted by custom group names
                PropertyGroupDescription groupDescription = new PropertyGroupDescription("Classification");
                groupDescription.CustomSort = new ClassificationGroupComparer();
                myCollectionViewSource.GroupDescriptions.Add(groupDescription);

                myCollectionViewSource.Refresh();
            }
        }
        private void SortdgDisplayProducts()
        {
            // Replaces any earlier sort with a single one on sortProperty. For example, a
            // descending sort on the "Key Measure ID" column yields SortDescription("Name",
            // Descending).
            Logger.LogDebug("DeltaComparison.SortdgDisplayProducts", null);
            if (string.IsNullOrEmpty(sortProperty)) return;

            ICollectionView myCollectionViewSource = CollectionViewSource.GetDefaultView(dgProducts.ItemsSource);
            if (myCollectionViewSource != null && myCollectionViewSource.CanSort == true)
            {
                myCollectionViewSource.SortDescriptions.Clear();
                myCollectionViewSource.SortDescriptions.Add(new SortDescription(sortProperty, sortDirection == SortDirection.Ascending ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending));
            }
        }

        private void RefreshdgDisplayProductsToApplyFilter()
        {
            // Refresh makes the view run DisplayProducts_Filter again on every item, so changes to
            // the status flags or to DisplayProducts show up.
            Logger.LogDebug("DeltaComparison.RefreshdgDisplayProductsToApplyFilter", null);
            ICollectionView myCollectionViewSource = CollectionViewSource.GetDefaultView(dgProducts.ItemsSource);
            if (myCollectionViewSource != null)
            {
                myCollectionViewSource.Refresh();
            }
        }

        /// <summary>
        /// A product passes when the checkbox flag for its status is on. With only Verified
        /// checked, a Verified product is accepted and a NeedReviews product is rejected; a status
        /// outside these three is always rejected. Items that are not IBIMImportProductAdapter keep
        /// the event's default Accepted value, which is true.
        /// </summary>
        private void DisplayProducts_Filter(object sender, FilterEventArgs e)
        {
            // item is the product adapter you're filtering
            if (e.Item is IBIMImportProductAdapter model)
            {
                if (isNeedsReviewChecked && model.Status == Revit.PipelineAPI.DataAccess.ReviewStatus.NeedReviews)
                {
                    e.Accepted = true;
                }
                else if (isVerifiedChecked && model.Status == Revit.PipelineAPI.DataAccess.ReviewStatus.Verified)
                {
                    e.Accepted = true;
                }
                else if (isRecheckRequiredChecked && model.Status == Revit.PipelineAPI.DataAccess.ReviewStatus.RecheckRequired)
                {
                    e.Accepted = true;
                }
                else
                {
                    e.Accepted = false;
                }
            }
            //Accepted: If false, the item is excluded from the view. 
            //If true, the CollectionView considers it to be acceptable.
        }

        // Filter BIMImportFiles data based on search value
        private void BIMImportFiles_Filter(object sender, FilterEventArgs e)
        {
            // With the search inactive or the text empty, every file passes.
            if (!isBIMImportFilesFilterActive || string.IsNullOrEmpty(BIMImportFilesSearchValue))
            {
                e.Accepted = true;
            }
            else
            {
                if (e.Item is BIMImportFileModel model)
                {
                    // Case-insensitive substring match on the file name: the search "lvl2" matches
                    // "House_LVL2_run.rvt". Files with a null name are rejected.
                    e.Accepted = model.ImportFile.FileName != null && model.ImportFile.FileName.ToLower().Contains(BIMImportFilesSearchValue.ToLower());
                }
            }
        }

        private void HistoricalDataSet_Expanded(object sender, RoutedEventArgs e)
        {
            // An expanded panel takes four star shares of the grid height, and never less than 50
            // pixels.
            HistoricalDataSetRow.Height = new GridLength(4, GridUnitType.Star);
            HistoricalDataSetRow.MinHeight = 50;
        }

        private void HistoricalDataSet_Collapsed(object sender, RoutedEventArgs e)
        {
            // A collapsed panel shrinks to its content. BIMImportFile_SelectionChanged also calls
            // this method directly, with null arguments.
            HistoricalDataSetRow.Height = GridLength.Auto;
            HistoricalDataSetRow.MinHeight = 0;
        }

        /*
        * Purpose: returns the immediate previous opened and comparable BIMImportFileModel of SelBIMImportFile.
        */
        private BIMImportFileModel GetLatestPreviousResult()
        {
            // Finds the import to compare the selected one against: the newest import dated before
            // it whose config codes all appear in the selected import. The callers are the delta
            // command's CanExecute and Execute, so it runs on each command requery. ImportDate
            // strings must parse with DateTime.Parse.
            Logger.LogDebug("DeltaComparison.GetLatestPreviousResult", null);
            if (SelBIMImportFile == null) return null;
            // Drops every file whose import date equals the selected one, which includes the
            // selected file itself. In the query that follows, a candidate is kept when each of
            // its config codes matches one of the selected file's codes, with null compared as "",
            // and its date is earlier. For example, if the selection has codes {A,B} at 10:00, a
            // file {A} at 09:00 beats a file {A,B} at 08:00, and a file {C} is never chosen. A
            // candidate with no configs passes the code test.
            var BIMImportFileList = BIMImportFiles.Where(bif => !(DateTime.Equals(DateTime.Parse(bif.ImportFile.ImportDate), DateTime.Parse(SelBIMImportFile.ImportFile.ImportDate)))).ToList();
            /**
             * Purpose: The following LINQ compares Config.Code and DateTime of ImportDate.
             */
            BIMImportFileModel BIMImportFileModelOfImmediatePrevious = (from bif in BIMImportFileList
                                                                        let configsOfSel = SelBIMImportFile.ImportFile.BIMImport.Configs
                                                                        let configsOfBif = bif.ImportFile.BIMImport.Configs
                                                                        where configsOfBif.All(bifOpt => configsOfSel.Any(selOpt => (selOpt.Code ?? "") == (bifOpt.Code ?? "")))
                                                                        let dateOfSel = DateTime.Parse(SelBIMImportFile.ImportFile.ImportDate)
                                                                        let dateOfBif = DateTime.Parse(bif.ImportFile.ImportDate)
                                                                        where dateOfSel > dateOfBif
                                                                        orderby dateOfBif descending
                                                                        select bif).FirstOrDefault();
            // Null when no earlier file qualifies, which disables DeltaCheckerCommand.
            return BIMImportFileModelOfImmediatePrevious;
        }

        private void ResetFilterSelection()
        {
            // Turns on all three status flags so that no product is hidden by review status.
            isNeedsReviewChecked = true;
            isVerifiedChecked = true;
            isRecheckRequiredChecked = true;
        }

        private void SetViewModelForContextMenu(object sender, RoutedEventArgs e)
        {
            // A ContextMenu is not part of the window's visual tree, so it does not inherit the
            // window's DataContext. Setting it here lets the menu's bindings reach the filter
            // flags.
            Logger.LogDebug("DeltaComparison.SetViewModelForContextMenu", null);
            if (sender is System.Windows.Controls.ContextMenu cm)
            {
                cm.DataContext = this;
                AlignCheckboxesWithContextMenu();
            }
        }

        private void AlignCheckboxesWithContextMenu()
        {
            // The flags end with their starting values. Each one still goes through two real value
            // changes, so every bound checkbox gets change notifications.
            Logger.LogDebug("DeltaComparison.AlignCheckboxesWithContextMenu", null);
            // Reason: value set in context menu display certain binding issue for certain checkbox
            // within the context menu. By flipping the checked state twice for each checkbox, the
            // binding issue is resolved.
            isNeedsReviewChecked = !isNeedsReviewChecked;
            isVerifiedChecked = !isVerifiedChecked;
            isRecheckRequiredChecked = !isRecheckRequiredChecked;

            isNeedsReviewChecked = !isNeedsReviewChecked;
            isVerifiedChecked = !isVerifiedChecked;
            isRecheckRequiredChecked = !isRecheckRequiredChecked;
        }

        // After the filter has been applied, align DisplayProducts list with
        // actual content of the dgProducts
        private void AlignDisplayProductsAfterSelectingAFilterOption()
        {
            // Discards any text-search narrowing by rebuilding DisplayProducts from the full
            // product list, then lets the status filter run again.
            Logger.LogDebug("DeltaComparison.AlignDisplayProductsAfterSelectingAFilterOption", null);
            DisplayProducts.Clear();
            ProductsOfSelBIMImportFile.ForEach(p => DisplayProducts.Add(p));
            RefreshdgDisplayProductsToApplyFilter();
        }

        // Consumed by DeltaComparisonHandler service class.
        public List<BIMImportFileModel> GetSelectedBIMImportFiles()
        {
            // Returns the field itself. A new list is assigned on each selection change, so a
            // reference the handler keeps stays a snapshot of the earlier selection.
            return SelBIMImportFiles;
        }

        #endregion
        #region Communication with DeltaComparisonHandler
        public void RefreshAll()
        {
            // Clears the current product state before queuing the request, so products of the
            // previous document are not shown while Revit works.
            Logger.LogDebug("DeltaComparison.RefreshAll", null);
            ProductsOfSelBIMImportFile = new List<IBIMImportProductAdapter>();
            ClearDisplayProducts();
            SelBIMImportComparisonDetails = new LocalComparisonGroupModel();
            WaitingForRevit = true;
            // Both fields must be set before Raise, because the handler reads them when Revit
            // later runs it.
            m_Handler.vDeltaComparison = this;                               			// update the data structure in Handler
            m_Handler.request = DeltaComparisonRequest.RefreshAll;    	// make the request
            m_ExEvent.Raise();
        }

        public void RefreshBIMImportFiles()
        {
            // Queues only a reload of the file list and leaves the current product display as it
            // is.
            Logger.LogDebug("DeltaComparison.RefreshBIMImportFiles", null);
            WaitingForRevit = true;
            m_Handler.vDeltaComparison = this;                               			// update the data structure in Handler
            m_Handler.request = DeltaComparisonRequest.RefreshBIMImportFiles;    	// make the request
            m_ExEvent.Raise();
        }

        public void RefreshComparisonGroups()
        {
            Logger.LogDebug("DeltaComparison.RefreshComparisonGroups", null);
            // Queues a reload of the comparison groups; ComparisonGroups is not cleared here.
            WaitingForRevit = true;
            m_Handler.vDeltaComparison = this;                               				// update the data structure in Handler
            m_Handler.request = DeltaComparisonRequest.RefreshComparisonGroups;    	// make the request
            m_ExEvent.Raise();
        }
        #endregion

        // Mark - Event Handling & Helper Methods

        private void BIMImportFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Do not use lbBIMImportFiles.SelectedIndex = -1 to reset selectedItem.
            // Use lbBIMImportFiles.SelectedItems.Clear() instead.
            if (isBIMImportFileBatchSelectionInProcessing)
            {
                // Batch mode: the select-all and select-none commands fire this event once for
                // each item, so only the selected-file list is kept in sync.
                SelBIMImportFiles = lbBIMImportFiles.SelectedItems.Cast<BIMImportFileModel>().ToList();
            }
            else
            {
                // Single-selection mode: loads the selected file's products, shows its count and
                // first-config details, syncs the selected-file list, and resets the grouping, the
                // historical panel and the status filters.
                Logger.LogDebug("DeltaComparison.BIMImportFile_SelectionChanged", null);
                if (SelBIMImportFile != null)
                {
                    UpdateDisplayProducts(SelBIMImportFile);
                    // The count is the number of raw products on the import, not the number of
                    // wrapped products or of rows that pass the filters.
                    DisplayProductCount = "Number of Products : " + SelBIMImportFile.ImportFile.BIMImport.Products.Count;
                    // Reads Configs[0], so each selectable import needs at least one config.
                    // GetPendingImports skips imports that have none.
                    SelBIMImportConfigCode = SelBIMImportFile.ImportFile.BIMImport.Configs[0].Code;
                    SelBIMImportConfigName = SelBIMImportFile.ImportFile.BIMImport.Configs[0].Name;
                    SelBIMImportConfigDescription = SelBIMImportFile.ImportFile.BIMImport.Configs[0].Description;
                }
                else
                {
                    DisplayProductCount = "Number of Products : 0";
                }

                // Sync selected files
                SelBIMImportFiles = lbBIMImportFiles.SelectedItems.Cast<BIMImportFileModel>().ToList();

                // Removes the classification grouping added by a delta check, because that
                // grouping belongs to the comparison for the previously selected file.
                ICollectionView myCollectionViewSource = CollectionViewSource.GetDefaultView(dgProducts.ItemsSource);
                if (myCollectionViewSource != null && myCollectionViewSource.CanGroup == true)
                {
                    myCollectionViewSource.GroupDescriptions.Clear();
                }

                if (HistoricalSetViewModel != null)
                {
                    // Collapses the historical panel and hides its data, since it compared a
                    // different file.
                    HistoricalDataSet_Collapsed(null, null);
                    HistoricalSetViewModel.IsShowData = false;
                }

                // Sets all status flags back on so that the new file's products start fully
                // visible.
                ResetFilterSelection();
            }
        }

        /// <summary>
        /// Gets the products of SelBIMImportFile into DisplayProducts. If the import has no
        /// products, DeltaComparisonHandler.GetBIMImportFileProducts loads them first; both paths
        /// then copy WrappedProducts and refresh the view. With no selection the display is only
        /// cleared. Exceptions are logged as warnings, and the display stays as far as it got.
        /// </summary>
        private void UpdateDisplayProducts(BIMImportFileModel bifm)
        {
            Logger.LogDebug("DeltaComparison.UpdateDisplayProducts", null);
            try
            {
                if (SelBIMImportFile != null && !(SelBIMImportFile.ImportFile.BIMImport.Products.Count > 0))
                {
                    // Query local storage only when products of the BIMImportFile are empty
                    DeltaComparisonHandler.GetBIMImportFileProducts(SelBIMImportFile);
                    ClearDisplayProducts();
                    // Takes the file's own WrappedProducts list instance, so status and notes
                    // edited in the grid change the same objects that the file holds.
                    ProductsOfSelBIMImportFile = SelBIMImportFile.WrappedProducts;
                    DisplayProducts.Clear();
                    ProductsOfSelBIMImportFile.ForEach(p => DisplayProducts.Add(p));

                    // Apply filter to the displaycollection view
                    RefreshdgDisplayProductsToApplyFilter();
                }
                else if (SelBIMImportFile != null && SelBIMImportFile.ImportFile.BIMImport.Products.Count > 0)
                {
                    ClearDisplayProducts();
                    ProductsOfSelBIMImportFile = SelBIMImportFile.WrappedProducts;
                    DisplayProducts.Clear();
                    ProductsOfSelBIMImportFile.ForEach(p => DisplayProducts.Add(p));

                    // Apply filter to the displaycollection view
                    RefreshdgDisplayProductsToApplyFilter();
                }
                else
                {
                    // Reached only when SelBIMImportFile is null.
                    ClearDisplayProducts();
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
            }
        }

        /// <summary>
        /// Reads the pipeline asset's type, ID, code and name from extensible storage on the
        /// project information element. Any exception while reading entities or fields switches the
        /// window to its "Not Set" defaults and disables pipeline features.
        /// </summary>
        private void GetPipelineAssetInfo()
        {
            Logger.LogDebug("DeltaComparison.GetPipelineAssetInfo", null);

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            var result = collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Uses the first project information element the collector returns.
            Element elem = result.ToList()[0];
            try
            {
                Entity pipelineMultihouseEntity = elem.GetEntity(MySchemas.PipelineMultiHousesSchema());
                Entity pipelineAssetEntity = elem.GetEntity(MySchemas.PipelineAssetSchema());
                // Each field is looked up by name on the asset schema and read with the type it is
                // stored as: string for the type, code and name, and int for the ID.
                AssetType = pipelineAssetEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                AssetId = pipelineAssetEntity.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
                AssetCode = pipelineAssetEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
                AssetName = pipelineAssetEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
                isPipelineEnabled = true;
            }
            catch (Exception ex)
            {
                AssetType = "";
                // -1 marks a missing asset ID, and "Not Set" is the text shown in place of the
                // code and name.
                AssetId = -1;
                AssetCode = "Not Set";
                AssetName = "Not Set";
                isPipelineEnabled = false;
                Logger.LogWarning(ex);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clears the application's reference to this window once it closes.
            App.thisApp.vDeltaComparison = null;
        }
        private void DgProducts_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Logger.LogDebug("DeltaComparison.DgProducts_MouseDoubleClick", null);
            // Double-clicking a product row queues the same selection request as
            // SelectModelElementsCommand.
            SelectModelElements();
        }

        private void SelectModelElements()
        {
            Logger.LogDebug("DeltaComparison.SelectModelElements", null);
            // Queues a request to select model elements. The handler receives this window to read
            // what it needs from.
            WaitingForRevit = true;
            m_Handler.vDeltaComparison = this;
            m_Handler.request = DeltaComparisonRequest.SelectElements;
            m_ExEvent.Raise();
        }

        private void IsolateModelElements()
        {
            Logger.LogDebug("DeltaComparison.IsolateModelElements", null);
            // Queues an isolate request in the same way as selection.
            WaitingForRevit = true;
            m_Handler.vDeltaComparison = this;
            m_Handler.request = DeltaComparisonRequest.IsolateElements;
            m_ExEvent.Raise();
        }
        private void ResetModelView()
        {
            // Queues a request to reset isolation in the model view.
            Logger.LogDebug("DeltaComparison.ResetModelView", null);
            WaitingForRevit = true;
            m_Handler.vDeltaComparison = this;
            m_Handler.request = DeltaComparisonRequest.ResetIsolate;
            m_ExEvent.Raise();
            // Runs right after Raise, before the handler has run, so the message is cleared at
            // once.
            ElementCountMessage = "";
        }

        private void DgProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("DeltaComparison.DgProducts_SelectionChanged", null);
            // A new product selection discards the element-count text from the earlier selection.
            ElementCountMessage = "";
        }

        private ObservableCollection<BIMImportFileModel> GetPendingImports(int id, string code, string name)
        {
            // Builds "Pending" import models for a house ID from database rows. For each import
            // row it reads the import fields, the first config, all options, and all products with
            // their element IDs, then wraps the result in a SharedBIMImportFile. Imports without a
            // config row are left out.
            Logger.LogDebug("DeltaComparison.GetPendingImports", null);
            var arrFiles = new ObservableCollection<BIMImportFileModel>();
            foreach (DataRow bim_dr in BIMImportManager.GetBIMImportByHouseId(id).Rows)
            {
                SharedBIMImport objPending = new SharedBIMImport();
                objPending.Id = Convert.ToInt32(bim_dr["BIMImport_Id"]);
                objPending.ImportName = Convert.ToString(bim_dr["BIMImport_Name"]);
                objPending.ImportDate = Convert.ToString(bim_dr["BIMImport_ImportDate"]);
                objPending.AssetName = name;
                objPending.AssetNumber = code;
                objPending.AssetId = id;
                objPending.AssetType = this.AssetType;
                // The source name comes from the user's saved setting, not from the database row.
                objPending.SourceName = Revit.Properties.Settings.Default.QtySrc;
                objPending.ImportType = "Pending";
                // Config rows are fetched for each import. Only the first row is used, so the
                // import carries exactly one config.
                var bimImportConfigDt = BIMImportConfigManager.GetBIMImportConfigByImportId(
                    objPending.Id);
                if (bimImportConfigDt.Rows.Count == 0)
                {
                    Logger.LogWarning($"No BIMImportConfig found for BIMImport Id={objPending.Id}. Skipping.");
                    // Skipping here leaves such imports out of the list entirely, which keeps the
                    // Configs[0] reads elsewhere valid.
                    continue;
                }
                var bimImportConfigDr = bimImportConfigDt.Rows[0];
                SharedBIMImportConfig currentConfig = new SharedBIMImportConfig()
                {
                    Name = Convert.ToString(bimImportConfigDr["BIMImportConfig_Name"]),
                    Code = Convert.ToString(bimImportConfigDr["BIMImportConfig_Code"]),
                    Description = Convert.ToString(bimImportConfigDr["BIMImportConfig_Description"])
                };
                objPending.Configs = new List<SharedBIMImportConfig>();
                objPending.Configs.Add(currentConfig);
                objPending.Options = new List<SharedBIMImportOption>();
                // Every option row of the import is copied; an import with no options gets an
                // empty list, not null.
                foreach (DataRow bimOp_dr in BIMImportOptionManager.GetBIMImportOptionByImportId(objPending.Id).Rows)
                {
                    SharedBIMImportOption currentOption = new SharedBIMImportOption()
                    {
                        Abbreviation = Convert.ToString(bimOp_dr["BIMImportOption_Abbreviation"]),
                        Code = Convert.ToString(bimOp_dr["BIMImportOption_Code"]),
                        Description = Convert.ToString(bimOp_dr["BIMImportOption_Description"]),
                        Name = Convert.ToString(bimOp_dr["BIMImportOption_Name"]),
                        Condition = Convert.ToString(bimOp_dr["BIMImportOption_Condition"]),
                    };
                    objPending.Options.Add(currentOption);
                }
                objPending.Products = new List<SharedBIMImportProduct>();
                // Products are read for each import, and then element IDs for each product, so the
                // number of queries grows with the product count.
                foreach (DataRow bimProd_dr in BIMImportProductManager.GetBIMImportProductsByImportId(objPending.Id).Rows)
                {
                    SharedBIMImportProduct prod = new SharedBIMImportProduct();
                    prod.Name = Convert.ToString(bimProd_dr["BIMImportProduct_Name"]);
                    prod.Description = Convert.ToString(bimProd_dr["BIMImportProduct_Description"]);
                    prod.Quantity = Convert.ToDecimal(bimProd_dr["BIMImportProduct_Quantity"]);
                    prod.Unit = Convert.ToString(bimProd_dr["BIMImportProduct_Unit"]);
                    prod.Level = Convert.ToString(bimProd_dr["BIMImportProduct_Level"]);
                    prod.Parameters = new List<SharedBIMImportParameter>();

                    // if levels is not empty or null , add to parameters
                    if (!string.IsNullOrWhiteSpace(prod.Level))
                    {
                        // A LEVEL parameter is added only for a non-blank level: level "L1" gives
                        // one parameter LEVEL=L1, while "" or whitespace leaves Parameters empty.
                        SharedBIMImportParameter level = new SharedBIMImportParameter()
                        {
                            Name = "LEVEL",
                            Value = prod.Level
                        };
                        prod.Parameters.Add(level);
                    }
                    prod.ElementIds = new List<SharedBIMImportProductElementIds>();
                    // Element IDs are looked up by the product row's own ID and kept as strings.
                    foreach (DataRow bimProdEltId_dr in BIMImportProductElementIdsManager.GetBIMImportElementIdsByProductId(Convert.ToInt32(bimProd_dr["BIMImportProduct_Id"])).Rows)
                    {
                        SharedBIMImportProductElementIds elt = new SharedBIMImportProductElementIds() { Value = Convert.ToString(bimProdEltId_dr["BIMImportProductElementIds_Value"]) };
                        prod.ElementIds.Add(elt);
                    }
                    objPending.Products.Add(prod);
                }
                // The import name becomes the file name, so the file-list search matches on it,
                // and the type name marks the file as Pending.
                var objPendingImportFile = new SharedBIMImportFile
                {
                    FileName = objPending.ImportName,
                    TypeName = objPending.ImportType,
                    ImportDate = objPending.ImportDate,
                    BIMImport = objPending
                };
                var objModel = new BIMImportFileModel(objPendingImportFile);
                arrFiles.Add(objModel);
            }
            // Returns a new collection; this method does not assign it to BIMImportFiles.
            return arrFiles;
        }

        private void InitiateComparisons()
        {
            Logger.LogDebug("DeltaComparison.InitiateComparisons", null);
            // Queues the comparison request. The handler reads the inputs from this window when it
            // runs.
            WaitingForRevit = true;
            m_Handler.vDeltaComparison = this;										// update the data structure in Handler
            m_Handler.request = DeltaComparisonRequest.InitiateComparison;	// make the request
            m_ExEvent.Raise();
        }

        public ICommand DeltaCheckerCommand
        {
            // Each read creates a new RelayCommand. The delegates read the window's current state
            // when they are called, so the command object holds no state of its own.
            get { return new RelayCommand(DeltaCheckerCommand_Execute, DeltaCheckerCommand_CanExecute); }
        }

        private bool DeltaCheckerCommand_CanExecute(object obj)
        {
            // Enabled only when a file is selected and an earlier comparable import exists.
            if (SelBIMImportFile == null) return false;
            var latestPreviousResult = GetLatestPreviousResult();
            if (latestPreviousResult != null) return true;
            else return false;
        }

        private void DeltaCheckerCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.DeltaCheckerCommand_Execute", null);
            // If no earlier import is found, the selected file is used and compared with itself.
            // The previous file's products are loaded first if its wrapped list is empty, then the
            // historical data is set up and the current products are categorized against it.
            var latestPreviousResult = GetLatestPreviousResult();
            latestPreviousResult ??= SelBIMImportFile;
            if (latestPreviousResult.WrappedProducts == null || !(latestPreviousResult.WrappedProducts.Count > 0))
            {
                // Query local storage only when products of the BIMImportFile are empty
                DeltaComparisonHandler.GetBIMImportFileProducts(latestPreviousResult);
            }
            // InitializeHistoricalData runs before CategorizeKeyMeasures, and classification
            // grouping is applied last.
            HistoricalSetViewModel.InitializeHistoricalData(latestPreviousResult);
            // Proceed with the rest of the Key Measure logic
            HistoricalSetViewModel.CategorizeKeyMeasures(ProductsOfSelBIMImportFile);

            // Apply classification grouping now that SelectedImportFile has been loaded with products
            ApplyClassificationGroup();
        }
        public ICommand SaveCommand
        {
            get { return new RelayCommand(SaveCommand_Execute, SaveCommand_CanExecute); }
        }
        private bool SaveCommand_CanExecute(object obj)
        {
            // Enabled when the selected file has at least one product.
            return ProductsOfSelBIMImportFile.Any();
        }

        private void SaveCommand_Execute(object obj)
        {
            try
            {
                // Only products that implement IBIMImportReview are sent; OfType leaves out the
                // others without an error.
                var modifiedKeyMeasures = ProductsOfSelBIMImportFile.OfType<IBIMImportReview>().ToList();

                // A direct call on the UI thread, not a queued external event. The success message
                // appears only if this call returns without throwing.
                m_Handler.SaveKeyMeasureStatusesAndNotes(modifiedKeyMeasures);

                System.Windows.MessageBox.Show("Save successful.", "Success",
                                  MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Logger.LogError("SaveCommand_Execute", ex);
                // Any exception from the save is logged, and the user sees a generic failure
                // message.
                System.Windows.MessageBox.Show("Save failed. Please try again.", "Error",
                                  MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public ICommand RefreshBIMImportFilesCommand
        {
            get { return new RelayCommand(RefreshBIMImportFilesCommand_Execute, RefreshBIMImportFilesCommand_CanExecute); }
        }

        private bool RefreshBIMImportFilesCommand_CanExecute(object obj)
        {
            // Refreshing the file list is always allowed.
            return true;
        }
        private void RefreshBIMImportFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.RefreshBIMImportFilesCommand_Execute", null);
            // Queues the refresh; the new file list arrives when the handler runs.
            RefreshBIMImportFiles();
        }
        public ICommand DeleteImportFilesCommand
        {
            // Enabled while at least one file is selected, the same rule the export command uses.
            get { return new RelayCommand(DeleteImportFilesCommand_Execute, HasSelectedItems); }
        }
        private void DeleteImportFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.DeleteImportFilesCommand_Execute", null);
            // Nothing is queued unless the user answers Yes.
            MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("This will delete the checked comparison results files, do you wish to continue?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                WaitingForRevit = true;
                m_Handler.vDeltaComparison = this; // update the data structure in Handler
                m_Handler.request = DeltaComparisonRequest.DeleteImportFiles; // make the request
                // The handler works on the checked files, which it gets from
                // GetSelectedBIMImportFiles.
                m_ExEvent.Raise();

                // The local display is cleared right after Raise, so it is already empty before
                // Revit processes the delete.
                SelBIMImportFile = new BIMImportFileModel();
                ClearDisplayProducts();
                SelBIMImportComparisonDetails = new LocalComparisonGroupModel();
            }
        }

        public ICommand SearchBIMImportProductsCommand
        {
            get { return new RelayCommand(SearchBIMImportProductsCommand_Execute, SearchBIMImportProductsCommand_CanExecute); }
        }

        private bool SearchBIMImportProductsCommand_CanExecute(object obj)
        {
            // The product search is always enabled; its Execute does nothing when no file is
            // selected.
            return true;
        }
        private void SearchBIMImportProductsCommand_Execute(object obj)
        {
            // An empty search restores all products. Otherwise each search starts again from the
            // full product list, so successive searches do not narrow each other.
            Logger.LogDebug("DeltaComparison.SearchBIMImportProductsCommand_Execute", null);
            if (SelBIMImportFile != null)
            {
                if (string.IsNullOrEmpty(SearchValue)) // reset the search view with all products
                {
                    // ResetSearch rebuilds DisplayProducts only when SearchValue is exactly the
                    // empty string.
                    ResetSearch();
                }
                else
                {
                    // Restoring the full list first keeps an earlier search from limiting this
                    // one.
                    DisplayProducts.Clear();
                    ProductsOfSelBIMImportFile.ForEach(p => DisplayProducts.Add(p));

                    // Apply filter to the displaycollection view
                    RefreshdgDisplayProductsToApplyFilter();

                    // Proceed with further filtering
                    if (DisplayProducts.Count > 0)
                    {
                        // Case-insensitive match across name, description, unit, level and notes.
                        // A product matches if any field contains the text, for example "wall"
                        // against the name "EXT-WALL-01". Null notes never match. The status
                        // filter still applies in the view after DisplayProducts is refilled.
                        string searchValueLower = SearchValue.ToLower();
                        var filteredProducts = DisplayProducts
                            .Where(p => p.Name.ToLower().Contains(searchValueLower)
                                     || p.Description.ToLower().Contains(searchValueLower)
                                     || p.Unit.ToLower().Contains(searchValueLower)
                                     || p.Level.ToLower().Contains(searchValueLower)
                                     || (p.Notes != null && p.Notes.ToLower().Contains(searchValueLower)))
                            .ToList();

                        // Refilling the same collection keeps bindings attached, as elsewhere in
                        // this window.
                        DisplayProducts.Clear();
                        filteredProducts.ForEach(p => DisplayProducts.Add(p));
                    }
                }
            }
        }
        private void ResetSearch()
        {
            // Returns early unless the search text is exactly "". Otherwise it restores every
            // product of the selected import, with the status filter still applied.
            Logger.LogDebug("DeltaComparison.ResetSearch", null);
            if (SearchValue != "") return;
            DisplayProducts.Clear();
            if (SelBIMImportFile != null && SelBIMImportFile.ImportFile.BIMImport != null)
            {
                ProductsOfSelBIMImportFile.ForEach(p => DisplayProducts.Add(p));

                // Apply filter to the displaycollection view
                RefreshdgDisplayProductsToApplyFilter();
            }
        }
        public ICommand SearchBIMImportFilesCommand
        {
            get { return new RelayCommand(SearchBIMImportFilesCommand_Execute, SearchBIMImportFilesCommand_CanExecute); }
        }

        private static bool SearchBIMImportFilesCommand_CanExecute(object obj)
        {
            // The file search is always enabled.
            return true;
        }
        private void SearchBIMImportFilesCommand_Execute(object obj)
        {
            // The search flag follows whether the text is empty. Refreshing the default view of
            // lbBIMImportFiles makes BIMImportFiles_Filter run again with the new text.
            Logger.LogDebug("DeltaComparison.SearchBIMImportFilesCommand_Execute", null);
            // Refresh the BIMImportFiles collection view with updated filter condition
            if (string.IsNullOrEmpty(BIMImportFilesSearchValue))
            {
                isBIMImportFilesFilterActive = false;       // Don't apply filter
            }
            else
            {
                isBIMImportFilesFilterActive = true;        // Apply filter whenever searchvalue is not empty
            }

            ICollectionView myCollectionViewSource = CollectionViewSource.GetDefaultView(lbBIMImportFiles.ItemsSource);
            if (myCollectionViewSource != null)
            {
                myCollectionViewSource.Refresh();
            }
        }
        private void ClearDisplayProducts()
        {
            // Clears the count text and empties the product list. The collection is created only
            // the first time, and later calls clear that same instance.
            DisplayProductCount = "";
            if (DisplayProducts == null)
            {
                DisplayProducts = new ObservableCollection<IBIMImportProductAdapter>();
            }
            else DisplayProducts.Clear();
        }

        public ICommand SelectModelElementsCommand
        {
            get { return new RelayCommand(SelectModelElementsCommand_Execute, SelectModelElementsCommand_CanExecute); }
        }

        private bool SelectModelElementsCommand_CanExecute(object obj)
        {
            // Enabled only while a product row is selected.
            if (SelDisplayProduct != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        private void SelectModelElementsCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.SelectModelElementsCommand_Execute", null);
            // The command path and the row double-click both end in SelectModelElements.
            SelectModelElements();
        }
        public ICommand IsolateModelElementsCommand
        {
            get { return new RelayCommand(IsolateModelElementsCommand_Execute, IsolateModelElementsCommand_CanExecute); }
        }

        private bool IsolateModelElementsCommand_CanExecute(object obj)
        {
            // Isolation needs a selected product, the same rule the selection command uses.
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
            Logger.LogDebug("DeltaComparison.IsolateModelElementsCommand_Execute", null);
            // Queues the isolate request through the shared handler.
            IsolateModelElements();
        }

        public ICommand PreviewOptionSetCommand
        {
            get { return new RelayCommand(PreviewOptionSetCommand_Execute, PreviewOptionSetCommand_CanExecute); }
        }
        private bool PreviewOptionSetCommand_CanExecute(object obj)
        {
            // The preview is enabled once a file is selected; the selected product is passed as it
            // is.
            if (SelBIMImportFile != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void PreviewOptionSetCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.PreviewOptionSetCommand_Execute", null);
            // Initiate Handler's state data
            m_PreviewControlHandler.Initialize(doc, SelBIMImportFile.ImportFile.BIMImport.Configs[0].Code, SelDisplayProduct, this);
            // Notify Revit to perform the intended operation
            m_PreviewControlExEvent.Raise();
        }
        public ICommand ResetModelViewCommand
        {
            get { return new RelayCommand(ResetModelViewCommand_Execute, ResetModelViewCommand_CanExecute); }
        }
        private bool ResetModelViewCommand_CanExecute(object obj)
        {
            // Reset is enabled only while a product row is selected.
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
            Logger.LogDebug("DeltaComparison.ResetModelViewCommand_Execute", null);
            // Queues the reset and clears the element-count message.
            ResetModelView();
        }

        public ICommand CheckAllComparisonGroupsCommand
        {
            get { return new RelayCommand(CheckAllComparisonGroupsCommand_Execute, CheckAllComparisonGroupsCommand_CanExecute); }
        }

        private bool CheckAllComparisonGroupsCommand_CanExecute(object obj)
        {
            // Checking all groups is always allowed; an empty ComparisonGroups makes it a no-op.
            return true;
        }
        private void CheckAllComparisonGroupsCommand_Execute(object obj)
        {
            // Sets IsChecked on every group currently in ComparisonGroups.
            Logger.LogDebug("DeltaComparison.CheckAllComparisonGroupsCommand_Execute", null);
            foreach (LocalComparisonGroupModel group in ComparisonGroups)
            {
                group.IsChecked = true;
            }
        }
        public ICommand UncheckAllComparisonGroupsCommand
        {
            get { return new RelayCommand(UncheckAllComparisonGroupsCommand_Execute, UncheckAllComparisonGroupsCommand_CanExecute); }
        }

        private bool UncheckAllComparisonGroupsCommand_CanExecute(object obj)
        {
            // Unchecking all is always allowed, like checking all.
            return true;
        }
        private void UncheckAllComparisonGroupsCommand_Execute(object obj)
        {
            // Clears IsChecked on every group currently in ComparisonGroups.
            Logger.LogDebug("DeltaComparison.UncheckAllComparisonGroupsCommand_Execute", null);
            foreach (LocalComparisonGroupModel group in ComparisonGroups)
            {
                group.IsChecked = false;
            }
        }

        public ICommand SelectAllBIMImportFilesCommand
        {
            get { return new RelayCommand(SelectAllBIMImportFilesCommand_Execute, SelectAllBIMImportFiles_CanExecute); }
        }

        private bool SelectAllBIMImportFiles_CanExecute(object obj)
        {
            // Selecting all files is always allowed.
            return true;
        }

        private void SelectAllBIMImportFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.SelectAllBIMImportFilesCommand_Execute", null);
            // The flag is on only while Clear and SelectAll run, so each SelectionChanged they
            // fire only syncs SelBIMImportFiles. It must be turned off afterward, or later single
            // selections would not load products.
            isBIMImportFileBatchSelectionInProcessing = true;
            lbBIMImportFiles.SelectedItems.Clear();
            lbBIMImportFiles.SelectAll();
            isBIMImportFileBatchSelectionInProcessing = false;

            // Clear display products as now multiple files are selected
            ClearDisplayProducts();
        }

        public ICommand SelectNoneBIMImportFilesCommand
        {
            get { return new RelayCommand(SelectNoneBIMImportFilesCommand_Execute, SelectNoneBIMImportFilesCommand_CanExecute); }
        }

        private bool SelectNoneBIMImportFilesCommand_CanExecute(object obj)
        {
            // Clearing the file selection is always allowed.
            return true;
        }

        private void SelectNoneBIMImportFilesCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.SelectNoneBIMImportFilesCommand_Execute", null);
            // SelectionChanged fired by Clear only syncs SelBIMImportFiles to an empty list, which
            // disables the delete and export commands.
            isBIMImportFileBatchSelectionInProcessing = true;
            lbBIMImportFiles.SelectedItems.Clear();
            isBIMImportFileBatchSelectionInProcessing = false; // global ctl flag to switch between single selection & batch selection

            // Clear display products as now we don't have any selected files
            ClearDisplayProducts();

        }
        public ICommand InitiateComparisonsCommand
        {
            get { return new RelayCommand(InitiateComparisonsCommand_Execute, InitiateComparisonsCommand_CanExecute); }
        }

        private bool InitiateComparisonsCommand_CanExecute(object obj)
        {
            // Starting comparisons is always allowed; the handler decides what to compare.
            return true;
        }

        private void InitiateComparisonsCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.InitiateComparisonsCommand_Execute", null);
            // The command only forwards to InitiateComparisons, which queues the request.
            InitiateComparisons();
        }

        public ICommand ExportSelectedComparisonsCommand
        {
            // Export uses the same selection rule as delete.
            get { return new RelayCommand(ExportSelectedComparisonsCommand_Execute, HasSelectedItems); }
        }

        private bool HasSelectedItems(object obj)
        {
            // Shared CanExecute for delete and export: true when at least one file is in
            // SelBIMImportFiles. It runs on each command requery and logs each time.
            Logger.LogDebug("DeltaComparison.HasSelectedItems", null);
            var selectedImportFileCount = SelBIMImportFiles.Count;
            if (selectedImportFileCount == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void ExportSelectedComparisonsCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.ExportSelectedComparisonsCommand_Execute", null);

            // Queues the export; the handler reads the selected files from this window.
            WaitingForRevit = true;
            m_Handler.vDeltaComparison = this; // update the data structure in Handler
            m_Handler.request = DeltaComparisonRequest.ExportFiles; // make the request
            m_ExEvent.Raise();
        }
        public ICommand ResetFilterCommand
        {
            get { return new RelayCommand(ResetFilterCommand_Execute, ResetFilterCommand_CanExecute); }
        }

        private bool ResetFilterCommand_CanExecute(object obj)
        {
            // Resetting the filter is always allowed.
            return true;
        }
        private void ResetFilterCommand_Execute(object obj)
        {
            // Turns all status flags back on, then refreshes the view so that every status shows
            // again.
            Logger.LogDebug("DeltaComparison.ResetFilterCommand_Execute", null);
            ResetFilterSelection();
            RefreshdgDisplayProductsToApplyFilter();
        }

        public ICommand ApplyFilterCommand
        {
            get { return new RelayCommand(ApplyFilterCommand_Execute, ApplyFilterCommand_CanExecute); }
        }

        private bool ApplyFilterCommand_CanExecute(object obj)
        {
            // Applying the filter is always allowed; the parameter decides whether anything
            // happens.
            return true;
        }
        private void ApplyFilterCommand_Execute(object obj)
        {
            // Expects the filter menu's StackPanel as the parameter. Each CheckBox whose text
            // equals a status description sets the matching flag, and others are ignored. For
            // example, an unchecked box labelled with Verified's description hides Verified
            // products after the refresh.
            Logger.LogDebug("DeltaComparison.ApplyFilterCommand_Execute", null);
            if (obj is StackPanel panel && panel.Children != null)
            {
                foreach (var child in panel.Children)
                {
                    if (child is CheckBox checkBox)
                    {
                        if ((string)checkBox.Content == ReviewStatus.NeedReviews.GetDescription())
                        {
                            // IsChecked.Value is read, so these checkboxes must be two-state and
                            // never null.
                            isNeedsReviewChecked = checkBox.IsChecked.Value;
                        }
                        else if ((string)checkBox.Content == ReviewStatus.Verified.GetDescription())
                        {
                            isVerifiedChecked = checkBox.IsChecked.Value;
                        }
                        else if ((string)checkBox.Content == ReviewStatus.RecheckRequired.GetDescription())
                        {
                            isRecheckRequiredChecked = checkBox.IsChecked.Value;
                        }
                    }
                }
                // Refreshes once after all checkboxes are read, so the view filters only once.
                RefreshdgDisplayProductsToApplyFilter();
            }
        }

        public ICommand SortAscendingCommand
        {
            get { return new RelayCommand(SortAscendingCommand_Execute, SortCommand_CanExecute); }
        }

        private bool SortCommand_CanExecute(object obj)
        {
            // Sorting is always allowed in both directions.
            return true;
        }
        private void SortAscendingCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.SortAscendingCommand_Execute", null);
            // The parameter must be a DataGridColumn. Its header text decides the sort property;
            // any other parameter is ignored.
            if (obj is System.Windows.Controls.DataGridColumn column)
            {
                sortDirection = SortDirection.Ascending;
                sortProperty = ConvertColumnHeaderToProperty(column.Header.ToString());   //set the sort property name
                SortdgDisplayProducts();
            }
        }

        public ICommand SortDescendingCommand
        {
            get { return new RelayCommand(SortDescendingCommand_Execute, SortCommand_CanExecute); }
        }

        private void SortDescendingCommand_Execute(object obj)
        {
            Logger.LogDebug("DeltaComparison.SortDescendingCommand_Execute", null);
            // Same as the ascending command except for the direction.
            if (obj is System.Windows.Controls.DataGridColumn column)
            {
                sortDirection = SortDirection.Descending;
                sortProperty = ConvertColumnHeaderToProperty(column.Header.ToString());   //set the sort property name
                SortdgDisplayProducts();
            }
        }

        //------FIELDS-----
        private const string defaultSortingProperty = "Name";
        /// <summary>
        /// Starts ascending on Name, so a later call to SortdgDisplayProducts without a column
        /// click sorts by Name.
        /// </summary>
        private SortDirection sortDirection = SortDirection.Ascending;
        private string sortProperty = defaultSortingProperty;

        /// <summary>
        /// Turned on by the file search command when the text is non-empty, and turned off when the
        /// text is emptied or BIMImportFiles is replaced.
        /// </summary>
        private bool isBIMImportFilesFilterActive = false;

        /// <summary>
        /// Initializing necessary properties
        /// </summary>
        /// <param name="_doc"></param>
        public DeltaComparison(Autodesk.Revit.DB.Document _doc, bool _isPipelineEnabled, bool _isLotSpecEnabled)
        {
            // InitializeComponent creates the named controls such as dgProducts and
            // lbBIMImportFiles, which later calls depend on, and DataContext is set last so
            // bindings resolve against this window's finished state. DocPath is not set here, so
            // no refresh request is raised during construction.
            InitializeComponent();
            this.doc = _doc;
            this.isPipelineEnabled = _isPipelineEnabled;
            this.isLotSpecEnabled = _isLotSpecEnabled;
            WaitingForRevit = false;
            ElementCountMessage = "";
            ComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
            // Assigning a new collection runs OnBIMImportFilesChanged, which resets the file
            // search flag and text.
            BIMImportFiles = new ObservableCollection<BIMImportFileModel>();
            // Starts as null; RefreshAll and the delete command later replace it with an empty
            // group.
            SelBIMImportComparisonDetails = null;
            if (isPipelineEnabled)
            {
                // May switch isPipelineEnabled to false if the asset data cannot be read.
                GetPipelineAssetInfo();

            }
            SearchFields = new ObservableCollection<SearchField>();
            SearchFields.Add(new SearchField(defaultSortingProperty, "Key Measure ID"));
            SearchFields.Add(new SearchField("Description", "Description"));
            SearchFields.Add(new SearchField("Unit", "Unit"));
            SearchFields.Add(new SearchField("Level", "Level"));
            // The default search field is the Key Measure ID entry.
            SelSearchField = SearchFields[0];
            // An empty list keeps HasSelectedItems valid before any selection happens.
            SelBIMImportFiles = new List<BIMImportFileModel>();
            bimImportReviewManager = BIMImportReviewManager.GetInstance();
            bimImportConfigSettingsManager = BIMImportConfigSettingsManager.GetInstance();
            ReviewStatuses = new ObservableCollection<ReviewStatus>
            {
                ReviewStatus.NeedReviews,
                ReviewStatus.Verified,
                ReviewStatus.RecheckRequired
            };
            // Reset checkboxes
            ResetFilterSelection();
            HistoricalSetViewModel = new HistoricalDataSetViewModel();
            // The window serves as its own binding source, so XAML bindings refer directly to
            // these dependency properties and commands.
            this.DataContext = this;
        }
    }
}
