/*
 * Reads and writes condition groups and their links to conditions, which live in the
 * ConditionsToConditionGroups table. Every statement is built by string concatenation and run
 * through EasyData. Each method catches any exception, logs a warning and returns an empty table,
 * an empty collection or 0, so 0 stands for both "nothing affected" and "failed". Group rows and
 * link rows are written by separate methods: InsertConditionGroup returns the new id, which then
 * has to be passed to MapConditionToConditionGroup to attach a condition.
 */
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Data;
using System.Collections.ObjectModel;
using ZENRERO.Revit.DataAccess.Tools;
using ZENRERO.Revit.Business;

namespace ZENRERO.Revit.DataAccess
{
    /// <summary>
    /// Has no fields. Every method is static and works only through EasyData, so calls share no
    /// state here.
    /// </summary>
    class ConditionGroupsManager
    {
        /// <summary>
        /// Returns every column of ConditionGroups with no filter or ordering. On failure it
        /// returns a table with no columns and no rows.
        /// </summary>
        public static DataTable GetAll()
        {
            Logger.LogDebug("ConditionGroupsManager.GetAll");

            try
            {
                return EasyData.FillTable("SELECT * FROM ConditionGroups");

            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return new DataTable();
            }
        }

        /// <summary>
        /// Builds a ConditionGroup from each joined row. The row carries only the group id and name
        /// columns, so that is all the ConditionGroup constructor can read from it.
        /// </summary>
        public static ObservableCollection<ConditionGroup> GetAssignedConditionGroupsByConditionId(int Conditions_Id)
        {
            Logger.LogDebug("ConditionGroupsManager.GetAssignedConditionGroupsByConditionId");
            ObservableCollection<ConditionGroup> result = new ObservableCollection<ConditionGroup>();

            try
            {
                // Conditions_Id is not table-qualified. This works as long as only
                // ConditionsToConditionGroups has a column with that name.
                string sql = "SELECT ConditionGroups.ConditionGroups_Id, ConditionGroups.ConditionGroups_Name FROM ConditionsToConditionGroups" + 
                            " INNER JOIN ConditionGroups ON ConditionGroups.ConditionGroups_Id = ConditionsToConditionGroups.ConditionGroups_Id" +
                            " WHERE Conditions_Id = " + Conditions_Id.ToString();

                DataTable dt = EasyData.FillTable(sql);

                foreach (DataRow dr in dt.Rows)
                {
                    ConditionGroup g = new ConditionGroup(dr);

                    result.Add(g);
                }

                return result;
            }
            catch (Exception exc)
            {
                // On failure, any groups already added before the exception are still returned.
                Logger.LogWarning(exc);
                return result;
            }
        }
        /// <summary>
        /// Counts mapping rows client-side by loading them all. Duplicate mappings of the same
        /// condition are each counted.
        /// </summary>
        public static int GetConditionsCountByConditionGroupId(int ConditionGroups_Id)
        {
            Logger.LogDebug("ConditionGroupsManager.GetConditionsCountByConditionGroupId");

            try
            {
                // Only Conditions_Id is selected because nothing but the row count is used.
                string sql = "SELECT Conditions_Id FROM ConditionsToConditionGroups WHERE ConditionGroups_Id = " + ConditionGroups_Id.ToString();

                DataTable result = EasyData.FillTable(sql);

                return result.Rows.Count;
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                // The catch path returns 0.
                return 0;
            }
        }


        /// <summary>
        /// Apostrophes are doubled inline, so a name such as Walls' finish is stored from the
        /// literal 'Walls'' finish'. A null name concatenates as nothing and stores an empty name.
        /// The trailing last_insert_rowid() makes the call return the new ConditionGroups_Id.
        /// </summary>
        public static int InsertConditionGroup(string group)
        {
            Logger.LogDebug("ConditionGroupsManager.InsertConditionGroup");

            try
            {
                return EasyData.InsertPrimaryReturn("INSERT INTO ConditionGroups (ConditionGroups_Name) VALUES ('" + group?.Replace("'", "''") + "');SELECT last_insert_rowid()");
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }



        /// <summary>
        /// Nothing here checks whether the pair is already linked, so calling this twice with the
        /// same ids adds a second link row. The returned value is the rowid of the new link row,
        /// not either of the ids passed in.
        /// </summary>
        internal static int MapConditionToConditionGroup(int Conditions_Id, int ConditionGroups_Id)
        {
            Logger.LogDebug("ConditionGroupsManager.MapConditionToConditionGroup");

            try
            {
                string sql = "INSERT INTO ConditionsToConditionGroups (Conditions_Id, ConditionGroups_Id) " +
                            "VALUES (" + Conditions_Id.ToString() + ", " + ConditionGroups_Id.ToString() + " );SELECT last_insert_rowid()";
                return EasyData.InsertPrimaryReturn(sql);

            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// A null name stores an empty string, and quotes are doubled just as in
        /// InsertConditionGroup. An id with no matching row changes nothing, and the count from
        /// EasyData.Update is returned.
        /// </summary>
        public static int UpdateConditionGroup(int id, string name)
        {
            Logger.LogDebug("ConditionGroupsManager.UpdateConditionGroup");

            try
            {
                string sql = "UPDATE ConditionGroups SET ConditionGroups_Name = '" + name?.Replace("'", "''") + "' WHERE ConditionGroups_Id = " + id.ToString();
                return EasyData.Update(sql);

            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Only the group row is deleted, so any ConditionsToConditionGroups rows pointing at it
        /// remain in place.
        /// </summary>
        public static int DeleteConditionGroup(int id)
        {
            Logger.LogDebug("ConditionGroupsManager.DeleteConditionGroup");

            try
            {
                return EasyData.Delete("DELETE FROM ConditionGroups WHERE ConditionGroups_Id = " + id.ToString());
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Removes every mapping row for this pair, including duplicates.
        /// </summary>
        public static int UnmapConditionToConditionGroup(int Conditions_Id, int ConditionGroups_Id)
        {
            Logger.LogDebug("ConditionGroupsManager.UnmapConditionToConditionGroup");

            try
            {
                string sql = "DELETE FROM ConditionsToConditionGroups WHERE Conditions_Id = " + Conditions_Id.ToString()
                            + " AND ConditionGroups_Id = " + ConditionGroups_Id.ToString();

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
