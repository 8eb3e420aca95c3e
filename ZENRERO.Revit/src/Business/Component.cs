/*
 * Holds one component record for binding: an id, a type name, a category string and a rounding
 * string read from Components_ columns of a DataRow, plus UI state such as a checked flag, a
 * condition count, rounding options, a selected rounding option and swing aliases. Every property
 * setter stores the value and then calls RaisePropertyChanged with the property's name, even when
 * the value has not changed. The constructors write the fields directly, so building or copying an
 * object never calls RaisePropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using ZENRERO.Revit.Business.Model;

namespace ZENRERO.Revit.Business
{
    public class Component : ObjectBase
    {
        /// <summary>
        /// -1 marks an object built with the empty constructor; the row and copy constructors
        /// overwrite it.
        /// </summary>
        private int _id = -1;
        private string _name = "";
        private string _builtincategory = "";
        private string _rounding = "";
        /// <summary>
        /// New components start checked, including those built by either non-default constructor,
        /// since neither touches this field.
        /// </summary>
        private bool _ischecked = true;
        private int _conditioncount = 0;
        /// <summary>
        /// Each instance gets its own empty collections, so no two new objects share a list;
        /// replacing a collection through its setter calls RaisePropertyChanged, while adding items
        /// to it does not go through that call.
        /// </summary>
        private ObservableCollection<EnumModel> _roundingvalues = new ObservableCollection<EnumModel>();
        private EnumModel _selroundingvalue = new EnumModel();
        private ObservableCollection<SwingAlias> _swingalias = new ObservableCollection<SwingAlias>();

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string BuiltInCategory
        {
            get
            {
                return _builtincategory;
            }
            set
            {
                _builtincategory = value;
                RaisePropertyChanged("BuiltInCategory");
            }
        }

        public string Rounding
        {
            get
            {
                return _rounding;
            }
            set
            {
                _rounding = value;
                RaisePropertyChanged("Rounding");
            }
        }

        public bool IsChecked
        {
            get
            {
                return _ischecked;
            }
            set
            {
                _ischecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public int ConditionCount
        {
            get
            {
                return _conditioncount;
            }
            set
            {
                _conditioncount = value;
                RaisePropertyChanged("ConditionCount");
            }
        }

        public ObservableCollection<EnumModel> RoundingValues
        {
            get
            {
                return _roundingvalues;
            }
            set
            {
                _roundingvalues = value;
                RaisePropertyChanged("RoundingValues");
            }
        }

        public EnumModel SelRoundingValue
        {
            get
            {
                return _selroundingvalue;
            }
            set
            {
                _selroundingvalue = value;
                RaisePropertyChanged("SelRoundingValue");
            }
        }

        public ObservableCollection<SwingAlias> SwingAlias
        {
            get
            {
                return _swingalias;
            }
            set
            {
                _swingalias = value;
                RaisePropertyChanged("SwingAlias");
            }
        }

        public Component()
        {

        }
        /// <summary>
        /// Reads four columns by name; a missing column makes the DataRow indexer throw
        /// ArgumentException, and a DBNull in Components_Id makes Convert.ToInt32 throw
        /// InvalidCastException, while DBNull in a text column becomes an empty string.
        /// </summary>
        public Component(DataRow dr)
        {
            _id = Convert.ToInt32(dr["Components_Id"]);
            _name = Convert.ToString(dr["Components_Type"]);
            _builtincategory = Convert.ToString(dr["Components_OST"]);
            _rounding = Convert.ToString(dr["Components_Round"]);
        }

        /// <summary>
        /// Copies only the four stored values; the checked flag, condition count, rounding options,
        /// selected option and swing aliases take their defaults. For example, a copy of an
        /// unchecked item with a count of 5 comes out checked with a count of 0.
        /// </summary>
        public Component(Component cmp)
        {
            _id = cmp.Id;
            _name = cmp.Name;
            _builtincategory = cmp.BuiltInCategory;
            _rounding = cmp.Rounding;
        }
    }
}
