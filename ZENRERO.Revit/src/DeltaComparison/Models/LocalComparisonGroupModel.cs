/*
 * Holds the state of one comparison group as a bindable node: every public property stores into a
 * private field and then raises PropertyChanged through ObjectBase under its own name. Groups form
 * a tree through SubComparisonGroups downward and ParentLCGM upward, with LevelNum carrying the
 * depth, but no setter keeps these links in step with each other. Assigning OptionSets is the only
 * setter with a side effect, refilling FilteredOptionSets from it. The copy constructor builds a
 * partial copy that shares several references with its source, and SetOptions appends copied
 * option entries to Options.
 */
using ZENRERO.Revit.PipelineAPI;
using System.Collections.ObjectModel;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    /// <summary>
    /// One comparison group node; groups nest through SubComparisonGroups and point back up through
    /// ParentLCGM.
    /// </summary>
    public class LocalComparisonGroupModel : ObjectBase
    {
        /// <summary>
        /// Id of group
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                // Setters here assign and notify unconditionally, even when the new value equals
                // the old one, so a binding gets a notification on every assignment.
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

        /// <summary>
        /// Assigning a parent only stores the reference; it neither adds this group to the parent's
        /// SubComparisonGroups nor changes LevelNum, so callers must keep those in step themselves.
        /// </summary>
        public LocalComparisonGroupModel ParentLCGM
        {
            get { return _parentLCGM; }
            set
            {
                _parentLCGM = value;
                RaisePropertyChanged("ParentLCGM");
            }
        }

        public bool CanDelete
        {
            get { return _canDelete; }
            set
            {
                _canDelete = value;
                RaisePropertyChanged("CanDelete");
            }
        }

        /// <summary>
        /// All of the local comparison groups.
        /// </summary>
        public ObservableCollection<LocalComparisonGroupModel> SubComparisonGroups
        {
            get { return _subComparisonGroups; }
            set
            {
                // Replacing the collection swaps the reference only; a copy made earlier through
                // the copy constructor keeps pointing at the old collection.
                _subComparisonGroups = value;

                RaisePropertyChanged("SubComparisonGroups");
            }
        }

        public LocalComparisonGroupOptionModel Option
        {
            get { return _option; }
            set
            {
                _option = value;
                RaisePropertyChanged("Option");
            }
        }

        public ObservableCollection<LotSpec.Common.Models.OptSet> FilteredOptionSets
        {
            // FilteredOptionSets is a collection of its own, separate from OptionSets; it is
            // refilled by the OptionSets setter and otherwise changes only when callers edit or
            // replace it.
            get { return _filteredOptionSets; }
            set
            {
                _filteredOptionSets = value;
                RaisePropertyChanged("FilteredOptionSets");
            }
        }


        public ObservableCollection<LotSpec.Common.Models.OptSet> OptionSets
        {
            get { return _optionSets; }
            set
            {
                // The new collection is kept by reference, not copied. FilteredOptionSets must be
                // a different instance from the one assigned here, because it is cleared before
                // the loop reads the source; with one shared instance the clear would empty both
                // and nothing would be added back.
                _optionSets = value;
                // Setting OptionSets replaces the filtered list with a full copy, which clears any
                // filter applied before.
                _filteredOptionSets.Clear();
                // A null value throws here after the field has already been assigned.
                foreach (var item in _optionSets)
                {
                    // Clear and each Add raise the filtered collection's own CollectionChanged
                    // events, so views bound to FilteredOptionSets update without a
                    // FilteredOptionSets property notification. Example: a source of three sets,
                    // filtered down to one, leaves all three in the filtered list again after this
                    // setter runs.
                    _filteredOptionSets.Add(item);
                }

                RaisePropertyChanged("OptionSets");
            }
        }

        public LotSpec.Common.Models.OptSet OptSet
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

        public ObservableCollection<LocalComparisonGroupOptionModel> Options
        {
            get { return _options; }
            set
            {
                _options = value;
                RaisePropertyChanged("Options");
            }
        }

        /// <summary>
        /// Nothing in this class checks the range of this value or sets IsMaxLevel from it; both
        /// are left to the caller.
        /// </summary>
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

        public BIMImportFileModel PendingImport
        {
            get { return _pendingImport; }
            set
            {
                _pendingImport = value;
                RaisePropertyChanged("PendingImport");
            }
        }

        public BIMImportFileModel DeltaImport
        {
            get { return _deltaImport; }
            set
            {
                _deltaImport = value;
                RaisePropertyChanged("DeltaImport");
            }
        }

        public bool IsNeeded
        {
            get { return _isneeded; }
            set
            {
                _isneeded = value;
                RaisePropertyChanged("IsNeeded");
            }
        }
        public bool IsInvalidConfig
        {
            get { return _isInvalidConfig; }
            set
            {
                _isInvalidConfig = value;
                RaisePropertyChanged("IsInvalidConfig");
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

        /// <summary>
        /// Stays null for a top-level group, so code walking up through ParentLCGM has to stop at
        /// null.
        /// </summary>
        private LocalComparisonGroupModel _parentLCGM = null;

        private bool _canDelete = true;
        private ObservableCollection<LocalComparisonGroupModel>
            _subComparisonGroups = new ObservableCollection<LocalComparisonGroupModel>();
        /// <summary>
        /// Each new group gets its own option model; only the copy constructor replaces it with the
        /// source's instance.
        /// </summary>
        private LocalComparisonGroupOptionModel _option = new LocalComparisonGroupOptionModel();
        private ObservableCollection<LotSpec.Common.Models.OptSet>
            _filteredOptionSets = new ObservableCollection<LotSpec.Common.Models.OptSet>();
        private ObservableCollection<LotSpec.Common.Models.OptSet>
            _optionSets = new ObservableCollection<LotSpec.Common.Models.OptSet>();
        private LotSpec.Common.Models.OptSet _optSet = new LotSpec.Common.Models.OptSet();
        /// <summary>
        /// New groups start checked.
        /// </summary>
        private bool _ischecked = true;
        private ObservableCollection<LocalComparisonGroupOptionModel> _options = new ObservableCollection<LocalComparisonGroupOptionModel>();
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

        /// <summary>
        /// Both imports start as fresh non-null models rather than null, and a copy gets new ones
        /// of its own instead of the source's.
        /// </summary>
        private BIMImportFileModel _pendingImport = new BIMImportFileModel();

        private BIMImportFileModel _deltaImport = new BIMImportFileModel();

        private bool _isneeded = false;

        private bool _isInvalidConfig = false;

        /// <summary>
        /// Default constructor
        /// </summary>
        public LocalComparisonGroupModel()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="cgm"></param>
        public LocalComparisonGroupModel(LocalComparisonGroupModel cgm)
            : this()
        {
            // The field initializers have already run before this body, so the copy starts from
            // all defaults and these assignments overwrite only the listed fields; writing the
            // fields directly raises no PropertyChanged, and no handler could be attached to a new
            // object yet anyway.
            _houseId = cgm.HouseId;
            _compareToId = cgm.CompareToId;
            _condition = cgm.Condition;
            _optionsId = cgm.OptionsId;
            _canDelete = cgm.CanDelete;
            _compToOptName = cgm.CompToOptName;
            _optionName = cgm.OptionName;
            // Shares the sub-group collection, Option and parent by reference, so changes through
            // the copy show up in the source.
            _subComparisonGroups = cgm.SubComparisonGroups;
            // Goes through the setter so the copy's filtered list is rebuilt from the source's
            // full option sets.
            this.OptionSets = cgm.OptionSets;
            // Because the OptionSets setter keeps the source collection by reference, the copy
            // also shares OptionSets itself; only its FilteredOptionSets is a separate list.
            _parentLCGM = cgm.ParentLCGM;
            _option = cgm.Option;
            // LevelNum and the max-level flag are copied as values, so the copy reports the same
            // depth as its source even though it is not added to any parent's SubComparisonGroups.
            _levelNum = cgm.LevelNum;
            // Id, Options, OptSet, the duplicate and attention flags and both imports are not
            // copied and keep their defaults.
            _isMaxLevel = cgm._isMaxLevel;
        }

        /// <summary>
        /// Takes a list of optional selections/groups and adds the
        /// local group optional selection/groups.
        /// </summary>
        /// <param name="_opts">optional selections/groups to be passed in</param>
        public void SetOptions(ObservableCollection<LocalComparisonGroupOptionModel> _opts)
        {
            // A null argument throws at the loop below; an empty collection leaves Options
            // unchanged.
            Logger.LogDebug("LocalComparisonGroupModel.SetOptions");
            // Appends copies to the existing options without clearing them, so calling twice gives
            // duplicate entries.
            foreach (var lcgom_Option in _opts)
            {
                // Each option is copied, so later edits to the passed-in items do not reach this
                // group.
                LocalComparisonGroupOptionModel _newLCGOM = new LocalComparisonGroupOptionModel(lcgom_Option);
                // Each Add raises the Options collection's own CollectionChanged event but no
                // Options property notification, and items land in the order the passed-in
                // collection yields them.
                _options.Add(_newLCGOM);
            }
        }
    }
}
