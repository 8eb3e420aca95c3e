using LotSpec.Common.Models;
using System.Collections.ObjectModel;
using System.Linq;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.DeltaComparison.Models;

namespace ZENRERO.Revit.PipelineAPI
{
    /// <summary>
    /// One Pipeline comparison group node; groups nest through SubComparisonGroups and point back
    /// up through ParentCGM. The option is a Pipeline structural option of the house, picked from
    /// PipelineOptions.
    /// </summary>
    public class ComparisonGroupModel : ObjectBase
    {
        /// <summary>
        /// Id of group
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string HouseId
        {
            get { return _houseId; }
            set
            {
                _houseId = value;
                RaisePropertyChanged("HouseId");
            }
        }

        public string CompareToId
        {
            get { return _compareToId; }
            set
            {
                _compareToId = value;
                RaisePropertyChanged("CompareToId");
            }
        }

        public string Condition
        {
            get { return _condition; }
            set
            {
                _condition = value;
                RaisePropertyChanged("Condition");
            }
        }

        public string OptionsId
        {
            get { return _optionsId; }
            set
            {
                _optionsId = value;
                RaisePropertyChanged("OptionsId");
            }
        }

        public string OptionName
        {
            get { return _optionName; }
            set
            {
                _optionName = value;
                RaisePropertyChanged("OptionName");
            }
        }

        public string CompToOptName
        {
            get { return _compToOptName; }
            set
            {
                _compToOptName = value;
                RaisePropertyChanged("CompToOptName");
            }
        }

        public ComparisonGroupModel ParentCGM
        {
            get { return _parentCGM; }
            set
            {
                _parentCGM = value;
                RaisePropertyChanged("ParentCGM");
            }
        }

        /// <summary>
        /// All of the sub comparison groups.
        /// </summary>
        public ObservableCollection<ComparisonGroupModel> SubComparisonGroups
        {
            get { return _subComparisonGroups; }
            set
            {
                _subComparisonGroups = value;
                RaisePropertyChanged("SubComparisonGroups");
            }
        }

        /// <summary>
        /// The selected option. It must be one of the PipelineOptions instances, because the option
        /// combo box binds it as its SelectedItem.
        /// </summary>
        public SharedStructuralOption Option
        {
            get { return _option; }
            set
            {
                _option = value;
                RaisePropertyChanged("Option");
            }
        }

        /// <summary>
        /// The structural options of the house in Pipeline (GetPipelineOptions).
        /// </summary>
        public ObservableCollection<SharedStructuralOption> PipelineOptions
        {
            get { return _pipelineOptions; }
            set
            {
                _pipelineOptions = value;
                RaisePropertyChanged("PipelineOptions");
            }
        }

        public ObservableCollection<OptSet> FilteredOptionSets
        {
            get { return _filteredOptionSets; }
            set
            {
                _filteredOptionSets = value;
                RaisePropertyChanged("FilteredOptionSets");
            }
        }

        public ObservableCollection<OptSet> OptionSets
        {
            get { return _optionSets; }
            set
            {
                _optionSets = value;
                // Setting OptionSets replaces the filtered list with a full copy, which clears any
                // filter applied before.
                _filteredOptionSets.Clear();
                foreach (var item in _optionSets)
                {
                    _filteredOptionSets.Add(item);
                }

                RaisePropertyChanged("OptionSets");
            }
        }

        public OptSet OptSet
        {
            get { return _optSet; }
            set
            {
                _optSet = value;
                RaisePropertyChanged("OptSet");
            }
        }

