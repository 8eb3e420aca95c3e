using LotSpec.Common.Models;
using System.Collections.ObjectModel;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.DeltaComparison.Models;

namespace ZENRERO.Revit.PipelineAPI
{
    /// <summary>
    /// A Pipeline house as the house lists show it, with the LotSpec option set chosen for it in a
    /// multi-house model.
    /// </summary>
    public class HouseModel : ObjectBase
    {
        public int HouseId
        {
            get { return _houseId; }
            set
            {
                _houseId = value;
                RaisePropertyChanged("HouseId");
            }
        }

        public SharedHouse PipelineHouse
        {
            get { return _pipelineHouse; }
            set
            {
                _pipelineHouse = value;
                RaisePropertyChanged("PipelineHouse");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// The house's plan number.
        /// </summary>
        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        public string OptSetCode
        {
            get { return _optSetCode; }
            set
            {
                _optSetCode = value;
                RaisePropertyChanged("OptSetCode");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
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

        public ObservableCollection<OptSet> OptionSets
        {
            get { return _optionSets; }
            set
            {
                _optionSets = value;
                RaisePropertyChanged("OptionSets");
            }
        }

        private int _houseId = 0;
        private SharedHouse _pipelineHouse = new SharedHouse();
        private string _name = "";
        private string _code = "";
        private string _optSetCode = "";
        private bool _isChecked = false;
        /// <summary>
        /// An empty option set (blank Code) means none is chosen yet.
        /// </summary>
        private OptSet _optSet = new OptSet();
        private ObservableCollection<OptSet> _optionSets = new ObservableCollection<OptSet>();

        /// <summary>
        /// Empty constructor
        /// </summary>
        public HouseModel()
        {
        }

        /// <summary>
        /// Copy constructor; the Pipeline house, option set and option sets are shared by
        /// reference.
        /// </summary>
        /// <param name="hm"></param>
        public HouseModel(HouseModel hm)
        {
            _houseId = hm.HouseId;
            _pipelineHouse = hm.PipelineHouse;
            _name = hm.Name;
            _code = hm.Code;
            _optSetCode = hm.OptSetCode;
            _isChecked = hm.IsChecked;
            _optSet = hm.OptSet;
            _optionSets = hm.OptionSets;
        }

        /// <summary>
        /// A house from Pipeline; its plan number is the code.
        /// </summary>
        /// <param name="house"></param>
        public HouseModel(SharedHouse house)
        {
            _houseId = house.HouseId;
            _pipelineHouse = house;
            _name = house.Name;
            _code = house.PlanNo;
        }
    }
}
