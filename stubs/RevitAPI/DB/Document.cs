// Stand-in for Revit's API (RevitAPI.dll): the in-memory document, its categories and transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using RevitAPI.Model;

namespace Autodesk.Revit.DB
{
    public class Document : IDisposable
    {
        private readonly List<Element> elements = new List<Element>();
        private readonly Dictionary<long, Element> byId = new Dictionary<long, Element>();
        private readonly Dictionary<string, long> parameterIds = new Dictionary<string, long>();
        private long nextId = 1;
        private Settings settings;

        // Undo steps of the open transaction; null when no transaction is open.
        internal List<Action> Undo;
        internal List<ElementId> SelectedIds = new List<ElementId>();
        internal bool Metric;

        // An empty document in a new application; fill it with AddElement.
        public Document() : this(new Application(), "")
        {
            Application.ActiveDocument = this;
        }

        internal Document(Application application, string pathName)
        {
            Application = application;
            PathName = pathName ?? "";
            ParameterBindings = new BindingMap(this);
        }

        public Application Application { get; }
        public string PathName { get; internal set; }
        public string Title => PathName.Length == 0 ? "Project1" : Path.GetFileNameWithoutExtension(PathName);
        /// <summary>
        /// These are fixed values in this stub, giving false, false and true. In Revit, the first
        /// two report whether the document is stored in the cloud or is a family document, and
        /// IsValidObject turns false once the document is closed.
        /// </summary>
        public bool IsModelInCloud => false;
        public bool IsFamilyDocument => false;
        public bool IsValidObject => true;
        public BindingMap ParameterBindings { get; }
        public Settings Settings => settings ?? (settings = new Settings(this));

        /// <summary>
        /// Revit returns the view that is active in the user interface. This stub picks the first
        /// view that is neither a template nor a sheet, then falls back to any view, and gives null
        /// when there is none.
        /// </summary>
        public View ActiveView => elements.OfType<View>().FirstOrDefault(v => !v.IsTemplate && v.ViewType != ViewType.DrawingSheet)
            ?? elements.OfType<View>().FirstOrDefault();

        internal IEnumerable<Element> Elements => elements;

        public Units GetUnits() => new Units(Metric);

        public Element GetElement(ElementId id)
        {
            if (id is null)
            {
                return null;
            }
            byId.TryGetValue(id.Value, out Element element);
            return element;
        }

        public Element GetElement(string uniqueId) => elements.FirstOrDefault(e => e.UniqueId == uniqueId);

        public Element GetElement(Reference reference) => GetElement(reference?.ElementId);

        /// <summary>
        /// Revit refuses changes outside an open transaction and returns the ids of dependent
        /// elements deleted along with this one. This stub deletes at any time, records an undo
        /// step only inside a transaction, and returns just the given id.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            Element element = GetElement(elementId);
            if (element == null)
            {
                throw new ArgumentException("The element does not exist in the document.", nameof(elementId));
            }
            int index = elements.IndexOf(element);
            elements.RemoveAt(index);
            byId.Remove(element.ElementIdValue);
            element.Deleted = true;
            if (element is FamilyInstance insert && insert.OpeningArea > 0)
            {
                Parameter area = GetElement(new ElementId(insert.HostIdValue))?.LookupParameter("Area");
                area?.Set(area.AsDouble() + insert.OpeningArea);
            }
            Undo?.Add(() =>
            {
                elements.Insert(index, element);
                byId[element.ElementIdValue] = element;
                element.Deleted = false;
            });
            return new List<ElementId> { elementId };
        }

        /// <summary>
        /// This is empty in this stub, unlike Revit, which updates the model's dependent data here.
        /// </summary>
        public void Regenerate()
        {
        }

        public void Dispose()
        {
        }

        // Adds one element described as in the model file (see MODEL-FORMAT.md) and returns it.
        public Element AddElement(ModelElement data) => ModelLoader.AddElement(this, data);

        internal void Add(Element element, long id)
        {
            if (id <= 0)
            {
                id = nextId;
            }
            if (byId.ContainsKey(id))
            {
                throw new ArgumentException("Element id " + id + " is used twice.");
            }
            nextId = Math.Max(nextId, id + 1);
            element.Document = this;
            element.ElementIdValue = id;
            elements.Add(element);
            byId[id] = element;
        }

        internal long NewId() => nextId++;

