using Autodesk.Revit.DB;
using Microsoft.Win32;
using Newtonsoft.Json;
using ZENRERO.Revit;
using ZENRERO.Revit.DataAccess;
using System;
using System.Collections.Concurrent;
using System.Data;

namespace ZENRERO.Revit.Business
{
    /// <summary>
    /// Data model for an Formula
    /// </summary>
    public class Formula : ObjectBase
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
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// -1 marks a formula not yet inserted; Save and Delete send this id as is.
        /// </summary>
        private int _id = -1;
        /// <summary>
        /// Deserialization with Newtonsoft fails when the JSON has no value for this field.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        private string _value = "";
        #region Constructors
        /// <summary>
        /// Default constructor, creates an empty Formula instance
        /// </summary>
        public Formula()
        {
        }

        /// <summary>
        /// Copied, create a Formula instancep using a Formula instance obtained from a different source
        /// </summary>
        public Formula(Formula formula)
        {
            // Copies Id too, so the copy updates or deletes the same database record as the
            // source.
            _setData(formula);
        }

        /// <summary>
        /// From db, creates a Formula instance from data obtained from the database
        /// </summary>
        public Formula(DataRow dr)
        {
            // Expects the ConditionFormulas_Id and ConditionFormulas_Formula columns; a DBNull id
            // makes Convert.ToInt32 throw, while a DBNull formula becomes an empty string.
            _setData(dr);
        }

        #endregion

        #region CRUD Methods

        /// <summary>
        /// Update the database with the current Formula instance
        /// </summary>
        /// <returns>Success or failure</returns>
        public bool Save()
        {
            Logger.LogDebug("Formula.Save");
            // Success means at least one row was affected; an id with no matching row gives false.
            if (ConditionFormulasManager.UpdateFormula(this._id, this._value) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Insert the current Formula instance into the database.
        /// </summary>
        /// <returns>The new Id of the current Formula instance</returns>
        public int Create()
        {
            Logger.LogDebug("Formula.Create");
            // Overwrites the id with the one returned by the insert, so a repeated Create adds
            // another row.
            this._id = ConditionFormulasManager.InsertFormula(this._value);
            return this._id;
        }

        /// <summary>
        /// Remove the database record associated with the current Formula instance
        /// </summary>
        /// <returns>True upon success, false otherwise</returns>
        public bool Delete()
        {
            Logger.LogDebug("Formula.Delete");
            // Returns false when no row matched; the local id stays as it was afterwards.
            if (ConditionFormulasManager.DeleteFormula(this._id) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Fill in the values for the current Formula instance using data from a database data row
        /// </summary>
        /// <param name="dr">Incoming Formula data stored in a DataRow instance</param>
        private void _setData(DataRow dr)
        {
            Logger.LogDebug("Formula._setData");
            _id = Convert.ToInt32(dr["ConditionFormulas_Id"]);
            _value = Convert.ToString(dr["ConditionFormulas_Formula"]);
        }

        private void _setData(Formula formula)
        {
            Logger.LogDebug("Formula._setData");
            _id = formula.Id;
            _value = formula.Value;
        }

        #endregion

    }
}
