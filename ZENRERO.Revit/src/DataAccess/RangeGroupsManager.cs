/*
 * Reads and writes range groups and their links to conditions by building SQL text and handing it
 * to EasyData, which does the actual database work. Range groups own rows in the Ranges table, so
 * deleting a group goes through RangesManager to remove those ranges first. Links to conditions
 * live in ConditionsToRangeGroups and are added or removed by the Map and Unmap methods. Each
 * method catches exceptions raised inside its try, logs them as warnings and returns a fallback:
 * an empty table, null or 0.
 */
using ZENRERO.Revit.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Data;

namespace ZENRERO.Revit.DataAccess
{
    internal class RangeGroupsManager
    {
        /// <summary>Returns a list of all RangeGroups.</summary>
        /// <returns>System.Data.DataTable returns a list of RangeGroups.</returns>
        public static System.Data.DataTable GetAll()
        {
            Logger.LogDebug("RangeGroupsManager.GetAll");

            try
            {
                // Every column of every group row is returned. On failure a new DataTable with no
                // rows and no columns comes back, which a caller can tell apart from a real empty
                // result only by the missing columns.
                return EasyData.FillTable("SELECT * FROM RangeGroups");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns the DataRow for the RangeGroup Id.
        /// </summary>
        /// <returns>DataRow</returns>
        public static DataRow GetRangeGroupById(int RangeGroups_Id)
        {
            Logger.LogDebug("RangeGroupsManager.GetRangeGroupById");

            try
            {
                string query = "SELECT * FROM RangeGroups WHERE RangeGroups_Id = " + Convert.ToString(RangeGroups_Id);
                DataTable table = EasyData.FillTable(query);

                // An id with no matching row gives null rather than an exception, so callers must
                // null-check. If several rows matched, only the first is used.
                if (table.Rows.Count < 1) return null;

                return table.Rows[0];
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return null;
            }
        }

        /// <summary>Checks to see if Condition is mapped to RangeGroup.</summary>
        /// <returns>The id of the mapped RangeGroup.</returns>
        public static int GetMappedRangeGroupByConditionId(int ConditionId)
        {
            Logger.LogDebug("RangeGroupsManager.GetMappedRangeGroupByConditionId");

            try
            {
                // get mapped value from query
                string query = "SELECT RangeGroups_Id FROM ConditionsToRangeGroups WHERE Conditions_Id = " + Convert.ToString(ConditionId);

                // Only RangeGroups_Id is selected, so the integer read back comes from that
                // column. The query has no ORDER BY to choose among several mappings for one
                // condition. A caught exception gives 0.
                return EasyData.FillInteger(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>Checks how many Conditions are mapped to a RangeGroup.</summary>
        /// <returns>The number of mapped Conditions.</returns>
        public static int GetMappedConditionsByRangeGroupId(int RangeGroup_Id)
        {
            Logger.LogDebug("RangeGroupsManager.GetMappedConditionsByRangeGroupId");

            try
            {
                // get mapped value from query
                string query = "SELECT * FROM ConditionsToRangeGroups WHERE RangeGroups_Id = " + Convert.ToString(RangeGroup_Id);

                DataTable mappedConditions = EasyData.FillTable(query);

                // The count is of mapping rows, so a condition mapped twice to this group counts
                // as 2. A failure also returns 0, the same as having no mappings.
                return mappedConditions.Rows.Count;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Adds RangeGroup.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="TargetParameter"></param>
        public static Int32 InsertRangeGroup(string Name, string TargetParameter)
        {
            Logger.LogDebug("RangeGroupsManager.InsertRangeGroup");

            // These escapes run before the try, so an exception from ReplaceApos reaches the
            // caller instead of being logged and turned into 0.
            Name = Formatting.ReplaceApos(Name);
            TargetParameter = Formatting.ReplaceApos(TargetParameter);

            try
            {
                string query = "INSERT INTO RangeGroups " +
                    "(" +
                        "RangeGroups_Name, " +
                        "RangeGroups_TargetParameter" +
                    ") " +
                    "VALUES (" +
                        "'" + Name + "', " +
                        "'" + TargetParameter + "'" +
                    "); SELECT last_insert_rowid()";

                // The statement ends with SQLite's SELECT last_insert_rowid(), which yields the
                // rowid just assigned on this connection, so the batch produces the new group's
                // id. A caught exception gives 0.
                return EasyData.InsertPrimaryReturn(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Maps a Condition to a RangeGroup.
        /// </summary>
        /// <param name="Conditions_Id"></param>
        /// <param name="RangeGroups_Id"></param>
        internal static Int32 MapConditionToRangeGroup(int Conditions_Id, int RangeGroups_Id)
        {
            Logger.LogDebug("RangeGroupsManager.MapConditionToRangeGroup");

            try
            {
                // Nothing here stops the same condition and group from being mapped twice.
                string query = "INSERT INTO ConditionsToRangeGroups " +
                    "(" +
                        "Conditions_Id, " +
                        "RangeGroups_Id" +
                    ") " +
                    "VALUES (" +
                        Convert.ToString(Conditions_Id) + ", " +
                        Convert.ToString(RangeGroups_Id) + " " +
                    ");SELECT last_insert_rowid()";

                // Both ids go in as bare numerals, and this method does not check that the
                // condition or group exists. The last_insert_rowid() read-back gives the new
                // mapping row's id, not either input id.
                return EasyData.InsertPrimaryReturn(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Updates RangeGroup.
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="TargetParameter"></param>
        public static Int32 UpdateRangeGroup(int Id, string Name, string TargetParameter)
        {
            Logger.LogDebug("RangeGroupsManager.UpdateRangeGroup");

            try
            {
                // Here the strings are escaped inside the try, so unlike InsertRangeGroup, an
                // exception from ReplaceApos is logged and gives 0.
                string query = "UPDATE RangeGroups SET " +
                    "RangeGroups_Name = '" + Formatting.ReplaceApos(Name) + "', " +
                    "RangeGroups_TargetParameter = '" + Formatting.ReplaceApos(TargetParameter) + "' " +
                    "WHERE RangeGroups_Id = " + Convert.ToString(Id);

                return EasyData.Update(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Deletes RangeGroup and its Ranges.
        /// </summary>
        /// <param name="Id"></param>
        public static Int32 DeleteRangeGroup(int Id)
        {
            Logger.LogDebug("RangeGroupsManager.DeleteRangeGroup");

            try
            {
                // Delete Ranges
                foreach (DataRow row in RangesManager.GetRangesByRangeGroupId(Id).Rows)
                {
                    // Each range is removed through RangesManager.DeleteRange one at a time, and
                    // its return value is ignored. If GetRangesByRangeGroupId fails it returns an
                    // empty table, so the loop does nothing and the group row is still deleted. An
                    // exception here, such as a Ranges_Id that Convert.ToInt32 cannot convert,
                    // stops the loop. The ranges deleted so far stay gone, and 0 is returned
                    // before the group is touched.
                    RangesManager.DeleteRange(Convert.ToInt32(row["Ranges_Id"]));
                }

                // delete the RangeGroup
                string query = "DELETE FROM RangeGroups WHERE RangeGroups_Id = " + Convert.ToString(Id);

                // The result reflects only this group delete, not the range deletes above. Rows in
                // ConditionsToRangeGroups that name this group are left in place;
                // UnmapConditionsToRangeGroup removes those by group id.
                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Unmaps RangeGroup from Condition.
        /// </summary>
        /// <param name="Conditions_Id"></param>
        /// <param name="RangeGroups_Id"></param>
        public static Int32 UnmapConditionToRangeGroup(int Conditions_Id, int RangeGroups_Id)
        {
            Logger.LogDebug("RangeGroupsManager.UnmapConditionToRangeGroup");

            try
            {
                // Both ids must match, so only the links between this one condition and this one
                // group are removed, including any duplicate rows for that pair.
                string query = "DELETE FROM ConditionsToRangeGroups WHERE Conditions_Id = " + Convert.ToString(Conditions_Id) + " AND RangeGroups_Id = " + Convert.ToString(RangeGroups_Id);

                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Unmaps all RangeGroups from Condition.
        /// </summary>
        /// <param name="Conditions_Id"></param>
        public static Int32 UnmapConditionToRangeGroup(int Conditions_Id)
        {
            Logger.LogDebug("RangeGroupsManager.UnmapConditionToRangeGroup");

            try
            {
                // With only a condition id, every group mapping for that condition goes. For
                // example, condition 5 mapped to groups 2 and 9 loses both links.
                string query = "DELETE FROM ConditionsToRangeGroups WHERE Conditions_Id = " + Convert.ToString(Conditions_Id);

                return EasyData.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Unmaps All Conditions from RangeGroup.
        /// </summary>
        /// <param name="RangeGroups_Id"></param>
        public static Int32 UnmapConditionsToRangeGroup(int RangeGroups_Id)
        {
            Logger.LogDebug("RangeGroupsManager.UnmapConditionsToRangeGroup");

            try
            {
                // Keyed on the group instead of the condition: every condition linked to this
                // group is unmapped, while the group and its ranges stay.
                string query = "DELETE FROM ConditionsToRangeGroups WHERE RangeGroups_Id = " + Convert.ToString(RangeGroups_Id);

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
