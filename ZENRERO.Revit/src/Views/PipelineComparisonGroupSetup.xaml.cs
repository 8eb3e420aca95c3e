using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using static LotSpec.Common.LotSpecXml;
using LotSpec.Common.Models;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.Helpers;
using ZENRERO.Revit.PipelineAPI;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using ZENRERO.Revit.Views.Helpers;
using System;

namespace ZENRERO.Revit.Views
{
	using LotSpecCommon = ZENRERO.Revit.LotSpecCommon.LotSpecCommon;
	using Pipeline = ZENRERO.Revit.PipelineAPI.Pipeline;

	/// <summary>
	/// Interaction logic for PipelineComparisonGroupSetup.xaml
	/// </summary>
	public partial class PipelineComparisonGroupSetup : Window
	{
		private GridViewColumn colOption;
		private GridViewColumn colConfig;
		public Document doc;
		private string _path;

		public string path
		{
			get { return _path; }
			set
			{
				_path = value;
				// Setting the path also re-initializes the LotSpec XML data access, so it must be
				// assigned before any LotSpecCommon call that reads the specification.
				lotSpecXmlStateService.InitializeLotSpecXmlDataAccess(_path);
			}
		}

		public string ErrorMessage
		{
			get { return (string)GetValue(ErrorMessageProperty); }
			set { SetValue(ErrorMessageProperty, value); }
		}
		public static readonly DependencyProperty ErrorMessageProperty =
			DependencyProperty.Register("ErrorMessage", typeof(string), typeof(PipelineComparisonGroupSetup));

		public string MaxDepthErrorMessage
		{
			get { return (string)GetValue(MaxDepthErrorMessageProperty); }
			set { SetValue(MaxDepthErrorMessageProperty, value); }
		}
		public static readonly DependencyProperty MaxDepthErrorMessageProperty =
			DependencyProperty.Register("MaxDepthErrorMessage", typeof(string), typeof(PipelineComparisonGroupSetup));

		public string HouseId
		{
			get { return (string)GetValue(HouseIdProperty); }
			set { SetValue(HouseIdProperty, value); }
		}
		public static readonly DependencyProperty HouseIdProperty =
			DependencyProperty.Register("HouseId", typeof(string), typeof(PipelineComparisonGroupSetup));

		public ObservableCollection<ComparisonGroupModel> PipelineComparisonGroups
		{
			get { return (ObservableCollection<ComparisonGroupModel>)GetValue(PipelineComparisonGroupsProperty); }
			set { SetValue(PipelineComparisonGroupsProperty, value); }
		}
		public static readonly DependencyProperty PipelineComparisonGroupsProperty =
			DependencyProperty.Register("PipelineComparisonGroups", typeof(ObservableCollection<ComparisonGroupModel>), typeof(PipelineComparisonGroupSetup));

		public ObservableCollection<ComparisonGroupModel> SortedComparisonGroups
		{
			get { return (ObservableCollection<ComparisonGroupModel>)GetValue(SortedComparisonGroupsProperty); }
			set { SetValue(SortedComparisonGroupsProperty, value); }
		}
		public static readonly DependencyProperty SortedComparisonGroupsProperty =
			DependencyProperty.Register("SortedComparisonGroups", typeof(ObservableCollection<ComparisonGroupModel>), typeof(PipelineComparisonGroupSetup));

		public ObservableCollection<OptSet> OptSets
		{
			get { return (ObservableCollection<OptSet>)GetValue(OptSetsProperty); }
			set { SetValue(OptSetsProperty, value); }
		}
		public static readonly DependencyProperty OptSetsProperty =
			DependencyProperty.Register("OptSets", typeof(ObservableCollection<OptSet>), typeof(PipelineComparisonGroupSetup));

		public ObservableCollection<OptSet> FullOptSets
		{
			get { return (ObservableCollection<OptSet>)GetValue(FullOptSetsProperty); }
			set { SetValue(FullOptSetsProperty, value); }
		}
		public static readonly DependencyProperty FullOptSetsProperty =
			DependencyProperty.Register("FullOptSets", typeof(ObservableCollection<OptSet>), typeof(PipelineComparisonGroupSetup));

		public int MaxLevelNum
		{
			get { return (int)GetValue(MaxLevelNumProperty); }
			set { SetValue(MaxLevelNumProperty, value); }
		}
		public static readonly DependencyProperty MaxLevelNumProperty =
			DependencyProperty.Register("MaxLevelNum", typeof(int), typeof(PipelineComparisonGroupSetup));

		public int PipelineMaxLevelNum
		{
			get { return (int)GetValue(PipelineMaxLevelNumProperty); }
			set { SetValue(PipelineMaxLevelNumProperty, value); }
		}
		public static readonly DependencyProperty PipelineMaxLevelNumProperty =
			DependencyProperty.Register("PipelineMaxLevelNum", typeof(int), typeof(PipelineComparisonGroupSetup));

		public int DuplicateErrorCount
		{
			get { return (int)GetValue(DuplicateErrorCountProperty); }
			set { SetValue(DuplicateErrorCountProperty, value); }
		}
		public static readonly DependencyProperty DuplicateErrorCountProperty =
			DependencyProperty.Register("DuplicateErrorCount", typeof(int), typeof(PipelineComparisonGroupSetup));

		public bool DuplicateErrors
		{
			get { return (bool)GetValue(DuplicateErrorsProperty); }
			set { SetValue(DuplicateErrorsProperty, value); }
		}
		public static readonly DependencyProperty DuplicateErrorsProperty =
			DependencyProperty.Register("DuplicateErrors", typeof(bool), typeof(PipelineComparisonGroupSetup));

		public string DuplicateErrorMessage
		{
			get { return (string)GetValue(DuplicateErrorMessageProperty); }
			set { SetValue(DuplicateErrorMessageProperty, value); }
		}
		public static readonly DependencyProperty DuplicateErrorMessageProperty =
			DependencyProperty.Register("DuplicateErrorMessage", typeof(string), typeof(PipelineComparisonGroupSetup));

		public string PipelineMaxDepthDisplay
		{
			get { return (string)GetValue( PipelineMaxDepthDisplayProperty ); }
			set { SetValue(PipelineMaxDepthDisplayProperty, value); }
		}
		public static readonly DependencyProperty PipelineMaxDepthDisplayProperty =
			DependencyProperty.Register("PipelineMaxDepthDisplay", typeof(string), typeof(PipelineComparisonGroupSetup));

		public ObservableCollection<OptSel> OptSels
		{
			get { return (ObservableCollection<OptSel>)GetValue(OptSelsProperty); }
			set { SetValue(OptSelsProperty, value); }
		}
		public static readonly DependencyProperty OptSelsProperty =
			DependencyProperty.Register("OptSels", typeof(ObservableCollection<OptSel>), typeof(PipelineComparisonGroupSetup));

		public ObservableCollection<HouseModel> MultiHouseList
		{
			get { return (ObservableCollection<HouseModel>)GetValue(MultiHouseListProperty); }
			set { SetValue(MultiHouseListProperty, value); }
		}
		public static readonly DependencyProperty MultiHouseListProperty =
			DependencyProperty.Register("MultiHouseList", typeof(ObservableCollection<HouseModel>), typeof(PipelineComparisonGroupSetup));

		public HouseModel SelMultiHouse
		{
			get { return (HouseModel)GetValue(SelMultiHouseProperty); }
			set { SetValue(SelMultiHouseProperty, value); }
		}
		public static readonly DependencyProperty SelMultiHouseProperty =
			DependencyProperty.Register("SelMultiHouse", typeof(HouseModel), typeof(PipelineComparisonGroupSetup));

		public bool IsMultiHouse
		{
			get { return (bool)GetValue(IsMultiHouseProperty); }
			set { SetValue(IsMultiHouseProperty, value); }
		}
		public static readonly DependencyProperty IsMultiHouseProperty =
			DependencyProperty.Register("IsMultiHouse", typeof(bool), typeof(PipelineComparisonGroupSetup));

		#region RelayCommands
		/// <summary>
		/// The command for OK button.
		/// </summary>
		public ICommand OkCommand
		{
			get { return new RelayCommand(OkCommand_Execute, OkCommand_CanExecute); }
		}

		/// <summary>
		/// Determines if the command can execute.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>True if it can execute.</returns>
		private bool OkCommand_CanExecute(object obj)
		{
			return true;
		}

		/// <summary>
		/// The event thrown when the command executes.
		/// </summary>
		/// <param name="obj">the command parameter object.</param>
		private void OkCommand_Execute(object obj)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// The command for cancel button.
		/// </summary>
		public ICommand CancelCommand
		{
			get { return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute); }
		}

		/// <summary>
		/// Determines if the command can execute.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>True if it can execute.</returns>
		private bool CancelCommand_CanExecute(object obj)
		{
			return true;
		}

