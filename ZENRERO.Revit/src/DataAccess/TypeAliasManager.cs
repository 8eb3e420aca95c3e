using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Data;

namespace ZENRERO.Revit.DataAccess
{
    /// <summary>
    /// Static data access for the TypeAlias table, which maps a source type to an alias for each
    /// component. Failures are logged and returned as an empty table or 0.
    /// </summary>
    public static class TypeAliasManager
    {
        /// <summary>
        /// Fills a table of all the records in the databases TypeAlias table.
        /// </summary>
        /// <returns>A table of all the records in the TypeAlias table.</returns>
        public static System.Data.DataTable GetAll()
        {
            Logger.LogDebug("TypeAliasManager.GetAll");
            try
            {
                return EasyData.FillTable("SELECT * FROM TypeAlias");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Fills a table of all the records in the databases TypeAlias table
        /// with the given component id value.
        /// </summary>
        /// <param name="compId"></param>
        /// <returns></returns>
        public static System.Data.DataTable GetTypeAliasesByComponentID(int compId)
        {
            Logger.LogDebug("TypeAliasManager.GetTypeAliasesByComponentID");
            try
            {
                // The component id is an int, so it is concatenated into the SQL unquoted.
                string q = "SELECT * FROM TypeAlias " +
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
        /// Returns a table of all the Type Aliases records for datacolumn in TypeAlias.
        /// </summary>
        /// <param name="compName">A string that contains all the component names for a specific component, use ',' to seperate</param>
        /// <returns></returns>
        public static System.Data.DataTable GetTypeAliasesByComponentName(string compName)
        {
            Logger.LogDebug("TypeAliasManager.GetTypeAliasesByComponentName");
            try
            {
                // The name is resolved to an id first; what a name with no match yields depends on
                // GetComponentId.
                int compId = ComponentsManager.GetComponentId(compName);
                string q = "SELECT * FROM TypeAlias " +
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
        /// Gets the type alias id  of the records in TypeAlias table with the matching Component Aliase and Alias Type.
        /// </summary>
        /// <param name="comp">the id for the mathcing Component in the component table</param>
        /// <param name="type">the Alias Type to match</param>
        /// <returns>The Id of the matching type alias records.(int)</returns>
        public static int GetAliasIDByCompAndType(int comp, string type)
        {
            Logger.LogDebug("TypeAliasManager.GetAliasIDByCompAndType");
            try
            {
                // Matches on TypeAlias_SourceType. SELECT * goes to FillInteger, so the id
                // returned depends on FillInteger reading the first column, presumably
                // TypeAlias_Id. A return of 0 means no match or an error.
                string query = "SELECT * FROM TypeAlias WHERE Components_Id = " + Convert.ToString(comp) + " AND TypeAlias_SourceType = '" + ReplaceSingleQuote(type) + "'";

                return EasyData.FillInteger(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Adds records to TypeAlias associated with the id from the record in the Components table.
        /// </summary>
        /// <param name="compId">Index from the record in the Components that is used</param>
        /// <param name="type">Type of alias</param>
        /// <param name="alias">Alias name</param>
        /// <returns>0 if update failed, 1 if update was successful</returns>
        public static Int32 InsertAlias(int compId, string type, string alias)
        {
            Logger.LogDebug("TypeAliasManager.InsertAlias");
            try
            {
                // Each string is escaped before being concatenated into the SQL. A null argument
                // becomes an empty string rather than NULL.
                type = ReplaceSingleQuote(type);
                alias = ReplaceSingleQuote(alias);
                // The component id is quoted, so it reaches the database as a text literal, as in
                // PipelineAliasManager.InsertAlias.
                return EasyData.Insert("INSERT INTO TypeAlias (Components_Id, TypeAlias_SourceType, TypeAlias_Alias) VALUES ('" + Convert.ToString(compId) + "', '" + type + "', '" + alias + "')");
            }

            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Updates a record in TypeAlias.
        /// </summary>
        /// <param name="id">Index of the record in the TypeAlias table that is used</param>
        /// <param name="type">Type of alias</param>
        /// <param name="alias">Alias name</param>
        /// <returns>0 if update failed, 1 if update was successful</returns>
        public static Int32 UpdateAlias(int id, string type, string alias)
        {
            Logger.LogDebug("TypeAliasManager.UpdateAlias");
            try
            {
                type = ReplaceSingleQuote(type);
                alias = ReplaceSingleQuote(alias);
                // Components_Id is not changed; only the source type and alias are rewritten.
                string query = "UPDATE TypeAlias SET " +
                    "TypeAlias_SourceType = '" + type + "', " +
                    "TypeAlias_Alias = '" + alias + "' " +
                    "WHERE TypeAlias_Id = " + Convert.ToString(id);

                return EasyData.Update(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Delete the record in TypeAlias with the given id.
        /// </summary>
        /// <param name="id">The Index id of the record in TypeAlias</param>
        public static Int32 DeleteAlias(int id)
        {
            Logger.LogDebug("TypeAliasManager.DeleteAlias");
            try
            {
                string query = "DELETE FROM TypeAlias WHERE TypeAlias_Id = " + Convert.ToString(id);

                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Doubles each single quote, so a'b becomes a''b. A null value throws inside Replace,
        /// which is caught here and turned into String.Empty.
        /// </summary>
        private static string ReplaceSingleQuote(string value)
        {
            Logger.LogDebug("TypeAliasManager.ReplaceSingleQuote");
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
