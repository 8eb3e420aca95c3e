/*
 * Reads, adds, changes and deletes rows of the Ranges table, each of which belongs to one range
 * group through RangeGroups_Id. Every method turns its arguments into SQL text and hands it to
 * EasyData. On any caught exception it logs a warning and returns an empty table or 0.
 * RangeGroupsManager.DeleteRangeGroup uses GetRangesByRangeGroupId and DeleteRange together to
 * clear a group's ranges before removing the group.
 */
using ZENRERO.Revit.DataAccess.Tools;
using System;
using System.Data;
using static ZENRERO.Revit.Helpers.Utils;

namespace ZENRERO.Revit.DataAccess
{
    internal class RangesManager
    {
        /// <summary>Returns a list of all Ranges.</summary>
        /// <returns>System.Data.DataTable returns a list of Ranges.</returns>
        public static System.Data.DataTable GetAll()
        {
            Logger.LogDebug("RangesManager.GetAll");

            try
            {
                return EasyData.FillTable("SELECT * FROM Ranges");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns the ranges for the RangeGroup.
        /// </summary>
        /// <param name="RangeGroups_Id"></param>
        /// <returns></returns>
        public static System.Data.DataTable GetRangesByRangeGroupId(int RangeGroups_Id)
        {
            Logger.LogDebug("RangesManager.GetRangesByRangeGroupId");

            try
            {
                // Returns every range whose RangeGroups_Id equals the argument. An unknown group
                // id gives an empty table, and a failure gives an empty table with no columns, so
                // DeleteRangeGroup's loop does nothing in either case.
                string query = "SELECT * FROM Ranges WHERE RangeGroups_Id = " + Convert.ToString(RangeGroups_Id);
                return EasyData.FillTable(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        /// <summary>
        /// Add Ranges
        /// </summary>
        /// <param name="RangeGroup_Id"></param>
        /// <param name="Active"></param>
        /// <param name="StartValue"></param>
        /// <param name="EndValue"></param>
        /// <param name="StartInclude"></param>
        /// <param name="EndInclude"></param>
        /// <param name="KMDisplayValue"></param>
        /// <param name="DescriptionDisplayValue"></param>
        public static Int32 InsertRange(int RangeGroup_Id, int Active, string StartValue, string EndValue, int StartInclude, int EndInclude, string KMDisplayValue, string DescriptionDisplayValue)
        {
            Logger.LogDebug("RangesManager.InsertRange");

            try
            {
                // Active, StartInclude and EndInclude go in as bare numerals, so Active 1 becomes
                // 1. StartValue, EndValue and the two display values pass through ReplaceApos and
                // sit between single quotes, so start and end values are stored as text. The group
                // id is not checked against RangeGroups here.
                string query = "INSERT INTO Ranges " +
                    "(" +
                        "RangeGroups_Id, " +
                        "Ranges_Active, " +
                        "Ranges_StartValue, " +
                        "Ranges_EndValue, " +
                        "Ranges_StartInclude, " +
                        "Ranges_EndInclude, " +
                        "Ranges_KMDisplayValue, " +
                        "Ranges_DescriptionDisplayValue" +
                    ") " +
                    "VALUES (" +
                        Convert.ToString(RangeGroup_Id) + ", " +
                        Convert.ToString(Active) + ", " +
                        "'" + Formatting.ReplaceApos(StartValue) + "', " +
                        "'" + Formatting.ReplaceApos(EndValue) + "', " +
                        Convert.ToString(StartInclude) + ", " +
                        Convert.ToString(EndInclude) + ", " +
                        "'" + Formatting.ReplaceApos(KMDisplayValue) + "', " +
                        "'" + Formatting.ReplaceApos(DescriptionDisplayValue) + "'" +
                    ");SELECT last_insert_rowid()";

                // The trailing SELECT last_insert_rowid() makes the batch yield the rowid SQLite
                // just assigned, so the result is the new Ranges_Id, or 0 if an exception was
                // caught.
                return EasyData.InsertPrimaryReturn(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Updates Range.
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="Active"></param>
        /// <param name="StartValue"></param>
        /// <param name="EndValue"></param>
        /// <param name="StartInclude"></param>
        /// <param name="EndInclude"></param>
        /// <param name="KMDisplayValue"></param>
        /// <param name="DescriptionDisplayValue"></param>
        public static Int32 UpdateRange(int Id, int Active, string StartValue, string EndValue, int StartInclude, int EndInclude, string KMDisplayValue, string DescriptionDisplayValue)
        {
            Logger.LogDebug("RangesManager.UpdateRange");

            try
            {
                // Each string is escaped exactly once here, as in InsertRange.
                string query = "UPDATE Ranges SET " +
                    "Ranges_Active = " + Convert.ToString(Active) + ", " +
                    "Ranges_StartValue = '" + Formatting.ReplaceApos(StartValue) + "', " +
                    "Ranges_EndValue = '" + Formatting.ReplaceApos(EndValue) + "', " +
                    "Ranges_StartInclude = " + Convert.ToString(StartInclude) + ", " +
                    "Ranges_EndInclude = " + Convert.ToString(EndInclude) + ", " +
                    "Ranges_KMDisplayValue = '" + Formatting.ReplaceApos(KMDisplayValue) + "', " +
                    "Ranges_DescriptionDisplayValue = '" + Formatting.ReplaceApos(DescriptionDisplayValue) + "' " +
                    "WHERE Ranges_Id = " + Convert.ToString(Id);

                // RangeGroups_Id is not in the SET list, so this cannot move a range to another
                // group; that takes a delete and a fresh InsertRange. An id that matches nothing
                // changes no row.
                return EasyData.Update(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Delete Ranges.
        /// </summary>
        /// <param name="Id"></param>
        public static Int32 DeleteRange(int Id)
        {
            Logger.LogDebug("RangesManager.DeleteRange");

            try
            {
                // Removes one range by its own id. The group row and any other ranges are left
                // alone, so deleting every range of a group does not delete the group.
                string query = "DELETE FROM Ranges WHERE Ranges_Id = " + Convert.ToString(Id);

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
