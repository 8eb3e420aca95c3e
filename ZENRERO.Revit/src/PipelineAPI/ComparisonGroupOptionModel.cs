using LotSpec.Common.Models;
using ZENRERO.Revit.DeltaComparison.Models;

namespace ZENRERO.Revit.PipelineAPI
{
    /// <summary>
    /// One option entry of a Pipeline comparison group. Options[0] links the group to its LotSpec
    /// option set: its Code holds the option set name.
    /// </summary>
    public class ComparisonGroupOptionModel : ObjectBase
    {
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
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

        public string Condition
        {
            get { return _condition; }
            set
            {
                _condition = value;
                RaisePropertyChanged("Condition");
            }
        }

        public string Group
        {
            get { return _group; }
            set
            {
                _group = value;
                RaisePropertyChanged("Group");
            }
        }

        public string ParentCGM
        {
            get { return _parentCGM; }
            set
            {
                _parentCGM = value;
                RaisePropertyChanged("ParentCGM");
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

        /// <summary>
        /// Id -1 is the default for an option that has no assigned id.
        /// </summary>
        private int _id = -1;
        private string _code = "";
        private string _name = "";
        private string _condition = "";
        private string _group = "";
        private string _parentCGM = "";
        private bool _isChecked = false;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public ComparisonGroupOptionModel()
        {
        }

        /// <summary>
        /// The configuration entry of a group. Pipeline matches it back to the option set by name
        /// (Code == OptSet.Name), so both Code and Name take the option set name.
        /// </summary>
        /// <param name="os"></param>
        public ComparisonGroupOptionModel(OptSet os)
        {
            _code = os.Name;
            _name = os.Name;
        }
    }
}
