/*
 * Stores review records that pair an import id and a product id with a ReviewStatus value and
 * free-text notes, in one table reached through EasyDataPL with SQL built as strings. GetInstance
 * lazily creates a single instance and makes sure the table exists. The static read and write
 * methods never check for the table themselves, so GetInstance has to run before them. Every data
 * method logs a debug entry, and on any exception it logs a warning and returns an empty table,
 * null or 0 instead of throwing.
 */
#nullable disable
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using System;
using System.Data;
using static ZENRERO.Revit.Helpers.Utils;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    /// <summary>
    /// The instance holds no data; building it only runs the table check.
    /// </summary>
    internal class BIMImportReviewManager
    {
        /// <summary>
        /// Guards instance creation only; the static data methods take no lock.
        /// </summary>
        private static readonly object _lock = new object();
        private static BIMImportReviewManager _instance;

        internal const string TableName = "BIMImportReview";
        
        /// <summary>
        /// These names are shared by the CREATE statement and every query, so changing one here
        /// changes both the schema built for a new database and the SQL run against an existing
        /// one.
        /// </summary>
        internal const string IdColumn = "BIMImportReview_Id";
        internal const string ProductIdColumn = "BIMImportProduct_Id";
        internal const string ImportIdColumn = "BIMImport_Id";
        internal const string StatusColumn = "BIMImportReview_Status";
        internal const string NotesColumn = "BIMImportReview_Notes";


        private BIMImportReviewManager()
        {
            _ = EnsureTableExists();
        }

        /// <summary>
        /// Returns true in every case, so the result carries no information. The TableExists check
        /// skips the CREATE when the table is present, and IF NOT EXISTS keeps a repeated run
        /// harmless.
        /// </summary>
        private static bool EnsureTableExists()
        {
            if (!EasyDataPL.TableExists(TableName))
            {
                string sql = $@"CREATE TABLE IF NOT EXISTS {TableName} ({IdColumn} INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
											{ProductIdColumn} INTEGER NULL,
											{ImportIdColumn} INTEGER NULL,
											{StatusColumn} INTEGER NULL,
											{NotesColumn} TEXT NULL)";
                // The CREATE statement is run through EasyDataPL.Insert, and its return value is
                // discarded.
                _ = EasyDataPL.Insert(sql);
            }

            return true;
        }

        internal static BIMImportReviewManager GetInstance()
        {
            // The outer check avoids taking the lock after the first creation. The inner check
            // stops a thread that waited on the lock from building a second instance.
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new BIMImportReviewManager();
                    }
                }
            }

            // Runs on every call, not only the first, so a table that is missing later is created
            // again here.
            _ = EnsureTableExists();
            return _instance;
        }


        public static System.Data.DataTable GetAll()
        {
            Logger.LogDebug("BIMImportReviewManager.GetAll", null);
            try
            {
                string sql = $"SELECT * FROM {TableName}";
                return EasyDataPL.FillTable(sql);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                // On failure the caller gets a table with no columns and no rows.
                return new System.Data.DataTable();
            }
        }
        public static System.Data.DataTable GetByImportId(int BIMImport_Id)
        {
            Logger.LogDebug("BIMImportReviewManager.GetByImportId", null);
            try
            {
                // For an id of 42 this gives "SELECT * FROM BIMImportReview WHERE BIMImport_Id =
                // 42".
                string sql = $"SELECT * FROM {TableName} WHERE {ImportIdColumn} = " + BIMImport_Id.ToString();
                return EasyDataPL.FillTable(sql);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }
        public static System.Data.DataRow GetByImportIdAndProductId(int BIMImport_Id, int BIMImportProduct_Id)
        {
            Logger.LogDebug("BIMImportReviewManager.GetByImportIdAndProductId", null);
            try
            {
                string sql = $"SELECT * FROM {TableName} WHERE {ImportIdColumn} = {BIMImport_Id} AND {ProductIdColumn} = {BIMImportProduct_Id}";
                System.Data.DataTable dtResults = EasyDataPL.FillTable(sql);
                // When several rows match, only the first is returned. When none match, Rows[0]
                // throws and the catch returns null, so null means both "no match" and "query
                // failed".
                return dtResults.Rows[0];
            }
            catch (System.Exception er)
            {
                Logger.LogWarning(er);
                return null;
            }
        }


        public static int Insert(int BIMImportProductId, int BIMImportId, ReviewStatus status, string notes)
        {
            Logger.LogDebug("BIMImportReviewManager.Insert", null);
            try
            {
                // The status is stored as the enum's integer value. Null notes become an empty
                // string, then pass through ReplaceApos and are wrapped in single quotes.
                string sql = $"INSERT INTO {TableName} ({ProductIdColumn}, {ImportIdColumn}, {StatusColumn}, {NotesColumn}) VALUES ({BIMImportProductId}, {BIMImportId}, {(int)status}, '{Formatting.ReplaceApos(notes ?? string.Empty)}')";
                return EasyDataPL.Insert(sql);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        public static int Update(int Id, int BIMImportProductId, int BIMImportId, ReviewStatus status, string notes)
        {
            Logger.LogDebug("BIMImportReviewManager.Update", null);
            try
            {
                // Rewrites every data column of the row whose key equals Id, so callers must pass
                // the current values for any fields they do not mean to change.
                string sql = $"UPDATE {TableName} SET {ProductIdColumn} = {BIMImportProductId}, {ImportIdColumn} = {BIMImportId}, {StatusColumn} = {(int)status}, {NotesColumn} = '{Formatting.ReplaceApos(notes)}' WHERE {IdColumn} = {Id}";
                return EasyDataPL.Update(sql);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }
        public static int Delete(int Id)
        {
            Logger.LogDebug("BIMImportReviewManager.Delete", null);
            try
            {
                string sql = $"DELETE FROM {TableName} WHERE {IdColumn} = {Id}";
                return EasyDataPL.Delete(sql);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                // 0 marks failure here, as it does in Insert and Update.
                return 0;
            }
        }
    }
}
