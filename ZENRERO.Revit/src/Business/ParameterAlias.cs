using Newtonsoft.Json;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Maps a Revit parameter name to an alias for one component (Components_Id), stored through
    /// ParameterAliasManager.
    /// </summary>
    public class ParameterAlias : ObjectBase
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
        public string Parameter
        {
            get { return _parameter; }
            set
            {
                _parameter = value;
                RaisePropertyChanged("Parameter");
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
        private string _parameter = "";
        [JsonProperty(Required = Required.Always)]
        private string _alias = "";

        #region Constructors
        public ParameterAlias()
        {
        }

        #endregion

        #region CRUD Methods

        /// <summary>
        /// Updates Parameter and Alias; the component of a stored alias does not change.
        /// </summary>
        public bool Save()
        {
            Logger.LogDebug("ParameterAlias.Save");
            if (ParameterAliasManager.UpdateAlias(this._id, this._parameter, this._alias) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the alias. The manager returns a row count, so the new id is looked up by
        /// component and parameter.
        /// </summary>
        /// <returns>The new Id, 0 when the insert failed</returns>
        public int Create()
        {
            Logger.LogDebug("ParameterAlias.Create");
            if (ParameterAliasManager.InsertAlias(this._component, this._parameter, this._alias) > 0)
            {
                this._id = ParameterAliasManager.GetAliasIDByCompAndType(this._component, this._parameter);
            }
            else
            {
                this._id = 0;
            }
            return this._id;
        }

        public bool Delete()
        {
            Logger.LogDebug("ParameterAlias.Delete");
            if (ParameterAliasManager.DeleteAlias(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
