/*
 * Manages scanning options by name and their links to conditions, which live in
 * ConditionsToScanningOptions. Names are looked up and inserted as double-quoted SQL text, while
 * links are added and removed by numeric id. Each method sends its SQL through EasyData and turns
 * any caught exception into a logged warning plus 0 or an empty table. To link a new option, a
 * caller gets an id from InsertScanningOption or GetScanningOptionsId and passes it to
 * MapConditionToScanningOption.
 */
using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Data;

namespace ZENRERO.Revit.DataAccess
{
    public static class ScanningOptionsManager
    {
        /// <summary>
        /// Gets the ScanningOption Id
        /// </summary>
        /// <param name="ScanningOptions_Name"></param>
        /// <returns></returns>
        public static Int32 GetScanningOptionsId(string ScanningOptions_Name)
        {
            Logger.LogDebug("ScanningOptionsManager.GetScanningOptionsId");

            try
            {
                // The name is wrapped in double quotes, with each embedded double quote doubled,
                // so a"b becomes "a""b". A null name is cut short by ?. and concatenates as
                // nothing, so the query compares against an empty pair of quotes.
                string q = "SELECT ScanningOptions_Id FROM ScanningOptions WHERE ScanningOptions_Name = \"" + ScanningOptions_Name?.Replace("\"", "\"\"") + "\"";

                return EasyData.FillInteger(q);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Gets all of the Conditions Scanning Options for the condition.
        /// </summary>
        /// <param name="Conditions_Id"></param>
        /// <returns></returns>
        public static System.Data.DataTable GetAllScanningOptionsForCondition(int Conditions_Id)
        {
            Logger.LogDebug("ScanningOptionsManager.GetAllScanningOptionsForCondition");

            try
            {
                // Only the name column is returned, one row per mapping of this condition, so a
                // condition mapped twice to one option lists that name twice.
                string q = "SELECT " +
                    "ScanningOptions_Name " +
                    "FROM ConditionsToScanningOptions " +
                    "INNER JOIN ScanningOptions ON ScanningOptions.ScanningOptions_Id = ConditionsToScanningOptions.ScanningOptions_Id " +
                    "WHERE Conditions_Id = " + Convert.ToString(Conditions_Id);

                return EasyData.FillTable(q);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Shows all Scanning Options
        /// </summary>
        /// <returns></returns>
        public static System.Data.DataTable GetAllScanningOptions()
        {
            Logger.LogDebug("ScanningOptionsManager.GetAllScanningOptions");

            try
            {
                // The inner join starts from the mapping table, so each row is one
                // condition-to-option link with the option's columns attached. An option no
                // condition uses produces no row, and one used by three conditions produces three.
                string q = "SELECT * FROM ConditionsToScanningOptions INNER JOIN ScanningOptions ON ConditionsToScanningOptions.ScanningOptions_Id = ScanningOptions.ScanningOptions_Id";

                return EasyData.FillTable(q);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new System.Data.DataTable();
            }
        }

        internal static Int32 InsertScanningOption(string ScanningOptions_Name)
        {
            Logger.LogDebug("ScanningOptionsManager.InsertScanningOption");

            // This escape runs before the try, so an exception from ReplaceApos reaches the
            // caller. The double-quote doubling below is then applied to its result.
            ScanningOptions_Name = Formatting.ReplaceApos(ScanningOptions_Name);

            try
            {
                string query = "INSERT INTO ScanningOptions " +
                    "(" +
                        "ScanningOptions_Name" +
                    ") " +
                    "VALUES (\"" + ScanningOptions_Name?.Replace("\"", "\"\"") + "\")" +
                    ";SELECT last_insert_rowid()";

                // last_insert_rowid() at the end makes the batch yield the id SQLite just
                // assigned, so callers get the new ScanningOptions_Id to pass to
                // MapConditionToScanningOption.
                return EasyData.InsertPrimaryReturn(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        internal static Int32 MapConditionToScanningOption(int ScanningOptions_Id, int Conditions_Id)
        {
            Logger.LogDebug("ScanningOptionsManager.MapConditionToScanningOption");

            try
            {
                string query = "INSERT INTO ConditionsToScanningOptions " +
                    "(" +
                        "ScanningOptions_Id, " +
                        "Conditions_Id" +
                    ") " +
                    "VALUES (" +
                        Convert.ToString(ScanningOptions_Id) + ", " +
                        Convert.ToString(Conditions_Id) + " )" +
                        ";SELECT last_insert_rowid()";

                // The argument order is option id then condition id, the reverse of
                // RangeGroupsManager.MapConditionToRangeGroup. The returned value is the new
                // ConditionsToScanningOptions row id.
                return EasyData.InsertPrimaryReturn(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        internal static Int32 UnmapConditionToScanningOption(int ConditionsToScanningOptions_Id)
        {
            Logger.LogDebug("ScanningOptionsManager.UnmapConditionToScanningOption");

            try
            {
                // This overload removes a single link by its own row id, such as one taken from
                // the ConditionsToScanningOptions columns of GetAllScanningOptions.
                string query = "DELETE FROM ConditionsToScanningOptions WHERE ConditionsToScanningOptions_Id = " + Convert.ToString(ConditionsToScanningOptions_Id);

                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        internal static Int32 UnmapConditionToScanningOption(int ScanningOptions_Id, int Conditions_Id)
        {
            Logger.LogDebug("ScanningOptionsManager.UnmapConditionToScanningOption");

            try
            {
                // This overload matches on the pair instead, so every link between this option and
                // this condition goes, including duplicates.
                string query = "DELETE FROM ConditionsToScanningOptions WHERE ScanningOptions_Id = " + Convert.ToString(ScanningOptions_Id) + " AND Conditions_Id = " + Convert.ToString(Conditions_Id);

                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }
    }
}
