using Newtonsoft.Json;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Maps a room name to its abbreviation, stored through RoomAbbreviationsManager. Names are
    /// expected to be unique.
    /// </summary>
    public class RoomAbbreviation : ObjectBase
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
        public string Abbreviation
        {
            get { return _abbreviation; }
            set
            {
                _abbreviation = value;
                RaisePropertyChanged("Abbreviation");
            }
        }

        /// <summary>
        /// -1 until Create stores the id of the inserted row.
        /// </summary>
        private int _id = -1;
        [JsonProperty(Required = Required.Always)]
        private string _name = "";
        [JsonProperty(Required = Required.Always)]
        private string _abbreviation = "";

        #region Constructors
        public RoomAbbreviation()
        {
        }

        #endregion

        #region CRUD Methods

        public bool Save()
        {
            Logger.LogDebug("RoomAbbreviation.Save");
            if (RoomAbbreviationsManager.UpdateRoom(this._id, this._name, this._abbreviation) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the room. The manager returns a row count, so the new id is looked up by name.
        /// </summary>
        /// <returns>The new Id, 0 when the insert failed</returns>
        public int Create()
        {
            Logger.LogDebug("RoomAbbreviation.Create");
            if (RoomAbbreviationsManager.InsertRoom(this._name, this._abbreviation) > 0)
            {
                this._id = RoomAbbreviationsManager.GetRoomAbbreviationIDByname(this._name);
            }
            else
            {
                this._id = 0;
            }
            return this._id;
        }

        public bool Delete()
        {
            Logger.LogDebug("RoomAbbreviation.Delete");
            if (RoomAbbreviationsManager.DeleteRoom(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
