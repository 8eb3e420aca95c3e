/*
 * Gets or creates the Revit extensible-storage schemas the add-in keeps its data under, each keyed
 * by a fixed GUID. Every method first asks Schema.Lookup for its GUID and returns the schema it
 * finds. Only when none exists does it build one with public read and write access and named
 * fields, then call Finish. Five schemas are containers: each has one array field of Entity whose
 * sub-schema GUID points at a child schema defined here, so parent and child GUIDs must stay in
 * step. The string constants hold shared names, so readers and writers spell them the same way.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using System;

namespace ZENRERO.Revit
{

    public static class MySchemas
    {
        /// <summary>
        /// Name of the array field in FileNameGenerationTypes that holds FileNamingType entities.
        /// </summary>
        public const string FileNamingTypesFieldName ="FileNamingTypes";
        public const string OptionSetCodeNamingType = "Option Set Code";
        public const string OptionSetNameNamingType = "Option Set Name";
        /// <summary>
        /// Serves as both the schema name and the string field name of FileNamingType.
        /// </summary>
        public const string FileNamingTypeSimpleField = "FileNamingType";
        /// <summary>
        /// Boolean field name shared by ProjectOptionMethod and FileType. FileNamingType writes the
        /// same text as a literal.
        /// </summary>
        public const string IsCheckedSimpleField = "IsChecked";

        /// <summary>
        /// Project-level asset record with a type, ID, code and name. IsPipelineHouseAvailability
        /// reads PipelineAssetType from the Project Information element and compares it with House.
        /// </summary>
        public static Schema PipelineAssetSchema()
        {
            // A schema found here is returned exactly as it was registered, so editing the fields
            // below changes nothing for it. A change to the fields needs a new GUID, and the same
            // holds for every method in this class.
            if (Schema.Lookup(new Guid("{B3DD2B71-7E09-4D08-A118-552ADB3BDC16}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{B3DD2B71-7E09-4D08-A118-552ADB3BDC16}"));
            else
            {

                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{B3DD2B71-7E09-4D08-A118-552ADB3BDC16}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("PipelineAsset");
                builder.AddSimpleField("PipelineAssetType", typeof(string));
                // Declared as int, so writers and readers must use the int type argument with
                // Entity.Set and Get for this field, while the other three fields are strings.
                builder.AddSimpleField("PipelineAssetID", typeof(int));
                builder.AddSimpleField("PipelineAssetCode", typeof(string));
                builder.AddSimpleField("PipelineAssetName", typeof(string));
                // Finish registers the schema under this GUID, so the next Lookup returns it
                // instead of building it again.
                return builder.Finish();
            }
        }

        /// <summary>
        /// One house entry: the same ID, code and name fields as PipelineAsset but without the
        /// type, plus LotSpecOptSetCode. PipelineMultiHouses uses it as the item schema of its
        /// array.
        /// </summary>
        public static Schema PipelineMultiHouseSchema()
        {
            if (Schema.Lookup(new Guid("{8e5f541f-36ec-4e29-941a-75fcd311b510}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{8e5f541f-36ec-4e29-941a-75fcd311b510}"));
            else
            {

                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{8e5f541f-36ec-4e29-941a-75fcd311b510}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("PipelineMultiHouse");
                builder.AddSimpleField("PipelineAssetID", typeof(int));
                builder.AddSimpleField("PipelineAssetCode", typeof(string));
                builder.AddSimpleField("PipelineAssetName", typeof(string));
                builder.AddSimpleField("LotSpecOptSetCode", typeof(string));
                return builder.Finish();
            }
        }

        /// <summary>
        /// Container holding a list of PipelineMultiHouse entities in an array field that shares
        /// the schema's name.
        /// </summary>
        public static Schema PipelineMultiHousesSchema()
        {
            if (Schema.Lookup(new Guid("{8323a7be-4839-4f12-84c6-bd2baf287ecc}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{8323a7be-4839-4f12-84c6-bd2baf287ecc}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{8323a7be-4839-4f12-84c6-bd2baf287ecc}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("PipelineMultiHouses");
                // The GUID given by SetSubSchemaGUID decides which schema every item in this array
                // must follow.
                FieldBuilder arrayField = builder.AddArrayField("PipelineMultiHouses", typeof(Entity));
                // Same GUID as in PipelineMultiHouseSchema. Changing one without the other breaks
                // the link between container and items.
                arrayField.SetSubSchemaGUID(new Guid("{8e5f541f-36ec-4e29-941a-75fcd311b510}"));
                return builder.Finish();
            }
        }

        /// <summary>
        /// Container whose Methods array holds ProjectOptionMethod entities.
        /// </summary>
        public static Schema ProjectOptionMethodsSchema()
        {
            if (Schema.Lookup(new Guid("{c83dfd08-60d7-487d-a43d-5019c0582256}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{c83dfd08-60d7-487d-a43d-5019c0582256}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{c83dfd08-60d7-487d-a43d-5019c0582256}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("ProjectOptionMethods");
                FieldBuilder arrayField = builder.AddArrayField("Methods", typeof(Entity));
                // Matches the GUID built in ProjectOptionMethodSchema.
                arrayField.SetSubSchemaGUID(new Guid("{1181a664-a0e0-4281-80ed-0bb8f2fd2fb8}"));
                return builder.Finish();
            }
        }

        /// <summary>
        /// One option method: its name and whether it is checked.
        /// </summary>
        public static Schema ProjectOptionMethodSchema()
        {
            if (Schema.Lookup(new Guid("{1181a664-a0e0-4281-80ed-0bb8f2fd2fb8}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{1181a664-a0e0-4281-80ed-0bb8f2fd2fb8}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{1181a664-a0e0-4281-80ed-0bb8f2fd2fb8}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("ProjectOptionMethod");
                builder.AddSimpleField("OptionMethodName", typeof(string));
                builder.AddSimpleField(IsCheckedSimpleField, typeof(bool));
                return builder.Finish();
            }
        }
        

        /// <summary>
        /// Container whose FileTypes array holds FileType entities, linked by the GUID used in
        /// FileTypeSchema.
        /// </summary>
        public static Schema FileGenerationTypesSchema()
        {
             if (Schema.Lookup(new Guid("{6a2784eb-c48b-470c-95ca-f6a1693011ef}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{6a2784eb-c48b-470c-95ca-f6a1693011ef}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{6a2784eb-c48b-470c-95ca-f6a1693011ef}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("FileGenerationTypes");
                FieldBuilder arrayField = builder.AddArrayField("FileTypes", typeof(Entity));
                arrayField.SetSubSchemaGUID(new Guid("{9fde44b0-ecbf-4506-8cec-88c6342661ed}"));
                return builder.Finish();
            }
        }

        /// <summary>
        /// One file type string together with its checked flag.
        /// </summary>
        public static Schema FileTypeSchema()
        {
            if (Schema.Lookup(new Guid("{9fde44b0-ecbf-4506-8cec-88c6342661ed}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{9fde44b0-ecbf-4506-8cec-88c6342661ed}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{9fde44b0-ecbf-4506-8cec-88c6342661ed}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("FileType");
                builder.AddSimpleField("FileType", typeof(string));
                builder.AddSimpleField(IsCheckedSimpleField, typeof(bool));
                return builder.Finish();
            }
        }

        /// <summary>
        /// Container whose array, named by FileNamingTypesFieldName, holds FileNamingType entities.
        /// </summary>
        public static Schema FileNameGenerationTypesSchema()
        {
            if (Schema.Lookup(new Guid("{FC033FA0-94D4-452C-86F7-AA0B454C3770}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{FC033FA0-94D4-452C-86F7-AA0B454C3770}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{FC033FA0-94D4-452C-86F7-AA0B454C3770}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("FileNameGenerationTypes");
                FieldBuilder arrayField = builder.AddArrayField(FileNamingTypesFieldName, typeof(Entity));
                arrayField.SetSubSchemaGUID(new Guid("{3C2928DB-CD64-473B-96E3-5D3308C56857}"));
                return builder.Finish();
            }
        }

        /// <summary>
        /// One naming type string with its checked flag. The schema, its string field and the
        /// constant all share the name FileNamingType.
        /// </summary>
        public static Schema FileNamingTypeSchema()
        {
            if (Schema.Lookup(new Guid("{3C2928DB-CD64-473B-96E3-5D3308C56857}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{3C2928DB-CD64-473B-96E3-5D3308C56857}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{3C2928DB-CD64-473B-96E3-5D3308C56857}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName(FileNamingTypeSimpleField);
                builder.AddSimpleField(FileNamingTypeSimpleField, typeof(string));
                // Same text as IsCheckedSimpleField, so a reader asking for IsChecked gets the
                // flag the same way on all three item schemas.
                builder.AddSimpleField("IsChecked", typeof(bool));
                return builder.Finish();
            }
        }

        /// <summary>
        /// One comparison group. Its IDs are stored as strings, and ComparisonGroupLevelNumber is
        /// the only int field, so it must be read and written as int.
        /// </summary>
        public static Schema ComparisonGroupSchema()
        {
            if (Schema.Lookup(new Guid("{4afe7128-3737-4c8b-b6c9-2dc088b71e7f}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{4afe7128-3737-4c8b-b6c9-2dc088b71e7f}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{4afe7128-3737-4c8b-b6c9-2dc088b71e7f}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("ComparisonGroup");
                builder.AddSimpleField("ComparisonGroupID", typeof(string));
                builder.AddSimpleField("ComparisonGroupCompareToId", typeof(string));
                builder.AddSimpleField("ComparisonGroupCompareToOptName", typeof(string));
                builder.AddSimpleField("ComparisonGroupCondition", typeof(string));
                builder.AddSimpleField("ComparisonGroupOptionId", typeof(string));
                builder.AddSimpleField("ComparisonGroupOptionName", typeof(string));
                builder.AddSimpleField("ComparisonGroupLSOptSetCode", typeof(string));
                builder.AddSimpleField("ComparisonGroupLevelNumber", typeof(int));

                return builder.Finish();
            }
        }

        /// <summary>
        /// Container whose ComparisonGroups array holds ComparisonGroup entities.
        /// </summary>
        public static Schema ComparisonGroupsSchema()
        {
            if (Schema.Lookup(new Guid("{6b6bf95c-1f2f-4f7c-a891-ef8a1ec43f76}")) != null)      // GUID of the existing schema
                return Schema.Lookup(new Guid("{6b6bf95c-1f2f-4f7c-a891-ef8a1ec43f76}"));
            else
            {
                SchemaBuilder builder =
                  new SchemaBuilder(new Guid("{6b6bf95c-1f2f-4f7c-a891-ef8a1ec43f76}"));
                builder.SetReadAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetWriteAccessLevel(Autodesk.Revit.DB.ExtensibleStorage.AccessLevel.Public);
                builder.SetSchemaName("ComparisonGroups");
                FieldBuilder arrayField = builder.AddArrayField("ComparisonGroups", typeof(Entity));
                arrayField.SetSubSchemaGUID(new Guid("{4afe7128-3737-4c8b-b6c9-2dc088b71e7f}"));
                return builder.Finish();
            }
        }
    }
}