		/// <summary>
		/// The event thrown when the command executes.
		/// </summary>
		/// <param name="obj">the command parameter object.</param>
		private void CancelCommand_Execute(object obj)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// The command for generating comparison groups.
		/// </summary>
		public ICommand GenerateComparisonGroupsCommand
		{
			get { return new RelayCommand(GenerateComparisonGroupsCommand_Execute, GenerateComparisonGroupsCommand_CanExecute); }
		}

		/// <summary>
		/// Determines if the command can execute.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>True if it can execute.</returns>
		private bool GenerateComparisonGroupsCommand_CanExecute(object obj)
		{
			// Convert.ToInt32 turns a null HouseId into 0, which disables the command. Generation
			// is only offered while no comparison groups exist for the house.
			if (Convert.ToInt32( HouseId ) > 0 && PipelineComparisonGroups.Count( ) < 1)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The event thrown when the command executes.
		/// </summary>
		/// <param name="obj">the command parameter object.</param>
		private void GenerateComparisonGroupsCommand_Execute(object obj)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.GenerateComparisonGroupsCommand_Execute" );

			GenerateComparisonGroups( );
		}

		/// <summary>
		/// The command for adding a comparison group.
		/// </summary>
		public ICommand AddComparisonGroupCommand
		{
			get { return new RelayCommand(AddComparisonGroupCommand_Execute, AddComparisonGroupCommand_CanExecute); }
		}

