/*
 * Represents a condition group with an id, a name and an alternate name, plus a checked flag and a
 * condition count for display, and writes itself through ConditionGroupsManager. An object is
 * built empty, from a DataRow with ConditionGroups_ columns, or as a copy. Create inserts it and
 * keeps the returned id, after which Save and Delete address the row by that id. Only the id and
 * the name are passed to the manager.
 */
using System;
using System.Data;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    public class ConditionGroup : ObjectBase
    {
        /// <summary>
        /// Stays -1 until Create or a constructor supplies an id; Save or Delete before that passes
        /// -1 to the manager.
        /// </summary>
        private int _id = -1;
        /// <summary>
        /// These attributes make Json.NET serialize the private name fields and require both to be
        /// present and non-null when deserializing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
        private string _name = "";
        [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
        private string _alternatename = "";
        private bool _ischecked = true;
        private int _conditioncount = 0;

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


        public string AlternateName
        {
            get
            {
                return _alternatename;
            }
            set
            {
                _alternatename = value;
                RaisePropertyChanged("AlternateName");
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

        public ConditionGroup()
        {

        }
        
        public ConditionGroup(DataRow dr)
        {
            _id = Convert.ToInt32(dr["ConditionGroups_Id"]);
            _name = Convert.ToString(dr["ConditionGroups_Name"]);
            // Both names come from ConditionGroups_Name, so a freshly loaded group has
            // AlternateName equal to Name.
            _alternatename = Convert.ToString(dr["ConditionGroups_Name"]);
        }

        /// <summary>
        /// Copies the id and both names; the copy starts checked, with a condition count of 0.
        /// </summary>
        public ConditionGroup(ConditionGroup cg)
        {
            _id = cg.Id;
            _name = cg.Name;
            _alternatename = cg.AlternateName;
        }

        /// <summary>
        /// Returns true when the manager reports a positive count, and false on 0 or any negative
        /// value.
        /// </summary>
        public bool Save()
        {
            Logger.LogDebug("ConditionGroup.Save", null);
            if (ConditionGroupsManager.UpdateConditionGroup(_id, _name) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }    
        }

        /// <summary>
        /// Stores the manager's returned id in the field directly, so RaisePropertyChanged is not
        /// called for Id.
        /// </summary>
        public int Create()
        {
            Logger.LogDebug("ConditionGroup.Create", null);
            _id = ConditionGroupsManager.InsertConditionGroup(_name);
            return _id;
        }

        public bool Delete()
        {
            Logger.LogDebug("ConditionGroup.Delete", null);
            if (ConditionGroupsManager.DeleteConditionGroup(_id) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
