using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections.Generic;
using System.Linq;
using ZENRERO.Pipeline.SharedLib;
using ZENRERO.Revit.API.Models;
using ZENRERO.Revit.Business;

namespace ZENRERO.Revit.API
{
    /// <summary>
    /// Project values for the exported XML files, read from the Pipeline asset linked to the model
    /// (the PipelineAsset entity on Project Information), and the as-built adaptors.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The linked house's name; for a linked job, the name of the job's house. "" when no
        /// asset is linked.
        /// </summary>
        public static string getHouseNameFromProject(Document doc)
        {
            Logger.LogDebug("API.Utils.getHouseNameFromProject");
            Entity entity = GetPipelineAssetEntity(doc);
            if (!entity.IsValid())
            {
                return "";
            }
            return entity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
        }

        /// <summary>
        /// The linked house's plan number; "" when the model is linked to a job or to nothing.
        /// </summary>
        public static string getHouseCodeFromProject(Document doc)
        {
            Logger.LogDebug("API.Utils.getHouseCodeFromProject");
            return GetAssetCode(doc, "House");
        }

        /// <summary>
        /// The linked job's number; "" when the model is linked to a house or to nothing.
        /// </summary>
        public static string getJobCodeFromProject(Document doc)
        {
            Logger.LogDebug("API.Utils.getJobCodeFromProject");
            return GetAssetCode(doc, "Job");
        }

        /// <summary>
        /// The community code of the linked job. The model stores only the job's id, so the job is
        /// looked up in Pipeline; this throws when Pipeline cannot be reached. "" when the model
        /// is not linked to a job or the job has no community.
        /// </summary>
        public static string getCommunityCodeFromProject(Document doc)
        {
            Logger.LogDebug("API.Utils.getCommunityCodeFromProject");
            Entity entity = GetPipelineAssetEntity(doc);
            if (!entity.IsValid() || entity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType")) != "Job")
            {
                return "";
            }
            int jobId = entity.Get<int>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetID"));
            SharedJob job = PipelineAPI.Pipeline.GetAllJobsFromPipeline().FirstOrDefault(j => j.Id == jobId);
            if (job == null || job.Community == null)
            {
                return "";
            }
            return job.Community.CommunityCode ?? "";
        }

        /// <summary>
        /// PipelineAssetCode when the linked asset is of the given type, else "".
        /// </summary>
        private static string GetAssetCode(Document doc, string assetType)
        {
            Entity entity = GetPipelineAssetEntity(doc);
            if (!entity.IsValid() || entity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType")) != assetType)
            {
                return "";
            }
            return entity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
        }

        /// <summary>
        /// The PipelineAsset entity of the project information element; not valid when no asset
        /// was ever linked.
        /// </summary>
        private static Entity GetPipelineAssetEntity(Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            Element projInfo = collector.ToList()[0];
            return projInfo.GetEntity(MySchemas.PipelineAssetSchema());
        }

        /// <summary>
        /// Turns scanner results into the item types of the as-built XML.
        /// </summary>
        public static class Adaptors
        {
            public static IEnumerable<asbuilthouseConfigurationProduct> convertProductTypes(Products products)
            {
                return products.Select(p => new asbuilthouseConfigurationProduct
                {
                    name = p.Name,
                    product_description = p.Desc,
                    product_qnt = p.Quantity,
                    product_unit = p.Unit,
                    product_category = p.Category,
                    option_name = p.OptionName,
                    option_group = p.OptionGroup,
                    // As for the Pipeline upload, the parameter value is the level.
                    level = p.ParameterValue,
                    phase_code = p.Phase,
                    sku = p.SKU,
                    use = p.Use,
                    style = p.Style
                });
            }

            public static IEnumerable<asbuilthouseConfigurationOption> convertOptionNames(List<OptionInformation> options)
            {
                return options.Select(o => new asbuilthouseConfigurationOption
                {
                    code = o.code,
                    description = o.description
                });
            }
        }
    }
}
