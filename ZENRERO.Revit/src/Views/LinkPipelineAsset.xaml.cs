/*
 * Shows a WPF dialog for choosing which pipeline house or job to link to the Revit document given
 * to the constructor. The constructor first reads the currently stored asset type, code and name
 * from an extensible-storage entity on the project information element, and uses the type to
 * choose house or job mode. It then loads all houses, and active jobs only when not in multi-house
 * mode, and fills the filtered lists with an empty search. Search text, grid selection handlers
 * and the asset-type toggle all funnel into FilterPipelineAssets, which rebuilds the filtered
 * lists from the full ones. OK and Cancel only set DialogResult; the choice is left in
 * SelPipelineHouse, SelPipelineJob or the IsChecked flags of PipelineHouses.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZENRERO.Revit.Views
{
    using Pipeline = ZENRERO.Revit.PipelineAPI.Pipeline;
    /// <summary>
    /// Interaction logic for LinkPipelineAsset.xaml
    /// </summary>
    public partial class LinkPipelineAsset : System.Windows.Window
    {
        #region Properties
        /// <summary>
        /// Written as a side effect of OkCommand_CanExecute each time the command's state is
        /// queried; an empty string means the current selection is valid.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(LinkPipelineAsset));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty PipelineAssetIDProperty = DependencyProperty.Register("PipelineAssetID", typeof(int), typeof(LinkPipelineAsset));
        public int PipelineAssetID
        {
            get { return (int)GetValue(PipelineAssetIDProperty); }
            set { SetValue(PipelineAssetIDProperty, value); }
        }

        public static readonly DependencyProperty PipelineAssetNameProperty = DependencyProperty.Register("PipelineAssetName", typeof(string), typeof(LinkPipelineAsset));
        public string PipelineAssetName
        {
            get { return (string)GetValue(PipelineAssetNameProperty); }
            set { SetValue(PipelineAssetNameProperty, value); }
        }

        public static readonly DependencyProperty PipelineAssetCodeProperty = DependencyProperty.Register("PipelineAssetCode", typeof(string), typeof(LinkPipelineAsset));
        public string PipelineAssetCode
        {
            get { return (string)GetValue(PipelineAssetCodeProperty); }
            set { SetValue(PipelineAssetCodeProperty, value); }
        }

        /// <summary>
        /// Holds "House" or "Job": it is read from storage in the constructor and replaced by
        /// AssetType_Click. Any other value, including null, is treated as job mode by the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty PipelineAssetTypeProperty = DependencyProperty.Register("PipelineAssetType", typeof(string), typeof(LinkPipelineAsset));
        public string PipelineAssetType
        {
            get { return (string)GetValue(PipelineAssetTypeProperty); }
            set { SetValue(PipelineAssetTypeProperty, value); }
        }

        /// <summary>
        /// Full house list from the pipeline; the grids show the Filtered collections, which
        /// FilterPipelineAssets replaces with new instances rather than editing in place.
        /// </summary>
        public static readonly DependencyProperty PipelineHousesProperty = DependencyProperty.Register("PipelineHouses", typeof(ObservableCollection<HouseModel>), typeof(LinkPipelineAsset));
        public ObservableCollection<HouseModel> PipelineHouses
        {
            get { return (ObservableCollection<HouseModel>)GetValue(PipelineHousesProperty); }
            set { SetValue(PipelineHousesProperty, value); }
        }

        public static readonly DependencyProperty FilteredPipelineHousesProperty = DependencyProperty.Register("FilteredPipelineHouses", typeof(ObservableCollection<HouseModel>), typeof(LinkPipelineAsset));
        public ObservableCollection<HouseModel> FilteredPipelineHouses
        {
            get { return (ObservableCollection<HouseModel>)GetValue(FilteredPipelineHousesProperty); }
            set { SetValue(FilteredPipelineHousesProperty, value); }
        }

        public static readonly DependencyProperty PipelineJobsProperty = DependencyProperty.Register("PipelineJobs", typeof(ObservableCollection<SharedJob>), typeof(LinkPipelineAsset));
        public ObservableCollection<SharedJob> PipelineJobs
        {
            get { return (ObservableCollection<SharedJob>)GetValue(PipelineJobsProperty); }
            set { SetValue(PipelineJobsProperty, value); }
        }

        public static readonly DependencyProperty FilteredPipelineJobsProperty = DependencyProperty.Register("FilteredPipelineJobs", typeof(ObservableCollection<SharedJob>), typeof(LinkPipelineAsset));
        public ObservableCollection<SharedJob> FilteredPipelineJobs
        {
            get { return (ObservableCollection<SharedJob>)GetValue(FilteredPipelineJobsProperty); }
            set { SetValue(FilteredPipelineJobsProperty, value); }
        }

        public static readonly DependencyProperty SelPipelineJobProperty = DependencyProperty.Register("SelPipelineJob", typeof(SharedJob), typeof(LinkPipelineAsset));
        public SharedJob SelPipelineJob
        {
            get { return (SharedJob)GetValue(SelPipelineJobProperty); }
            set { SetValue(SelPipelineJobProperty, value); }
        }

        public static readonly DependencyProperty SelPipelineHouseProperty = DependencyProperty.Register("SelPipelineHouse", typeof(HouseModel), typeof(LinkPipelineAsset));
        public HouseModel SelPipelineHouse
        {
            get { return (HouseModel)GetValue(SelPipelineHouseProperty); }
            set { SetValue(SelPipelineHouseProperty, value); }
        }



        /// <summary>
        /// The three search strings are passed to string.Contains, which throws on null, so every
        /// path that filters first resets them to empty strings. An empty string matches every row.
        /// </summary>
        public static readonly DependencyProperty SearchHouseProperty = DependencyProperty.Register("SearchHouse", typeof(string), typeof(LinkPipelineAsset));
        public string SearchHouse
        {
            get { return (string)GetValue(SearchHouseProperty); }
            set { SetValue(SearchHouseProperty, value); }
        }

        public static readonly DependencyProperty SearchNumberProperty = DependencyProperty.Register("SearchNumber", typeof(string), typeof(LinkPipelineAsset));
        public string SearchNumber
        {
            get { return (string)GetValue(SearchNumberProperty); }
            set { SetValue(SearchNumberProperty, value); }
        }

        public static readonly DependencyProperty SearchCommunityProperty = DependencyProperty.Register("SearchCommunity", typeof(string), typeof(LinkPipelineAsset));
        public string SearchCommunity
        {
            get { return (string)GetValue(SearchCommunityProperty); }
            set { SetValue(SearchCommunityProperty, value); }
        }



        /// <summary>
        /// The constructor and AssetType_Click keep IsHouseType and IsJobType as opposites.
        /// </summary>
        public static readonly DependencyProperty IsHouseTypeProperty = DependencyProperty.Register("IsHouseType", typeof(bool), typeof(LinkPipelineAsset));
        public bool IsHouseType
        {
            get { return (bool)GetValue(IsHouseTypeProperty); }
            set { SetValue(IsHouseTypeProperty, value); }
        }

        public static readonly DependencyProperty IsJobTypeProperty = DependencyProperty.Register("IsJobType", typeof(bool), typeof(LinkPipelineAsset));
        public bool IsJobType
        {
            get { return (bool)GetValue(IsJobTypeProperty); }
            set { SetValue(IsJobTypeProperty, value); }
        }

        /// <summary>
        /// Fixed by the constructor. When true, OK checks the houses' IsChecked flags instead of
        /// the grid selection, the "Link House" column is shown, and no jobs are loaded.
        /// </summary>
        public static readonly DependencyProperty IsMultiHouseProperty = DependencyProperty.Register("IsMultiHouse", typeof(bool), typeof(LinkPipelineAsset));
        public bool IsMultiHouse
        {
            get { return (bool)GetValue(IsMultiHouseProperty); }
            set { SetValue(IsMultiHouseProperty, value); }
        }


        /// <summary>
        /// Used only in the constructor, to find the project information element.
        /// </summary>
        public Document doc;

        #endregion Properties

        #region Commands
        /// <summary>
        /// Each read builds a new RelayCommand over the same handlers; all state the handlers
        /// depend on lives in the dependency properties.
        /// </summary>
        public System.Windows.Input.ICommand OkCommand
        {
            get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
        }
        private bool OkCommand_CanExecute(object obj)
        {
            // Check rules for it to be allowed to execute.
            if (!IsMultiHouse)
            {
                // Only the selection matching the chosen asset type counts. The handlers set the
                // Sel properties to null when no row is selected.
                if ((IsHouseType && SelPipelineHouse == null) || (!IsHouseType && SelPipelineJob == null))
                {
                    ErrorMessage = "Please select a Pipeline asset to link.";
                    return false;
                }
            }
            else
            {
                // Counts across the full PipelineHouses list, not the filtered one, so houses
                // checked and then hidden by a search still count: with 3 checked and 2 filtered
                // out, houseCount is still 3.
                int houseCount = 0;
                foreach (var house in PipelineHouses)
                {
                    if (house.IsChecked)
                        houseCount++;
                }

                if (houseCount == 0)
                {
                    ErrorMessage = "Please check at least one Pipeline house to link.";
                    return false;
                }
            }

            ErrorMessage = "";
            return true;
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog return
        /// true.
        /// </summary>
        private void OkCommand_Execute(object obj)
        {
            // Execute the following code when the command is executed.
            this.DialogResult = true;
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get { return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute); }
        }
        private bool CancelCommand_CanExecute(object obj)
        {
            // Check rules for it to be allowed to execute.
            return true;
        }
        private void CancelCommand_Execute(object obj)
        {
            // Execute the following code when the command is executed.
            this.DialogResult = false;
        }

        public System.Windows.Input.ICommand SearchCommand
        {
            get { return new RelayCommand(SearchCommand_Execute, SearchCommand_CanExecute); }
        }
        /// <summary>
        /// Enabled only when at least one field has non-whitespace text; with all three empty or
        /// holding only spaces, the button stays disabled.
        /// </summary>
        private bool SearchCommand_CanExecute(object obj)
        {
            // Check rules for it to be allowed to execute.
            if (string.IsNullOrWhiteSpace(SearchHouse) &&
                string.IsNullOrWhiteSpace(SearchNumber) &&
                string.IsNullOrWhiteSpace(SearchCommunity))
            {
                return false;
            }
            return true;
        }
        private void SearchCommand_Execute(object obj)
        {
            Logger.LogDebug("LinkPipelineAsset.SearchCommand_Execute");

            FilterPipelineAssets();
        }

        public System.Windows.Input.ICommand ClearSearchCommand
        {
            get { return new RelayCommand(ClearSearchCommand_Execute, ClearSearchCommand_CanExecute); }
        }
        private bool ClearSearchCommand_CanExecute(object obj)
        {
            // Check rules for it to be allowed to execute.
            return true;
        }
        private void ClearSearchCommand_Execute(object obj)
        {
            Logger.LogDebug("LinkPipelineAsset.ClearSearchCommand_Execute");

            // Reset to empty rather than null so that the Contains calls in FilterPipelineAssets
            // match every row and the full lists come back.
            SearchHouse = "";
            SearchNumber = "";
            SearchCommunity = "";

            FilterPipelineAssets();
        }
        #endregion Commands

        #region Main Methods
        private void DgPipelineHouses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("LinkPipelineAsset.DgPipelineHouses_SelectionChanged");

            // Null is assigned first and then replaced by the selected row. With
            // SelectionMode="Single" the loop runs at most once, and when the selection is cleared
            // null remains.
            SelPipelineHouse = null;

            foreach (HouseModel item in dgPipelineHouses.SelectedItems)
            {
                this.SelPipelineHouse = item;
            }
        }

        private void DgPipelineJobs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Logger.LogDebug("LinkPipelineAsset.DgPipelineJobs_SelectionChanged");

            // This works the same way as the house handler: with no selected row, null
            // remains.
            SelPipelineJob = null;

            foreach (SharedJob item in dgPipelineJobs.SelectedItems)
            {
                this.SelPipelineJob = item;
            }
        }

        /// <summary>
        /// Rebuilds each filtered list only when its source list is non-empty; otherwise the
        /// filtered list keeps its earlier value, which stays unset after the constructor when that
        /// source was empty. Matching uses string.Contains, which is ordinal and case-sensitive.
        /// </summary>
        private void FilterPipelineAssets()
        {
            Logger.LogDebug("LinkPipelineAsset.FilterPipelineAssets");

            // 1) Search For Houses
            if (this.PipelineHouses.Count > 0)
            {
                FilteredPipelineHouses = new ObservableCollection<HouseModel>();
                foreach (var item in PipelineHouses)
                {
                    // Houses are matched on name and plan number only, and SearchCommunity is
                    // ignored. Example: SearchHouse "Oak" and SearchNumber "12" keep a house named
                    // "Oakridge" with plan "1205", but drop "oakridge" because case differs.
                    if (item.Name.Contains(SearchHouse) &&
                        item.PipelineHouse.PlanNo.Contains(SearchNumber))
                    {
                        FilteredPipelineHouses.Add(item);
                    }
                }
            }

            // 2) Search For Jobs
            if (this.PipelineJobs.Count > 0)
            {
                FilteredPipelineJobs = new ObservableCollection<SharedJob>();
                foreach (var item in PipelineJobs)
                {
                    // Jobs must match all three fields: job number, community name and the job's
                    // house name.
                    if (item.Number.Contains(SearchNumber) &&
                        item.Community.CommunityName.Contains(SearchCommunity) &&
                        item.House.Name.Contains(SearchHouse))
                    {
                        FilteredPipelineJobs.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Only IsHouseType is read here. If it is true, the job flag is cleared; otherwise job
        /// mode is assumed. The search fields are then cleared and the filter rerun, so the newly
        /// chosen mode starts with full lists.
        /// </summary>
        private void AssetType_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogDebug("LinkPipelineAsset.AssetType_Click");

            if (IsHouseType)
            {
                IsJobType = false;
                PipelineAssetType = "House";
            }
            else
            {
                IsHouseType = false;
                PipelineAssetType = "Job";
            }

            SearchHouse = "";
            SearchNumber = "";
            SearchCommunity = "";

            FilterPipelineAssets();
        }
        #endregion Main Methods

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first because the column loop below reads
        /// dgPipelineHouses.Columns. The second argument defaults to single-asset mode.
        /// </summary>
        public LinkPipelineAsset(Document _doc, bool _multiHouse = false)
        {
            InitializeComponent();

            this.ErrorMessage = "";
            this.doc = _doc;
            IsMultiHouse = _multiHouse;

            if (IsMultiHouse)
            {
                foreach (DataGridColumn column in dgPipelineHouses.Columns)
                {
                    // The column is found by its header text, so only a column whose header is
                    // exactly "Link House" is shown or hidden; the loop stops at the first match.
                    if (column.Header.ToString() == "Link House")
                    {
                        column.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }
            else
            {
                foreach (DataGridColumn column in dgPipelineHouses.Columns)
                {
                    if (column.Header.ToString() == "Link House")
                    {
                        column.Visibility = Visibility.Collapsed;
                        break;
                    }
                }
            }

            #region Set Current Pipeline Asset
            // Only the first project information element returned by the collector is used.
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);

            Element projInfoElem = collector.ToList()[0];
            try
            {
                // Any exception while reading the entity or its fields sets code and name to "Not
                // Set" and is logged as a warning. PipelineAssetType keeps whatever value it had,
                // which is null on a fresh window.
                Entity mydata = projInfoElem.GetEntity(MySchemas.PipelineAssetSchema());

                this.PipelineAssetType = mydata.Get<string>(
                        MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));

                this.PipelineAssetCode = mydata.Get<string>(
                        MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));

                this.PipelineAssetName = mydata.Get<string>(
                        MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
            }
            catch (Exception ex)
            {
                this.PipelineAssetCode = "Not Set";
                this.PipelineAssetName = "Not Set";
                Logger.LogWarning(ex);
            }

            // Only an exact "House" selects house mode; a null type after a failed read, or any
            // other text, selects job mode.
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
            #endregion Set Current Pipeline Asset

            // Starts as an empty collection so that, in multi-house mode, the Count check in
            // FilterPipelineAssets sees zero jobs instead of a null list.
            PipelineJobs = new ObservableCollection<SharedJob>();

            // Houses are always loaded. Jobs are fetched only for single-asset mode, because
            // multi-house linking works on houses alone.
            PipelineHouses = Pipeline.GetAllHousesFromPipeline();
            if (!IsMultiHouse)
                PipelineJobs = Pipeline.GetAllActiveJobsFromPipeline();

            SearchHouse = "";
            SearchNumber = "";
            SearchCommunity = "";
            // With all three search strings empty, this first filter copies every loaded house and
            // job into the filtered lists.
            FilterPipelineAssets();

            // Bindings in the window's markup resolve against the window's own dependency
            // properties.
            DataContext = this;
        }
        #endregion Constructor
    }
}
