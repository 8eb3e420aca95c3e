/*
 * Manages rows of a BIMImportProduct table, where each row is tied to an import, a config and an
 * option by id and carries descriptive text fields and a quantity. Reads return all products, one
 * product as a DataRow, or the products of one import. Inserts return the new row id, and updates
 * rewrite every column. Deleting a product first clears its element id rows through
 * BIMImportProductElementIdsManager, so those rows go with the product. String values pass through
 * Formatting.ReplaceApos, and each method logs and swallows its exceptions, returning an empty
 * table, null or 0.
 */
using static ZENRERO.Revit.Helpers.Utils;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using System;
using System.Data;
using System.Globalization;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    internal class BIMImportProductManager
    {
        /// <summary>
        /// An empty result means either that there are no products or that the query failed.
        /// </summary>
        public static DataTable GetAll()
        {
            Logger.LogDebug("BIMImportProductManager.GetAll");

            try
            {
                var query = "SELECT * FROM BIMImportProduct";

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns the first match, or null when nothing matches or the query throws.
        /// </summary>
        public static DataRow GetBIMImportProductById(int BIMImportProduct_Id)
        {
            Logger.LogDebug("BIMImportProductManager.GetBIMImportProductById");

            try
            {
                string query = "SELECT * FROM BIMImportProduct WHERE BIMImportProduct_Id = " + BIMImportProduct_Id.ToString();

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
        /// Returns every product of one import, which may be none.
        /// </summary>
        public static DataTable GetBIMImportProductsByImportId(int BIMImport_Id)
        {
            Logger.LogDebug("BIMImportProductManager.GetBIMImportProductsByImportId");

            try
            {
                string query = "SELECT * FROM BIMImportProduct WHERE BIMImport_Id = " + BIMImport_Id.ToString();

                return EasyDataPL.FillTable(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return new DataTable();
            }
        }

        /// <summary>
        /// Quantity is a decimal here but a double in the update method, and both go through
        /// invariant-culture ToString. For example, under a culture with a comma decimal separator,
        /// 2.5 is still written as '2.5'.
        /// </summary>
        public static int InsertBIMImportProduct(int BIMImportId, string Name, string Description, string Level, string SKU, string Unit, decimal Quantity, string Use, string Phase, string Style, int BIMImportConfigId, int BIMImportOptionId, string Manufacturer)
        {
            Logger.LogDebug("BIMImportProductManager.InsertBIMImportProduct");

            try
            {
                // The column list and the VALUES list each hold thirteen entries in the same
                // order, so a new column must be added to both at the same position. The ids and
                // the quantity are quoted just like the text fields.
                var query = "INSERT INTO BIMImportProduct (BIMImport_Id, BIMImportProduct_Name, BIMImportProduct_Description, BIMImportProduct_Level, BIMImportProduct_SKU, BIMImportProduct_Unit, BIMImportProduct_Quantity, BIMImportProduct_Use, BIMImportProduct_Phase, BIMImportProduct_Style, BIMImportConfig_Id, BIMImportOption_Id, BIMImportProduct_Manufacturer) " +
                    "VALUES ('" + BIMImportId.ToString() + "', '" +
                    Formatting.ReplaceApos(Name) + "', '" +
                    Formatting.ReplaceApos(Description) + "', '" +
                    Formatting.ReplaceApos(Level) + "', '" +
                    Formatting.ReplaceApos(SKU) + "', '" +
                    Formatting.ReplaceApos(Unit) + "', '" +
                    Quantity.ToString(CultureInfo.InvariantCulture) + "', '" +
                    Formatting.ReplaceApos(Use) + "', '" +
                    Formatting.ReplaceApos(Phase) + "', '" +
                    Formatting.ReplaceApos(Style) + "', '" +
                    BIMImportConfigId.ToString() + "', '" +
                    BIMImportOptionId.ToString() + "', '" +
                    Formatting.ReplaceApos(Manufacturer) + "'); SELECT last_insert_rowid()";

                // The trailing SELECT last_insert_rowid() lets InsertPrimaryReturn hand back the
                // new product's id, and 0 signals that the insert threw.
                return EasyDataPL.InsertPrimaryReturn(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        /// <summary>
        /// Rewrites all thirteen data columns of the row with this Id, so any field meant to stay
        /// unchanged must be passed with its current value.
        /// </summary>
        public static int UpdateBIMImportProduct(int Id, int BIMImportId, string Name, string Description, string Level, string SKU, string Unit, double Quantity, string Use, string Phase, string Style, int BIMImportConfigId, int BIMImportOptionId, string Manufacturer)
        {
            Logger.LogDebug("BIMImportProductManager.UpdateBIMImportProduct");

            try
            {
                var query = "UPDATE BIMImportProduct SET " +
                    "BIMImport_Id = '" + BIMImportId.ToString() + "', " +
                    "BIMImportProduct_Name = '" + Formatting.ReplaceApos(Name) + "', " +
                    "BIMImportProduct_Description = '" + Formatting.ReplaceApos(Description) + "', " +
                    "BIMImportProduct_Level = '" + Formatting.ReplaceApos(Level) + "', " +
                    "BIMImportProduct_SKU = '" + Formatting.ReplaceApos(SKU) + "', " +
                    "BIMImportProduct_Unit = '" + Formatting.ReplaceApos(Unit) + "', " +
                    "BIMImportProduct_Quantity = '" + Quantity.ToString(CultureInfo.InvariantCulture) + "', " +
                    "BIMImportProduct_Use = '" + Formatting.ReplaceApos(Use) + "', " +
                    "BIMImportProduct_Phase = '" + Formatting.ReplaceApos(Phase) + "', " +
                    "BIMImportProduct_Style = '" + Formatting.ReplaceApos(Style) + "', " +
                    "BIMImportConfig_Id = '" + BIMImportConfigId.ToString() + "', " +
                    "BIMImportOption_Id = '" + BIMImportOptionId.ToString() + "', " +
                    "BIMImportProduct_Manufacturer = '" + Formatting.ReplaceApos(Manufacturer) + "' " +
                    "WHERE BIMImportProduct_Id = " + Id.ToString();

                return EasyDataPL.Update(query);
            }
            catch (Exception e)
            {
                Logger.LogWarning(e);
                return 0;
            }
        }

        /// <summary>
        /// Removes the product's element id rows first, then the product row itself.
        /// </summary>
        public static int DeleteBIMImportProduct(int Id)
        {
            Logger.LogDebug("BIMImportProductManager.DeleteBIMImportProduct");

            try
            {
                // Its result is not checked, and it catches its own exceptions and returns 0, so
                // the product delete below runs even if clearing the element ids fails. The
                // element id rows are removed even when no product with this Id exists.
                BIMImportProductElementIdsManager.DeleteBIMImportElementIdsByProductId(Id);

                var query = "DELETE FROM BIMImportProduct WHERE BIMImportProduct_Id = " + Id.ToString();

                // The returned count comes only from the product delete, not from the element id
                // delete.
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
