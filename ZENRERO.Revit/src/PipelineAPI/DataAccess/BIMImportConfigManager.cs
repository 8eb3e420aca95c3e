using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using System;
using System.Data;
using System.Linq;
using static ZENRERO.Revit.Helpers.Utils;

namespace ZENRERO.Revit.PipelineAPI.DataAccess
{
    class BIMImportConfigManager
    {
        /// <summary>
        /// Get All BIM Import Configuration
        /// </summary>
        /// <returns>Data Table containing all BIM Imports in Pipeline Tables</returns>
        public static DataTable GetAll()
        {
            Logger.LogDebug("BIMImportConfigManager.GetAll", null);
            try
            {
                return EasyDataPL.FillTable("SELECT * FROM BIMImportConfig");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        /// <summary>
        /// Get BIM Import Configuration by Id
        /// </summary>
        /// <param name="BIMImportConfig_Id">Primary Key of BIMImportConfig Row</param>
        /// <returns>DataRow containing BIMImportConfig information</returns>
        public static DataRow GetBIMImportConfigById(Int32 BIMImportConfig_Id)
        {
            Logger.LogDebug("BIMImportConfigManager.GetBIMImportConfigById", null);
            try
            {
                string sql = "SELECT * FROM BIMImportConfig WHERE BIMImportConfig_Id = " + BIMImportConfig_Id.ToString();
                DataTable tbl = EasyDataPL.FillTable(sql);
                if (tbl.Rows.Count < 1)
                    return null;
                else
                    return tbl.Rows[0];
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return null;
            }
        }

        /// <summary>
        /// Get BIM Import Configuration Options by BIM Import Id
        /// </summary>
        /// <param name="BIMImport_Id">Primary Key of BIMImport Row</param>
        /// <returns>Data Table containing all BIMImportConfigOptions in Pipeline Tables</returns>
        public static DataTable GetBIMImportConfigByImportId(Int32 BIMImport_Id)
        {
            Logger.LogDebug("BIMImportConfigManager.GetBIMImportConfigByImportId", null);
            try
            {
                string sql = "SELECT * FROM BIMImportConfig WHERE BIMImport_Id = " + BIMImport_Id.ToString();

                return EasyDataPL.FillTable(sql);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return new DataTable();
            }
        }

        /// <summary>
        /// Create New BIM Import Configuration
        /// </summary>
        /// <param name="BIMImportId">FK of ImportsConfigurations</param>
        /// <param name="Name">Configuration Name</param>
        /// <param name="Code">Configuration Code</param>
        /// <param name="Description">Configuration Description</param>
        /// <returns>New Primary Key Value or 0 if unsucessful</returns>
        public static int InsertBIMImportConfig(Int32 BIMImportId, string Name, string Code, string Description)
        {
            Logger.LogDebug("BIMImportConfigManager.InsertBIMImportConfig", null);
            try
            {
                string sql = "INSERT INTO BIMImportConfig (BIMImport_Id, BIMImportConfig_Name, BIMImportConfig_Code, BIMImportConfig_Description) " +
                        "VALUES ('" + BIMImportId.ToString() + "', '" + Formatting.ReplaceApos(Name ?? "") + "', '" + Formatting.ReplaceApos(Code ?? "") + "', '" + Formatting.ReplaceApos(Description ?? "") + "'); SELECT last_insert_rowid()";
                return EasyDataPL.InsertPrimaryReturn(sql);
            }
            catch (Exception ex)

            {
                Logger.LogWarning(ex);
                return 0;
            }
        }

        /// <summary>
        /// Update BIM Import Configuration
        /// </summary>
        /// <param name="Id">BIMImportConfig_Id to update</param>
        /// <param name="BIMImportId">FK of BIMImport Table</param>
        /// <param name="Name">Name of Configuration</param>
        /// <param name="Code">Code of Configuration</param>
        /// <param name="Description">Configuration Description</param>
        /// <returns>Success State (T/F)</returns>
        public static int UpdateBIMImportConfig(Int32 Id, Int32 BIMImportId, string Name, string Code, string Description)
        {
            Logger.LogDebug("BIMImportConfigManager.UpdateBIMImportConfig", null);
            try
            {
                string sql = "UPDATE BIMImportConfig SET BIMImport_Id = '" + BIMImportId.ToString() + "', BIMImportConfig_Name = '" + Formatting.ReplaceApos(Name) + "', BIMImportConfig_Code = '" + Formatting.ReplaceApos(Code) + "', BIMImportConfig_Description = '" + Formatting.ReplaceApos(Description) + "' " +
                             "WHERE BIMImportConfig_Id = " + Id.ToString();
                return EasyDataPL.Update(sql);

            }
            catch (Exception ex)

            {
                Logger.LogWarning(ex);
                return 0;
            }


        }

        /// <summary>
        /// Delete BIM Import Configuration
        /// </summary>
        /// <param name="Id">BIMImportConfig_Id to delete</param>
        /// <returns>Success State (T/F)</returns>
        public static int DeleteBIMImportConfig(Int32 Id)
        {
            Logger.LogDebug("BIMImportConfigManager.DeleteBIMImportConfig", null);
            try
            {
                return EasyDataPL.Delete("DELETE FROM BIMImportConfig WHERE BIMImportConfig_Id = " + Id.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                return 0;
            }

        }
    }
}
