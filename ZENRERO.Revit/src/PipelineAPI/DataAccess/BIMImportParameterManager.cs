/*
 * Reads and writes name/value parameter rows in the BIMImportParameter table through EasyDataPL,
 * with each method building one SQL string and running it. Text values go through
 * Formatting.ReplaceApos before they are placed in quotes, and integer ids are joined in directly.
 * Every method catches any exception, logs a warning, and returns an empty table or 0, so a
 * failure looks like an empty result. Parameter rows outlive their product unless
 * DeleteBIMImportParameterByProductId is called, because the product delete removes only element
 * ids.
 */
using static ZENRERO.Revit.Helpers.Utils;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using System;
using System.Data;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    /// <summary>
    /// Name/value parameters tied to a product by BIMImportProduct_Id. The store does not create
    /// its table.
    /// </summary>
    internal class BIMImportParameterManager
    {
        public static DataTable GetAll()
        {
            Logger.LogDebug("BIMImportParameterManager.GetAll");

            try
            {
                var query = "SELECT * FROM BIMImportParameter";

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so a missing table reads the same as a
                // table with no rows.
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// An empty result means either that the product has no parameters or that the query
        /// failed, and callers cannot tell which.
        /// </summary>
        public static DataTable GetBIMImportParameterByProductId(int BIMImportProduct_Id)
        {
            Logger.LogDebug("BIMImportParameterManager.GetBIMImportParameterByProductId");

            try
            {
                // The id is an int, so the text holds only digits and perhaps a minus sign. For
                // example, product 42 gives WHERE BIMImportProduct_Id = 42.
                string query = "SELECT * FROM BIMImportParameter WHERE BIMImportProduct_Id = " + BIMImportProduct_Id.ToString();

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns the new parameter id, or 0 on failure.
        /// </summary>
        public static int InsertBIMImportParameter(int BIMImportProductId, string Name, string Value)
        {
            Logger.LogDebug("BIMImportParameterManager.InsertBIMImportParameter");

            try
            {
                // The insert and last_insert_rowid run in one command, so the value returned is
                // the id of this new row. That id is what UpdateBIMImportParameter and
                // DeleteBIMImportParameter take.
                var query = "INSERT INTO BIMImportParameter (BIMImportProduct_Id, BIMImportParameter_Name, BIMImportParameter_Value) " +
                    "VALUES ('" + BIMImportProductId.ToString() + "', '" +
                    Formatting.ReplaceApos(Name) + "', '" +
                    Formatting.ReplaceApos(Value) + "'); SELECT last_insert_rowid()";

                return EasyDataPL.InsertPrimaryReturn(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        /// <summary>
        /// Overwrites the product link, name and value together, so passing another product id
        /// moves the parameter to that product.
        /// </summary>
        public static int UpdateBIMImportParameter(int Id, int BIMImportProductId, string Name, string Value)
        {
            Logger.LogDebug("BIMImportParameterManager.UpdateBIMImportParameter");

            try
            {
                // A result of 0 covers both an id that matches no row and an error caught below.
                var query = "UPDATE BIMImportParameter SET " +
                    "BIMImportProduct_Id = '" + BIMImportProductId.ToString() + "', " +
                    "BIMImportParameter_Name = '" + Formatting.ReplaceApos(Name) + "', " +
                    "BIMImportParameter_Value = '" + Formatting.ReplaceApos(Value) + "' " +
                    "WHERE BIMImportParameter_Id = " + Id.ToString();

                return EasyDataPL.Update(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        public static int DeleteBIMImportParameter(int Id)
        {
            Logger.LogDebug("BIMImportParameterManager.DeleteBIMImportParameter");

            try
            {
                // Returns the count of removed rows, which is 0 when the id does not exist or the
                // delete fails.
                var query = "DELETE FROM BIMImportParameter WHERE BIMImportParameter_Id = " + Id.ToString();

                return EasyDataPL.Delete(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        /// <summary>
        /// Removes every parameter for the product and returns how many rows went.
        /// </summary>
        public static int DeleteBIMImportParameterByProductId(int ProductId)
        {
            Logger.LogDebug("BIMImportParameterManager.DeleteBIMImportParameterByProductId");

            try
            {
                // For product 7, this removes every parameter of product 7. Call it along with
                // DeleteBIMImportProduct to avoid leaving parameters that point at a product that
                // is gone.
                var query = "DELETE FROM BIMImportParameter WHERE BIMImportProduct_Id = " + ProductId.ToString();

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
