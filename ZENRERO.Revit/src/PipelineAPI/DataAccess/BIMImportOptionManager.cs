/*
 * Gives static read, insert, update and delete access to a BIMImportOption table, where each call
 * builds one SQL string and hands it to EasyDataPL. Rows are found either by their own
 * BIMImportOption_Id or by the BIMImport_Id they belong to. String arguments pass through
 * Formatting.ReplaceApos and integers through ToString before they are spliced into the text. Each
 * method logs a debug line and, on an exception, logs a warning and returns an empty DataTable,
 * null or 0 rather than throwing.
 */
using static ZENRERO.Revit.Helpers.Utils;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using System;
using System.Data;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    internal class BIMImportOptionManager
    {
        /// <summary>
        /// Returns all rows and columns; an empty table comes back both when there are no rows and
        /// when the query fails.
        /// </summary>
        public static DataTable GetAll()
        {
            Logger.LogDebug("BIMImportOptionManager.GetAll");

            try
            {
                var query = "SELECT * FROM BIMImportOption";

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when no row has that id or the query throws, so
        /// callers test for null before reading columns.
        /// </summary>
        public static DataRow GetBIMImportOptionById(int BIMImportOption_Id)
        {
            Logger.LogDebug("BIMImportOptionManager.GetBIMImportOptionById");

            try
            {
                string query = "SELECT * FROM BIMImportOption WHERE BIMImportOption_Id = " + BIMImportOption_Id.ToString();

                DataTable dt = EasyDataPL.FillTable(query);

                // Guards the Rows[0] access below, which would throw on an empty result.
                if (dt.Rows.Count < 1) return null;

                return dt.Rows[0];
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return null;
            }
        }

        /// <summary>
        /// Returns every option that belongs to one import, which may be none.
        /// </summary>
        public static DataTable GetBIMImportOptionByImportId(int BIMImport_Id)
        {
            Logger.LogDebug("BIMImportOptionManager.GetBIMImportOptionByImportId");

            try
            {
                string query = "SELECT * FROM BIMImportOption WHERE BIMImport_Id = " + BIMImport_Id.ToString();

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// Every value is written inside single quotes, including the two integer ids and the
        /// IsImported text. The statement ends with SELECT last_insert_rowid(), which is SQLite's
        /// id for the row just inserted, and InsertPrimaryReturn's result is passed back to the
        /// caller. If anything throws, the method returns 0.
        /// </summary>
        public static int InsertBIMImportOption(int BIMImportId, string Name, string Abbreviation, string Code, string Condition, int BIMImportConfigId, string IsImported, string Description)
        {
            Logger.LogDebug("BIMImportOptionManager.InsertBIMImportOption");

            try
            {
                var query = "INSERT INTO BIMImportOption (BIMImport_Id, BIMImportOption_Name, BIMImportOption_Abbreviation, BIMImportOption_Code, BIMImportOption_Condition, BIMImportConfig_Id, BIMImportOption_IsImported, BIMImportOption_Description) " +
                    "VALUES ('" + BIMImportId.ToString() + "', '" +
                    Formatting.ReplaceApos(Name) + "', '" +
                    Formatting.ReplaceApos(Abbreviation) + "', '" +
                    Formatting.ReplaceApos(Code) + "', '" +
                    Formatting.ReplaceApos(Condition) + "', '" +
                    BIMImportConfigId.ToString() + "', '" +
                    Formatting.ReplaceApos(IsImported) + "', '" +
                    Formatting.ReplaceApos(Description) + "'); SELECT last_insert_rowid()";

                return EasyDataPL.InsertPrimaryReturn(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        /// <summary>
        /// Overwrites all eight data columns of the row with this Id, so callers pass the current
        /// value for any field they mean to keep. The id in the WHERE clause stays unquoted, while
        /// the SET values are quoted the same way as in the insert.
        /// </summary>
        public static int UpdateBIMImportOption(int Id, int BIMImportId, string Name, string Abbreviation, string Code, string Condition, int BIMImportConfigId, string IsImported, string Description)
        {
            Logger.LogDebug("BIMImportOptionManager.UpdateBIMImportOption");

            try
            {
                var query = "UPDATE BIMImportOption SET " +
                    "BIMImport_Id = '" + BIMImportId.ToString() + "', " +
                    "BIMImportOption_Name = '" + Formatting.ReplaceApos(Name) + "', " +
                    "BIMImportOption_Abbreviation = '" + Formatting.ReplaceApos(Abbreviation) + "', " +
                    "BIMImportOption_Code = '" + Formatting.ReplaceApos(Code) + "', " +
                    "BIMImportOption_Condition = '" + Formatting.ReplaceApos(Condition) + "', " +
                    "BIMImportConfig_Id = '" + BIMImportConfigId.ToString() + "', " +
                    "BIMImportOption_IsImported = '" + Formatting.ReplaceApos(IsImported) + "', " +
                    "BIMImportOption_Description = '" + Formatting.ReplaceApos(Description) + "' " +
                    "WHERE BIMImportOption_Id = " + Id.ToString();

                return EasyDataPL.Update(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        /// <summary>
        /// Removes only the option row; nothing in this class touches products that refer to it
        /// through BIMImportOption_Id.
        /// </summary>
        public static int DeleteBIMImportOption(int Id)
        {
            Logger.LogDebug("BIMImportOptionManager.DeleteBIMImportOption");

            try
            {
                var query = "DELETE FROM BIMImportOption WHERE BIMImportOption_Id = " + Id.ToString();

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
