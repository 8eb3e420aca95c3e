/*
 * Command that opens the multi-house setup dialog and, on OK, stores the chosen houses on the
 * Project Information element in extensible storage. SavePipelineMultiHouses turns each house into
 * a child entity of the PipelineMultiHouseSchema, using the field names in ProjectInfoSchema. In
 * one transaction it then clears any stored PipelineMultiHouses entity and writes a new one only
 * when at least one house was given. Any exception is logged as critical and returned as Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using ZENRERO.Revit.PipelineAPI;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchPipelineMultiHouseSetup : IExternalCommand
    {
        /// <summary>
        /// Opens the multi-house setup; on OK the houses it holds are stored in the model.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Multi House Setup");
                Document doc = revit.Application.ActiveUIDocument.Document;
                Views.PipelineMultiHouseSetup win = new Views.PipelineMultiHouseSetup(doc);
                // A null or false dialog result skips the save, leaving the stored houses as they
                // were.
                if (win.ShowDialog().GetValueOrDefault())
                {
                    SavePipelineMultiHouses(doc, win.PipelineHouses);
                }
            }
            catch (Exception ex)
            {
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchPipelineMultiHouseSetup", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Replaces the PipelineMultiHouses entity on Project Information with one entry per house
        /// and its chosen option set. With no houses the entity is removed, so the model falls back
        /// to its single asset link.
        /// </summary>
        public static void SavePipelineMultiHouses(Document doc, IEnumerable<HouseModel> houses)
        {
            Logger.LogDebug("LaunchPipelineMultiHouseSetup.SavePipelineMultiHouses");
            Schema houseSchema = MySchemas.PipelineMultiHouseSchema();
            List<Entity> entities = new List<Entity>();
            foreach (HouseModel hm in houses)
            {
                Entity entity = new Entity(houseSchema);
                // HouseId is set without a fallback, while code, name and option-set code become
                // "" when null.
                entity.Set(ProjectInfoSchema.PipelineAssetID, hm.HouseId);
                entity.Set(ProjectInfoSchema.PipelineAssetCode, hm.Code ?? "");
                entity.Set(ProjectInfoSchema.PipelineAssetName, hm.Name ?? "");
                entity.Set(ProjectInfoSchema.LotSpecOptSetCode, hm.OptSet?.Code ?? "");
                entities.Add(entity);
            }

            Schema schema = MySchemas.PipelineMultiHousesSchema();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // Index 0 needs a Project Information element in the model; with none, the list
            // indexer throws and Execute's catch logs it.
            Element projInfo = collector.ToList()[0];

            using (Transaction t = new Transaction(doc, "Save Pipeline multi houses"))
            {
                t.Start();
                if (projInfo.GetEntity(schema).IsValid()) projInfo.DeleteEntity(schema);
                // Skipping SetEntity for an empty list is what leaves the model with no
                // PipelineMultiHouses entity after the delete above.
                if (entities.Count > 0)
                {
                    Entity entity = new Entity(schema);
                    entity.Set<IList<Entity>>(ProjectInfoSchema.PipelineMultiHouses, entities);
                    projInfo.SetEntity(entity);
                }
                t.Commit();
            }
        }
    }
}
