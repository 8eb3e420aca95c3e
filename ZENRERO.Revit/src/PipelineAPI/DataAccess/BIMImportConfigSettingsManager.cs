/*
 * Reads and writes key/value rows in a BIMImportConfigSettings table through EasyDataPL, and
 * creates that table when it is missing. Table creation happens in the private constructor and in
 * GetInstance, which builds one shared instance under a lock and then checks the table again on
 * every call. The data methods are static and use neither the instance nor the table check, so a
 * caller that needs the table to exist calls GetInstance first. Each data method builds its SQL
 * text directly, passing string values through Formatting.ReplaceApos. On any exception it logs a
 * warning and returns an empty DataTable or 0 instead of throwing.
 */
using static ZENRERO.Revit.Helpers.Utils;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using System;
using System.Data;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    internal class BIMImportConfigSettingsManager
    {
        /// <summary>
        /// GetById and the CREATE statement spell the table and column names out literally, so
        /// renaming one of these constants leaves those two places out of step.
        /// </summary>
        internal const string TableName = "BIMImportConfigSettings";

        internal const string IdColumn = "BIMImportConfigSettings_Id";

        internal const string KeyColumn = "BIMImportConfigSettings_Key";

        internal const string ValueColumn = "BIMImportConfigSettings_Value";

        /// <summary>
        /// Guards only the creation of _instance inside GetInstance.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Created lazily and only once; the class has no instance fields, so the instance carries
        /// no data of its own.
        /// </summary>
        private static BIMImportConfigSettingsManager _instance;

        /// <summary>
        /// Private so that instances come only from GetInstance; the table check here runs when the
        /// shared instance is first built.
        /// </summary>
        private BIMImportConfigSettingsManager()
        {
            EnsureTableExists();
        }

        /// <summary>
        /// Calls TableExists first and issues the CREATE only when that reports the table missing,
        /// while IF NOT EXISTS keeps the statement harmless if the table appears in between. The
        /// DDL goes through EasyDataPL.Insert and its result is ignored. Key and Value are nullable
        /// text with no unique constraint, so keeping keys unique depends on Insert's own lookup.
        /// </summary>
        private static void EnsureTableExists()
        {
            if (!EasyDataPL.TableExists(TableName))
            {
                var query = @"CREATE TABLE IF NOT EXISTS BIMImportConfigSettings (BIMImportConfigSettings_Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
																					BIMImportConfigSettings_Key TEXT NULL,
																					BIMImportConfigSettings_Value TEXT NULL)";

                EasyDataPL.Insert(query);
            }
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each building an instance.
        /// </summary>
        internal static BIMImportConfigSettingsManager GetInstance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new BIMImportConfigSettingsManager();
                    }
                }
            }

            // Runs on every call, not just the first, so a table that is removed after the
            // instance was built is recreated here.
            EnsureTableExists();

            return _instance;
        }

        /// <summary>
        /// An empty result can mean either that the table has no rows or that the query threw; the
        /// returned value does not tell the two apart.
        /// </summary>
        public static DataTable GetAll()
        {
            Logger.LogDebug("BIMImportConfigSettingsManager.GetAll");

            try
            {
                return EasyDataPL.FillTable($"SELECT * FROM {TableName}");
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        public static DataTable GetById(int Id)
        {
            Logger.LogDebug("BIMImportConfigSettingsManager.GetById");

            try
            {
                // Id is an int, so it is appended to the query unquoted.
                string query = "SELECT * FROM BIMImportConfigSettings WHERE BIMImportConfigSettings_Id = " + Id.ToString();

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        public static DataTable GetByKey(string key)
        {
            Logger.LogDebug("BIMImportConfigSettingsManager.GetByKey");

            try
            {
                // Matches the key text exactly; more than one row can come back because the column
                // is not unique.
                string query = $"SELECT * FROM {TableName} WHERE {KeyColumn} = '{Formatting.ReplaceApos(key)}'";

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        public static int Insert(string key, string value)
        {
            Logger.LogDebug("BIMImportConfigSettingsManager.Insert");

            try
            {
                // Any existing row with this key makes Insert return 0 without writing. GetByKey
                // returns an empty table when its own query fails, so a failed lookup lets the
                // insert go ahead.
                if (GetByKey(key).Rows.Count > 0)
                {
                    return 0;
                }

                var query = $"INSERT INTO {TableName} ({KeyColumn}, {ValueColumn}) VALUES ('{Formatting.ReplaceApos(key)}', '{Formatting.ReplaceApos(value)}')";

                // Returns whatever EasyDataPL.Insert reports; unlike the other managers, this
                // query does not append last_insert_rowid().
                return EasyDataPL.Insert(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        public static int UpdateById(int Id, string key, string value)
        {
            Logger.LogDebug("BIMImportConfigSettingsManager.UpdateById");

            try
            {
                // Rewrites both the key and the value of the row with this Id and skips the
                // duplicate-key check that Insert performs.
                var query = $"UPDATE {TableName} SET {KeyColumn} = '{Formatting.ReplaceApos(key)}', {ValueColumn} = '{Formatting.ReplaceApos(value)}' WHERE {IdColumn} = {Id}";

                return EasyDataPL.Update(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        public static int UpdateByKey(string key, string value)
        {
            Logger.LogDebug("BIMImportConfigSettingsManager.UpdateByKey");

            try
            {
                // Sets the value on every row whose key matches; when no row matches, the table is
                // unchanged.
                var query = $"UPDATE {TableName} SET {ValueColumn} = '{Formatting.ReplaceApos(value)}' WHERE {KeyColumn} = '{Formatting.ReplaceApos(key)}'";

                return EasyDataPL.Update(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        public static int DeleteById(int Id)
        {
            Logger.LogDebug("BIMImportConfigSettingsManager.DeleteById");

            try
            {
                var query = $"DELETE FROM {TableName} WHERE {IdColumn} = {Id}";

                return EasyDataPL.Delete(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        public static int DeleteByKey(string key)
        {
            Logger.LogDebug("BIMImportConfigSettingsManager.DeleteByKey");

            try
            {
                // Removes every row that carries this key, not only the first one.
                var query = $"DELETE FROM {TableName} WHERE {KeyColumn} = '{Formatting.ReplaceApos(key)}'";

                return EasyDataPL.Delete(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }
    }
}
