using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using ZENRERO.Revit.DataAccess;
using ZENRERO.Revit.DataAccess.Tools;

namespace ZENRERO.Revit.Tests
{
    /// <summary>
    /// Model files in the stand-in's format (stubs/RevitAPI/MODEL-FORMAT.md), opened as Revit would.
    /// </summary>
    public static class TestModels
    {
        /// <summary>
        /// Writes the elements (anonymous objects named as in the model format) to folder/name.json and opens it;
        /// units "imperial" or "metric".
        /// </summary>
        public static Document Open(string folder, string name, string units, params object[] elements)
        {
            string path = Path.Combine(folder, name + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(new { units, elements }));
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        /// <summary>
        /// A parameter of a model element: spec "length", "area", ... or a text value.
        /// </summary>
        public static object P(string name, object value, string spec = null, string builtIn = null)
        {
            return new { name, value, spec, builtIn };
        }

        /// <summary>
        /// Links the model to a Pipeline house, as the Link Pipeline Asset button stores it.
        /// </summary>
        public static void LinkHouse(Document doc, int id, string code, string name)
        {
            Entity entity = new Entity(MySchemas.PipelineAssetSchema());
            entity.Set("PipelineAssetType", "House");
            entity.Set("PipelineAssetID", id);
            entity.Set("PipelineAssetCode", code);
            entity.Set("PipelineAssetName", name);
            ProjectInformation(doc).SetEntity(entity);
        }

        /// <summary>
        /// The model's generated file types, as the Settings window stores them.
        /// </summary>
        public static void FileTypes(Document doc, bool xml, bool excel)
        {
            var types = new List<Entity>();
            foreach (var (type, isChecked) in new[] { ("XML", xml), ("Excel", excel) })
            {
                Entity fileType = new Entity(MySchemas.FileTypeSchema());
                fileType.Set("FileType", type);
                fileType.Set("IsChecked", isChecked);
                types.Add(fileType);
            }
            Entity entity = new Entity(MySchemas.FileGenerationTypesSchema());
            entity.Set<IList<Entity>>("FileTypes", types);
            ProjectInformation(doc).SetEntity(entity);
        }

        private static Element ProjectInformation(Document doc)
        {
            return new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).FirstElement();
        }
    }

    /// <summary>
    /// Conditions and lookups put in the shared test database through the add-in's own managers;
    /// Dispose takes them out again, so they never reach another test's scan.
    /// </summary>
    public sealed class TestRows : IDisposable
    {
        private readonly List<string> undo = new List<string>();

        public static int ComponentId(string type) => ComponentsManager.GetComponentId(type);

        /// <summary>
        /// An active condition of a component (Components_Type), as the condition editor saves it.
        /// </summary>
        public int Condition(string component, string value, string name, string quantity, string unit = "", string desc = "",
            int round = 0, string parameterName = "", string parameterValue = "", int descSrc = 0)
        {
            int id = ConditionsManager.InsertCondition(ComponentId(component), 1, value, name, desc, descSrc, quantity, unit, round, parameterName, parameterValue, 0);
            undo.Add("DELETE FROM Conditions WHERE Conditions_Id = " + id);
            return id;
        }

        /// <summary>
        /// A new condition group holding the condition; returns the group's id.
        /// </summary>
        public int Group(int conditionId, string name)
        {
            int group = ConditionGroupsManager.InsertConditionGroup(name);
            ConditionGroupsManager.MapConditionToConditionGroup(conditionId, group);
            undo.Add("DELETE FROM ConditionsToConditionGroups WHERE ConditionGroups_Id = " + group);
            undo.Add("DELETE FROM ConditionGroups WHERE ConditionGroups_Id = " + group);
            return group;
        }

        public void GrossArea(int conditionId)
        {
            ScanningOptionsManager.MapConditionToScanningOption(1, conditionId);
            undo.Add("DELETE FROM ConditionsToScanningOptions WHERE Conditions_Id = " + conditionId);
        }

        /// <summary>
        /// A range group on a parameter mapped to the condition; ranges as (start, end, key measure, description).
        /// </summary>
        public void Ranges(int conditionId, string parameter, params (string start, string end, string km, string desc)[] ranges)
        {
            int group = RangeGroupsManager.InsertRangeGroup("Z7 " + parameter + " " + conditionId, parameter);
            RangeGroupsManager.MapConditionToRangeGroup(conditionId, group);
            foreach (var r in ranges)
            {
                RangesManager.InsertRange(group, 1, r.start, r.end, 1, 0, r.km, r.desc);
            }
            undo.Add("DELETE FROM Ranges WHERE RangeGroups_Id = " + group);
            undo.Add("DELETE FROM ConditionsToRangeGroups WHERE RangeGroups_Id = " + group);
            undo.Add("DELETE FROM RangeGroups WHERE RangeGroups_Id = " + group);
        }

        public void ComponentRound(string component, int round)
        {
            int id = ComponentId(component);
            undo.Add("UPDATE Components SET Components_Round = " + ComponentsManager.GetComponentRoundingValue(id) + " WHERE Components_Id = " + id);
            ComponentsManager.UpdateComponentRound(id, round);
        }

        public void TypeAlias(string component, string type, string alias)
        {
            TypeAliasManager.InsertAlias(ComponentId(component), type, alias);
            undo.Add("DELETE FROM TypeAlias WHERE TypeAlias_Alias = '" + alias + "'");
        }

        public void ParameterAlias(string component, string parameter, string alias)
        {
            ParameterAliasManager.InsertAlias(ComponentId(component), parameter, alias);
            undo.Add("DELETE FROM ParameterAlias WHERE ParameterAlias_Alias = '" + alias + "'");
        }

        public void LevelAlias(string level, string alias)
        {
            LevelAliasManager.InsertAlias(level, alias);
            undo.Add("DELETE FROM LevelAlias WHERE Name = '" + level + "'");
        }

        public void Handing(string component, string parameter, string left, string right)
        {
            SwingAliasManager.InsertAlias(ComponentId(component), parameter, left, right);
            undo.Add("DELETE FROM SwingAlias WHERE Name = '" + parameter + "'");
        }

        public void RoomAbbreviation(string room, string abbreviation)
        {
            RoomAbbreviationsManager.InsertRoom(room, abbreviation);
            undo.Add("DELETE FROM RoomAbbreviations WHERE RoomAbbreviations_Name = '" + room + "'");
        }

        public void Dispose()
        {
            foreach (string sql in undo)
            {
                EasyData.Update(sql);
            }
        }
    }
}
