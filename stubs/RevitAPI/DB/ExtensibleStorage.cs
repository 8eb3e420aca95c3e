// Stand-in for Revit's API (RevitAPI.dll): extensible storage (schemas, fields, entities).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public = 1,
        Vendor = 2,
        Application = 3,
    }

    // Schemas live for the whole process, as in Revit.
    public class Schema : IDisposable
    {
        private static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();
        private readonly List<Field> fields;

        internal Schema(Guid guid, string name, AccessLevel read, AccessLevel write, List<Field> fields)
        {
            GUID = guid;
            SchemaName = name;
            ReadAccessLevel = read;
            WriteAccessLevel = write;
            this.fields = fields;
            foreach (Field field in fields)
            {
                field.Schema = this;
            }
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        public AccessLevel ReadAccessLevel { get; }
        public AccessLevel WriteAccessLevel { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (registry)
            {
                return registry.TryGetValue(guid, out Schema schema) ? schema : null;
            }
        }

        internal static void Register(Schema schema)
        {
            lock (registry)
            {
                if (registry.ContainsKey(schema.GUID))
                {
                    throw new InvalidOperationException("A schema with GUID " + schema.GUID + " already exists.");
                }
                registry[schema.GUID] = schema;
            }
        }

        public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);

        public IList<Field> ListFields() => new List<Field>(fields);

        public void Dispose()
        {
        }
    }

    public class Field : IDisposable
    {
        internal Field(string name, Type valueType, bool isArray)
        {
            FieldName = name;
            ValueType = valueType;
            IsArray = isArray;
        }

        internal bool IsArray { get; }

        public string FieldName { get; }
        public Type ValueType { get; }
        public Guid SubSchemaGUID { get; internal set; }
        public Schema Schema { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class FieldBuilder : IDisposable
    {
        internal FieldBuilder(Field field)
        {
            Field = field;
        }

        internal Field Field { get; }

        public FieldBuilder SetSubSchemaGUID(Guid guid)
        {
            Field.SubSchemaGUID = guid;
            return this;
        }

        public void Dispose()
        {
        }
    }

    public class SchemaBuilder : IDisposable
    {
        private readonly Guid guid;
        private readonly List<Field> fields = new List<Field>();
        private string name = "";
        private AccessLevel read = AccessLevel.Public;
        private AccessLevel write = AccessLevel.Public;

        public SchemaBuilder(Guid guid)
        {
            this.guid = guid;
        }

        public SchemaBuilder SetSchemaName(string schemaName)
        {
            name = schemaName;
            return this;
        }

        public SchemaBuilder SetReadAccessLevel(AccessLevel level)
        {
            read = level;
            return this;
        }

        public SchemaBuilder SetWriteAccessLevel(AccessLevel level)
        {
            write = level;
            return this;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => AddField(new Field(fieldName, fieldType, false));

        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => AddField(new Field(fieldName, fieldType, true));

        /// <summary>
        /// Revit's Finish throws when the builder is not ready, for instance when no valid schema
        /// name was set or a floating point field has no spec. This stub only checks that the GUID
        /// is not registered yet, so an empty name is accepted.
        /// </summary>
        public Schema Finish()
        {
            Schema schema = new Schema(guid, name, read, write, fields);
            Schema.Register(schema);
            return schema;
        }

        public void Dispose()
        {
        }

        private FieldBuilder AddField(Field field)
        {
            if (fields.Any(f => f.FieldName == field.FieldName))
            {
                throw new ArgumentException("The schema already has a field named '" + field.FieldName + "'.");
            }
            fields.Add(field);
            return new FieldBuilder(field);
        }
    }

    // Values by field name; an element keeps its own copy, as Revit does.
    public class Entity : IDisposable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Entity()
        {
        }

        public Entity(Schema schema)
        {
            Schema = schema ?? throw new ArgumentNullException(nameof(schema));
        }

        public Entity(Guid schemaGuid) : this(Schema.Lookup(schemaGuid))
        {
        }

        public Schema Schema { get; }

        public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;

        public bool IsValid() => Schema != null;

        public T Get<T>(Field field) => Get<T>(field.FieldName);

        public T Get<T>(string fieldName)
        {
            Field field = RequireField(fieldName);
            if (values.TryGetValue(field.FieldName, out object value))
            {
                if (value is List<Entity> list)
                {
                    return (T)(object)list.Select(e => e.Copy()).ToList();
                }
                return (T)value;
            }
            if (field.IsArray)
            {
                // An unset array field always yields an empty List<Entity> here, so reading it as
                // IList<int> or another list type throws InvalidCastException. Revit gives an
                // empty list of the requested type.
                return (T)(object)new List<Entity>();
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)"";
            }
            return default;
        }

        public void Set<T>(Field field, T value) => Set(field.FieldName, value);

        public void Set<T>(string fieldName, T value)
        {
            Field field = RequireField(fieldName);
            if (field.IsArray)
            {
                // Array fields here can only hold entities of the field's subschema, so an
                // IList<int> or IList<string> value throws ArgumentException. Revit also accepts
                // arrays of simple types.
                if (!(value is IList<Entity> list) || list.Any(e => e.SchemaGUID != field.SubSchemaGUID))
                {
                    throw new ArgumentException("Field '" + fieldName + "' holds entities of schema " + field.SubSchemaGUID + ".");
                }
                values[fieldName] = list.Select(e => e.Copy()).ToList();
                return;
            }
            if (typeof(T) != field.ValueType)
            {
                throw new ArgumentException("Field '" + fieldName + "' holds values of type " + field.ValueType.Name + ".");
            }
            values[fieldName] = value;
        }

        public void Dispose()
        {
        }

        internal Entity Copy()
        {
            Entity copy = Schema == null ? new Entity() : new Entity(Schema);
            foreach (KeyValuePair<string, object> pair in values)
            {
                copy.values[pair.Key] = pair.Value is List<Entity> list ? list.Select(e => e.Copy()).ToList() : pair.Value;
            }
            return copy;
        }

        private Field RequireField(string fieldName)
        {
            Field field = Schema?.GetField(fieldName);
            if (field == null)
            {
                throw new ArgumentException("The entity's schema has no field named '" + fieldName + "'.");
            }
            return field;
        }
    }
}
