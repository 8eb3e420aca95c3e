using System;
using System.Data;
using Newtonsoft.Json;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// One interval of a RangeGroup, stored through RangesManager. StartValue and EndValue are
    /// number texts; "0" marks an open end. StartInclude and EndInclude are 1 (bound included) or
    /// 0 (excluded).
    /// </summary>
    public class Range : ObjectBase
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
        public int RangeGroupId
        {
            get { return _rangegroupid; }
            set
            {
                _rangegroupid = value;
                RaisePropertyChanged("RangeGroupId");
            }
        }
        public string StartValue
        {
            get { return _startvalue; }
            set
            {
                _startvalue = value;
                RaisePropertyChanged("StartValue");
            }
        }
        public string EndValue
        {
            get { return _endvalue; }
            set
            {
                _endvalue = value;
                RaisePropertyChanged("EndValue");
            }
        }
        public int StartInclude
        {
            get { return _startinclude; }
            set
            {
                _startinclude = value;
                RaisePropertyChanged("StartInclude");
            }
        }
        public int EndInclude
        {
            get { return _endinclude; }
            set
            {
                _endinclude = value;
                RaisePropertyChanged("EndInclude");
            }
        }
        /// <summary>
        /// Text put in place of {RG} in the key measure name when a value falls in this range.
        /// </summary>
        public string KMDisplayValue
        {
            get { return _kmdisplayvalue; }
            set
            {
                _kmdisplayvalue = value;
                RaisePropertyChanged("KMDisplayValue");
            }
        }
        /// <summary>
        /// Text put in place of {RG} in the description when a value falls in this range.
        /// </summary>
        public string DescriptionDisplayValue
        {
            get { return _descriptiondisplayvalue; }
            set
            {
                _descriptiondisplayvalue = value;
                RaisePropertyChanged("DescriptionDisplayValue");
            }
        }

        /// <summary>
        /// -1 until Create stores the id returned by the insert.
        /// </summary>
        private int _id = -1;
        private int _rangegroupid = -1;
        /// <summary>
        /// Stored in Ranges_Active; no caller changes it.
        /// </summary>
        private int _active = 1;
        [JsonProperty(Required = Required.Always)]
        private string _startvalue = "";
        [JsonProperty(Required = Required.Always)]
        private string _endvalue = "";
        /// <summary>
        /// New ranges include their start and exclude their end: [start, end).
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        private int _startinclude = 1;
        [JsonProperty(Required = Required.Always)]
        private int _endinclude = 0;
        [JsonProperty(Required = Required.Always)]
        private string _kmdisplayvalue = "";
        [JsonProperty(Required = Required.Always)]
        private string _descriptiondisplayvalue = "";

        #region Constructors
        public Range()
        {
        }

        /// <summary>
        /// Copy, Id and RangeGroupId included, so Save on the copy updates the same record.
        /// </summary>
        public Range(Range range)
        {
            _id = range._id;
            _rangegroupid = range._rangegroupid;
            _active = range._active;
            _startvalue = range._startvalue;
            _endvalue = range._endvalue;
            _startinclude = range._startinclude;
            _endinclude = range._endinclude;
            _kmdisplayvalue = range._kmdisplayvalue;
            _descriptiondisplayvalue = range._descriptiondisplayvalue;
        }

        /// <summary>
        /// From a Ranges row.
        /// </summary>
        public Range(DataRow dr)
        {
            _id = Convert.ToInt32(dr["Ranges_Id"]);
            _rangegroupid = Convert.ToInt32(dr["RangeGroups_Id"]);
            _active = Convert.ToInt32(dr["Ranges_Active"]);
            _startvalue = Convert.ToString(dr["Ranges_StartValue"]);
            _endvalue = Convert.ToString(dr["Ranges_EndValue"]);
            _startinclude = Convert.ToInt32(dr["Ranges_StartInclude"]);
            _endinclude = Convert.ToInt32(dr["Ranges_EndInclude"]);
            _kmdisplayvalue = Convert.ToString(dr["Ranges_KMDisplayValue"]);
            _descriptiondisplayvalue = Convert.ToString(dr["Ranges_DescriptionDisplayValue"]);
        }

        #endregion

        #region CRUD Methods

        public bool Save()
        {
            Logger.LogDebug("Range.Save");
            _openEndsToZero();
            if (RangesManager.UpdateRange(this._id, this._active, this._startvalue, this._endvalue, this._startinclude, this._endinclude, this._kmdisplayvalue, this._descriptiondisplayvalue) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the range into the group RangeGroupId.
        /// </summary>
        /// <returns>The new Id, 0 when the insert failed</returns>
        public int Create()
        {
            Logger.LogDebug("Range.Create");
            _openEndsToZero();
            this._id = RangesManager.InsertRange(this._rangegroupid, this._active, this._startvalue, this._endvalue, this._startinclude, this._endinclude, this._kmdisplayvalue, this._descriptiondisplayvalue);
            return this._id;
        }

        public bool Delete()
        {
            Logger.LogDebug("Range.Delete");
            if (RangesManager.DeleteRange(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The editor lets one end be left blank; readers convert both ends with Convert.ToDouble
        /// and treat 0 as open, so a blank end is stored as "0".
        /// </summary>
        private void _openEndsToZero()
        {
            if (string.IsNullOrWhiteSpace(_startvalue)) StartValue = "0";
            if (string.IsNullOrWhiteSpace(_endvalue)) EndValue = "0";
        }

        #endregion
    }
}
