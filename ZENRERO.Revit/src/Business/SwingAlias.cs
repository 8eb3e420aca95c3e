using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using ZENRERO.Revit.DataAccess;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// A handing: for the elements of Category, the parameter Name receives the text L or R. Stored
    /// through SwingAliasManager.
    /// </summary>
    public class SwingAlias : ObjectBase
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
        /// Name of the parameter that receives the handing text.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        public string L
        {
            get { return _l; }
            set
            {
                _l = value;
                RaisePropertyChanged("L");
            }
        }
        public string R
        {
            get { return _r; }
            set
            {
                _r = value;
                RaisePropertyChanged("R");
            }
        }
        /// <summary>
        /// Never null: a new alias has an empty Component (Id -1, Name "").
        /// </summary>
        public Component Category
        {
            get { return _category; }
            set
            {
                _category = value;
                RaisePropertyChanged("Category");
            }
        }

        /// <summary>
        /// -1 until Create stores the id of the inserted row.
        /// </summary>
        private int _id = -1;
        [JsonProperty(Required = Required.Always)]
        private string _name = "";
        [JsonProperty(Required = Required.Always)]
        private string _l = "";
        [JsonProperty(Required = Required.Always)]
        private string _r = "";
        [JsonProperty(Required = Required.Always)]
        private Component _category = new Component();

        #region Constructors
        public SwingAlias()
        {
        }

        #endregion

        #region CRUD Methods

        public bool Save()
        {
            Logger.LogDebug("SwingAlias.Save");
            if (SwingAliasManager.UpdateAlias(this._id, this._category.Id, this._name, this._l, this._r) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the alias for Category. The manager returns a row count, so the new id is read
        /// back as the highest SwingAlias_Id of that component.
        /// </summary>
        /// <returns>The new Id, 0 when the insert failed</returns>
        public int Create()
        {
            Logger.LogDebug("SwingAlias.Create");
            if (SwingAliasManager.InsertAlias(this._category.Id, this._name, this._l, this._r) > 0)
            {
                this._id = SwingAliasManager.GetAll(this._category.Id).Rows.Cast<DataRow>()
                    .Select(dr => Convert.ToInt32(dr["SwingAlias_Id"]))
                    .DefaultIfEmpty(0)
                    .Max();
            }
            else
            {
                this._id = 0;
            }
            return this._id;
        }

        public bool Delete()
        {
            Logger.LogDebug("SwingAlias.Delete");
            if (SwingAliasManager.DeleteAlias(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
