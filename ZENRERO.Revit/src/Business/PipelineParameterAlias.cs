using Newtonsoft.Json;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// For one component (Components_Id), maps a Revit type name to the alias and description alias
    /// sent to the Pipeline. Stored through PipelineAliasManager.
    /// </summary>
    public class PipelineParameterAlias : ObjectBase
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
        public string DescriptionAlias
        {
            get { return _descriptionalias; }
            set
            {
                _descriptionalias = value;
                RaisePropertyChanged("DescriptionAlias");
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
        [JsonProperty(Required = Required.Always)]
        private string _descriptionalias = "";

        #region Constructors
        public PipelineParameterAlias()
        {
        }

        #endregion

        #region CRUD Methods

        /// <summary>
        /// Updates Type, Alias and DescriptionAlias; the component of a stored alias does not change.
        /// </summary>
        public bool Save()
        {
            Logger.LogDebug("PipelineParameterAlias.Save");
            if (PipelineAliasManager.UpdateAlias(this._id, this._type, this._alias, this._descriptionalias) > 0)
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
            Logger.LogDebug("PipelineParameterAlias.Create");
            if (PipelineAliasManager.InsertAlias(this._component, this._type, this._alias, this._descriptionalias) > 0)
            {
                this._id = PipelineAliasManager.GetAliasIDByCompAndType(this._component, this._type);
            }
            else
            {
                this._id = 0;
            }
            return this._id;
        }

        public bool Delete()
        {
            Logger.LogDebug("PipelineParameterAlias.Delete");
            if (PipelineAliasManager.DeleteAlias(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
