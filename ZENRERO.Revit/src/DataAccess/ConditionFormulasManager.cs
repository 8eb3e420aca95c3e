/*
 * Provides create, read, update and delete access to the ConditionFormulas table, whose rows pair
 * a ConditionFormulas_Id with a formula string. Each method builds one SQL statement and passes it
 * to EasyData. On an exception it logs a warning and returns 0 or an empty DataTable, so callers
 * see no exception.
 */
using static ZENRERO.Revit.Helpers.Utils;
using System;
using System.Data;
using ZENRERO.Revit.DataAccess.Tools;
using ZENRERO.Revit.Business;

namespace ZENRERO.Revit.DataAccess
{
    class ConditionFormulasManager
    {
        public static DataTable GetAll()
        {
            Logger.LogDebug("ConditionFormulasManager.GetAll");

            try
            {
                return EasyData.FillTable("SELECT * FROM ConditionFormulas");

            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return new DataTable();
            }
        }
        /// <summary>
        /// Returns the row for one id as a DataTable. The numeric id is formatted directly into the
        /// WHERE clause.
        /// </summary>
        public static DataTable GetFormulaById(int Id)
        {
            Logger.LogDebug("ConditionFormulasManager.GetFormulaById");

            try
            {
                string sql = "SELECT * FROM ConditionFormulas WHERE ConditionFormulas_Id = " + Id.ToString();

                return EasyData.FillTable(sql);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return new DataTable();
            }
        }

        /// <summary>
        /// Escapes the formula with Formatting.ReplaceApos, inserts it and returns the new
        /// ConditionFormulas_Id, read back by last_insert_rowid in the same command.
        /// </summary>
        public static int InsertFormula(string Formula)
        {
            Logger.LogDebug("ConditionFormulasManager.InsertFormula");

            try
            {
                return EasyData.InsertPrimaryReturn("INSERT INTO ConditionFormulas (ConditionFormulas_Formula) VALUES ('" +
                    Formatting.ReplaceApos(Formula) + "'); SELECT last_insert_rowid()");

            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Replaces the formula text of one row, escaped the same way as on insert. Returns
        /// EasyData.Update's result, or 0 when the update throws.
        /// </summary>
        public static int UpdateFormula(int Id, string Formula)
        {
            Logger.LogDebug("ConditionFormulasManager.UpdateFormula");

            try
            {
                string update = "UPDATE ConditionFormulas SET ConditionFormulas_Formula = '" + Formatting.ReplaceApos(Formula)
                                + "' WHERE ConditionFormulas_Id = " + Id.ToString();

                return EasyData.Update(update);
            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }

        /// <summary>
        /// Deletes one formula by id. Returns EasyData.Delete's result, or 0 after logging if the
        /// delete throws.
        /// </summary>
        public static int DeleteFormula(int Id)
        {
            Logger.LogDebug("ConditionFormulasManager.DeleteFormula");

            try
            {
                return EasyData.Delete("DELETE FROM ConditionFormulas WHERE ConditionFormulas_Id = " + Id.ToString());

            }
            catch (Exception exc)
            {
                Logger.LogWarning(exc);
                return 0;
            }
        }
    }
}
