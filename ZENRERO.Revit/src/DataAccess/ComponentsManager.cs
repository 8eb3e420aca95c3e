/*
 * Reads and writes the Components table, which pairs each Components_Id with a type name
 * (Components_Type), an OST code (Components_OST) and a rounding value (Components_Round). The id
 * found here is the suffix of the Collection_ tables used by CollectionManager, which is how a
 * component name leads to its collected data. Apart from GetAllAsStrings, each method builds one
 * SQL string, runs it through EasyData and, on an exception, logs a warning and returns 0, an
 * empty string or an empty DataTable. Caller strings are escaped by doubling single quotes or
 * through Formatting.ReplaceApos, and numeric ids are formatted directly.
 */
using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Collections.Generic;
using System.Data;

namespace ZENRERO.Revit.DataAccess
{
    class ComponentsManager
    {
        /// <summary>
        /// Lists every Components_Type in the order the table returns them. Because GetAll returns
        /// an empty table on failure, an error yields an empty list rather than an exception.
        /// </summary>
        internal static List<string> GetAllAsStrings()
        {
            Logger.LogDebug("ComponentsManager.GetAllAsStrings");
            List<string> strings = new List<string>();

            foreach (DataRow row in GetAll().Rows)
                strings.Add(row["Components_Type"].ToString());

            return strings;
        }

        internal static DataTable GetAll()
        {
            Logger.LogDebug("ComponentsManager.GetAll");
            try
            {
                string sql = "SELECT * FROM Components";

                return EasyData.FillTable(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return new DataTable();
            }
        }

        /// <summary>
        /// Maps an OST code to its type name and returns FillString's pair unchanged, so callers
        /// can inspect its exception part. A failure caught here returns an empty name with a null
        /// exception.
        /// </summary>
        internal static Tuple<string, Exception> GetComponentsType(string bic)
        {
            Logger.LogDebug("ComponentsManager.GetComponentsType");
            try
            {
                string sql = "SELECT Components_Type FROM Components WHERE Components_OST = '" + bic?.Replace("'", "''") + "'";

                return EasyData.FillString(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return new Tuple<string, Exception>("", null);
            }
        }

        /// <summary>
        /// Returns the Components_Id for a type name, or 0 if the query throws. The result for a
        /// name with no matching row comes from EasyData.FillInteger.
        /// </summary>
        internal static int GetComponentId(string Name)
        {
            Logger.LogDebug("ComponentsManager.GetComponentId");
            try
            {
                string sql = "SELECT Components_Id FROM Components WHERE Components_Type = '" + Name?.Replace("'", "''") + "'";

                return EasyData.FillInteger(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Same lookup as GetComponentId, keyed on the OST code instead of the type name.
        /// </summary>
        internal static int GetComponentIdByOST(string OST)
        {
            Logger.LogDebug("ComponentsManager.GetComponentIdByOST");
            try
            {
                string sql = "SELECT Components_Id FROM Components WHERE Components_OST = '" + OST?.Replace("'", "''") + "'";

                return EasyData.FillInteger(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Reads Components_Round for one component. It returns 0 when the query throws, so a
        /// stored 0 and a failed read look the same.
        /// </summary>
        internal static int GetComponentRoundingValue(int Id)
        {
            Logger.LogDebug("ComponentsManager.GetComponentRoundingValue");
            try
            {
                string sql = "SELECT Components_Round FROM Components WHERE Components_Id = '" + Id.ToString() + "'";

                return EasyData.FillInteger(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Returns the Components_Type for an id and keeps only Item1 of FillString's pair, so any
        /// exception reported there is dropped.
        /// </summary>
        internal static string GetCategory(int Id)
        {
            Logger.LogDebug("ComponentsManager.GetCategory");
            try
            {
                string sql = "SELECT Components_Type FROM Components WHERE Components_Id = " + Id.ToString();

                return EasyData.FillString(sql).Item1;
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return "";
            }
        }

        /// <summary>
        /// The reverse of GetComponentsType: maps a type name to its OST code, again discarding the
        /// exception part of FillString's result.
        /// </summary>
        internal static string GetComponentOST(string type)
        {
            Logger.LogDebug("ComponentsManager.GetComponentOST");
            try
            {
                string sql = "SELECT Components_OST FROM Components WHERE Components_Type = '" + type?.Replace("'", "''") + "'";

                return EasyData.FillString(sql).Item1;
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return "";
            }
        }

        /// <summary>
        /// Returns the same rows as GetAll, sorted by type name ascending.
        /// </summary>
        internal static DataTable GetComponents()
        {
            Logger.LogDebug("ComponentsManager.GetComponents");
            try
            {
                string sql = "SELECT * FROM Components ORDER BY Components_Type ASC";

                return EasyData.FillTable(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return new DataTable();
            }
        }

        /// <summary>
        /// The clause is appended verbatim after the table name, so the caller must supply keywords
        /// such as WHERE or ORDER BY. An empty clause returns every component.
        /// </summary>
        internal static DataTable GetOnlyValidComponents(string clause)
        {
            Logger.LogDebug("ComponentsManager.GetOnlyValidComponents");
            try
            {
                string sql = "SELECT * FROM Components " + clause;

                return EasyData.FillTable(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return new DataTable();
            }
        }

        /// <summary>
        /// Sets the rounding value for one component. Returns EasyData.Update's result, or 0 after
        /// logging if the update throws.
        /// </summary>
        internal static int UpdateComponentRound(int Components_Id, int Components_Round)
        {
            Logger.LogDebug("ComponentsManager.UpdateComponentRound");
            try
            {
                string sql = "UPDATE Components SET Components_Round = " + Components_Round.ToString()
                    + " WHERE Components_Id = " + Components_Id.ToString();

                return EasyData.Update(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Adds a component with rounding 0 and returns its new Components_Id, read through
        /// last_insert_rowid in the same command. Returns 0 on failure.
        /// </summary>
        internal static int CreateComponent(string _name, string _bic)
        {
            Logger.LogDebug("ComponentsManager.CreateComponent");
            _name = Formatting.ReplaceApos(_name);
            _bic = Formatting.ReplaceApos(_bic);
            try
            {
                string sql = "INSERT INTO Components (Components_Type, Components_OST, Components_Round) VALUES ('" + _name + "', '" + _bic +
                           "', '" + "0" + "'); SELECT last_insert_rowid()";

                return EasyData.InsertPrimaryReturn(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Removes the component, then its rows in PipelineAlias, TypeAlias, ParameterAlias and
        /// Conditions, in that order.
        /// </summary>
        internal static int DeleteComponent(int Component_Id)
        {
            Logger.LogDebug("ComponentsManager.DeleteComponent");
            try
            {
                string sql = "DELETE FROM Components WHERE Components_Id = " + Component_Id.ToString();
                EasyData.Delete(sql);

                sql = "DELETE FROM PipelineAlias WHERE Components_Id = " + Component_Id.ToString();
                EasyData.Delete(sql);

                sql = "DELETE FROM TypeAlias WHERE Components_Id = " + Component_Id.ToString();
                EasyData.Delete(sql);

                sql = "DELETE FROM ParameterAlias WHERE Components_Id = " + Component_Id.ToString();
                EasyData.Delete(sql);

                // Only this last delete's result is returned. If any earlier statement throws, the
                // remaining deletes are skipped and 0 is returned.
                sql = "DELETE FROM Conditions WHERE Components_Id = " + Component_Id.ToString();
                return EasyData.Delete(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }
    }
}
