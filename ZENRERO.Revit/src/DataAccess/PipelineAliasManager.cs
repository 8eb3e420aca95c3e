using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Data;

namespace ZENRERO.Revit.DataAccess
{
    /// <summary>
    /// Static data-access class for the PipelineAlias table. Every method logs a warning and
    /// returns an empty table or 0 on failure, so an empty result cannot tell "no rows" from "query
    /// failed".
    /// </summary>
    public static class PipelineAliasManager
    {
        /// <summary>
        /// Fills a table of all the records in the databases PipelineAlias table.
        /// </summary>
        /// <returns>A table of all the records in the PipelineAlias table.</returns>
        public static System.Data.DataTable GetAll()
        {
            Logger.LogDebug("PipelineAliasManager.GetAll");
            try
            {
                // An empty table is returned when the query throws, so callers see an empty list
                // rather than an exception.
                return EasyData.FillTable("SELECT * FROM PipelineAlias");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Fills a table of all the records in the databases PipelineAlias table
        /// with the given component id value.
        /// </summary>
        /// <param name="compId"></param>
        /// <returns></returns>
        public static System.Data.DataTable GetPipelineAliasesByComponentID(int compId)
        {
            Logger.LogDebug("PipelineAliasManager.GetPipelineAliasesByComponentID");
            try
            {
                // The id is an int, so concatenating it into the SQL cannot introduce quotes; a
                // compId of 0 usually matches no rows.
                string q = "SELECT * FROM PipelineAlias " +
                    "WHERE Components_Id = " + Convert.ToString(compId);
                return EasyData.FillTable(q);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Returns a table of all the pipeline alias records for datacolumn in PipelineAlias.
        /// </summary>
        /// <param name="compName">A string that contains all the component names for a specific component, use ',' to seperate</param>
        /// <returns></returns>
        public static System.Data.DataTable GetPipelineAliasesByComponentName(string compName)
        {
            Logger.LogDebug("PipelineAliasManager.GetPipelineAliasesByComponentName");
            try
            {
                // If the name lookup finds nothing, the id used below is whatever GetComponentId
                // returns for a miss, and the query filters on that value.
                int compId = ComponentsManager.GetComponentId(compName);
                string q = "SELECT * FROM PipelineAlias " +
                    "WHERE Components_Id = " + Convert.ToString(compId);
                return EasyData.FillTable(q);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Gets the id of the records in PipelineAlias table with the matching Component Aliase and Alias Type.
        /// </summary>
        /// <param name="comp">the id for the mathcing Component in the component table</param>
        /// <param name="type">the Alias Type to match</param>
        /// <returns>The Id of the matching pipeline alias records.(int)</returns>
        public static int GetAliasIDByCompAndType(int comp, string type)
        {
            Logger.LogDebug("PipelineAliasManager.GetAliasIDByCompAndType");
            try
            {
                // SELECT * is passed to FillInteger, so the result depends on how FillInteger
                // reads the row, presumably the first column of the first row. A return of 0 means
                // either no match or an exception.
                string query = "SELECT * FROM PipelineAlias WHERE Components_Id = " + Convert.ToString(comp) + " AND PipelineAlias_Type = '" + ReplaceSingleQuote(type) + "'";

                return EasyData.FillInteger(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Adds records to PipelineAlias associated with the id from the record in the Components table.
        /// </summary>
        /// <param name="compId">Index from the record in the Components that is used</param>
        /// <param name="type">Type of alias</param>
        /// <param name="alias">Alias name</param>
        /// <param name="descAlias">Description of alias name</param>
        /// <returns>0 if update failed, 1 if update was successful</returns>
        public static Int32 InsertAlias(int compId, string type, string alias, string descAlias)
        {
            Logger.LogDebug("PipelineAliasManager.InsertAlias");
            try
            {
                // Each string is escaped before it is concatenated into the SQL. A null argument
                // makes ReplaceSingleQuote return an empty string, so the stored value is ''
                // rather than NULL.
                type = ReplaceSingleQuote(type);
                alias = ReplaceSingleQuote(alias);
                descAlias = ReplaceSingleQuote(descAlias);
                // The component id is written inside quotes, so the database receives it as text,
                // for example '12', and relies on type affinity to store it as a number.
                return EasyData.Insert("INSERT INTO PipelineAlias (Components_Id, PipelineAlias_Type, PipelineAlias_Alias, PipelineAlias_DescriptionAlias) VALUES ('" + Convert.ToString(compId) + "', '" + type + "', '" + alias + "', '" + descAlias + "')");
            }

            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Updates a record in PipelineAlias.
        /// </summary>
        /// <param name="id">Index of the record in the PipelineAlias table that is used</param>
        /// <param name="type">Type of alias</param>
        /// <param name="alias">Alias name</param>
        /// <param name="descAlias">Description of alias name</param>
        /// <returns>0 if update failed, 1 if update was successful</returns>
        public static Int32 UpdateAlias(int id, string type, string alias, string descAlias)
        {
            Logger.LogDebug("PipelineAliasManager.UpdateAlias");
            try
            {
                type = ReplaceSingleQuote(type);
                alias = ReplaceSingleQuote(alias);
                descAlias = ReplaceSingleQuote(descAlias);
                // Only the three text columns change; Components_Id is left as it is. A return of
                // 0 covers both an unknown id and a failure.
                string query = "UPDATE PipelineAlias SET " +
                    "PipelineAlias_Type = '" + type + "', " +
                    "PipelineAlias_Alias = '" + alias + "', " +
                    "PipelineAlias_DescriptionAlias = '" + descAlias + "' " +
                    "WHERE PipelineAlias_Id = " + Convert.ToString(id);

                return EasyData.Update(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Delete the record in PipelineAlias with the given id.
        /// </summary>
        /// <param name="id">The Index id of the record in PipelineAlias</param>
        public static Int32 DeleteAlias(int id)
        {
            Logger.LogDebug("PipelineAliasManager.DeleteAlias");
            try
            {
                // Deleting an id that does not exist affects no rows, and the result is the same 0
                // returned on an exception.
                string query = "DELETE FROM PipelineAlias WHERE PipelineAlias_Id = " + Convert.ToString(id);

                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, for example
        /// O'Neil becomes O''Neil. Calling Replace on null throws, which is caught here and turned
        /// into String.Empty.
        /// </summary>
        private static string ReplaceSingleQuote(string value)
        {
            Logger.LogDebug("PipelineAliasManager.ReplaceSingleQuote");
            try
            {
                return value.Replace("'", "''");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return String.Empty;
            }
        }
    }
}
