/*
 * Command that opens the local comparison group setup dialog and, when the user confirms, writes
 * the groups it returns into extensible storage on the model's Project Information element.
 * SaveComparisonGroups builds one child entity per group from the ComparisonGroupSchema. Then,
 * inside a single transaction, it removes any existing ComparisonGroups entity and sets a new one
 * holding that list. An error anywhere ends as a logged critical exception and a Failed result.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using ZENRERO.Revit.DeltaComparison.Models;

namespace ZENRERO.Revit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [Transaction(TransactionMode.Manual)]
    public class LaunchLocalComparisonGroupSetup : IExternalCommand
    {
        /// <summary>
        /// Opens the local comparison group setup; on OK its groups are stored in the model.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            try
            {
                Logger.LogEvent("Pipeline Connect - Comparison Group Setup");
                Document doc = revit.Application.ActiveUIDocument.Document;
                Views.LocalComparisonGroupSetup win = new Views.LocalComparisonGroupSetup(doc);
                // GetValueOrDefault treats a null dialog result like false, so closing the window
                // without OK saves nothing.
                if (win.ShowDialog().GetValueOrDefault())
                {
                    // The flat list holds every group that has an option, sub-groups included;
                    // CompareToId links each to its parent.
                    SaveComparisonGroups(doc, win.ComparisonGroups);
                }
            }
            catch (Exception ex)
            {
                Logger.HandleAndLogCriticalException("Unhandled exception in LaunchLocalComparisonGroupSetup", ex);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Replaces the ComparisonGroups entity on Project Information with one entry per group.
        /// </summary>
        public static void SaveComparisonGroups(Document doc, IEnumerable<LocalComparisonGroupModel> groups)
        {
            Logger.LogDebug("LaunchLocalComparisonGroupSetup.SaveComparisonGroups");
            Schema groupSchema = MySchemas.ComparisonGroupSchema();
            List<Entity> entities = new List<Entity>();
            foreach (LocalComparisonGroupModel lcgm in groups)
            {
                Entity entity = new Entity(groupSchema);
                // Each string field falls back to "" when the model value is null, so every entry
                // carries all eight fields; a group without an option set stores an empty code.
                entity.Set("ComparisonGroupID", lcgm.Id ?? "");
                entity.Set("ComparisonGroupCompareToId", lcgm.CompareToId ?? "");
                entity.Set("ComparisonGroupCompareToOptName", lcgm.CompToOptName ?? "");
                entity.Set("ComparisonGroupCondition", lcgm.Condition ?? "");
                entity.Set("ComparisonGroupOptionId", lcgm.OptionsId ?? "");
                entity.Set("ComparisonGroupOptionName", lcgm.OptionName ?? "");
                entity.Set("ComparisonGroupLSOptSetCode", lcgm.OptSet?.Code ?? "");
                entity.Set("ComparisonGroupLevelNumber", lcgm.LevelNum);
                entities.Add(entity);
            }

            Schema schema = MySchemas.ComparisonGroupsSchema();
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_ProjectInformation);
            // The first Project Information element is taken; if the collector finds none, the
            // index throws and Execute reports the failure.
            Element projInfo = collector.ToList()[0];

            using (Transaction t = new Transaction(doc, "Save comparison groups"))
            {
                t.Start();
                // An existing entity is deleted only when it is valid, so the new list replaces
                // the stored groups; an empty groups list still writes an entity holding an empty
                // list, unlike the multi-house save.
                if (projInfo.GetEntity(schema).IsValid()) projInfo.DeleteEntity(schema);
                Entity entity = new Entity(schema);
                entity.Set<IList<Entity>>("ComparisonGroups", entities);
                projInfo.SetEntity(entity);
                t.Commit();
            }
        }
    }
}
