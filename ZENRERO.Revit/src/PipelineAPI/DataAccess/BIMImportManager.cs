/*
 * Reads and writes rows of the BIMImport table by building SQL text and handing it to EasyDataPL,
 * logging each call with Logger.LogDebug. Every method catches any exception, logs it as a warning
 * and returns a neutral value instead of throwing: an empty DataTable or null for reads, 0 for
 * writes. A caller therefore cannot tell an empty result from a failed query. Deleting an import
 * first removes its product, config, option and review rows through their own managers, then
 * removes the BIMImport row itself.
 */
using System;
using System.Linq;
using System.Data;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;


namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    class BIMImportManager
    {
        public static DataTable GetAll()
        {
            Logger.LogDebug("BIMImportManager.GetAll");
            try
            {
                return EasyDataPL.FillTable("SELECT * FROM BIMImport");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        public static DataRow GetBIMImportById(int BIMImport_Id)
        {
            Logger.LogDebug("BIMImportManager.GetBIMImportById");
            try
            {
                // Integer ids go straight into the WHERE clause. For example, 42 gives "WHERE
                // BIMImport_Id = 42".
                string query = "SELECT * FROM BIMImport WHERE BIMImport_Id = " + BIMImport_Id.ToString();
                DataTable dt = EasyDataPL.FillTable(query);
                // Only the first matching row is returned. No match gives null, the same value the
                // catch block returns on failure.
                if (dt.Rows.Count < 1)
                    return null;
                else
                    return dt.Rows[0];
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return null;
            }
        }

        public static DataTable GetBIMImportByHouseId(int House_Id)
        {
            Logger.LogDebug("BIMImportManager.GetBIMImportByHouseId");
            try
            {
                // The House_Id argument is matched against the BIMImport_AssetId column.
                string query = "SELECT * FROM BIMImport WHERE BIMImport_AssetId = " + House_Id.ToString();
                return EasyDataPL.FillTable(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        public static DataTable GetBIMImportsByImportType(int Type_Id)
        {
            Logger.LogDebug("BIMImportManager.GetBIMImportsByImportType");
            try
            {
                string query = "SELECT * FROM BIMImport WHERE BIMImportType_Id = " + Type_Id.ToString();
                return EasyDataPL.FillTable(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        public static int InsertBIMImport(int AssetTypeId, int SourceTypeId, int TypeId, int AssetId, string Name, string ImportDate, string SourceTypesId)
        {
            Logger.LogDebug("BIMImportManager.InsertBIMImport");
            try
            {
                // Every value, including the integers, is written as a quoted SQL literal, so
                // AssetTypeId 3 becomes '3'. The three strings pass through Formatting.ReplaceApos
                // before being placed between the quotes. The statement ends with SQLite's
                // last_insert_rowid() so the batch's final result is the id of the row just
                // inserted.
                string query = "INSERT INTO BIMImport " +
                    "(BIMImportAssetType_Id, BIMImportSourceType_Id, BIMImportType_Id, BIMImport_AssetId, BIMImport_Name, BIMImport_ImportDate, SourceTypes_Id) " +
                    "VALUES ('" +
                    AssetTypeId.ToString() + "', '" +
                    SourceTypeId.ToString() + "', '" +
                    TypeId.ToString() + "', '" +
                    AssetId.ToString() + "', '" +
                    ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Name) + "', '" +
                    ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(ImportDate) + "', '" +
                    ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(SourceTypesId) + "'); " + "SELECT last_insert_rowid()";

                // The new id comes from whatever InsertPrimaryReturn returns. If an exception is
                // thrown, 0 is returned instead.
                return EasyDataPL.InsertPrimaryReturn(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        public static int UpdateBIMImport(int Id, int AssetTypeId, int SourceTypeId, int TypeId, int AssetId, string Name, string ImportDate, string SourceTypesId)
        {
            Logger.LogDebug("BIMImportManager.UpdateBIMImport");
            try
            {
                // Every column except BIMImport_Id is overwritten, so a caller must pass the full
                // set of values, not only the changed ones. The string values pass through
                // ReplaceApos, as in the insert.
                string query = "UPDATE BIMImport SET BIMImportAssetType_Id = '" + AssetTypeId.ToString() +
                    "', BIMImportSourceType_Id = '" + SourceTypeId.ToString() +
                    "', BIMImportType_Id = '" + TypeId.ToString() +
                    "', BIMImport_AssetId = '" + AssetId.ToString() +
                    "', BIMImport_Name = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(Name) +
                    "', BIMImport_ImportDate = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(ImportDate) +
                    "', SourceTypes_Id = '" + ZENRERO.Revit.Helpers.Utils.Formatting.ReplaceApos(SourceTypesId) +
                    "'" +
                    " WHERE BIMImport_Id = " + Id.ToString();

                // Returns EasyDataPL.Update's result unchanged, or 0 if an exception is thrown.
                return EasyDataPL.Update(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        public static int DeleteBIMImport(int Id)
        {
            Logger.LogDebug("BIMImportManager.DeleteBIMImport");
            try
            {
                // Dependent rows are cleared in a fixed order before the parent row is deleted:
                // products, configs, options, then reviews. Each lookup returns a table of rows,
                // and each row's own id column feeds that manager's delete call.
                DataTable BIMImportProducts = BIMImportProductManager.GetBIMImportProductsByImportId(Id);
                foreach (DataRow row in BIMImportProducts.Rows)
                {
                    BIMImportProductManager.DeleteBIMImportProduct(Convert.ToInt32(row["BIMImportProduct_Id"]));
                }

                DataTable BIMImportConfigs = BIMImportConfigManager.GetBIMImportConfigByImportId(Id);
                foreach (DataRow row in BIMImportConfigs.Rows)
                {
                    BIMImportConfigManager.DeleteBIMImportConfig(Convert.ToInt32(row["BIMImportConfig_Id"]));
                }

                DataTable BIMImportOptions = BIMImportOptionManager.GetBIMImportOptionByImportId(Id);
                foreach (DataRow row in BIMImportOptions.Rows)
                {
                    BIMImportOptionManager.DeleteBIMImportOption(Convert.ToInt32(row["BIMImportOption_Id"]));
                }

                DataTable reviews = BIMImportReviewManager.GetByImportId(Id);
                foreach (DataRow row in reviews.Rows)
                {
                    BIMImportReviewManager.Delete(Convert.ToInt32(row["BIMImportReview_Id"]));
                }

                // The BIMImport row is deleted only after all four loops finish. If any child
                // deletion throws, the catch returns 0. Children already deleted stay deleted and
                // the parent row remains.
                string query = "DELETE FROM BIMImport WHERE BIMImport_Id = " + Id.ToString();
                return EasyDataPL.Delete(query);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }
        }
    }
}
