/*
 * Stores element id values for import products in a BIMImportProductElementIds table, with one row
 * per value keyed to a BIMImportProduct_Id. Reads select by a single product or by a set of
 * products through an IN list. Writes insert one value, rewrite one row, or delete either one row
 * or all rows of a product. BIMImportProductManager.DeleteBIMImportProduct calls the
 * delete-by-product method before it removes the product itself. As in the other managers, each
 * method logs a debug line and turns exceptions inside its try into a logged warning plus an empty
 * table or 0.
 */
using static ZENRERO.Revit.Helpers.Utils;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    internal class BIMImportProductElementIdsManager
    {
        /// <summary>
        /// Returns every value row for every product; an empty table also stands for a failed
        /// query.
        /// </summary>
        public static DataTable GetAll()
        {
            Logger.LogDebug("BIMImportProductElementIdsManager.GetAll");

            try
            {
                var query = "SELECT * FROM BIMImportProductElementIds";

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// Gets all Element Ids associated with the given productIds
        /// </summary>
        /// <param name="productIds">A list of product Ids</param>
        /// <returns>A DataTable of the returned data</returns>
        public static DataTable GetBIMImportElementIdsByProductIds(IEnumerable<int> productIds)
        {
            Logger.LogDebug("BIMImportProductElementIdsManager.GetBIMImportElementIdsByProductIds");

            // A null sequence returns an empty table without running a query.
            if (productIds == null)
            {
                return new DataTable();
            }

            // The ids are joined with commas to form the IN list, so {3, 7, 12} becomes IN
            // (3,7,12). This join runs before the try, so an exception thrown while enumerating
            // productIds reaches the caller.
            string productIdsStr = string.Join(",", productIds);

            // An empty sequence joins to an empty string, and the method returns an empty table
            // without querying.
            if (string.IsNullOrWhiteSpace(productIdsStr))
            {
                return new DataTable();
            }

            try
            {
                var query = $"SELECT * FROM BIMImportProductElementIds WHERE BIMImportProduct_Id IN ({productIdsStr})";

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// Single-product form; it returns the same rows that the IN query would return for a
        /// one-element list.
        /// </summary>
        public static DataTable GetBIMImportElementIdsByProductId(int BIMImportProduct_Id)
        {
            Logger.LogDebug("BIMImportProductElementIdsManager.GetBIMImportElementIdsByProductId");

            try
            {
                string query = "SELECT * FROM BIMImportProductElementIds WHERE BIMImportProduct_Id = " + BIMImportProduct_Id.ToString();

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// Adds one value row, writing the product id quoted and the value through ReplaceApos. The
        /// appended SELECT last_insert_rowid() supplies the new row's id for InsertPrimaryReturn to
        /// return, and 0 means the call threw.
        /// </summary>
        public static int InsertBIMImportElementIds(int BIMImportProductId, string Value)
        {
            Logger.LogDebug("BIMImportProductElementIdsManager.InsertBIMImportElementIds");

            try
            {
                var query = "INSERT INTO BIMImportProductElementIds (BIMImportProduct_Id, BIMImportProductElementIds_Value) " +
                    "VALUES ('" + BIMImportProductId.ToString() + "', '" +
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
        /// Both columns are rewritten for the row with this Id, so this call can move a value to
        /// another product as well as change the value.
        /// </summary>
        public static int UpdateBIMImportElementIds(int Id, int BIMImportProductId, string Value)
        {
            Logger.LogDebug("BIMImportProductElementIdsManager.UpdateBIMImportElementIds");

            try
            {
                var query = "UPDATE BIMImportProductElementIds SET " +
                    "BIMImportProduct_Id = '" + BIMImportProductId.ToString() + "', " +
                    "BIMImportProductElementIds_Value = '" + Formatting.ReplaceApos(Value) + "' " +
                    "WHERE BIMImportProductElementIds_Id = " + Id.ToString();

                return EasyDataPL.Update(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        public static int DeleteBIMImportElementIds(int Id)
        {
            Logger.LogDebug("BIMImportProductElementIdsManager.DeleteBIMImportElementIds");

            try
            {
                var query = "DELETE FROM BIMImportProductElementIds WHERE BIMImportProductElementIds_Id = " + Id.ToString();

                return EasyDataPL.Delete(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        /// <summary>
        /// Clears all value rows of one product in a single statement; a product that has no rows
        /// is not treated as an error.
        /// </summary>
        public static int DeleteBIMImportElementIdsByProductId(int ProductId)
        {
            Logger.LogDebug("BIMImportProductElementIdsManager.DeleteBIMImportElementIdsByProductId");

            try
            {
                var query = "DELETE FROM BIMImportProductElementIds WHERE BIMImportProduct_Id = " + ProductId.ToString();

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
