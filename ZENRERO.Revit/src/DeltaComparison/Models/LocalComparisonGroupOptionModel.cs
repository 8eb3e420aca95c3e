/*
 * Bindable model for one option entry, holding an id, code, name, condition, group, parent and a
 * check state. Each property setter raises PropertyChanged through ObjectBase. An instance can be
 * created empty, copied from another model, or seeded from an OptSel's code and name only.
 */
using LotSpec.Common.Models;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    public class LocalComparisonGroupOptionModel : ObjectBase
    {
        public int Id
        {
            get { return _id; }
            set
            {
                // Setters notify even when the new value equals the old one.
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
                // IsChecked is the only property that neither the copy constructor nor the OptSel
                // constructor sets.
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }


        /// <summary>
        /// With these defaults, a model built from an OptSel has Id -1 and empty condition, group
        /// and parent.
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
        public LocalComparisonGroupOptionModel()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="lcgom"></param>
        public LocalComparisonGroupOptionModel(LocalComparisonGroupOptionModel lcgom)
        {
            // The copy writes fields directly, so it raises no PropertyChanged. IsChecked is not
            // copied, so the copy always starts unchecked.
            _id = lcgom.Id;
            _code = lcgom.Code;
            _name = lcgom.Name;
            _condition = lcgom.Condition;
            _group = lcgom.Group;
            _parentCGM = lcgom.ParentCGM;
        }

        /// <summary>
        /// Constructor that handles only code and name.
        /// </summary>
        /// <param name="os"></param>
        public LocalComparisonGroupOptionModel(OptSel os)
        {
            // A null Code or Name on the OptSel is stored as null and replaces the empty-string
            // default.
            _code = os.Code;
            _name = os.Name;
        }
    }
}
