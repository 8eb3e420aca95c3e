using Autodesk.Revit.DB;
using Microsoft.Win32;
using Newtonsoft.Json;
using ZENRERO.Revit;
using ZENRERO.Revit.DataAccess;
using System.Collections.Concurrent;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Maps a level name to an alias, stored in the database through LevelAliasManager.
    /// </summary>
    public class LevelAlias : ObjectBase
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
        /// -1 until Create stores the id returned by the insert.
        /// </summary>
        private int _id = -1;
        /// <summary>
        /// Both strings are required when deserializing with Newtonsoft.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        private string _name = "";
        [JsonProperty(Required = Required.Always)]
        private string _alias = "";
        #region Constructors
        /// <summary>
        /// Default constructor, creates an empty LevelAlias instance
        /// </summary>
        public LevelAlias()
        {
        }

        #endregion

        #region CRUD Methods

        /// <summary>
        /// Update the database with the current LevelAlias instance
        /// </summary>
        /// <returns>Success or failure</returns>
        public bool Save()
        {
            Logger.LogDebug("LevelAlias.Save");
            // True only when the update touched at least one row.
            if (LevelAliasManager.UpdateAlias(this._id, this._name, this._alias) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Insert the current LevelAlias instance into the database.
        /// </summary>
        /// <returns>The new Id of the current LevelAlias instance</returns>
        public int Create()
        {
            Logger.LogDebug("LevelAlias.Create");
            // Each call inserts a new row and replaces the id.
            this._id = LevelAliasManager.InsertAlias(this._name, this._alias);
            return this._id;
        }

        /// <summary>
        /// Remove the database record associated with the current LevelAlias instance
        /// </summary>
        /// <returns>True upon success, false otherwise</returns>
        public bool Delete()
        {
            Logger.LogDebug("LevelAlias.Delete");
            // False when no row matched the id.
            if (LevelAliasManager.DeleteAlias(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

    }
}
