/*
 * Wraps calls to the Pipeline web service in static methods, and builds BIM import payloads from
 * scanned Revit elements that are either sent to the service or written to local tables.
 * AuthenticatePipeline reads the site path and credentials from settings, keeps the site path in a
 * shared static field and saves the returned signature to Settings.Default.PipelineSignature. The
 * other service wrappers pass both values on each call, so they rely on authentication having run
 * first. Import creation goes from an ElementCollector through ConvertProductsToPipeline into a
 * SharedBIMImport, which CreateBIMImportToPipeline sends and CreateBIMImportToLocal stores row by
 * row through the data-access managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ZENRERO.Pipeline.SharedLib;
using System.Collections.ObjectModel;
using ZENRERO.Revit.PipelineAPI.DataAccess.Tools;
using static ZENRERO.Revit.Helpers.Utils;
using ZENRERO.Revit.ScanningEngine;
using ZENRERO.Revit.Properties;
using PipelineIntegrator;
using ZENRERO.Revit.Business;
using ZENRERO.Revit.API.Models;
using ZENRERO.Revit.PipelineAPI.DataAccess;

namespace ZENRERO.Revit.PipelineAPI
{
    static class Pipeline
    {
        /// <summary>
        /// One shared service instance that every service wrapper below goes through.
        /// </summary>
        internal static IPipelineService pipelineService = new PipelineService();

        /// <summary>
        /// Assigned in this class only by AuthenticatePipeline. Until then it is null and is passed
        /// to the service as null.
        /// </summary>
        internal static string PipelineSitePath;

        /// <summary>
        /// Holds the last signature returned by the service. The wrappers here read the copy saved
        /// in settings, not this field.
        /// </summary>
        internal static string resourceSignature;

        /// <summary>
        /// Reports the outcome as a string instead of throwing. It returns "successful" whenever
        /// the signature call completes, even if the signature is blank, and otherwise returns
        /// "InvalidUser" or "InvalidSite".
        /// </summary>
        internal static string AuthenticatePipeline()
        {
            Logger.LogDebug("Pipeline.AuthenticatePipeline", null);
            // Set before the try block, so the site path is updated even when authentication then
            // fails.
            PipelineSitePath = Settings.Default.PipelineSitePath;
            try
            {
                string user = Settings.Default.PipelineUser;
                string pass = Settings.Default.PipelinePass;
                resourceSignature = pipelineService.GetResourceClientManagerSignature(PipelineSitePath, user, pass);
                // Saved to settings even when blank, because that saved copy is the value every
                // later wrapper sends.
                Settings.Default.PipelineSignature = resourceSignature;
                // A non-blank signature sets the stored version to an empty string, and a blank
                // one sets it to 0.0.0. GetVersion can later overwrite it with the version the
                // service reports.
                if (!string.IsNullOrWhiteSpace(resourceSignature))
                {
                    Settings.Default.CurrentPipelineVersion = "";
                }
                else//clear version
                {
                    Settings.Default.CurrentPipelineVersion = "0.0.0";
                }
                return "successful";
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex);
                string errorInfo = "";
                // Only a message equal to "invalid user", ignoring case (for example "Invalid
                // User"), maps to InvalidUser. Any other failure, including a user error worded
                // differently, is reported as InvalidSite.
                if (ex.Message.ToLower() == "invalid user")
                {
                    errorInfo = "InvalidUser";
                }
                else
                {
                    errorInfo = "InvalidSite";
                }
                Settings.Default.CurrentPipelineVersion = "0.0.0";
                return errorInfo;
            }
        }

        /// <summary>
        /// Converts the shared groups into models in the order the service returns them. For each
        /// shared option it adds an option model whose ParentCGM is set to the owning group's
        /// ImportComparisonGroups_Id.
        /// </summary>
        internal static ObservableCollection<ComparisonGroupModel> GetHouseComparisonGroupsFromPipeline(string houseId)
        {
            Logger.LogDebug("Pipeline.GetHouseComparisonGroupsFromPipeline", null);
            ObservableCollection<SharedComparisonGroup> compGroups;
            ObservableCollection<ComparisonGroupModel> orderedCGS = new ObservableCollection<ComparisonGroupModel>();
            compGroups = pipelineService.GetHouseComparisonGroupsFromPipeline(PipelineSitePath, Settings.Default.PipelineSignature, houseId);
            foreach (SharedComparisonGroup cg in compGroups)
            {
                ComparisonGroupModel model = new ComparisonGroupModel(cg);
                foreach (SharedComparisonGroupOption opt in cg.Options)
                {
                    ComparisonGroupOptionModel cgOptModel = new ComparisonGroupOptionModel
                    {
                        Id = opt.Id,
                        Condition = opt.Condition,
                        Group = opt.Group,
                        Code = opt.Code,
                        ParentCGM = cg.ImportComparisonGroups_Id
                    };
                    model.Options.Add(cgOptModel);
                }
                orderedCGS.Add(model);
            }
            return orderedCGS;
        }
            /// <summary>
            /// Keeps only the files whose SourceName equals the configured quantity source, then
            /// fills in product levels that came back blank.
            /// </summary>
            internal static ObservableCollection<SharedBIMImportFile> GetBIMImportFiles(string houseId)
        {
            Logger.LogDebug("Pipeline.GetBIMImportFiles", null);
            ObservableCollection<SharedBIMImportFile> files = pipelineService.GetBIMImportFiles(PipelineSitePath, Settings.Default.PipelineSignature, houseId);
            string source = Settings.Default.QtySrc;
            // Walks backwards so that a removal does not shift the indices still to be visited.
            // For example, with three files where only the middle one matches, index 2 and then
            // index 0 are removed and one file remains.
            for (int i = files.Count() - 1; i >= 0; i--)
            {
                if (files[i].SourceName != source)
                    files.Remove(files[i]);
            }
            foreach (var item in files)
            {
                if (item.BIMImport != null)
                {
                    foreach (var prod in item.BIMImport.Products)
                    {
                        // A blank Level is recovered from the first parameter named exactly LEVEL
                        // (case-sensitive), the same parameter ConvertProductsToPipeline writes
                        // when a product has a level. Products without such a parameter keep their
                        // blank level.
                        if (string.IsNullOrWhiteSpace(prod.Level) && prod.Parameters.Count > 0)
                        {
                            foreach (var p in prod.Parameters)
                            {
                                if (p.Name == "LEVEL")
                                {
                                    prod.Level = p.Value;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return files;
        }

        internal static SharedBIMImportPreview GetBIMImportPreview(string importId)
        {
            Logger.LogDebug("Pipeline.GetBIMImportPreview", null);
            return pipelineService.GetBIMImportPreview(PipelineSitePath, Settings.Default.PipelineSignature, importId);
        }

        /// <summary>
        /// Any reply that is not a whole number, such as an empty string or "2.5", yields 0. A
        /// reply of "3" yields 3.
        /// </summary>
        internal static int GetDeltaAsBuiltMaximumLevelComparison()
        {
            Logger.LogDebug("Pipeline.GetDeltaAsBuiltMaximumLevelComparison", null);
            int num = 0;
            if (Int32.TryParse(pipelineService.GetDeltaAsBuiltMaximumLevelComparison(PipelineSitePath, Settings.Default.PipelineSignature), out num))
            {
                return num;
            }
            else
            {
                return 0;
            }
        }

        internal static void DeleteComparisonGroup(string houseId, string compGroupId)
        {
            Logger.LogDebug("Pipeline.DeleteComparisonGroup", null);
            pipelineService.DeleteComparisonGroup(Pipeline.PipelineSitePath, Settings.Default.PipelineSignature, houseId, compGroupId);
        }

        internal static bool DeleteBIMImportById(string BIMImportId)
        {
            Logger.LogDebug("Pipeline.DeleteBIMImportById", null);
            return pipelineService.DeleteBIMImportById(PipelineSitePath, Settings.Default.PipelineSignature, BIMImportId);
        }

        /// <summary>
        /// Used by CreateBIMImportToPipeline; it returns the service's success flag unchanged.
        /// </summary>
        internal static bool SendProductsToPipeline(SharedBIMImport import)
        {
            Logger.LogDebug("Pipeline.SendProductsToPipeline", null);
            return pipelineService.SendProductsToPipeline(PipelineSitePath, Settings.Default.PipelineSignature, import);
        }

        /// <summary>
        /// Copies the model's header fields into a SharedComparisonGroup and rebuilds the option
        /// list from scratch. The house id is sent both inside the payload and as a separate
        /// argument.
        /// </summary>
        internal static string SetHouseComparisonGroupToPipeline(ComparisonGroupModel comparisonGroupModel)
        {
            Logger.LogDebug("Pipeline.SetHouseComparisonGroupToPipeline", null);
            SharedComparisonGroup model = new SharedComparisonGroup {
                Houses_Id = comparisonGroupModel.HouseId,
                ImportComparisonGroups_Id = comparisonGroupModel.Id,
                ImportComparisonGroups_CompareTo = comparisonGroupModel.CompareToId,
                ImportComparisonGroups_Condition = comparisonGroupModel.Condition,
                Options_Id = comparisonGroupModel.OptionsId
            };
            model.Options = new List<SharedComparisonGroupOption>();
            foreach (ComparisonGroupOptionModel item in comparisonGroupModel.Options)
            {
                // Each option is sent with Id 0 instead of the id held by the model option; only
                // its code, condition and group are carried over.
                SharedComparisonGroupOption cgOpt = new SharedComparisonGroupOption
                {
                    Code = item.Code,
                    Condition = item.Condition,
                    Group = item.Group,
                    Id = 0
                };
                model.Options.Add(cgOpt);
            }
            return pipelineService.SetHouseComparisonGroupToPipeline(PipelineSitePath, Settings.Default.PipelineSignature, comparisonGroupModel.HouseId, model);
        }
        internal static string InitiateComparisonInPipeline(SharedBIMImportCalculateComparisonData import)
        {
            Logger.LogDebug("Pipeline.InitiateComparisonInPipeline", null);
            return pipelineService.InitiateComparisonInPipeline(Pipeline.PipelineSitePath, Settings.Default.PipelineSignature, import);
        }

        /// <summary>
        /// Wraps each shared house in a HouseModel, keeping the service's order.
        /// </summary>
        internal static ObservableCollection<HouseModel> GetAllHousesFromPipeline()
        {
            Logger.LogDebug("Pipeline.GetAllHousesFromPipeline", null);
            ObservableCollection<SharedHouse> houses = pipelineService.GetAllHousesFromPipeline(PipelineSitePath, Settings.Default.PipelineSignature);
            ObservableCollection<HouseModel> housesM = new ObservableCollection<HouseModel>();

            foreach (SharedHouse house in houses)
            {
                HouseModel hModel = new HouseModel(house);
                housesM.Add(hModel);
            }
            return housesM;
        }

        internal static ObservableCollection<SharedStructuralHouseOption> GetStructuralHouseOptions(string houseId)
        {
            Logger.LogDebug("Pipeline.GetStructuralHouseOptions", null);
            return pipelineService.GetStructuralHouseOptions(PipelineSitePath, Settings.Default.PipelineSignature, houseId);
        }

        internal static ObservableCollection<SharedJob> GetAllJobsFromPipeline()
        {
            Logger.LogDebug("Pipeline.GetAllJobsFromPipeline", null);
            return pipelineService.GetAllActiveJobsFromPipeline(PipelineSitePath, Settings.Default.PipelineSignature, Settings.Default.PipelineUser);
        }

        internal static ObservableCollection<SharedJob> GetAllActiveJobsFromPipeline()
        {
            Logger.LogDebug("Pipeline.GetAllActiveJobsFromPipeline", null);
            return pipelineService.GetAllActiveJobsFromPipeline(PipelineSitePath, Settings.Default.PipelineSignature, Settings.Default.PipelineUser);
        }

        /// <summary>
        /// Overwrites the stored version with whatever string the service returns, replacing the
        /// empty or 0.0.0 value set during authentication.
        /// </summary>
        internal static void GetVersion()
        {
            Logger.LogDebug("Pipeline.GetVersion", null);
            string version = pipelineService.GetVersion(PipelineSitePath, Settings.Default.PipelineSignature);
            Settings.Default.CurrentPipelineVersion = version;
        }

        #region Pipeline Limitation
        /// <summary>
        /// True only when the code is longer than 50 characters: 50 characters passes and 51 fails.
        /// A null code throws, because Length is read directly.
        /// </summary>
        internal static bool CodeReachLimitationOfPipelineSite(string code)
        {
            if(code.Length>50)//The maximum length is set to 50. If you want to change it. Please change all the length limitation in the PipelineSite.
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Same rule with a 100-character bound: 100 characters passes and 101 fails. A null name
        /// throws.
        /// </summary>
        internal static bool NameReachLimitationOfPipelineSite(string name)
        {
            if (name.Length > 100)//The maximum length is set to 100. If you want to change it. Please change all the length limitation in the PipelineSite.
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Convert List<Product> products to List<SharedBIMImportProduct> products
        /// </summary>
        /// <param name="ec"></param>
        /// <returns></returns>
        internal static List<SharedBIMImportProduct> ConvertProductsToPipeline(ElementCollector ec)
        {
            // Builds one shared product for each entry in ec.FullProducts, in the same order, with
            // one element-id entry per scanned unique id.
            Logger.LogDebug("Pipeline.ConvertProductsToPipeline", null);
            List<SharedBIMImportProduct> products = new List<SharedBIMImportProduct>();
            foreach (var origProd in ec.FullProducts)
            {
                SharedBIMImportProduct prod = new SharedBIMImportProduct();
                //converts origProd properties to prod properties
                prod.Name = origProd.Name;
                prod.Description = origProd.Desc;
                // The scanned ParameterValue becomes the level, which GetBIMImportFiles later
                // reads back from the LEVEL parameter.
                prod.Level = origProd.ParameterValue;
                prod.SKU = origProd.SKU;
                prod.Unit = origProd.Unit;
                prod.Quantity = Convert.ToDecimal(origProd.Quantity);
                prod.Use = origProd.Use;
                prod.Phase = origProd.Phase;
                prod.Style = origProd.Style;

                prod.ElementIds = new List<SharedBIMImportProductElementIds>();
                foreach(var uid in origProd.UniqueIds)
                {
                    SharedBIMImportProductElementIds idInfo = new SharedBIMImportProductElementIds {
                        Value = uid
                    };
                    prod.ElementIds.Add(idInfo);
                }

                // Left null on every product; configs and options are set on the import in the
                // Create methods instead.
                prod.Config = null;
                prod.Option = null;
                // A LEVEL parameter is attached only when a level exists. Otherwise Parameters
                // stays null, not an empty list, so readers must check for null.
                if (!string.IsNullOrWhiteSpace(prod.Level))
                {
                    prod.Parameters = new List<SharedBIMImportParameter>();
                    SharedBIMImportParameter parameter = new SharedBIMImportParameter
                    {
                        Name = "LEVEL",
                        Value = prod.Level
                    };
                    prod.Parameters.Add(parameter);
                }
                else
                {
                    prod.Parameters = null;
                }
                

                products.Add(prod);
            }

            return products;
        }

        /// <summary>
        /// Create BIM Import to Pipeline Portal from scanner
        /// </summary>
        /// <param name="_ec">ElementCollector object containing a List<Product> object of PipelineProd objects</param>
        /// <param name="_assetType">Asset Type (as found in Pipeline)</param>
        /// <param name="_assetName">Asset Name (as found in Pipeline)</param>
        /// <param name="_assetNumber">Asset Number (as found in Pipeline)</param>
        /// <param name="_assetID">Asset Unique Identifier (as found in Pipeline)</param>
        /// <param name="_config">Configuration object containing all information of selected configuration name and options</param>
        /// <returns>Success State (T/F)</returns>
        internal static bool CreateBIMImportToPipeline(ElementCollector _ec, string _assetType, string _assetName, string _assetNumber, int _assetID, Configuration _config, string _exportType)
        {
            // Assembles a SharedBIMImport from the scan and the selected configuration, then sends
            // it to the service and returns the service's result.
            Logger.LogDebug("Pipeline.CreateBIMImportToPipeline", null);
            SharedBIMImport import = new SharedBIMImport();
            import.AssetType = _assetType;
            import.AssetName = _assetName;
            import.AssetNumber = _assetNumber;
            import.ImportSourceType = "API_Call";
            import.SourceName = Settings.Default.QtySrc;
            // ImportType is chosen in two steps: "Job Start" for jobs, then overwritten by any
            // recognised export type. A job exported as "As Built" ends as "As Built". A job with
            // an unrecognised export type stays "Job Start", and a non-job with an unrecognised
            // type gets no value here.
            if (_assetType == "Job")
            {
                import.ImportType = "Job Start";
            }
            if (_exportType == "PlusMinus")
            {
                import.ImportType = "Pre-Import Modification";
            }
            else if (_exportType == "As Built")
            {
                import.ImportType = "As Built";
            }
            else if (_exportType == "No Modifications")
            {
                import.ImportType = "No Modifications";
            }

            import.Configs = new List<SharedBIMImportConfig>();
            // A config entry is added only when a configuration name was chosen, so Configs holds
            // zero or one item. Its options repeat the import-level option list built below.
            if (!string.IsNullOrWhiteSpace(_config.name))
            {
                SharedBIMImportConfig config = new SharedBIMImportConfig
                {
                    Code = _config.code,
                    Description = _config.description,
                    Name = _config.name
                };
                config.Options = new List<SharedBIMImportOption>();
                // Each option's Name is filled from its code, and the same mapping is used for the
                // import-level list.
                foreach (OptionInformation opt in _config.options)
                {
                    SharedBIMImportOption cOpt = new SharedBIMImportOption
                    {
                        Code = opt.code,
                        Name = opt.code,
                        Description = opt.description
                    };
                    config.Options.Add(cOpt);
                }
                import.Configs.Add(config);
            }
            import.Options = new List<SharedBIMImportOption>();
            // The import-level options are listed whether or not a configuration name was given.
            foreach (OptionInformation opt in _config.options)
            {
                SharedBIMImportOption opt2 = new SharedBIMImportOption
                {
                    Code = opt.code,
                    Name = opt.code,
                    Description = opt.description
                };
                import.Options.Add(opt2);
            }
            // "No Modifications" imports also carry a BASE option that has only its name set.
            if(import.ImportType ==("No Modifications"))
            {
                SharedBIMImportOption opt2 = new SharedBIMImportOption
                {
                    Name = "BASE"
                };
                import.Options.Add(opt2);
            }
            import.Products = ConvertProductsToPipeline(_ec);
            return SendProductsToPipeline(import);
        }
        /// <summary>
        /// Create BIM Import to LOCAL Pipeline from scanner
        /// </summary>
        /// <param name="_ec">ElementCollector object containing a List<Product> object of PipelineProd objects</param>
        /// <param name="_assetType">Asset Type (as found in Pipeline)</param>
        /// <param name="_assetName">Asset Name (as found in Pipeline)</param>
        /// <param name="_assetNumber">Asset Number (as found in Pipeline)</param>
        /// <param name="_assetID">Asset Unique Identifier (as found in Pipeline)</param>
        /// <param name="_config">Configuration object containing all information of selected configuration name and options</param>
        /// <returns>Success State (T/F)</returns>
        internal static bool CreateBIMImportToLocal(ElementCollector _ec, string _assetType, string _assetName, string _assetNumber, int _assetID, Configuration _config, string _exportType)
        {
            // Builds the same payload as CreateBIMImportToPipeline, without the BASE option, and
            // writes it to local tables instead of sending it. The import row is named with the
            // config name (or nothing), then "-", then the current short date and time.
            Logger.LogDebug("Pipeline.CreateBIMImportToLocal", null);
            SharedBIMImport import = new SharedBIMImport();
            import.AssetType = _assetType;
            import.AssetName = _assetName;
            import.AssetNumber = _assetNumber;
            import.ImportSourceType = "API_Call";
            import.SourceName = Settings.Default.QtySrc;
            // Numeric ids passed to InsertBIMImport, adjusted by the branches below. For example,
            // a job exported as PlusMinus gives 2, 2 and 1. A non-job "As Built" export keeps 1, 2
            // and 4, and "No Modifications" sets the type option to 8.
            int importTypeId = 1;
            int importPhaseId = 2;
            int importTypeOption = 4;
            int doNotUse = 2;

            if (_assetType == "Job")
            {
                import.ImportType = "Job Start";
                importTypeId = 2;
            }
            if (_exportType == "PlusMinus")
            {
                import.ImportType = "Pre-Import Modification";
                importTypeOption = 1;
            }
            else if (_exportType == "As Built")
            {
                import.ImportType = "As Built";
            }
            else if (_exportType == "No Modifications")
            {
                import.ImportType = "No Modifications";
                importTypeOption = 8;
            }

            import.Configs = new List<SharedBIMImportConfig>();
            if (!string.IsNullOrWhiteSpace(_config.name))
            {
                SharedBIMImportConfig config = new SharedBIMImportConfig
                {
                    Code = _config.code,
                    Description = _config.description,
                    Name = _config.name
                };
                config.Options = new List<SharedBIMImportOption>();
                foreach (OptionInformation opt in _config.options)
                {
                    SharedBIMImportOption cOpt = new SharedBIMImportOption
                    {
                        Code = opt.code,
                        Name = opt.code,
                        Description = opt.description
                    };
                    config.Options.Add(cOpt);
                }
                import.Configs.Add(config);
            }

            import.Options = new List<SharedBIMImportOption>();
            foreach (OptionInformation opt in _config.options)
            {
                SharedBIMImportOption opt2 = new SharedBIMImportOption
                {
                    Code = opt.code,
                    Name = opt.code,
                    Description = opt.description
                };
                import.Options.Add(opt2);
            }

            import.Products = ConvertProductsToPipeline(_ec);

            //insert the data to the db locally
            int BIMImportId = BIMImportManager.InsertBIMImport(importTypeId, importPhaseId, importTypeOption, _assetID, (import.Configs.Count > 0 ? import.Configs[0].Name : "") + "-" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString(), DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString(), doNotUse.ToString());
            // Holds the id of the last config inserted. Because Configs has at most one item, this
            // is that config's id, or 0 when no name was given or the insert returned 0. Every
            // product below is linked to this id.
            int BIMImportConfigId = 0;
            foreach (var config in import.Configs)
            {

                BIMImportConfigId = BIMImportConfigManager.InsertBIMImportConfig(BIMImportId, config.Name, config.Code, config.Description);
                if (config.Options.Count > 0)
                    foreach (var option in config.Options)
                    {
                        // Each option row is keyed to both the new import id and the config id
                        // just inserted, with "0" and an empty string as its last two values.
                        BIMImportOptionManager.InsertBIMImportOption(BIMImportId, option.Name, option.Abbreviation, option.Code, option.Condition, BIMImportConfigId, "0", "");
                    }
            }

            foreach (var prod in import.Products)
            {
                // Each product row uses the new import id, the shared config id and 0.
                // Manufacturer is not assigned in ConvertProductsToPipeline.
                int BIMImportProductId = BIMImportProductManager.InsertBIMImportProduct(BIMImportId, prod.Name, prod.Description, prod.Level, prod.SKU, prod.Unit, prod.Quantity, prod.Use, prod.Phase, prod.Style, BIMImportConfigId, 0, prod.Manufacturer);
                // Each scanned unique id becomes one element-id row under its product's new id.
                if (prod.ElementIds.Count > 0)
                    foreach (var eid in prod.ElementIds)
                    {
                        BIMImportProductElementIdsManager.InsertBIMImportElementIds(BIMImportProductId, eid.Value);

                    }
            }
            // The result does not depend on the ids the inserts return.
            return true;
        }
    }
}