		/// <summary>
		/// Determines if the command can execute.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>True if it can execute.</returns>
		private bool AddComparisonGroupCommand_CanExecute(object obj)
		{
			// Adding a parent needs a linked house and at least one group already in the tree.
			if (Convert.ToInt32( HouseId ) > 0 && SortedComparisonGroups.Count( ) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The event thrown when the command executes.
		/// </summary>
		/// <param name="obj">the command parameter object.</param>
		private void AddComparisonGroupCommand_Execute(object obj)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.AddComparisonGroupCommand_Execute" );

			AddNewParentComparisonGroup( );
		}

		/// <summary>
		/// The command for Refreshing comparison groups.
		/// </summary>
		public ICommand RefershComparisonGroupCommand
		{
			get { return new RelayCommand(RefershComparisonGroupCommand_Execute, RefershComparisonGroupCommand_CanExecute); }
		}

		/// <summary>
		/// Determines if the command can execute.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>True if it can execute.</returns>
		private bool RefershComparisonGroupCommand_CanExecute(object obj)
		{
			// Refresh uses the same rule as Add: a linked house and at least one group in the
			// tree.
			if (Convert.ToInt32( HouseId ) > 0 && SortedComparisonGroups.Count( ) > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The event thrown when the command executes.
		/// </summary>
		/// <param name="obj">the command parameter object.</param>
		private void RefershComparisonGroupCommand_Execute(object obj)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.RefershComparisonGroupCommand_Execute" );

			RefreshPipelineComparisonGroups( );
		}

		/// <summary>
		/// The command for Error Check comparison groups.
		/// </summary>
		public ICommand ErrorCheckCommand
		{
			get { return new RelayCommand(ErrorCheckCommand_Execute, ErrorCheckCommand_CanExecute); }
		}

		/// <summary>
		/// Determines if the command can execute.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>True if it can execute.</returns>
		private bool ErrorCheckCommand_CanExecute(object obj)
		{
			return true;
		}

		/// <summary>
		/// The event thrown when the command executes.
		/// </summary>
		/// <param name="obj">the command parameter object.</param>
		private void ErrorCheckCommand_Execute(object obj)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.ErrorCheckCommand_Execute" );

			CheckForDuplicates( );
		}
		#endregion RelayCommands

		public PipelineComparisonGroupSetup(Document _doc)
		{
			InitializeComponent();
			// The columns live in a resource, which gets no generated field, so they are looked up.
			colOption = ((GridViewColumnCollection)gridComparisonGroups.Resources["ComparisonColumns"])[0];
			colConfig = ((GridViewColumnCollection)gridComparisonGroups.Resources["ComparisonColumns"])[2];
			doc = _doc;
			try
			{
				string lotSpecPath = "";
				// A document that has never been saved has no PathName, so lotSpecPath stays empty
				// and the combined path below is just the bare file name.
				if (doc != null && !string.IsNullOrWhiteSpace( doc.PathName ))
				{
					// Cloud models have no local folder, so the root comes from LotSpecCommon. If
					// that fails, a warning is shown and loading continues with an empty root.
					if (doc.IsModelInCloud)
					{
						try
						{
							lotSpecPath = LotSpecCommon.GetRootPathWhenCloudModel(doc);
						} 
						catch(Exception ex)
						{
							MessageBox.Show( "Unable to get root path with cloud model.","Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
							Logger.LogWarning( ex );
						}
					}
					else
					{
						string docPath = doc.PathName;
						FileInfo info = new FileInfo(docPath);
						lotSpecPath = info.DirectoryName;
					}
				}

				// This assignment goes through the path setter, which initializes the XML data
				// access before the option sets are read below.
				this.path = Path.Combine(lotSpecPath, "lotspec.xml");

				DuplicateErrorCount = 0;
				DuplicateErrorMessage = "";
				DuplicateErrors = false;
				MaxDepthErrorMessage = "";

				FilteredElementCollector _elementCol = new FilteredElementCollector( doc );
				_elementCol.OfCategory( BuiltInCategory.OST_ProjectInformation );
				// This takes the first Project Information element, which holds the house link. An
				// empty result throws here, and the outer catch reports the load failure.
				Element _dataStorage = _elementCol.ToList( )[ 0 ];

				try
				{
					Entity pipelineHouseSchemaEntity = _dataStorage.GetEntity( MySchemas.PipelineAssetSchema( ) );
					Entity pipelineMultiHouseSchemaEntity = _dataStorage.GetEntity( MySchemas.PipelineMultiHousesSchema( ) );

					MultiHouseList = new ObservableCollection<HouseModel>( );
					// A valid multi-house entity takes precedence over the single-house schema.
					// Only one of the two branches sets HouseId.
					if (pipelineMultiHouseSchemaEntity.IsValid( ))
					{
						IList<Entity> housesEntity = pipelineMultiHouseSchemaEntity.Get<IList<Entity>>( "PipelineMultiHouses" );
						foreach (Entity eHouses in housesEntity)
						{
							HouseModel newHM = new HouseModel(  );
							newHM.HouseId = eHouses.Get<int>( MySchemas.PipelineMultiHouseSchema( ).GetField( "PipelineAssetID" ) );
							newHM.Code = eHouses.Get<string>( MySchemas.PipelineMultiHouseSchema( ).GetField( "PipelineAssetCode" ) );
							newHM.Name = eHouses.Get<string>( MySchemas.PipelineMultiHouseSchema( ).GetField( "PipelineAssetName" ) );
							newHM.OptSetCode = eHouses.Get<string>( MySchemas.PipelineMultiHouseSchema( ).GetField( "LotSpecOptSetCode" ) );
							newHM.OptSet = LotSpecCommon.GetOptSetByCode( path, newHM.OptSetCode );

							MultiHouseList.Add( newHM );
						}

						// The first house is selected by default. An empty house list throws here
						// and lands in the catch below.
						SelMultiHouse = MultiHouseList[ 0 ];
						HouseId = SelMultiHouse.HouseId.ToString( );
						IsMultiHouse = true;
					}
					else
					{
						HouseId = pipelineHouseSchemaEntity.Get<int>( MySchemas.PipelineAssetSchema( ).GetField( "PipelineAssetID" ) ).ToString( );
						IsMultiHouse = false;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show( "Unable to find Pipeline House. Please ensure that a Pipeline House has been linked to this project.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning );
					this.Loaded += (s, a) => { this.DialogResult = false; };
					Logger.LogWarning( ex );
				}

				// This must run after IsMultiHouse, SelMultiHouse and MultiHouseList are set,
				// because the option set filter depends on them.
				GetLotSpecOptSets( );

				FullOptSets = new ObservableCollection<OptSet>( );
				FullOptSets = LotSpecCommon.GetLotSpecForMaterialOptionSets( path );

				// Groups arrive as a flat list. The tree is built from it later, in
				// AddSubComparisonGroups.
				PipelineComparisonGroups = Pipeline.GetHouseComparisonGroupsFromPipeline( HouseId );

				// This runs before AddSubComparisonGroups because it fills OptSels. The blank
				// parent that AddSubComparisonGroups may create reads OptSels.
				CheckComprGroupsForErrorsOnLoad( );

				AddSubComparisonGroups( );
				// The option column widens 35 per level beyond the first. For example, MaxLevelNum
				// 3 gives 235 + 70 = 305.
				colOption.Width = (double)(235 + (35 * (MaxLevelNum - 1))); //force the column width to be relatively large to allow for the max depth currently assigned.
				
				PipelineMaxLevelNum = Pipeline.GetDeltaAsBuiltMaximumLevelComparison();
				// The stored maximum is raised by one before it is shown and compared. For
				// example, a stored 2 allows 3 levels here.
				PipelineMaxLevelNum += 1;
				PipelineMaxDepthDisplay = ( "Delta As-Built Comparison Maximum Number: " + PipelineMaxLevelNum.ToString( ) );

				// IsMaxDepthHit can only clear the message, so the over-depth text is set after
				// it.
				IsMaxDepthHit(); //Show error message if needed.

				if (MaxLevelNum > PipelineMaxLevelNum)
				{
					MaxDepthErrorMessage = $"There are {MaxLevelNum} levels of import comparison groups for this house, but the Pipeline Delta As-Built Option Comparison Maximum Number settings is set for a maximum of {PipelineMaxLevelNum} levels. As a result, generated comparisons may not match expected results.";
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show( "Unable to load comparison groups. Please ensure that Pipeline Connect is connected to Pipeline and LotSpec is installed.", "Attention", MessageBoxButton.OK, MessageBoxImage.Warning );
				Logger.LogWarning( ex );
			}
			// The DataContext is set even when loading failed, so that the bindings still resolve.
			this.DataContext = this;
		}

		#region Pipeline Comparison Group Methods
		/// <summary>
		/// Adds a new comparison group that will have comparison groups depending on all available options and can fork into sub comparison groups.
		/// Pipeline names are derived off of the fork description and the comparison description, each being [COMPARISON GROUP DESCRIPTION].[FORK].
		/// </summary>
		private void AddNewParentComparisonGroup()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.AddNewParentComparisonGroup" );

			// A new top-level group keeps the model's default CompareToId. It is given the blank
			// option set and the first Pipeline option.
			ComparisonGroupModel cgm = new ComparisonGroupModel(  );
			cgm.HouseId = HouseId;
			cgm.GetPipelineOptions(  );

			cgm.CompareLotSpecToPipelineOptions( OptSels );

			cgm.OptionSets = OptSets;
			cgm.OptSet = OptSets[ 0 ];
			// This reads PipelineOptions[0] without checking the count.
			// AddNewBlankParentComparisonGroup is the variant that checks the count first.
			cgm.Option = cgm.PipelineOptions[ 0 ];
			cgm.OptionsId = cgm.Option.Id.ToString( );
			cgm.IsChecked = false;
			SortedComparisonGroups.Add( cgm );
		}

		/// <summary>
		/// Adds a new comparison group that will have comparison groups depending on all available options and can fork into sub comparison groups.
		/// Pipeline names are derived off of the fork description and the comparison description, each being [COMPARISON GROUP DESCRIPTION].[FORK].
		/// </summary>
		private void AddNewBlankParentComparisonGroup()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.AddNewBlankParentComparisonGroup" );

			ComparisonGroupModel cgm = new ComparisonGroupModel(  );
			cgm.HouseId = HouseId;
			cgm.GetPipelineOptions(  );

			cgm.CompareLotSpecToPipelineOptions( OptSels );

			cgm.OptionSets = OptSets;
			cgm.OptSet = OptSets[ 0 ];
			cgm.IsChecked = false;
			// With no Pipeline options on the house, nothing is added and the user is told to
			// assign options first.
			if (cgm.PipelineOptions.Count( ) > 0)
			{
				cgm.Option = cgm.PipelineOptions[ 0 ];
				cgm.OptionsId = cgm.Option.Id.ToString( );
				SortedComparisonGroups.Add( cgm );
			}
			else
			{
				MessageBox.Show( "Options must be assigned to the linked House asset in Pipeline before this feature will become available.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning );
			}
		}

		/// <summary>
		/// Adds a new sub comparison group under the specified parent.
		/// </summary>
		/// <param name="_parentCGM">Parent comparison group to base sub comparison off of. Current method does not allow being able to select a comparison group level arbitrarily, only selectable from the parent.</param>
		private void AddNewSubComparisonGroup(ComparisonGroupModel _parentCGM)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.AddNewSubComparisonGroup" );

			//Only enables button if the Option is selected. Should never get here without being error checked, but just in case.
			if (!string.IsNullOrWhiteSpace( _parentCGM.Option.Name ))
			{
				ComparisonGroupModel cgm = new ComparisonGroupModel();
				cgm.HouseId = HouseId;
				// A sub group points at its parent through CompareToId, and sits one level below
				// it.
				cgm.CompareToId = _parentCGM.Id;
				cgm.ParentCGM = _parentCGM;
				cgm.CompToOptName = _parentCGM.OptionName;
				cgm.GetPipelineOptions( );

				cgm.CompareLotSpecToPipelineOptions( OptSels );

				cgm.OptionSets = OptSets;
				cgm.OptSet = OptSets[ 0 ];
				cgm.Option = cgm.PipelineOptions[ 0 ];
				cgm.OptionsId = cgm.Option.Id.ToString( );
				cgm.LevelNum = _parentCGM.LevelNum + 1;
				cgm.IsChecked = false;

				// MaxLevelNum only grows here. Shrinking is left to IsMaxDepthHit.
				if (cgm.LevelNum > MaxLevelNum)
				{
					MaxLevelNum = cgm.LevelNum;
					colOption.Width = (double)(235 + (35 * (MaxLevelNum - 1))); //force the column width to be relatively large to allow for the max depth currently assigned.
				}

				// The new sub group goes into the tree only. It joins PipelineComparisonGroups
				// once an option is chosen and it is saved.
				_parentCGM.SubComparisonGroups.Add( cgm );
			}
			else
			{
				MessageBox.Show( "Please ensure that an option has been selected before creating a new comparison group.", "Attention", MessageBoxButton.OK, MessageBoxImage.Information );
			}
		}

		/// <summary>
		/// Sorts the comparison groups into parents -> subs.
		/// If there are no parent comparison groups detected, a blank parent comparison group is added.
		/// </summary>
		private void AddSubComparisonGroups()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.AddSubComparisonGroups" );

			// The tree is rebuilt from scratch each time. MaxLevelNum restarts at 1, the top
			// level.
			SortedComparisonGroups = new ObservableCollection<ComparisonGroupModel>( );
			MaxLevelNum = 1;

			if (PipelineComparisonGroups.Count( ) > 0)
			{
				foreach (ComparisonGroupModel cgm in PipelineComparisonGroups)
				{
					// This query is deferred and is enumerated twice, once below and once for the
					// sub list.
					IEnumerable<ComparisonGroupModel> subComparisonGroups = PipelineComparisonGroups.Cast<ComparisonGroupModel>( ).Where( c => c.CompareToId == cgm.Id );

					foreach (ComparisonGroupModel subCGM in subComparisonGroups)
					{
						subCGM.CompToOptName = cgm.OptionName;
						subCGM.ParentCGM = cgm;
						// A sub's level is its parent's current LevelNum plus one. Levels
						// therefore come out right only when a parent is visited before its subs
						// in PipelineComparisonGroups.
						subCGM.LevelNum = cgm.LevelNum + 1;
						if (subCGM.LevelNum > MaxLevelNum)
							MaxLevelNum = subCGM.LevelNum;
					}
					cgm.SubComparisonGroups = new ObservableCollection<ComparisonGroupModel>( subComparisonGroups.ToList( ) );
					// A CompareToId of "0" marks a top-level group. Only those are roots in the
					// tree.
					if (cgm.CompareToId == "0") SortedComparisonGroups.Add( cgm );
				}
			}
			else
			{
				AddNewBlankParentComparisonGroup( ); //Requirements dictate that there will always be at least one comparison group.
			}
		}

		/// <summary>
		/// Gets the LotSpec option sets. Defaults to the first set with a blank option for the option set.
		/// </summary>
		private void GetLotSpecOptSets()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.GetLotSpecOptSets" );

			// These are the full option sets from the XML. OptSets receives only the filtered
			// subset, plus a blank entry.
			ObservableCollection<OptSet> optSets = new ObservableCollection<OptSet>(LotSpecCommon.GetLotSpecOptionSets( path ));
			OptSets = new ObservableCollection<OptSet>();

			OptSel baseOptSel = new OptSel(false);


			// For multi-house models, this looks for a base option: the first option of the
			// selected house that is missing from some other house's set. The search stops at the
			// first option found.
			if (IsMultiHouse)
			{
				foreach (OptSel os in SelMultiHouse.OptSet.OptSels)
				{
					foreach (HouseModel h in MultiHouseList )
					{
						if (h.HouseId != SelMultiHouse.HouseId)
						{
							IEnumerable<OptSel> _foundOptSel = h.OptSet.OptSels.Cast<OptSel>( ).Where( cos => cos.Code == os.Code ).Select( cos => { return os; } );
							if (_foundOptSel.Count( ) == 0)
							{
								baseOptSel = os;
								break;
							}
						}
					}
					if (!string.IsNullOrWhiteSpace(baseOptSel.Code))
					{
						break;
					}
				}
			}

			foreach (OptSet o in optSets)
			{
				try
				{
					// ForMaterials is read through reflection. Sets without that property are
					// skipped, and any exception includes the set anyway (see the catch).
					Type myType = o.GetType();
					PropertyInfo property = myType.GetProperty("ForMaterials");
					if (property != null)
					{
						bool b = (bool)property.GetValue(o, null);
						if (b)
						{
							//if Revit Pipe Connect model and we have a base option set to check against.
							if (IsMultiHouse && !string.IsNullOrWhiteSpace( baseOptSel.Code ))
							{
								//query to see if this option set contains all of the base option set.
								//if it does we can add it. If we can't we need to ignore it as we will
								//not be able to capture the currently selected options.
								//example Base set = A, B, C, D. Lot Spec OptSet1 = A, B, C, D, E, F does not contain G. Add
								//example Base set = A, B, C, D. Lot Spec OptSet2 = A, B, C, D, I, J does not contain E, F, G. Add
								//example Base set = A, B, C, D, E. Lot Spec OptSet3 = A, B, C, D, I, J does not contain E. Ignore
								//example Base set = A, B, C, E, G. Lot Spec OptSet4 = A, B, C, D, E, F, G does contain A, B, C, E, G. Add
								IEnumerable<OptSel> _optSels = o.OptSels.Cast<OptSel>( ).Where( os => os.Code == baseOptSel.Code );
								// A set is kept only if it contains the base option's code.
								// Without a base option, every materials set is kept.
								if (_optSels.Count( ) > 0)
								{
									OptSets.Add( o );
								}
							}
							else
							{
								OptSets.Add( o );
							}
						}
					}


				}
				catch (Exception ex)
				{
					OptSets.Add( o );
					Logger.LogWarning( ex );
				}
			}

			// A blank set goes at index 0. OptSets[0] is used throughout as the "no configuration"
			// default.
			OptSet os2 = new OptSet();

			OptSets.Insert(0, os2);
		}
		#endregion Pipeline Comparison Group Methods

		#region Edit Button Methods
		/// <summary>
		/// Edit button on click.
		/// Gets our ComparisonGroupModel that was selected and opens up the edit for the condition for it.
		/// </summary>
		/// <param name="sender">The Edit button object</param>
		/// <param name="e">The event</param>
		private void BtnEdit_Click(object sender, RoutedEventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.BtnEdit_Click" );

			// The button's DataContext is the row's group model, supplied by the
			// GridViewRowPresenter.
			ComparisonGroupModel selectedCGM = (sender as Button).DataContext as ComparisonGroupModel;
			PipelineCompGroupCondEdit pcgce = new PipelineCompGroupCondEdit(selectedCGM.PipelineOptions, selectedCGM.Condition);
			if (pcgce.ShowDialog( ) == true)
			{
				// The condition is saved to Pipeline right away. It is not deferred to the OK
				// button.
				selectedCGM.Condition = pcgce.Condition;
				Pipeline.SetHouseComparisonGroupToPipeline( selectedCGM );
			}
		}
		#endregion Edit Button Methods
		#region Copy Button Methods
		/// <summary>
		/// Copy button on click.
		/// </summary>
		/// <param name="sender">The Copy button object</param>
		/// <param name="e">The event</param>
		private void BtnCopy_Click(object sender, RoutedEventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.BtnCopy_Click" );

			ComparisonGroupModel selectedCGM = (sender as Button).DataContext as ComparisonGroupModel;
			MessageBoxResult copySubCGQuestion = MessageBox.Show("Copy sub-comparisons as well?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question );
			if (copySubCGQuestion == MessageBoxResult.Yes)
			{
				//Create all new comparison groups. Need to redo ids, need to check condition, need LotSpec OptSet, need to go over sub comparison groups.
				List<ComparisonGroupModel> newCGMs = CreateComparisonGroupsForOptions(selectedCGM, path);

				//Copy all sub comparision groups.
				newCGMs.ForEach( newCGM =>
				{
					//Write new CGM to Pipeline
					Pipeline.SetHouseComparisonGroupToPipeline( newCGM );
					//Create new sub comparison groups and write to Pipeline
					foreach (ComparisonGroupModel subCGM in selectedCGM.SubComparisonGroups)
					{
						// Sub conditions and option sets are rewritten from the selected group's
						// option name to the copy's option name.
						CopySubComparisonGroups( newCGM, subCGM, newCGM.Option.Name, selectedCGM.Option.Name );
					}
					//Add other new comparison groups to comparison group collections.
					AddComparisonGroup( selectedCGM, newCGM );
				} );
			}
			else
			{
				// The plain copy keeps the same option, condition and option set. Only the new Id
				// from Pipeline differs.
				ComparisonGroupModel newCGM = new ComparisonGroupModel( selectedCGM );
				//Shouldn't have any subcomparisons, but just in case the list should remain empty.
				newCGM.SubComparisonGroups = new ObservableCollection<ComparisonGroupModel>( );
				//Write new CGM to Pipeline
				var result = Pipeline.SetHouseComparisonGroupToPipeline( newCGM );
				newCGM.Id = result;
				//Add new comparison group to comparison group collections.
				AddComparisonGroup( selectedCGM, newCGM );
			}
		}

		/// <summary>
		/// Generates a list of proper comparison groups to upload to Pipeline based off of all available options.
		/// </summary>
		/// <param name="selectedCGM">The Comparison Group that we are changing the options for and duplicating.</param>
		/// <param name="path">For grabbing all available LotSpec options.</param>
		public List<ComparisonGroupModel> CreateComparisonGroupsForOptions(ComparisonGroupModel selectedCGM, string path)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.CreateComparisonGroupsForOptions" );

			List<ComparisonGroupModel> newCGMs = new List<ComparisonGroupModel>();
			PipelineOptionSelect pos = new PipelineOptionSelect(selectedCGM.PipelineOptions, "Please select a new option to be used for the copied row. Cancel to use the original option.");
			bool? result = pos.ShowDialog();
			// Cancel (false) produces a single copy with the original option. A null result falls
			// through to the else branch.
			if (result == false)
			{
				ComparisonGroupModel newCGM = new ComparisonGroupModel( selectedCGM );
				//Shouldn't have any subcomparisons, but just in case the list should remain empty.
				newCGM.SubComparisonGroups = new ObservableCollection<ComparisonGroupModel>( );
				//Write new CGM to Pipeline
				var _result = Pipeline.SetHouseComparisonGroupToPipeline( newCGM );
				newCGM.Id = _result;
				newCGMs.Add( newCGM );
			}
			else
			{
				if (pos.SelOptSel != null)
				{
					// One copy is made for each checked option.
					List<PipelineStructuralOptionModel> copyOptions = pos.Options.Where( o => o.IsChecked ).ToList( );
					copyOptions.ForEach( o =>
					{
						ComparisonGroupModel newCGM = new ComparisonGroupModel( selectedCGM );
						//Shouldn't have any subcomparisons, but just in case the list should remain empty.
						newCGM.SubComparisonGroups = new ObservableCollection<ComparisonGroupModel>( );
						//Write new CGM to Pipeline
						var _result = Pipeline.SetHouseComparisonGroupToPipeline( newCGM );
						newCGM.Id = _result;
						//Set new option ids and new option names.
						newCGM.Option = pos.SelOptSel.PipelineOpt;
						// The option is matched by name against the copy's own PipelineOptions
						// list, falling back to the dialog's selection.
						foreach (SharedStructuralOption opt in newCGM.PipelineOptions)
						{
							if (opt.Name == o.PipelineOpt.Name)
							{
								newCGM.Option = opt;
								break;
							}
						}
						newCGM.OptionName = newCGM.Option.Name;
						newCGM.OptionsId = newCGM.Option.Id.ToString( );

						newCGMs.Add( newCGM );
					} );
				}
				else
				{
					ComparisonGroupModel newCGM = new ComparisonGroupModel( selectedCGM );
					//Shouldn't have any subcomparisons, but just in case the list should remain empty.
					newCGM.SubComparisonGroups = new ObservableCollection<ComparisonGroupModel>( );
					//Write new CGM to Pipeline
					var _result = Pipeline.SetHouseComparisonGroupToPipeline( newCGM );
					newCGM.Id = _result;
					newCGM.Option = selectedCGM.Option;
					newCGM.OptionName = newCGM.Option.Name;
					newCGM.OptionsId = newCGM.Option.Id.ToString( );
					newCGMs.Add( newCGM );
				}

				//Fix the conditions
				foreach (ComparisonGroupModel cgm in newCGMs)
				{
					// Plain text replacement. For example, "X AND B2", copied from option B2 to
					// B3, becomes "X AND B3".
					if (selectedCGM.Condition.Contains( selectedCGM.Option.Name ))
					{
						cgm.Condition = selectedCGM.Condition.Replace( selectedCGM.Option.Name, cgm.Option.Name );
					}

					//Set the Option Set
					ObservableCollection<OptSel> _optSels = new ObservableCollection<OptSel>();
					// The new configuration is the copy's option followed by the original set
					// minus the old option. For example, {B2, C1, D4} with B2 to B3 gives {B3, C1,
					// D4}.
					foreach (OptSel opt in LotSpecCommon.GetLotSpecOptions( path ))
					{
						if (cgm.Option.Name == opt.Code)
						{
							_optSels.Add( opt );
							break;
						}
					}
					foreach (OptSel opt in selectedCGM.OptSet.OptSels)
					{
						if (opt.Code != selectedCGM.Option.Name)
						{
							_optSels.Add( opt );
						}
					}
					OptSet _optSet = LotSpecCommon.GetOptSetByOptSels( path, _optSels );
					// If no LotSpec set matches that selection, the copy keeps the original option
					// set.
					if (_optSet != null)
					{
						foreach (OptSet optSet in cgm.OptionSets)
						{
							if (optSet.Name == _optSet.Name)
							{
								cgm.OptSet = optSet;
								optSet.IsSelected = true;
								if (cgm.Options.Count( ) > 0)
								{
									// Options[0] holds the group's configuration. Id 0 marks it as
									// a new entry.
									cgm.Options[ 0 ] = new ComparisonGroupOptionModel( cgm.OptSet ) { Id = 0, ParentCGM = cgm.Id };
								}
								else
								{
									ComparisonGroupOptionModel newCGO = new ComparisonGroupOptionModel( cgm.OptSet ) { Id = 0, ParentCGM = cgm.Id };
									cgm.Options.Add( newCGO );
								}
							}
						}
					}

				}
			}
			
			return newCGMs;
		}

		/// <summary>
		/// Adds a new comparison group to either the parent or a sub comparison group.
		/// </summary>
		/// <param name="selectedCGM">The Comparison Group that we are changing the options for and duplicating.</param>
		/// <param name="newCGM">The new comparison group.</param>
		private void AddComparisonGroup(ComparisonGroupModel selectedCGM, ComparisonGroupModel newCGM)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.AddComparisonGroup" );

			// A copy goes next to its source: at the root, or under the same parent.
			if (selectedCGM.CompareToId == "0")
			{
				SortedComparisonGroups.Add( newCGM );
			}
			else
			{
				selectedCGM.ParentCGM.SubComparisonGroups.Add( newCGM );
			}

			PipelineComparisonGroups.Add( newCGM );
		}

