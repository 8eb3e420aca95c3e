// Stand-in for Revit's API (RevitAPI.dll): parameters, definitions, shared parameter files and bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Parameter : APIObject
    {
        private object value;

        internal Parameter(Element element, Definition definition, StorageType storageType, BuiltInParameter builtIn, object value)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
            BuiltIn = builtIn;
            this.value = value;
        }

        internal BuiltInParameter BuiltIn { get; }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; internal set; }
        public bool HasValue => value != null;
        public bool IsShared => Definition is ExternalDefinition;
        public ElementId Id => new ElementId(BuiltIn != BuiltInParameter.INVALID ? (long)BuiltIn : Element.Document.ParameterId(Definition.Name));

        public string AsString() => StorageType == StorageType.String ? (string)value : null;

        public int AsInteger() => StorageType == StorageType.Integer && value != null ? (int)value : 0;

        public double AsDouble() => StorageType == StorageType.Double && value != null ? (double)value : 0.0;

        public ElementId AsElementId() => StorageType == StorageType.ElementId && value != null ? new ElementId((long)value) : ElementId.InvalidElementId;

        public string AsValueString()
        {
            if (value == null)
            {
                return "";
            }
            switch (StorageType)
            {
                case StorageType.Double:
                    // Revit rounds to the accuracy set in the document's format options and can
                    // append a unit symbol. This stub always prints at most two decimals in
                    // invariant culture with no symbol, so 1.0 internal foot shown in millimetres
                    // gives 304.8.
                    double shown = UnitUtils.ConvertFromInternalUnits((double)value, DisplayUnit());
                    return shown.ToString("0.##", CultureInfo.InvariantCulture);
                case StorageType.Integer:
                    if (Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                    {
                        return (int)value == 0 ? "No" : "Yes";
                    }
                    return ((int)value).ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    Element target = Element.Document?.GetElement(new ElementId((long)value));
                    return target?.Name ?? "";
                case StorageType.String:
                    return (string)value;
                default:
                    return "";
            }
        }

        public bool Set(string text) => StorageType == StorageType.String && SetValue(text);

        public bool Set(int number) => StorageType == StorageType.Integer && SetValue(number);

        public bool Set(double number) => StorageType == StorageType.Double && SetValue(number);

        public bool Set(ElementId id) => StorageType == StorageType.ElementId && SetValue(id.Value);

        // Parses text as shown to the user: doubles in the document's display unit, Yes/No for booleans.
        public bool SetValueString(string text)
        {
            switch (StorageType)
            {
                case StorageType.String:
                    return SetValue(text);
                case StorageType.Integer:
                    if (Definition.GetDataType() == SpecTypeId.Boolean.YesNo && (text == "Yes" || text == "No"))
                    {
                        return SetValue(text == "Yes" ? 1 : 0);
                    }
                    return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) && SetValue(i);
                case StorageType.Double:
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)
                        && SetValue(UnitUtils.ConvertToInternalUnits(d, DisplayUnit()));
                case StorageType.ElementId:
                    return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id) && SetValue(id);
                default:
                    return false;
            }
        }

        private ForgeTypeId DisplayUnit()
        {
            Units units = Element.Document?.GetUnits() ?? new Units(false);
            return units.GetFormatOptions(Definition.GetDataType()).GetUnitTypeId();
        }

        private bool SetValue(object newValue)
        {
            // Revit throws InvalidOperationException when setting a read-only parameter and
            // rejects any change made outside an open transaction. This stub returns false for
            // read-only parameters and accepts changes at any time, adding an undo step only when
            // the document has an Undo list.
            if (IsReadOnly)
            {
                return false;
            }
            object old = value;
            value = newValue;
            Element.Document?.Undo?.Add(() => value = old);
            return true;
        }
    }

    public class ParameterSet : APIObject, IEnumerable
    {
        private readonly List<Parameter> items;

        public ParameterSet() : this(new List<Parameter>())
        {
        }

        internal ParameterSet(List<Parameter> items)
        {
            this.items = new List<Parameter>(items);
        }

        public int Size => items.Count;

        public bool IsEmpty => items.Count == 0;

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ParameterMap : APIObject, IEnumerable
    {
        private readonly List<Parameter> items;

        internal ParameterMap(List<Parameter> items)
        {
            this.items = new List<Parameter>(items);
        }

        public int Size => items.Count;

        public bool Contains(string name) => items.Any(p => p.Definition.Name == name);

        public Parameter this[string name]
        {
            get
            {
                Parameter parameter = items.FirstOrDefault(p => p.Definition.Name == name);
                if (parameter == null)
                {
                    throw new KeyNotFoundException("The element has no parameter named '" + name + "'.");
                }
                return parameter;
            }
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract class Definition : APIObject
    {
        private readonly ForgeTypeId dataType;

        protected Definition(string name, ForgeTypeId dataType)
        {
            Name = name;
            this.dataType = dataType ?? new ForgeTypeId();
        }

        public string Name { get; }

        public ForgeTypeId GetDataType() => dataType;

        /// <summary>
        /// Always an empty ForgeTypeId in this stub, whatever group the binding was inserted with.
        /// Revit returns the group the parameter is shown under.
        /// </summary>
        public ForgeTypeId GetGroupTypeId() => new ForgeTypeId();

        internal StorageType StorageTypeForData()
        {
            if (dataType == SpecTypeId.String.Text)
            {
                return StorageType.String;
            }
            if (dataType == SpecTypeId.Boolean.YesNo || dataType == SpecTypeId.Int)
            {
                return StorageType.Integer;
            }
            if (dataType == SpecTypeId.Area || dataType == SpecTypeId.Length || dataType == SpecTypeId.Volume || dataType == SpecTypeId.Number)
            {
                return StorageType.Double;
            }
            // Data types not listed above fall back to string storage in this stub, while Revit
            // stores specs such as angles or currency as doubles.
            return StorageType.String;
        }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId dataType, BuiltInParameter builtIn) : base(name, dataType)
        {
            BuiltInParameter = builtIn;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(ExternalDefinitionCreationOptions options, DefinitionGroup owner) : base(options.Name, options.Type)
        {
            GUID = options.GUID;
            Visible = options.Visible;
            Description = options.Description;
            OwnerGroup = owner;
        }

        public Guid GUID { get; }
        public bool Visible { get; }
        public string Description { get; }
        public DefinitionGroup OwnerGroup { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
        {
            Name = name;
            Type = dataType;
        }

        public string Name { get; set; }
        public ForgeTypeId Type { get; set; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public bool Visible { get; set; } = true;
        public string Description { get; set; } = "";
    }

    // A shared parameter file: the stand-in keeps its groups in memory, one object per file path.
    public class DefinitionFile : APIObject
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups();
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }
    }

    public class DefinitionGroups : APIObject, IEnumerable<DefinitionGroup>
    {
        private readonly List<DefinitionGroup> items = new List<DefinitionGroup>();

        public int Size => items.Count;

        public bool IsEmpty => items.Count == 0;

        public DefinitionGroup Create(string name)
        {
            DefinitionGroup group = get_Item(name);
            if (group == null)
            {
                group = new DefinitionGroup(name);
                items.Add(group);
            }
            return group;
        }

        // Revit's indexed property, called as a method by the add-in.
        public DefinitionGroup get_Item(string name) => items.FirstOrDefault(g => g.Name == name);

        public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup : APIObject
    {
        internal DefinitionGroup(string name)
        {
            Name = name;
            Definitions = new Definitions(this);
        }

        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : APIObject, IEnumerable<Definition>
    {
        private readonly DefinitionGroup owner;
        private readonly List<Definition> items = new List<Definition>();

        internal Definitions(DefinitionGroup owner)
        {
            this.owner = owner;
        }

        public int Size => items.Count;

        public bool IsEmpty => items.Count == 0;

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (get_Item(options.Name) != null)
            {
                throw new ArgumentException("A definition named '" + options.Name + "' already exists in the group.");
            }
            ExternalDefinition definition = new ExternalDefinition(options, owner);
            items.Add(definition);
            return definition;
        }

        // Revit's indexed property, called as a method by the add-in.
        public Definition get_Item(string name) => items.FirstOrDefault(d => d.Name == name);

        public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Binding : APIObject
    {
    }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories)
        {
            Categories = categories ?? new CategorySet();
        }

        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(null)
        {
        }

        public InstanceBinding(CategorySet categories) : base(categories)
        {
        }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding() : base(null)
        {
        }

        public TypeBinding(CategorySet categories) : base(categories)
        {
        }
    }

    // Binding a definition gives every element of the bound categories a parameter of that name, without a value.
    public class BindingMap : APIObject
    {
        private readonly Document document;
        private readonly Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();

        internal BindingMap(Document document)
        {
            this.document = document;
        }

        public int Size => bindings.Count;

        public bool Contains(Definition definition) => bindings.ContainsKey(definition.Name);

        public bool Insert(Definition definition, Binding binding) => Insert(definition, binding, new ForgeTypeId());

        public bool Insert(Definition definition, Binding binding, ForgeTypeId groupTypeId)
        {
            // Bindings are keyed by definition name here, so another definition with the same name
            // counts as already bound and Insert returns false. Revit's map is keyed by the
            // definition itself.
            if (bindings.ContainsKey(definition.Name) || !(binding is ElementBinding elementBinding))
            {
                return false;
            }
            bindings[definition.Name] = binding;
            bool forTypes = binding is TypeBinding;
            List<long> categories = elementBinding.Categories.Cast<Category>().Select(c => c.Id.Value).ToList();
            // Only elements that exist at this moment get the new parameter. In Revit the binding
            // also covers elements of those categories created later.
            List<Element> targets = document.Elements
                .Where(e => (e is ElementType) == forTypes && categories.Contains((long)e.CategoryValue) && e.LookupParameter(definition.Name) == null)
                .ToList();
            foreach (Element element in targets)
            {
                element.ParameterList.Add(new Parameter(element, definition, definition.StorageTypeForData(), BuiltInParameter.INVALID, null));
            }
            document.Undo?.Add(() =>
            {
                bindings.Remove(definition.Name);
                foreach (Element element in targets)
                {
                    element.ParameterList.RemoveAll(p => p.Definition == definition);
                }
            });
            return true;
        }
    }

    public class FamilyParameter : APIObject
    {
        internal FamilyParameter(string name, StorageType storageType, bool isInstance)
        {
            Name = name;
            StorageType = storageType;
            IsInstance = isInstance;
        }

        public string Name { get; }
        public StorageType StorageType { get; }
        public bool IsInstance { get; }
    }

    public class FamilyType : APIObject
    {
        internal readonly Dictionary<FamilyParameter, object> Values = new Dictionary<FamilyParameter, object>();

        internal FamilyType(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool HasValue(FamilyParameter parameter) => Values.ContainsKey(parameter);
    }

    // The family editor's parameter table: values are kept per family type.
    public class FamilyManager : APIObject
    {
        private readonly List<FamilyParameter> parameters = new List<FamilyParameter>();
        private readonly List<FamilyType> types = new List<FamilyType>();

        public FamilyManager()
        {
            CurrentType = NewType("Default");
        }

        public FamilyType CurrentType { get; set; }

        public FamilyType NewType(string typeName)
        {
            FamilyType type = new FamilyType(typeName);
            types.Add(type);
            return type;
        }

        // This overload makes a family type parameter of the given category: its values are element ids.
        public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, Category familyCategory, bool isInstance)
        {
            // The groupTypeId and familyCategory arguments are ignored, so the parameter records
            // neither group nor category, unlike Revit, which keeps both.
            if (parameters.Any(p => p.Name == parameterName))
            {
                throw new ArgumentException("A family parameter named '" + parameterName + "' already exists.");
            }
            FamilyParameter parameter = new FamilyParameter(parameterName, StorageType.ElementId, isInstance);
            parameters.Add(parameter);
            return parameter;
        }

        public void Set(FamilyParameter familyParameter, ElementId value) => SetValue(familyParameter, StorageType.ElementId, value);

        public void Set(FamilyParameter familyParameter, double value) => SetValue(familyParameter, StorageType.Double, value);

        public void Set(FamilyParameter familyParameter, int value) => SetValue(familyParameter, StorageType.Integer, value);

        public void Set(FamilyParameter familyParameter, string value) => SetValue(familyParameter, StorageType.String, value);

        private void SetValue(FamilyParameter familyParameter, StorageType storageType, object value)
        {
            if (familyParameter.StorageType != storageType)
            {
                throw new ArgumentException("The value does not match the storage type of '" + familyParameter.Name + "'.");
            }
            CurrentType.Values[familyParameter] = value;
        }
    }
}