        public bool IsChecked
        {
            get { return _ischecked; }
            set
            {
                _ischecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public ObservableCollection<ComparisonGroupOptionModel> Options
        {
            get { return _options; }
            set
            {
                _options = value;
                RaisePropertyChanged("Options");
            }
        }

        public int LevelNum
        {
            get { return _levelNum; }
            set
            {
                _levelNum = value;
                RaisePropertyChanged("LevelNum");
            }
        }

        public bool IsDuplicate
        {
            get { return _isduplicate; }
            set
            {
                _isduplicate = value;
                RaisePropertyChanged("IsDuplicate");
            }
        }

        public bool IsDuplicateCondition
        {
            get { return _isDuplicateCondition; }
            set
            {
                _isDuplicateCondition = value;
                RaisePropertyChanged("IsDuplicateCondition");
            }
        }

        public bool IsDuplicateConfig
        {
            get { return _isDuplicateConfig; }
            set
            {
                _isDuplicateConfig = value;
                RaisePropertyChanged("IsDuplicateConfig");
            }
        }

        public bool IsMaxLevel
        {
            get { return _isMaxLevel; }
            set
            {
                _isMaxLevel = value;
                RaisePropertyChanged("IsMaxLevel");
            }
        }

        public bool IsOptionUserAttention
        {
            get { return _isOptionUserAttention; }
            set
            {
                _isOptionUserAttention = value;
                RaisePropertyChanged("IsOptionUserAttention");
            }
        }

        public bool IsConditionUserAttention
        {
            get { return _isConditionUserAttention; }
            set
            {
                _isConditionUserAttention = value;
                RaisePropertyChanged("IsConditionUserAttention");
            }
        }

        /// <summary>
        /// True when the group's option is one of the model's LotSpec options; set by
        /// CompareLotSpecToPipelineOptions.
        /// </summary>
        public bool IsModelOption
        {
            get { return _isModelOption; }
            set
            {
                _isModelOption = value;
                RaisePropertyChanged("IsModelOption");
            }
        }

        /// <summary>
        /// Id "-1" and CompareToId "0" are the defaults for a group that has no assigned id or
        /// comparison target.
        /// </summary>
        private string _id = "-1";
        private string _houseId = "";
        private string _compareToId = "0";
        private string _condition = "";
        private string _optionsId = "";
        private string _optionName = "";
        private string _compToOptName = "";

        private ComparisonGroupModel _parentCGM = null;

        private ObservableCollection<ComparisonGroupModel>
            _subComparisonGroups = new ObservableCollection<ComparisonGroupModel>();
        /// <summary>
        /// A blank option (no name, Id 0) until one is chosen.
        /// </summary>
        private SharedStructuralOption _option = new SharedStructuralOption();
        private ObservableCollection<SharedStructuralOption>
            _pipelineOptions = new ObservableCollection<SharedStructuralOption>();
        private ObservableCollection<OptSet>
            _filteredOptionSets = new ObservableCollection<OptSet>();
        private ObservableCollection<OptSet>
            _optionSets = new ObservableCollection<OptSet>();
        private OptSet _optSet = new OptSet();
        /// <summary>
        /// New groups start checked.
        /// </summary>
        private bool _ischecked = true;
        private ObservableCollection<ComparisonGroupOptionModel> _options = new ObservableCollection<ComparisonGroupOptionModel>();
        /// <summary>
        /// Nesting depth starts at 1 for a top-level group.
        /// </summary>
        private int _levelNum = 1;
        private bool _isduplicate = false;
        private bool _isDuplicateCondition = false;
        private bool _isDuplicateConfig = false;
        private bool _isMaxLevel = false;
        private bool _isOptionUserAttention = false;
        private bool _isConditionUserAttention = false;
        private bool _isModelOption = false;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ComparisonGroupModel()
        {
        }

        /// <summary>
        /// Copy constructor. The copy keeps the option, condition, option set and configuration
        /// entries of the source; Id, the duplicate and attention flags keep their defaults.
        /// </summary>
        /// <param name="cgm"></param>
        public ComparisonGroupModel(ComparisonGroupModel cgm)
            : this()
        {
            _houseId = cgm.HouseId;
            _compareToId = cgm.CompareToId;
            _condition = cgm.Condition;
            _optionsId = cgm.OptionsId;
            _compToOptName = cgm.CompToOptName;
            _optionName = cgm.OptionName;
            // Shares the sub-group collection, the Pipeline options, Option and parent by
            // reference, so Option stays one of the PipelineOptions instances.
            _subComparisonGroups = cgm.SubComparisonGroups;
            _pipelineOptions = cgm.PipelineOptions;
            // Goes through the setter so the copy's filtered list is rebuilt from the source's
            // full option sets.
            this.OptionSets = cgm.OptionSets;
            _optSet = cgm.OptSet;
            _options = new ObservableCollection<ComparisonGroupOptionModel>(cgm.Options);
            _parentCGM = cgm.ParentCGM;
            _option = cgm.Option;
            _levelNum = cgm.LevelNum;
            _isMaxLevel = cgm.IsMaxLevel;
            _isModelOption = cgm.IsModelOption;
        }

        /// <summary>
        /// A group as Pipeline stores it. Its options are added by the caller; the option is looked
        /// up among the house's Pipeline options by OptionsId.
        /// </summary>
        /// <param name="cg"></param>
        public ComparisonGroupModel(SharedComparisonGroup cg)
            : this()
        {
            _id = cg.ImportComparisonGroups_Id;
            _compareToId = cg.ImportComparisonGroups_CompareTo;
            _condition = cg.ImportComparisonGroups_Condition;
            _optionsId = cg.Options_Id;
            _houseId = cg.Houses_Id;

            GetPipelineOptions();
            foreach (SharedStructuralOption opt in _pipelineOptions)
            {
                if (opt.Id.ToString() == _optionsId)
                {
                    _option = opt;
                    _optionName = opt.Name;
                    break;
                }
            }
        }

        /// <summary>
        /// Fills PipelineOptions with the structural options of HouseId in Pipeline.
        /// </summary>
        public void GetPipelineOptions()
        {
            Logger.LogDebug("ComparisonGroupModel.GetPipelineOptions");
            ObservableCollection<SharedStructuralOption> options = new ObservableCollection<SharedStructuralOption>();
            foreach (SharedStructuralHouseOption houseOption in Pipeline.GetStructuralHouseOptions(HouseId))
            {
                options.Add(houseOption.StructuralOption);
            }
            PipelineOptions = options;
        }

        /// <summary>
        /// Sets IsModelOption: the group's option is in the model when a LotSpec option has its
        /// name as code (Pipeline option names are LotSpec option codes).
        /// </summary>
        /// <param name="lotSpecOptions">The LotSpec options of the model.</param>
        public void CompareLotSpecToPipelineOptions(ObservableCollection<OptSel> lotSpecOptions)
        {
            Logger.LogDebug("ComparisonGroupModel.CompareLotSpecToPipelineOptions");
            IsModelOption = !string.IsNullOrWhiteSpace(Option.Name)
                && lotSpecOptions.Any(os => os.Code == Option.Name);
        }
    }
}