		/// <summary>
		/// Copies all sub comparison groups recrusively to the Parent comparison group.
		/// </summary>
		/// <param name="parentCG">The new parent comparison group.</param>
		/// <param name="cg">The current sub comparison group to be copied.</param>
		/// <param name="newOptName">The new option name, if the option changed.</param>
		/// <param name="oldOptName">The old option name, if the option changed.</param>
		private void CopySubComparisonGroups(ComparisonGroupModel parentCG, ComparisonGroupModel cg, string newOptName, string oldOptName)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.CopySubComparisonGroups" );

			ComparisonGroupModel newCGM = new ComparisonGroupModel(cg);
			//Shouldn't have any subcomparisons, but just in case the list should remain empty.
			newCGM.SubComparisonGroups = new ObservableCollection<ComparisonGroupModel>( );
			newCGM.ParentCGM = parentCG;
			// The copy is re-parented onto the new parent's Id, which must already be saved.
			newCGM.CompareToId = parentCG.Id;
			newCGM.CompToOptName = parentCG.OptionName;
			newCGM.HouseId = parentCG.HouseId;
			var result = Pipeline.SetHouseComparisonGroupToPipeline( newCGM );
			newCGM.Id = result; //set it to Pipeline regardless of change in name or not to update comparison group with new info

