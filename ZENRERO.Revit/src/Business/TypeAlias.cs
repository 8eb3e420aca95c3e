using Newtonsoft.Json;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Maps a source type name to an alias for one component (Components_Id), stored through
    /// TypeAliasManager.
    /// </summary>
    public class TypeAlias : ObjectBase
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
        /// <summary>
        /// Components_Id of the category the alias belongs to.
        /// </summary>
        public int Component
        {
            get { return _component; }
            set
            {
                _component = value;
                RaisePropertyChanged("Component");
            }
        }
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        public string Alias
        {
            get { return _alias; }
            set
            {
                _alias = value;
                RaisePropertyChanged("Alias");
            }
        }

        /// <summary>
        /// -1 until Create stores the id of the inserted row.
        /// </summary>
        private int _id = -1;
        [JsonProperty(Required = Required.Always)]
        private int _component = -1;
        [JsonProperty(Required = Required.Always)]
        private string _type = "";
        [JsonProperty(Required = Required.Always)]
        private string _alias = "";

        #region Constructors
        public TypeAlias()
        {
        }

        #endregion

        #region CRUD Methods

        /// <summary>
        /// Updates Type and Alias; the component of a stored alias does not change.
        /// </summary>
        public bool Save()
        {
            Logger.LogDebug("TypeAlias.Save");
            if (TypeAliasManager.UpdateAlias(this._id, this._type, this._alias) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the alias. The manager returns a row count, so the new id is looked up by
        /// component and type.
        /// </summary>
        /// <returns>The new Id, 0 when the insert failed</returns>
        public int Create()
        {
            Logger.LogDebug("TypeAlias.Create");
            if (TypeAliasManager.InsertAlias(this._component, this._type, this._alias) > 0)
            {
                this._id = TypeAliasManager.GetAliasIDByCompAndType(this._component, this._type);
            }
            else
            {
                this._id = 0;
            }
            return this._id;
        }

        public bool Delete()
        {
            Logger.LogDebug("TypeAlias.Delete");
            if (TypeAliasManager.DeleteAlias(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
