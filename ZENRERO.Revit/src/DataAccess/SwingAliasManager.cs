using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Linq;
using System.Data;

namespace ZENRERO.Revit.DataAccess
{
    /// <summary>
    /// Data access for SwingAlias, whose rows carry Name, L and R text for a component. The reads
    /// join to Components.
    /// </summary>
    public static class SwingAliasManager
    {
        /// <summary>
        /// Get all the records in SwingAlias table with related component id (INNER JOIN Components to SwingAlias)
        /// </summary>
        /// <returns>DataTable</returns>
        public static DataTable GetAll()
        {
            Logger.LogDebug("SwingAliasManager.GetAll");
            try
            {
                // The inner join drops aliases whose Components_Id has no matching component. Both
                // tables have a Components_Id column, so the result holds that column twice.
                return EasyData.FillTable("SELECT * FROM SwingAlias INNER JOIN Components ON SwingAlias.Components_Id = Components.Components_Id");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        /// <summary>
        /// Get all the records in SwingAlias table that are associated with the given component id, Components_id
        /// </summary>
        /// <param name="Components_Id">The first forigen key for the swingAlias</param>
        /// <returns>DataTable</returns>
        public static DataTable GetAll(int Components_Id)
        {
            Logger.LogDebug("SwingAliasManager.GetAll");
            try
            {
                // The WHERE clause qualifies Components_Id with the table name, because the column
                // is ambiguous after the join.
                return EasyData.FillTable("SELECT * FROM SwingAlias INNER JOIN Components ON SwingAlias.Components_Id = Components.Components_Id WHERE SwingAlias.Components_Id = " + Convert.ToString(Components_Id));
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        /// <summary>
        /// Get all the Swing Alias Components.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllSwingAliasComponents()
        {
            Logger.LogDebug("SwingAliasManager.GetAllSwingAliasComponents");
            try
            {
                // This runs the same query as the parameterless GetAll.
                return EasyData.FillTable("SELECT * FROM SwingAlias INNER JOIN Components ON SwingAlias.Components_Id = Components.Components_Id");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns the Swing Name for the record with the matching id.
        /// </summary>
        /// <param name="SwingAlias_Id">The record id for the the SwingObject</param>
        public static string GetSwingName(int SwingAlias_Id)
        {
            Logger.LogDebug("SwingAliasManager.GetSwingName");
            try
            {
                // FillString returns a tuple; only the string is used, so any error it carries in
                // the tuple is dropped.
                return EasyData.FillString("SELECT Name FROM SwingAlias WHERE SwingAlias_Id = " + Convert.ToString(SwingAlias_Id)).Item1;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                // Returns an empty string on failure, so a failure looks the same as an empty
                // stored name.
                return "";
            }
        }


        /// <summary>
        /// Returns the Swing L value for the record with the matching id.
        /// </summary>
        /// <param name="SwingAlias_Id">The record id for the the lObject</param>
        public static string GetSwingLValue(int SwingAlias_Id)
        {
            Logger.LogDebug("SwingAliasManager.GetSwingLValue");
            try
            {
                // The L column is returned as text; an empty string means either no match or a
                // failure.
                return EasyData.FillString("SELECT L FROM SwingAlias WHERE SwingAlias_Id = " + Convert.ToString(SwingAlias_Id)).Item1;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return "";
            }
        }

        /// <summary>
        /// Returns the Swing R value for the record with the matching id.
        /// </summary>
        /// <param name="SwingAlias_Id">The record id for the the rObject</param>
        public static string GetSwingRValue(int SwingAlias_Id)
        {
            Logger.LogDebug("SwingAliasManager.GetSwingRValue");
            try
            {
                // The R column is returned as text; an empty string means either no match or a
                // failure.
                return EasyData.FillString("SELECT R FROM SwingAlias WHERE SwingAlias_Id = " + Convert.ToString(SwingAlias_Id)).Item1;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return "";
            }
        }

        /// <summary>
        /// Adds alias to SwingAlias.
        /// </summary>
        /// <param name="Components_Id">ID for the component</param>
        /// <param name="swing">Swing</param>
        /// <param name="l">L</param>
        /// <param name="r">R</param>
        /// <returns>0 if update failed, 1 if update was successful</returns>
        public static Int32 InsertAlias(int Components_Id, string swing, string l, string r)
        {
            Logger.LogDebug("SwingAliasManager.InsertAlias");
            try
            {
                // Components_Id is written unquoted here, unlike the pipeline and type alias
                // inserts. The three text fields are escaped with ReplaceApos.
                return EasyData.Insert("INSERT INTO SwingAlias (Components_Id, Name, L, R) VALUES (" + Convert.ToString(Components_Id) + ", '" + Formatting.ReplaceApos(swing) + "', '" + Formatting.ReplaceApos(l) + "', '" + Formatting.ReplaceApos(r) + "')");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Delete records in SwingAlias that is associated with the id of the record in the SwingAlias
        /// </summary>
        /// <param name="SwingAlias_Id">The index from the record in SwingAlias that is used</param>
        public static Int32 DeleteAlias(int SwingAlias_Id)
        {
            Logger.LogDebug("SwingAliasManager.DeleteAlias");
            try
            {
                string query = "DELETE FROM SwingAlias WHERE SwingAlias_Id = " + Convert.ToString(SwingAlias_Id);

                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Rewrites every column, including the component the alias belongs to, so this can also
        /// move an alias to another component.
        /// </summary>
        public static Int32 UpdateAlias(int SwingAlias_Id, int Components_Id, string swing, string l, string r)
        {
            Logger.LogDebug("SwingAliasManager.UpdateAlias");
            try
            {
                string query = "UPDATE SwingAlias SET Components_Id = " + Convert.ToString(Components_Id) + ", Name = '" + Formatting.ReplaceApos(swing) + "', L = '" + Formatting.ReplaceApos(l) + "', R = '" + Formatting.ReplaceApos(r) + "' WHERE SwingAlias_Id = " + Convert.ToString(SwingAlias_Id);

                return EasyData.Update(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }
    }
}