			if (cg.Condition.Contains( oldOptName )) 
			{
				newCGM.Condition = cg.Condition.Replace( oldOptName, newOptName );
			}

			ObservableCollection<OptSel> _optSels = new ObservableCollection<OptSel>(  );
			foreach (OptSel opt in LotSpecCommon.GetLotSpecOptions( path ))
			{
				if (newOptName == opt.Code)
				{
					_optSels.Add( opt );
					break;
				}
			}
			foreach (OptSel opt in cg.OptSet.OptSels)
			{
				if (opt.Code != oldOptName)
				{
					_optSels.Add( opt ); 
				}
			}

			// The configuration is rebuilt only when the source had option selections. Otherwise
			// the copied set stays.
			if (cg.OptSet.OptSels.Count > 0)
			{
				OptSet newOptSet = LotSpecCommon.GetOptSetByOptSels( path, _optSels );
				if (newOptSet != null)
				{
					foreach (OptSet optSet in FullOptSets)
					{
						if (optSet.Name == newOptSet.Name)
						{
							// The match is by code within the copy's own OptionSets, so the tree's
							// selection refers to that list.
							newCGM.OptSet = newCGM.OptionSets.FirstOrDefault( os => os.Code == newOptSet.Code );
							optSet.IsSelected = true;
							if (newCGM.Options.Count() > 0)
							{
								newCGM.Options[0] = new ComparisonGroupOptionModel(newCGM.OptSet) { Id = 0, ParentCGM = newCGM.Id };
							}
							else
							{
								ComparisonGroupOptionModel newCGO = new ComparisonGroupOptionModel(newCGM.OptSet) { Id = 0, ParentCGM = newCGM.Id };
								newCGM.Options.Add(newCGO);
							}
						}
					}
				}
			}

			// A second write saves the rewritten condition and option set. The first write only
			// produced the Id.
			Pipeline.SetHouseComparisonGroupToPipeline( newCGM );

			foreach (ComparisonGroupModel subCGM in cg.SubComparisonGroups)
			{
				CopySubComparisonGroups( newCGM, subCGM, newOptName, oldOptName );
			}