        // Parameters that are not built in get one id per name, as Revit's parameter elements do.
        internal long ParameterId(string name)
        {
            if (!parameterIds.TryGetValue(name, out long id))
            {
                id = 900000000L + parameterIds.Count;
                parameterIds[name] = id;
            }
            return id;
        }
    }

    public class Settings : APIObject
    {
        /// <summary>
        /// The document argument is ignored. Each document gets its own copy of the fixed table
        /// below, which holds only some of Revit's categories.
        /// </summary>
        internal Settings(Document document)
        {
            Categories = new Categories(CategoryTable.Create());
        }

        public Categories Categories { get; }
    }

    public class CategoryNameMap : APIObject, IEnumerable
    {
        internal readonly List<Category> Items;

        internal CategoryNameMap(List<Category> items)
        {
            Items = items;
        }

        public int Size => Items.Count;

        public bool IsEmpty => Items.Count == 0;

        public Category this[string name] => Items.FirstOrDefault(c => c.Name == name);

        public bool Contains(string name) => Items.Any(c => c.Name == name);

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class Categories : CategoryNameMap
    {
        internal Categories(List<Category> items) : base(items)
        {
        }

        // Revit's indexed property, called as a method by the add-in.
        public Category get_Item(BuiltInCategory category) => Items.FirstOrDefault(c => c.BuiltInCategory == category);
    }

    public class Category : APIObject
    {
        internal Category(BuiltInCategory category, string name, bool hasMaterialQuantities, bool allowsBoundParameters)
        {
            BuiltInCategory = category;
            Id = new ElementId((long)category);
            Name = name;
            HasMaterialQuantities = hasMaterialQuantities;
            AllowsBoundParameters = allowsBoundParameters;
            // This is always empty, and Parent is always null here, while Revit categories can
            // have subcategories.
            SubCategories = new CategoryNameMap(new List<Category>());
        }

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public bool HasMaterialQuantities { get; }
        public bool AllowsBoundParameters { get; }
        public CategoryNameMap SubCategories { get; }
        public Category Parent => null;
    }

    internal static class CategoryTable
    {
        // Name, material quantities, bound parameters allowed.
        private static readonly Dictionary<BuiltInCategory, (string, bool, bool)> table = new Dictionary<BuiltInCategory, (string, bool, bool)>
        {
            { BuiltInCategory.OST_Walls, ("Walls", true, true) },
            { BuiltInCategory.OST_Windows, ("Windows", true, true) },
            { BuiltInCategory.OST_Doors, ("Doors", true, true) },
            { BuiltInCategory.OST_Floors, ("Floors", true, true) },
            { BuiltInCategory.OST_Roofs, ("Roofs", true, true) },
            { BuiltInCategory.OST_Ceilings, ("Ceilings", true, true) },
            { BuiltInCategory.OST_Lines, ("Lines", false, true) },
            { BuiltInCategory.OST_Furniture, ("Furniture", true, true) },
            { BuiltInCategory.OST_IOSModelGroups, ("Model Groups", false, true) },
            { BuiltInCategory.OST_Columns, ("Columns", true, true) },
            { BuiltInCategory.OST_Stairs, ("Stairs", true, true) },
            { BuiltInCategory.OST_StairsRailing, ("Railings", true, true) },
            { BuiltInCategory.OST_GenericAnnotation, ("Generic Annotations", false, true) },
            { BuiltInCategory.OST_GenericModel, ("Generic Models", true, true) },
            { BuiltInCategory.OST_Rooms, ("Rooms", false, true) },
            { BuiltInCategory.OST_CurtainWallPanels, ("Curtain Panels", true, true) },
            { BuiltInCategory.OST_CurtainWallMullions, ("Curtain Wall Mullions", true, true) },
            { BuiltInCategory.OST_Cornices, ("Wall Sweeps", true, true) },
            { BuiltInCategory.OST_Levels, ("Levels", false, true) },
            { BuiltInCategory.OST_DesignOptions, ("Design Options", false, false) },
            { BuiltInCategory.OST_Dimensions, ("Dimensions", false, false) },
            { BuiltInCategory.OST_Phases, ("Phases", false, false) },
            { BuiltInCategory.OST_Views, ("Views", false, true) },
            { BuiltInCategory.OST_RoomTags, ("Room Tags", false, false) },
            { BuiltInCategory.OST_Materials, ("Materials", false, true) },
            { BuiltInCategory.OST_Casework, ("Casework", true, true) },
            { BuiltInCategory.OST_ElectricalFixtures, ("Electrical Fixtures", true, true) },
            { BuiltInCategory.OST_LightingFixtures, ("Lighting Fixtures", true, true) },
            { BuiltInCategory.OST_MechanicalEquipment, ("Mechanical Equipment", true, true) },
            { BuiltInCategory.OST_PlumbingFixtures, ("Plumbing Fixtures", true, true) },
            { BuiltInCategory.OST_ProjectBasePoint, ("Project Base Point", false, true) },
            { BuiltInCategory.OST_StructuralFoundation, ("Structural Foundations", true, true) },
            { BuiltInCategory.OST_StructuralFraming, ("Structural Framing", true, true) },
            { BuiltInCategory.OST_StructuralColumns, ("Structural Columns", true, true) },
            { BuiltInCategory.OST_SpecialityEquipment, ("Specialty Equipment", true, true) },
            { BuiltInCategory.OST_RvtLinks, ("RVT Links", false, false) },
            { BuiltInCategory.OST_DetailComponents, ("Detail Items", false, true) },
            { BuiltInCategory.OST_Sheets, ("Sheets", false, true) },
            { BuiltInCategory.OST_ProjectInformation, ("Project Information", false, true) },
            { BuiltInCategory.OST_Areas, ("Areas", false, true) },
            { BuiltInCategory.OST_Parts, ("Parts", true, true) },
        };

        internal static List<Category> Create()
        {
            return table.Select(kv => new Category(kv.Key, kv.Value.Item1, kv.Value.Item2, kv.Value.Item3)).ToList();
        }
    }

    public class CategorySet : APIObject, IEnumerable
    {
        private readonly List<Category> items = new List<Category>();

        public int Size => items.Count;

        public bool IsEmpty => items.Count == 0;

        public bool Insert(Category category)
        {
            if (category == null || Contains(category))
            {
                return false;
            }
            items.Add(category);
            return true;
        }

        public bool Contains(Category category) => items.Any(c => c.Id == category.Id);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions options = new FailureHandlingOptions();

        public Transaction(Document document) : this(document, "")
        {
        }

        public Transaction(Document document, string name)
        {
            this.document = document;
            this.name = name;
        }

        public string GetName() => name;

        public TransactionStatus GetStatus() => status;

        public bool HasStarted() => status != TransactionStatus.Uninitialized;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public TransactionStatus Start() => Start(name);

        public TransactionStatus Start(string transactionName)
        {
            if (status != TransactionStatus.Uninitialized)
            {
                throw new InvalidOperationException("The transaction has already been started.");
            }
            if (document.Undo != null)
            {
                throw new InvalidOperationException("Another transaction is already open in the document.");
            }
            name = transactionName;
            document.Undo = new List<Action>();
            status = TransactionStatus.Started;
            return status;
        }

        /// <summary>
        /// Unlike Revit, committing here runs no failure processing, so a preprocessor set through
        /// SetFailureHandlingOptions is never called.
        /// </summary>
        public TransactionStatus Commit()
        {
            RequireStarted();
            document.Undo = null;
            status = TransactionStatus.Committed;
            return status;
        }

        /// <summary>
        /// Only steps recorded by Delete and by the entity methods on Element are undone; any other
        /// change made inside the transaction stays, whereas Revit rolls back every change.
        /// </summary>
        public TransactionStatus RollBack()
        {
            RequireStarted();
            List<Action> undo = document.Undo;
            document.Undo = null;
            for (int i = undo.Count - 1; i >= 0; i--)
            {
                undo[i]();
            }
            status = TransactionStatus.RolledBack;
            return status;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => options;

        public void SetFailureHandlingOptions(FailureHandlingOptions failureHandlingOptions)
        {
            options = failureHandlingOptions;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                RollBack();
            }
        }

        private void RequireStarted()
        {
            if (status != TransactionStatus.Started)
            {
                throw new InvalidOperationException("The transaction has not been started or has already ended.");
            }
        }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions : APIObject
    {
        private IFailuresPreprocessor preprocessor;
        private bool clearAfterRollback;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor)
        {
            preprocessor = failuresPreprocessor;
            return this;
        }

        public IFailuresPreprocessor GetFailuresPreprocessor() => preprocessor;

        public FailureHandlingOptions SetClearAfterRollback(bool clear)
        {
            clearAfterRollback = clear;
            return this;
        }

        public bool GetClearAfterRollback() => clearAfterRollback;
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }

    public class FailureMessageAccessor : APIObject
    {
        private readonly FailureDefinitionId id;
        private readonly FailureSeverity severity;
        private readonly string description;

        public FailureMessageAccessor(FailureDefinitionId id, FailureSeverity severity, string description)
        {
            this.id = id;
            this.severity = severity;
            this.description = description;
        }

        public FailureDefinitionId GetFailureDefinitionId() => id;

        public FailureSeverity GetSeverity() => severity;

        public string GetDescriptionText() => description;
    }

    public class FailuresAccessor : APIObject
    {
        private readonly List<FailureMessageAccessor> messages;

        public FailuresAccessor(IEnumerable<FailureMessageAccessor> messages)
        {
            this.messages = new List<FailureMessageAccessor>(messages);
        }

        public IList<FailureMessageAccessor> GetFailureMessages() => new List<FailureMessageAccessor>(messages);

        public void DeleteWarning(FailureMessageAccessor message) => messages.Remove(message);
    }
}
