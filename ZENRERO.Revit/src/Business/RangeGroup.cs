using System;
using System.Collections.ObjectModel;
using System.Data;
using Newtonsoft.Json;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// A named set of ranges applied to one numeric parameter (TargetParam), stored through
    /// RangeGroupsManager. Ranges is filled by the caller, not by the constructors.
    /// </summary>
    public class RangeGroup : ObjectBase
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
        /// Name of the element parameter whose value is compared with the ranges.
        /// </summary>
        public string TargetParam
        {
            get { return _targetparam; }
            set
            {
                _targetparam = value;
                RaisePropertyChanged("TargetParam");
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
        public ObservableCollection<Range> Ranges
        {
            get { return _ranges; }
            set
            {
                _ranges = value;
                RaisePropertyChanged("Ranges");
            }
        }

        /// <summary>
        /// -1 until Create stores the id returned by the insert.
        /// </summary>
        private int _id = -1;
        [JsonProperty(Required = Required.Always)]
        private string _name = "";
        [JsonProperty(Required = Required.Always)]
        private string _targetparam = "";
        private bool _ischecked = true;
        private ObservableCollection<Range> _ranges = new ObservableCollection<Range>();

        #region Constructors
        public RangeGroup()
        {
        }

        /// <summary>
        /// From a RangeGroups row (RangeGroups_Id, RangeGroups_Name, RangeGroups_TargetParameter).
        /// </summary>
        public RangeGroup(DataRow dr)
        {
            _id = Convert.ToInt32(dr["RangeGroups_Id"]);
            _name = Convert.ToString(dr["RangeGroups_Name"]);
            _targetparam = Convert.ToString(dr["RangeGroups_TargetParameter"]);
        }

        #endregion

        #region CRUD Methods

        public bool Save()
        {
            Logger.LogDebug("RangeGroup.Save");
            if (RangeGroupsManager.UpdateRangeGroup(this._id, this._name, this._targetparam) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the group; only the group row is written, not its Ranges.
        /// </summary>
        /// <returns>The new Id, 0 when the insert failed</returns>
        public int Create()
        {
            Logger.LogDebug("RangeGroup.Create");
            this._id = RangeGroupsManager.InsertRangeGroup(this._name, this._targetparam);
            return this._id;
        }

        /// <summary>
        /// Deletes the group and its ranges. Condition mappings are left to the caller.
        /// </summary>
        public bool Delete()
        {
            Logger.LogDebug("RangeGroup.Delete");
            if (RangeGroupsManager.DeleteRangeGroup(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