			parentCG.SubComparisonGroups.Add( newCGM );
			// In multi-house mode the copy may belong to another house, so it is not added to this
			// house's flat list.
			if(!IsMultiHouse)
				PipelineComparisonGroups.Add( newCGM );
		}
		#endregion Copy Button Methods
		#region Add Button Methods
		/// <summary>
		/// Add button on click.
		/// Gets our ComparisonGroupModel that was selected and adds a sub comparison group under it.
		/// </summary>
		/// <param name="sender">The Add button object</param>
		/// <param name="e">The event</param>
		private void BtnAdd_Click(object sender, RoutedEventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.BtnAdd_Click" );

			ComparisonGroupModel parentCGM = (sender as Button).DataContext as ComparisonGroupModel;
			AddNewSubComparisonGroup(parentCGM);
		}
		#endregion Add Button Methods
		#region Delete
		/// <summary>
		/// Delete button on click.
		/// Pulls the ComparisonGroupModel to delete from the Pipeline API.
		/// If it's not blank, tell the ComparisonGroupModel's Parent to remove the comparison group.
		/// Otherwise, just remove from SortedComparisonGroups.
		/// Then after that, go through and completely remove all instances of the comparison group from the overall PipelineComparisonGroups list.
		/// </summary>
		/// <param name="sender">The Delete button object</param>
		/// <param name="e">The event</param>
		private void BtnDelete_Click(object sender, RoutedEventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.BtnDelete_Click" );

			MessageBoxResult deleteCompGroupQuestion = MessageBox.Show("Any sub comparisons will also be deleted, are you sure you would like to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning );
			if (deleteCompGroupQuestion == MessageBoxResult.Yes)
			{
				ComparisonGroupModel delComparisonGroup = (sender as Button).DataContext as ComparisonGroupModel;
				// The group is removed from Pipeline first, then from the tree and the flat list.
				Pipeline.DeleteComparisonGroup( HouseId, delComparisonGroup.Id );

				if (delComparisonGroup.CompareToId != "0")
				{
					delComparisonGroup.ParentCGM.SubComparisonGroups.Remove( delComparisonGroup );
				}
				else
				{
					SortedComparisonGroups.Remove( delComparisonGroup );
				}
				if (delComparisonGroup.SubComparisonGroups.Count( ) > 0)
				{
					// Sub groups are only dropped from the flat list. No delete call is made for
					// them.
					foreach (ComparisonGroupModel cgm in delComparisonGroup.SubComparisonGroups)
					{
						DeleteSubCompGroups( cgm );
					}
				}

				PipelineComparisonGroups.Remove( delComparisonGroup );

				// The count is rebuilt only while errors are showing, so that flags of deleted
				// groups stop counting.
				if (DuplicateErrors) {
					DuplicateErrorCount = 0;
					DuplicateErrors = false;
					foreach (ComparisonGroupModel cgmd in PipelineComparisonGroups)
					{
						if (cgmd.IsDuplicate) DuplicateErrorCount += 1;
						if (cgmd.IsDuplicateCondition) DuplicateErrorCount += 1;
						if (cgmd.IsDuplicateConfig) DuplicateErrorCount += 1;
					}
					if (DuplicateErrorCount > 0)
					{
						DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString( ) + " ) Duplicates Found.";
						DuplicateErrors = true;
					}
				}

				// At least one group must always be present, so a blank parent replaces the last
				// one removed.
				if (SortedComparisonGroups.Count( ) == 0)
				{
					AddNewBlankParentComparisonGroup( );
				}

				IsMaxDepthHit( );
			}
		}

		/// <summary>
		/// Deletes all sub comparison groups from being used and taken off Pipeline.
		/// </summary>
		/// <param name="cgm">The comparison group to be deleted.</param>
		private void DeleteSubCompGroups(ComparisonGroupModel cgm)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.DeleteSubCompGroups" );

			if (cgm.SubComparisonGroups.Count() > 0)
			{
				foreach (ComparisonGroupModel subCGM in cgm.SubComparisonGroups)
				{
					DeleteSubCompGroups(subCGM);
				}
			}

			PipelineComparisonGroups.Remove( cgm );
		}
		#endregion Delete
		#region LotSpec OptSet Methods
		/// <summary>
		/// On drop down closed event for the option drop down combo box.
		/// </summary>
		/// <param name="sender">The ComboBox object, we want to grab the selected option.</param>
		/// <param name="e">The event</param>
		private void OptionComboBox_DropDownClosed(object sender, EventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.OptionComboBox_DropDownClosed" );

			ComparisonGroupModel selectedCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			ComboBox cb = sender as ComboBox;
			selectedCGM.Option = cb.SelectedItem as SharedStructuralOption;
			selectedCGM.IsChecked = false;
			try
			{
				// A blank option is neither saved nor marked checked.
				if (!string.IsNullOrWhiteSpace(selectedCGM.Option.Name)) 
				{
					selectedCGM.OptionsId = selectedCGM.Option.Id.ToString();
					var result = Pipeline.SetHouseComparisonGroupToPipeline( selectedCGM );
					// An Id of "-1" marks a group not yet in Pipeline. It enters the flat list
					// once, on its first save.
					if (selectedCGM.Id == "-1")
					{
						selectedCGM.Id = result;
						PipelineComparisonGroups.Add( selectedCGM );
					}

					selectedCGM.IsChecked = true;
					selectedCGM.OptionName = selectedCGM.Option.Name;
					IsMaxDepthHit(); //Show error message if needed.
				}
				// Subs show the parent's option name, so they follow the change.
				if (selectedCGM.SubComparisonGroups.Count > 0) //change the name to the next comparison down/
				{
					foreach(ComparisonGroupModel cgm in selectedCGM.SubComparisonGroups)
					{
						cgm.CompToOptName = selectedCGM.OptionName;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogWarning( ex );
			}
		}

		/// <summary>
		/// Filter the combo boxes while typing.
		/// Get the typed in string and filter down the dropdown options
		/// </summary>
		/// <param name="sender">The ComboBox that we are filtering getting the text from.</param>
		/// <param name="e">The event</param>
		private void ConfigComboBox_KeyUp(object sender, KeyEventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.ConfigComboBox_KeyUp" );

			ComparisonGroupModel selectedCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			ComboBox cb = sender as ComboBox;
			string text = cb.Text;
			FilterDownTheListOfOptionSet(text, e, cb, selectedCGM);
		}

		/// <summary>
		/// Perform the filtering of all the LotSpec Option Sets.
		/// </summary>
		/// <param name="inputText">The text for the LotSpec Option Set that we are typing in currently.</param>
		/// <param name="e">the event</param>
		/// <param name="cb">The LotSpec Option Set combo box that is open and we are filtering in.</param>
		private void FilterDownTheListOfOptionSet(string inputText, KeyEventArgs e, ComboBox cb, ComparisonGroupModel selectedLCGM)
		{
			Logger.LogDebug( "LocalComparisonGroupSetup.FilterDownTheListOfOptionSet" );

			// If the key pressed is a modifier or a special key, we don't want to alter the filter
			if (WindowControlService.IsModifierOrSpecialKey( e.Key ))
			{
				return;
			}

			// Update the filtered list
			selectedLCGM.FilteredOptionSets.Clear( );

			// Save original text and selection
			WindowControlService.RestoreComboBoxTextAndSelection( cb, inputText );

			if (string.IsNullOrEmpty( inputText )) //handle the empty case.
			{
				foreach (var item in selectedLCGM.OptionSets)
				{
					selectedLCGM.FilteredOptionSets.Add( item );
				}
			}
			else
			{
				// Name or code matches, ignoring case.
				var filteredItems = selectedLCGM.OptionSets.Where( item => 
									item.Name.Contains(inputText, StringComparison.InvariantCultureIgnoreCase)
									||
									item.Code.Contains(inputText, StringComparison.InvariantCultureIgnoreCase)
									);
				foreach (var item in filteredItems)
				{
					selectedLCGM.FilteredOptionSets.Add( item );
				}
			}
		}

		/// <summary>
		/// Restores the old configuration.
		/// </summary>
		/// <param name="sender">The Configuration combo box.</param>
		/// <param name="e">The event</param>
		private void ConfigComboBox_DropDownOpened(object sender, EventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.ConfigComboBox_DropDownOpened" );

			ComparisonGroupModel selectedLCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			// Restore the ComboBox text before creating the new item
			ComboBox cb = sender as ComboBox;
			string inputText = cb.Text;

			selectedLCGM.FilteredOptionSets.Clear( );

			// Save original text and selection
			WindowControlService.RestoreComboBoxTextAndSelection( cb, inputText );

			foreach (var item in selectedLCGM.OptionSets)
			{
				selectedLCGM.FilteredOptionSets.Add( item );
			}
			// Typed text that exactly matches a set name, ignoring case, selects that set.
			// Otherwise the selection is left to the setter, with a null result.
			if (!string.IsNullOrEmpty( inputText ))
			{
				var item = selectedLCGM.OptionSets.FirstOrDefault(item => item.Name.Equals(inputText,StringComparison.InvariantCultureIgnoreCase));
				selectedLCGM.OptSet = item ?? item;
			}
		}

		/// <summary>
		/// When the drop down is closed restore if no text has changed, do nothing if there is text, align all the text to be left instead
		/// of in the middle.
		/// </summary>
		/// <param name="sender">The Configuration combo box.</param>
		/// <param name="e">The event</param>
		private void ConfigComboBox_DropDownClosed(object sender, EventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.ConfigComboBox_DropDownClosed" );

			ComparisonGroupModel selectedLCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			ComboBox cb = sender as ComboBox;
			// A null selection makes the Name read below throw. The catch logs the exception, and
			// the text is still left-aligned.
			selectedLCGM.OptSet = cb.SelectedItem as OptSet;
			try
			{
				if (!string.IsNullOrWhiteSpace( selectedLCGM.OptSet.Name ))
				{
					// All used flags are recomputed before this row's set is marked, so sets no
					// longer used are cleared.
					CheckOptSetUsedStatus( );
					selectedLCGM.OptSet.IsSelected = true;
				}
				
				if (selectedLCGM.Options.Count( ) > 0)
				{
					// Options[0] holds the configuration and is replaced in place, keeping one
					// entry.
					selectedLCGM.Options[ 0 ] = new ComparisonGroupOptionModel( selectedLCGM.OptSet ) { Id = 0, ParentCGM = selectedLCGM.Id };
				}
				else
				{
					ComparisonGroupOptionModel newCGO = new ComparisonGroupOptionModel( selectedLCGM.OptSet ) { Id = 0, ParentCGM = selectedLCGM.Id };
					selectedLCGM.Options.Add( newCGO );
				}
				Pipeline.SetHouseComparisonGroupToPipeline( selectedLCGM );
			}
			catch (Exception ex)
			{
				Logger.LogWarning( ex );
			}
			
			WindowControlService.AlignTextToLeft( cb );
		}

		/// <summary>
		/// Checks the used status of all LotSpec Option Sets.
		/// </summary>
		private void CheckOptSetUsedStatus()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.CheckOptSetUsedStatus" );

			foreach (OptSet optset in OptSets)
			{
				// A set counts as used when any group in the flat list has the same set name. The
				// blank set is never marked.
				IEnumerable<ComparisonGroupModel> cgms = PipelineComparisonGroups.Cast<ComparisonGroupModel>( ).Where( cgm => cgm.OptSet.Name == optset.Name );
				if (cgms.Count( ) > 0 && !string.IsNullOrWhiteSpace( optset.Name ))
				{
					optset.IsSelected = true;
				}
				else
				{
					optset.IsSelected = false;
				}
			}
		}
		#endregion LotSpec Option Set Methods


		#region Error Methods
		/// <summary>
		/// Checks the comparison groups for any duplicates and displays the error message.
		/// </summary>
		private void CheckForDuplicates()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.CheckForDuplicates" );

			// All flags are cleared first, so each check starts from scratch.
			foreach (ComparisonGroupModel cgm in PipelineComparisonGroups)
			{
				cgm.IsDuplicate = false;
				cgm.IsDuplicateCondition = false;
				cgm.IsDuplicateConfig = false;
			}
			colConfig.Width = 417;
			bool isDuplicateConfig = false;
			DuplicateErrorCount = 0;
			foreach (ComparisonGroupModel cgm in PipelineComparisonGroups)
			{
				// Each group is compared against every other group, by Id. A flag is set once per
				// group no matter how many matches it has. For example, two groups sharing
				// OptionsId are both flagged, counting 2.
				IEnumerable<ComparisonGroupModel> duplicatedCGM = PipelineComparisonGroups.Cast<ComparisonGroupModel>( ).Where( tcgm => tcgm.Id != cgm.Id );
				foreach(ComparisonGroupModel dCGM in duplicatedCGM)
				{
					if (dCGM.OptionsId == cgm.OptionsId)
					{
						cgm.IsDuplicate = true;
					}
					if (!string.IsNullOrWhiteSpace( dCGM.Condition ) && dCGM.Condition == cgm.Condition)
					{
						cgm.IsDuplicateCondition = true;
					}
					// Two groups whose set names are both null also count as duplicates here.
					if(dCGM.OptSet?.Name == cgm.OptSet?.Name)
					{
						cgm.IsDuplicateConfig = true;
						isDuplicateConfig = true;
					}
				}
			}
			if (isDuplicateConfig)
			{
				// The configuration column widens 25 to make room for the "!" button.
				colConfig.Width += 25;
			}

			foreach(ComparisonGroupModel cgm in PipelineComparisonGroups)
			{
				if (cgm.IsDuplicate) DuplicateErrorCount += 1;
				if (cgm.IsDuplicateCondition) DuplicateErrorCount += 1;
				if (cgm.IsDuplicateConfig) DuplicateErrorCount += 1;
			}

			if (DuplicateErrorCount > 0) 
			{
				DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString() + " ) Duplicates Found.";
				DuplicateErrors = true;
			}
			else
			{
				DuplicateErrorMessage = "";
				DuplicateErrors = false;
			}
		}

		/// <summary>
		/// Duplicate error button on click.
		/// Removes the error highlight from the selected model.
		/// </summary>
		/// <param name="sender">The duplicate button object</param>
		/// <param name="e">The event</param>
		private void btnDuplicate_Click( object sender, RoutedEventArgs e )
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.btnDuplicate_Click" );

			ComparisonGroupModel selectedCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			selectedCGM.IsDuplicate = false;
			// Each dismissed flag lowers the count by one, keeping the footer in step with the
			// visible flags.
			DuplicateErrorCount -= 1;
			if (DuplicateErrorCount > 0)
			{
				DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString() + " ) Duplicates Found.";
				DuplicateErrors = true;
			}
			else
			{
				DuplicateErrorMessage = "";
				DuplicateErrors = false;
			}
		}

		/// <summary>
		/// Duplicate condition button on click.
		/// Removes the error highlight from the selected model.
		/// </summary>
		/// <param name="sender">The duplicate condition button object</param>
		/// <param name="e">The event</param>
		private void btnDuplicateCondition_Click( object sender, RoutedEventArgs e )
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.btnDuplicateCondition_Click" );

			ComparisonGroupModel selectedCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			selectedCGM.IsDuplicateCondition = false;
			DuplicateErrorCount -= 1;
			if (DuplicateErrorCount > 0)
			{
				DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString() + " ) Duplicates Found.";
				DuplicateErrors = true;
			}
			else
			{
				DuplicateErrorMessage = "";
				DuplicateErrors = false;
			}
		}

		/// <summary>
		/// Duplicate configuration button on click.
		/// Removes the error highlight from the selected model.
		/// </summary>
		/// <param name="sender">The duplicate configuration button object</param>
		/// <param name="e">The event</param>
		private void btnDuplicateConfig_Click( object sender, RoutedEventArgs e )
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.btnDuplicateConfig_Click" );

			ComparisonGroupModel selectedCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			selectedCGM.IsDuplicateConfig = false;
			DuplicateErrorCount -= 1;
			if ( DuplicateErrorCount > 0 )
			{
				DuplicateErrorMessage = "( " + DuplicateErrorCount.ToString( ) + " ) Duplicates Found.";
				DuplicateErrors = true;
			}
			else
			{
				DuplicateErrorMessage = "";
				DuplicateErrors = false;
			}
		}

		/// <summary>
		/// Checks the depth of the comparison groups and shows the option/condition user attention error if they are beyond the Pipeline Maximum Depth 
		/// number.
		/// </summary>
		private void IsMaxDepthHit()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.IsMaxDepthHit" );

			int newMax = 0;
			foreach (ComparisonGroupModel cgm in PipelineComparisonGroups)
			{
				// Groups at or above the Pipeline level are flagged. This method never clears the
				// flag.
				if (cgm.LevelNum >= PipelineMaxLevelNum)
				{
					cgm.IsMaxLevel = true;
				}
				if (cgm.LevelNum > newMax)
					newMax = cgm.LevelNum;
			}
			// MaxLevelNum is only lowered here, to the deepest level present. Growth happens when
			// subs are added.
			if (newMax < MaxLevelNum)
				MaxLevelNum = newMax;

			// The message is cleared here once the depth fits. Setting it is left to the callers.
			if (MaxLevelNum <= PipelineMaxLevelNum)
			{
				MaxDepthErrorMessage = "";
			}
		}
		#endregion Error Methods

		#region Generate Comparison Groups Methods
		/// <summary>
		/// Generates all comparison groups using the list of options and the max depth.
		/// New comparison groups are not saved to pipeline unless changed from model defaults or if user chooses to save via the button.
		/// </summary>
		private void GenerateComparisonGroups()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.GenerateComparisonGroups" );

			// The generated groups replace the flat list. They are built from the filtered OptSets
			// and the raised Pipeline level.
			PipelineComparisonGroups = CompGroupTools.GenerateComparisonGroups(OptSets, PipelineMaxLevelNum, path, HouseId );
			if (PipelineComparisonGroups.Count( ) == 0)
			{
				MessageBox.Show( "No comparison groups generated.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning );
			}
			else
			{
				colOption.Width = 410;
				// Levels are only known after the tree is built, so the column is sized after this
				// call.
				AddSubComparisonGroups();
				IsMaxDepthHit(); //Show error message if needed.
				colOption.Width = (double)(235 + (35 * (MaxLevelNum - 1))); //force the column width to be relatively large to allow for the max depth currently assigned.
				if (MaxLevelNum > PipelineMaxLevelNum)
				{
					MaxDepthErrorMessage = $"There are {MaxLevelNum} levels of import comparison groups for this house, but the Pipeline Delta As-Built Option Comparison Maximum Number settings is set for a maximum of {PipelineMaxLevelNum} levels. As a result, generated comparisons may not match expected results.";
				}
			}
		}

		/// <summary>
		/// On click event for the notification in the options column it removes the error notification.
		/// </summary>
		/// <param name="sender">The notification button</param>
		/// <param name="e">the event</param>
		private void btnOptNotification_Click( object sender, RoutedEventArgs e )
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.btnOptNotification_Click" );

			ComparisonGroupModel selectedCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			selectedCGM.IsOptionUserAttention = false;
		}

		/// <summary>
		/// On click event for the notification in the condition column it removes the error notification.
		/// </summary>
		/// <param name="sender">The notification button</param>
		/// <param name="e">the event</param>
		private void btnCndNotification_Click( object sender, RoutedEventArgs e )
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.btnCndNotification_Click" );

			ComparisonGroupModel selectedCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;
			selectedCGM.IsConditionUserAttention = false;
		}
		#endregion Generate Comparison Groups Methods
		#region Refresh Comparison Groups Methods
		private void RefreshPipelineComparisonGroups()
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.RefreshPipelineComparisonGroups" );

			// This replaces the flat list from Pipeline. Local edits that were never saved are
			// dropped.
			PipelineComparisonGroups = Pipeline.GetHouseComparisonGroupsFromPipeline( HouseId );
			foreach (ComparisonGroupModel cgm in PipelineComparisonGroups)
			{
				cgm.CompareLotSpecToPipelineOptions( OptSels );

				if (IsMultiHouse)
				{
					cgm.OptionSets = OptSets;
				}
				else
				{
					cgm.OptionSets = OptSets;
				}
				
				foreach (ComparisonGroupOptionModel opt in cgm.Options)
				{
					// An option entry's Code is matched against set names. Anything other than
					// exactly one match falls back to the blank set.
					IEnumerable<OptSet> optSets = cgm.OptionSets.Cast<OptSet>().Where(os => opt.Code == os.Name); 
					if (optSets.Count( ) == 1)
					{
						cgm.OptSet = optSets.ToList( )[ 0 ];
						cgm.OptSet.IsSelected = true;
						if (string.IsNullOrWhiteSpace( cgm.OptSet.Code ))
						{
							cgm.OptSet.IsSelected = false;
						}
					}
					else
					{
						if (string.IsNullOrWhiteSpace( cgm.Options[ 0 ].Code ))
						{
							cgm.OptSet.IsSelected = false;
						}
						// This falls back to the blank default set.
						cgm.OptSet = OptSets[ 0 ];
					}
				}
			}
			AddSubComparisonGroups();
			IsMaxDepthHit(); //Show error message if needed.
		}
		#endregion Refresh Comparison Groups Methods

		private void MultiHouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.MultiHouse_SelectionChanged" );

			string _houseId = HouseId;
			HouseModel newHouse = new HouseModel((sender as ComboBox).SelectedItem as HouseModel);

			HouseId = newHouse.HouseId.ToString();

			// Reloading happens only when the house actually changed. Setting SelMultiHouse in
			// code also triggers this handler.
			if (HouseId != _houseId)
			{
				GetLotSpecOptSets();
				RefreshPipelineComparisonGroups();
				CheckComprGroupsForErrorsOnLoad( );
			}
		}

		private void btnCopyNewHouse_Click(object sender, RoutedEventArgs e)
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.btnCopyNewHouse_Click" );

			ComparisonGroupModel selectedCGM = (sender as FrameworkElement).DataContext as ComparisonGroupModel;

			PipelineHouseSelect houseDialog = new PipelineHouseSelect(MultiHouseList, SelMultiHouse, "Please select a new house to be used for the copied comparison and all sub-comparisons.");
			bool? result = houseDialog.ShowDialog();

			if (result == true)
			{
				HouseModel newHouse = new HouseModel(houseDialog.SelHouse);

				ComparisonGroupModel newCGM = new ComparisonGroupModel( selectedCGM );
				//We are going to be creating new comparison groups with the new house, force it to be a parent.
				newCGM.CompareToId = "0";
				newCGM.CompToOptName = "";
				newCGM.ParentCGM = null;
				//Shouldn't have any subcomparisons, but just in case the list should remain empty.
				newCGM.SubComparisonGroups = new ObservableCollection<ComparisonGroupModel>( );

				//We need to make sure that we change the house id, as this is for another house altogether.
				newCGM.HouseId = newHouse.HouseId.ToString( );

				//Check and see if there is a proper OptSet group for our new configuration.
				ObservableCollection<OptSel> _modHouseOS = SelMultiHouse.OptSet.OptSels;
				ObservableCollection<OptSel> _newHouseOS = newHouse.OptSet.OptSels;
				//1. Find the base optset.
				OptSel baseOptSel = new OptSel(false);
				bool bHasBase = false;
				foreach (OptSel os in _newHouseOS)
				{
					// The base option is the target house's option that is not in the current
					// house's set. For example, current {A, B, C} and target {A, B, D}: for D all
					// 3 current codes differ, which equals the current count of 3, so D is the
					// base.
					IEnumerable<OptSel> _foundOptSel = _modHouseOS.Cast<OptSel>( ).Where( oos => oos.Code != os.Code );
					if (_foundOptSel.Count( ) == _modHouseOS.Count)
					{
						baseOptSel = os;
						bHasBase = true;
						break;
					}
				}
				if (bHasBase)
				{
					//2. Create a new comparison group
					//3. Write new CGM to Pipeline
					var newResult = Pipeline.SetHouseComparisonGroupToPipeline( newCGM );
					newCGM.Id = newResult;
					//4. Create a new comparison group option set
					//5. Write new COS to Pipeline
					foreach (SharedStructuralOption opt in newCGM.PipelineOptions)
					{
						if (opt.Name == baseOptSel.Code)
						{
							newCGM.Option = opt;
							newCGM.OptionName = opt.Name;
							newCGM.OptionsId = opt.Id.ToString( );
							break;
						}
					}
					
					//6. Figure out the proper opt set and assign to the comparison group.
					if (selectedCGM.OptSet.OptSels.Count > 0)
					{
						// The configuration is the target house's full selection, not one derived
						// from the source group.
						OptSet newOptSet = LotSpecCommon.GetOptSetByOptSels( path, _newHouseOS );
						if (newOptSet != null)
						{
							foreach (OptSet optSet in FullOptSets)
							{
								if (optSet.Name == newOptSet.Name)
								{
									newCGM.OptSet = optSet;
									optSet.IsSelected = true;
									if (newCGM.Options.Count() > 0)
									{
										newCGM.Options[0] = new ComparisonGroupOptionModel(newCGM.OptSet) { Id = 0, ParentCGM = newCGM.Id };
									}
									else
									{
										ComparisonGroupOptionModel newCGO = new ComparisonGroupOptionModel(newCGM.OptSet) { Id = 0, ParentCGM = newCGM.Id };
										newCGM.Options.Add(newCGO);
									}
								}
							}
						}
					}

					//7. Write new CGM to Pipeline again.
					//! This is difference due to the fact that at the time of the initial write we don't have the correct OptSet yet.
					Pipeline.SetHouseComparisonGroupToPipeline( newCGM );

					//8. Create new Sub Comparison group asset.
					//9. Create new Sub COG asset.
					//10. Repeat the process recursively for all sub comparison groups.
					foreach (ComparisonGroupModel tempCGM in selectedCGM.SubComparisonGroups)
					{
						// Subs have their option names rewritten from the source's option to the
						// base option.
						CopySubComparisonGroups( newCGM, tempCGM, newCGM.Option.Name, selectedCGM.Option.Name );
					}
				}
				else
				{
					MessageBox.Show( "Unable to determine new base option and copy comparison groups. Please validate option set selection within Multi House Setup.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning );
				}

				foreach (HouseModel h in MultiHouseList)
				{
					if (h.HouseId == newHouse.HouseId)
					{
						// Switching the selected house fires MultiHouse_SelectionChanged, which
						// reloads that house's groups, including the copies.
						SelMultiHouse = h; //! Works since it's a drop down in Multihouse. I don't think it will work in Multiple Cases.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Error checks the comparison groups on window load
		/// </summary>
		private void CheckComprGroupsForErrorsOnLoad( )
		{
			Logger.LogDebug( "PipelineComparisonGroupSetup.CheckComprGroupsForErrorsOnLoad" );

			int validHouseComposition = 0;
			int noConfigSelected = 0;
			int foundOptionSet = 0;

			// This fills OptSels, which later groups created in this window compare against.
			OptSels = new ObservableCollection<OptSel>(LotSpecCommon.GetLotSpecOptions( path ));

			foreach (ComparisonGroupModel cgm in PipelineComparisonGroups)
			{
				cgm.CompareLotSpecToPipelineOptions( OptSels );

				cgm.OptionSets = OptSets;
				foreach (ComparisonGroupOptionModel opt in cgm.Options)
				{
					// The configuration link is by name. Exactly one match is needed, otherwise
					// the blank set is assigned.
					IEnumerable<OptSet> optSets = cgm.OptionSets.Cast<OptSet>( ).Where( os => opt.Code == os.Name );
					if (optSets.Count( ) == 1)
					{
						cgm.OptSet = optSets.ToList( )[ 0 ];
						cgm.OptSet.IsSelected = true;
						if (string.IsNullOrWhiteSpace( cgm.OptSet.Code ))
						{
							noConfigSelected++;
							cgm.OptSet.IsSelected = false;
						}
					}
					else
					{
						if (string.IsNullOrWhiteSpace( cgm.Options[ 0 ].Code ))
						{
							noConfigSelected++;
							cgm.OptSet.IsSelected = false;
						}
						else
						{
							// A non-blank code with no single matching set counts as a group that
							// could not be linked.
							foundOptionSet++;
						}
						cgm.OptSet = OptSets[ 0 ];
					}
				}

				// This counts groups whose options are not all present in the model, as judged by
				// CompareLotSpecToPipelineOptions.
				if (!cgm.IsModelOption)
				{
					validHouseComposition++;
				}
			}

			string message = "";

			if (validHouseComposition > 0)
			{
				message = validHouseComposition.ToString() + " Comparison Group(s) contained options not available in the model. Please verify option selection.";
			}
			if (foundOptionSet > 0)
			{
				if (!string.IsNullOrWhiteSpace( message ))
				{
					message += Environment.NewLine + Environment.NewLine + foundOptionSet.ToString() + " Comparison Group(s) were unable to be linked to LotSpec Option Sets. Please verify option set configuration selection.";
				}
				else
				{
					message = foundOptionSet.ToString() + " Comparison Group(s) were unable to be linked to LotSpec Option Sets. Please verify option set configuration selection.";
				}
			}
			if (noConfigSelected > 0)
			{
				if (!string.IsNullOrWhiteSpace(message))
				{
					message += Environment.NewLine + Environment.NewLine + noConfigSelected.ToString() + " Comparison Group(s) do not have an option configuration assigned. Please verify option configuration selection.";
				}
				else
				{
					message = noConfigSelected.ToString() + " Comparison Group(s) do not have an option configuration assigned. Please verify option configuration selection.";
				}

			}
			if (! string.IsNullOrWhiteSpace( message ))
			{
				MessageBox.Show( message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning );
			}
		}
	}
}
