/*
 * Availability checks for ribbon commands. XrayIsActiveAvailability enables a command only while
 * App.thisApp.IsActive is true and a document is open in the UI. IsPipelineHouseAvailability adds
 * two further gates: the Pipeline authentication call must answer successful, and the Project
 * Information element must carry a PipelineAsset entity whose PipelineAssetType is House.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace ZENRERO.Revit
{
    public class XrayIsActiveAvailability : IExternalCommandAvailability
    {

        /// <summary>
        /// Static, so IsPipelineHouseAvailability can reuse the same open-document test.
        /// </summary>
        public static bool IsActiveUIDocumentAvailable(UIApplication ui)
        {
            return (ui.ActiveUIDocument != null);
        }

        public bool IsCommandAvailable(UIApplication ui, CategorySet cs)
        {
            bool ret;
            if (App.thisApp.IsActive && IsActiveUIDocumentAvailable(ui))
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }

    }

    public class IsPipelineHouseAvailability : IExternalCommandAvailability
    {

        public bool IsCommandAvailable(UIApplication ui, CategorySet cs)
        {
            bool ret;

            if (App.thisApp.IsActive  && XrayIsActiveAvailability.IsActiveUIDocumentAvailable(ui))
            {
                string AuthenticatePipelineResult = PipelineAPI.Pipeline.AuthenticatePipeline();
                // The comparison ignores case, so Successful or SUCCESSFUL also pass. Any other
                // answer disables the command before the document is read.
                if (AuthenticatePipelineResult.ToLower() != "successful")
                {
                    return false;
                }
                
                Document d = ui.ActiveUIDocument.Document;
                FilteredElementCollector collector = new FilteredElementCollector(d);
                collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
                Element oProjInfo = collector.ToList<Element>()[0];

                string assetType;
                // If the element has no such entity, Get throws. The catch logs a warning and
                // falls back to an empty type, which leaves the command disabled.
                try
                {
                    Entity projectInfoPipelineAssetEntity = oProjInfo.GetEntity(MySchemas.PipelineAssetSchema());
                    assetType = projectInfoPipelineAssetEntity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType"));
                }
                catch (Exception ex)
                {
                    assetType = "";
                    Logger.LogWarning(ex);
                }

                bool myret = (assetType == "House");
                if(myret)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }

    }
}
