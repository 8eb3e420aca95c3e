/*
 * Holds one condition record, filled either from a DataRow with Conditions_ columns or by copying
 * another Condition, and sends its key and core columns to ConditionsManager to update, insert or
 * delete. Loading from a row also asks ConditionGroupsManager for the assigned groups and
 * RangeGroupsManager for a mapped range group, then rebuilds the comma-joined group names. Every
 * property setter stores its field and calls RaisePropertyChanged with the property's name. The
 * Component setter also clears UseGrossArea for any component not named "Walls".
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Editable condition record that saves itself through ConditionsManager. Id -1 marks a record
    /// not yet inserted.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Condition : ObjectBase
    {
        /// <summary>
        /// Create replaces this with ConditionsManager's return value. Save and Delete pass it
        /// unchanged, so on a record never created they send -1 as the key.
        /// </summary>
        private int _id = -1;
        /// <summary>
        /// Its Id is the component key sent by Save and Create. The field starts as an empty
        /// Component in both the default and DataRow constructors, and a copy gets its own
        /// Component built from the source's.
        /// </summary>
        private Component _component;
        private string _value = "";
        private string _name = "";
        private string _desc = "";
        private string _quantity = "";
        private string _unit = "";
        private string _parameterName = "";
        private string _parameterValue = "";
        /// <summary>
        /// Active, Round, DescSrc and SortOrder are kept as ints and passed to ConditionsManager
        /// unchanged; no range is checked here.
        /// </summary>
        private int _active = 0;
        private int _round = 0;
        private int _descsrc = 0;
        private int _sortorder = 0;
        /// <summary>
        /// ComponentType, UseGrossArea and the SKU, Use, Phase and Style fields are set only
        /// through their properties. Neither _setData reads or copies them, so a loaded or copied
        /// condition starts with their defaults.
        /// </summary>
        private string _componenttype = "";
        private bool _usegrossarea = false;
        /// <summary>
        /// Starts empty for a new condition. After a row load it holds the manager's groups, or the
        /// single placeholder when none are assigned.
        /// </summary>
        private ObservableCollection<ConditionGroup> _conditiongroups = new ObservableCollection<ConditionGroup>();
        /// <summary>
        /// Holds the group names sorted and joined by ", "; for example, groups Roof and Attic give
        /// "Attic, Roof".
        /// </summary>
        private string _conditiongroupassignment = "";
        /// <summary>
        /// Becomes true during a row load only when RangeGroupsManager returns a value above 0 for
        /// this Id; otherwise it keeps its default of false.
        /// </summary>
        private bool _userangegroup = false;
        //QRP Fields
        private string _sku = "";
        private string _use = "";
        private string _phase = "";
        private string _style = "";

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // Setting Id directly changes which row Save and Delete target; it does not load
                // or check that row.
                RaisePropertyChanged("Id");
            }
        }

        public Component Component
        {
            get
            {
                return _component;
            }
            set
            {
                _component = value;
                RaisePropertyChanged("Component");
                // Assigning null throws here after the change notice has already fired. Gross area
                // is cleared whenever the component is not "Walls", so set Component before
                // UseGrossArea.
                if (_component.Name != "Walls")
                    UseGrossArea = false;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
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

        public string Desc
        {
            get
            {                
                return _desc;
            }
            set
            {
                _desc = value;
                RaisePropertyChanged("Desc");
            }
        }

        public string Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                _quantity = value;
                RaisePropertyChanged("Quantity");
            }
        }

        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value;
                RaisePropertyChanged("Unit");
            }
        }

        public string ParameterName
        {
            get
            {
                return _parameterName;
            }
            set
            {
                _parameterName = value;
                RaisePropertyChanged("ParameterName");
            }
        }

        public string ParameterValue
        {
            get
            {
                return _parameterValue;
            }
            set
            {
                _parameterValue = value;
                RaisePropertyChanged("ParameterValue");
            }
        }

        public int Active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
                RaisePropertyChanged("Active");
            }
        }

        public int Round
        {
            get
            {
                return _round;
            }
            set
            {
                _round = value;
                RaisePropertyChanged("Round");
            }
        }

        public int DescSrc
        {
            get
            {
                return _descsrc;
            }
            set
            {
                _descsrc = value;
                RaisePropertyChanged("DescSrc");
            }
        }

        public int SortOrder
        {
            get
            {
                return _sortorder;
            }
            set
            {
                _sortorder = value;
                RaisePropertyChanged("SortOrder");
            }
        }

        public string ComponentType
        {
            get
            {
                return _componenttype;
            }
            set
            {
                _componenttype = value;
                RaisePropertyChanged("ComponentType");
            }
        }

        /// <summary>
        /// This setter does not check the component, so true can be stored for any component until
        /// Component is next assigned.
        /// </summary>
        public bool UseGrossArea
        {
            get
            {
                return _usegrossarea;
            }
            set
            {
                _usegrossarea = value;
                RaisePropertyChanged("UseGrossArea");
            }
        }

        /// <summary>
        /// Replacing the collection raises a notice for ConditionGroups only.
        /// ConditionGroupAssignment keeps its old text until UpdateConditionGroupAssignment is
        /// called.
        /// </summary>
        public ObservableCollection<ConditionGroup> ConditionGroups
        {
            get
            {
                return _conditiongroups;
            }
            set
            {
                _conditiongroups = value;
                RaisePropertyChanged("ConditionGroups");
            }
        }

        public string ConditionGroupAssignment
        {
            get
            {
                return _conditiongroupassignment;
            }
            set
            {
                _conditiongroupassignment = value;
                RaisePropertyChanged("ConditionGroupAssignment");
            }
        }

        public bool UseRangeGroup
        {
            get
            {
                return _userangegroup;
            }
            set
            {
                _userangegroup = value;
                RaisePropertyChanged("UseRangeGroup");
            }
        }

        public string SKU
        {
            get
            {
                return _sku;
            }
            set
            {
                _sku = value;
                RaisePropertyChanged("SKU");
            }
        }

        public string Use
        {
            get
            {
                return _use;
            }
            set
            {
                _use = value;
                RaisePropertyChanged("Use");
            }
        }

        public string Phase
        {
            get
            {
                return _phase;
            }
            set
            {
                _phase = value;
                RaisePropertyChanged("Phase");
            }
        }

        public string Style
        {
            get
            {
                return _style;
            }
            set
            {
                _style = value;
                RaisePropertyChanged("Style");
            }
        }

        /// <summary>
        /// A new condition starts with an empty Component whose Id is -1, and Create passes that Id
        /// as the foreign key unless Component is set first.
        /// </summary>
        public Condition()
        {
            _component = new Component();
        }

        public Condition(Condition cnd)
        {
            // Component is deep-copied but the ConditionGroups items are shared with the source;
            // only the list itself is new.
            _setData(cnd);
        }

        public Condition(DataRow dr)
        {
            _setData(dr);
            // Set after _setData, so the row's component is never loaded here and callers must
            // assign Component themselves.
            _component = new Component();
        }

        /// <summary>
        /// Persists only the columns passed to UpdateCondition; ComponentType, UseGrossArea,
        /// groups, range group and the SKU/Use/Phase/Style fields are not saved here.
        /// </summary>
        public bool Save()
        {
            Logger.LogDebug("Condition.Save", null);
            // Success means UpdateCondition returned a positive count. The arguments are
            // positional, so their order has to match that method's parameters.
            if (ConditionsManager.UpdateCondition(_id, _component.Id, _active, _value, _name, _desc, _descsrc, _quantity, _unit, _round, _parameterName, _parameterValue, _sortorder) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }            
        }

        public int Create()
        {
            Logger.LogDebug("Condition.Create", null);
            // The manager's return value becomes the Id, so a failed insert leaves the record with
            // whatever that returns, for example 0 from InsertPrimaryReturn.
            _id = ConditionsManager.InsertCondition(_component.Id, _active, _value, _name, _desc, _descsrc, _quantity, _unit, _round, _parameterName, _parameterValue, _sortorder);
            return _id;
        }

        public bool Delete()
        {
            Logger.LogDebug("Condition.Delete", null);
            // Returns true only for a positive count. The fields, including _id, stay as they were
            // after a delete.
            if (ConditionsManager.DeleteCondition(_id) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// UpdateConditionGroupAssignment builds the string representation of the ConditionGroups assignments
        /// </summary>
        public void UpdateConditionGroupAssignment()
        {
            Logger.LogDebug("Condition.UpdateConditionGroupAssignment", null);
            string tempConditionGroupAssignment = "";

            //Sort Condition Group
            var SortedCG = ConditionGroups.OrderBy(cg => cg.Name);
            // Sorting a snapshot leaves ConditionGroups in its own order. OrderBy is stable, so
            // groups with equal names keep their relative order.
            ObservableCollection<ConditionGroup> SortedConditionGroups = new ObservableCollection<ConditionGroup>(SortedCG.ToList());

            foreach (var cg in SortedConditionGroups)
            {
                // An empty name leaves the string empty, so the next name starts without a leading
                // comma. With names "", "Attic" and "Roof" the result is "Attic, Roof", and with
                // only "" it stays empty.
                if (string.IsNullOrEmpty(tempConditionGroupAssignment))
                {
                    tempConditionGroupAssignment = cg.Name;
                }
                else
                {
                    tempConditionGroupAssignment = tempConditionGroupAssignment + ", " + cg.Name;
                }
            }
            // Writes the field directly, so no change notice is raised for
            // ConditionGroupAssignment.
            _conditiongroupassignment = tempConditionGroupAssignment;
        }

        private void _setData(DataRow dr)
        {
            Logger.LogDebug("Condition._setData", null);
            // Convert.ToInt32 throws on a DBNull in any of the five integer columns, while
            // Convert.ToString turns a DBNull text column into "", so only the integer columns
            // must be non-null.
            _id = Convert.ToInt32(dr["Conditions_Id"]);
            _value = Convert.ToString(dr["Conditions_Value"]);
            _name = Convert.ToString(dr["Conditions_Name"]);
            _desc = Convert.ToString(dr["Conditions_Desc"]);
            _quantity = Convert.ToString(dr["Conditions_Qty"]);
            _unit = Convert.ToString(dr["Conditions_Unit"]);
            _parameterName = Convert.ToString(dr["Conditions_ParameterName"]);
            _parameterValue = Convert.ToString(dr["Conditions_ParameterValue"]);
            _active = Convert.ToInt32(dr["Conditions_Active"]);
            _round = Convert.ToInt32(dr["Conditions_Round"]);
            _descsrc = Convert.ToInt32(dr["Conditions_DescSrc"]);
            _sortorder = Convert.ToInt32(dr["Conditions_SortOrder"]);

            //Set the Assigned Condition Groups
            _conditiongroups = ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(_id);
            // A condition with no assigned groups gets one blank placeholder group with Id -1 and
            // an empty name, so the list is never empty after loading.
            if (_conditiongroups.Count == 0)
            {
                _conditiongroups.Add(new ConditionGroup());
            }
            //Update ConditionGroupAssignment
            this.UpdateConditionGroupAssignment();

            //Get Range Group
            if (RangeGroupsManager.GetMappedRangeGroupByConditionId(this.Id) > 0)
            {
                _userangegroup = true;
            }
        }

        private void _setData(Condition cnd)
        {
            Logger.LogDebug("Condition._setData", null);
            // The copy keeps the source's Id, so Save or Delete on either object acts on the same
            // database row.
            _id = cnd.Id;
            _component = new Component(cnd.Component);
            _value = cnd.Value;
            _name = cnd.Name;
            _desc = cnd.Desc;
            _quantity = cnd.Quantity;
            _unit = cnd.Unit;
            _parameterName = cnd.ParameterName;
            _parameterValue = cnd.ParameterValue;
            _active = cnd.Active;
            _round = cnd.Round;
            _descsrc = cnd.DescSrc;
            _sortorder = cnd.SortOrder;
            _conditiongroups = new ObservableCollection<ConditionGroup>(cnd.ConditionGroups);
            // The assignment text is copied rather than rebuilt; it matches the copied groups only
            // if the source's text was current.
            _conditiongroupassignment = cnd.ConditionGroupAssignment;
            _userangegroup = cnd.UseRangeGroup;
        }
    }
}
