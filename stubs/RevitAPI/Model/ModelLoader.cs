// Stand-in for Revit's API: the plain model file (MODEL-FORMAT.md) that replaces an .rvt file, and its loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace RevitAPI.Model
{
    public class ModelFile
    {
        public string Units { get; set; } = "imperial";
        public List<ModelElement> Elements { get; set; } = new List<ModelElement>();
    }

    public class ModelElement
    {
        public long Id { get; set; }
        public string UniqueId { get; set; }
        public string Class { get; set; } = "Element";
        public string Category { get; set; }
        public string Name { get; set; } = "";
        public long TypeId { get; set; } = -1;
        public long LevelId { get; set; } = -1;
        public long DesignOptionId { get; set; } = -1;
        public long? PhaseCreated { get; set; }
        public long PhaseDemolished { get; set; } = -1;
        public string Workset { get; set; }
        public long HostId { get; set; } = -1;
        public long OwnerViewId { get; set; } = -1;
        public double[] Point { get; set; }
        public double[][] Curve { get; set; }
        public double[][] Box { get; set; }
        public List<ModelParameter> Parameters { get; set; } = new List<ModelParameter>();
        public List<ModelMaterial> Materials { get; set; } = new List<ModelMaterial>();

        // Only read for the classes that have them.
        public long FamilyId { get; set; } = -1;
        public string FamilyCategory { get; set; }
        public long RoomId { get; set; } = -1;
        public long FromRoomId { get; set; } = -1;
        public long ToRoomId { get; set; } = -1;
        public long SuperComponentId { get; set; } = -1;
        public bool FacingFlipped { get; set; }
        public bool HandFlipped { get; set; }
        public double OpeningArea { get; set; }
        public bool Flipped { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsTemplate { get; set; }
        public string ViewType { get; set; }
        public bool IsSolidFill { get; set; }
        public string LinkPath { get; set; }
    }

    public class ModelParameter
    {
        public string Name { get; set; }
        public string Storage { get; set; }
        public object Value { get; set; }
        public string Spec { get; set; }
        public string BuiltIn { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class ModelMaterial
    {
        public long Id { get; set; }
        public double Area { get; set; }
        public double Volume { get; set; }
        public bool Paint { get; set; }
    }

    internal static class ModelLoader
    {
        private static readonly Dictionary<string, Type> classes = ElementClasses();

        private static readonly Dictionary<string, ForgeTypeId> specs = new Dictionary<string, ForgeTypeId>(StringComparer.OrdinalIgnoreCase)
        {
            { "area", SpecTypeId.Area },
            { "length", SpecTypeId.Length },
            { "volume", SpecTypeId.Volume },
            { "number", SpecTypeId.Number },
            { "integer", SpecTypeId.Int },
            { "yesno", SpecTypeId.Boolean.YesNo },
            { "text", SpecTypeId.String.Text },
        };

        internal static Document Load(Application application, string fileName)
        {
            string path = Path.GetFullPath(fileName);
            ModelFile model = JsonConvert.DeserializeObject<ModelFile>(File.ReadAllText(path));
            Document document = new Document(application, path);
            document.Metric = string.Equals(model.Units, "metric", StringComparison.OrdinalIgnoreCase);
            // Phases and views first, so other elements can default to them.
            foreach (ModelElement data in model.Elements.OrderBy(e => e.Class == "Phase" ? 0 : 1))
            {
                AddElement(document, data);
            }
            // Revit gives every hosted insert the host parameter (-1002108, the host's name); an
            // element with a hostId whose file lists none gets it here, once its host is loaded.
            foreach (Element insert in document.Elements.Where(e => e.HostIdValue >= 0 && e.get_Parameter((BuiltInParameter)(-1002108)) == null).ToList())
            {
                insert.ParameterList.Add(CreateParameter(insert, new ModelParameter { Name = "Host", Value = document.GetElement(new ElementId(insert.HostIdValue))?.Name, BuiltIn = "-1002108", ReadOnly = true }));
            }
            if (!document.Elements.OfType<View>().Any())
            {
                AddElement(document, new ModelElement { Class = "View", Category = "OST_Views", Name = "{3D}", ViewType = "ThreeD" });
            }
            return document;
        }

        internal static Element AddElement(Document document, ModelElement data)
        {
            if (!classes.TryGetValue(data.Class ?? "Element", out Type type))
            {
                throw new ArgumentException("Unknown element class '" + data.Class + "'.");
            }
            Element element = (Element)Activator.CreateInstance(type);
            element.Name = data.Name ?? "";
            element.CategoryValue = string.IsNullOrEmpty(data.Category) ? BuiltInCategory.INVALID : ParseEnum<BuiltInCategory>(data.Category);
            element.TypeIdValue = data.TypeId;
            element.LevelIdValue = data.LevelId;
            element.DesignOptionIdValue = data.DesignOptionId;
            element.PhaseDemolishedValue = data.PhaseDemolished;
            element.HostIdValue = data.HostId;
            element.OwnerViewIdValue = data.OwnerViewId;
            document.Add(element, data.Id);
            element.UniqueIdValue = data.UniqueId ?? "e0000000-0000-0000-0000-000000000000-" + element.ElementIdValue.ToString("x8");

            bool instance = !(element is ElementType) && !(element is Phase);
            element.PhaseCreatedValue = data.PhaseCreated ?? (instance ? DefaultPhase(document) : -1);
            foreach (ModelParameter parameter in data.Parameters ?? new List<ModelParameter>())
            {
                element.ParameterList.Add(CreateParameter(element, parameter));
            }
            if (instance && element.get_Parameter(BuiltInParameter.WORKSET_NAME) == null)
            {
                element.ParameterList.Add(CreateParameter(element, new ModelParameter { Name = "Workset", Value = data.Workset ?? "Main Model", BuiltIn = "WORKSET_NAME" }));
            }
            foreach (ModelMaterial material in data.Materials ?? new List<ModelMaterial>())
            {
                element.Materials.Add(new MaterialQuantity { MaterialId = material.Id, Area = material.Area, Volume = material.Volume, Paint = material.Paint });
            }
            SetGeometry(element, data);
            SetClassData(document, element, data);
            return element;
        }

        private static long DefaultPhase(Document document)
        {
            Phase phase = document.Elements.OfType<Phase>().FirstOrDefault();
            if (phase == null)
            {
                phase = (Phase)AddElement(document, new ModelElement { Class = "Phase", Category = "OST_Phases", Name = "New Construction" });
            }
            return phase.ElementIdValue;
        }

        private static Parameter CreateParameter(Element element, ModelParameter data)
        {
            ForgeTypeId spec = null;
            if (!string.IsNullOrEmpty(data.Spec))
            {
                spec = specs.TryGetValue(data.Spec, out ForgeTypeId known) ? known : new ForgeTypeId(data.Spec);
            }
            StorageType storage;
            if (!string.IsNullOrEmpty(data.Storage))
            {
                storage = ParseEnum<StorageType>(data.Storage);
            }
            else if (spec != null)
            {
                storage = spec == SpecTypeId.String.Text ? StorageType.String
                    : spec == SpecTypeId.Boolean.YesNo || spec == SpecTypeId.Int ? StorageType.Integer : StorageType.Double;
            }
            else
            {
                storage = data.Value is string ? StorageType.String
                    : data.Value is long || data.Value is bool ? StorageType.Integer
                    : data.Value is double ? StorageType.Double : StorageType.String;
            }
            if (spec == null)
            {
                spec = storage == StorageType.Double ? SpecTypeId.Number
                    : storage == StorageType.Integer ? SpecTypeId.Int
                    : storage == StorageType.String ? SpecTypeId.String.Text : new ForgeTypeId();
            }
            BuiltInParameter builtIn = string.IsNullOrEmpty(data.BuiltIn) ? BuiltInParameter.INVALID : ParseEnum<BuiltInParameter>(data.BuiltIn);
            Definition definition = new InternalDefinition(data.Name, spec, builtIn);
            return new Parameter(element, definition, storage, builtIn, ConvertValue(data.Value, storage)) { IsReadOnly = data.ReadOnly };
        }

        private static object ConvertValue(object value, StorageType storage)
        {
            if (value == null)
            {
                return null;
            }
            switch (storage)
            {
                case StorageType.Integer:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case StorageType.Double:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case StorageType.String:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }

        private static void SetGeometry(Element element, ModelElement data)
        {
            List<XYZ> points = new List<XYZ>();
            if (data.Point != null)
            {
                XYZ point = ToXYZ(data.Point);
                element.Location = new LocationPoint(point);
                points.Add(point);
            }
            else if (data.Curve != null && data.Curve.Length >= 2)
            {
                points.AddRange(data.Curve.Select(ToXYZ));
                Curve curve = points.Count == 2 ? new Line(points[0], points[1]) : new Curve(points);
                element.Location = new LocationCurve(curve);
            }
            if (data.Box != null && data.Box.Length == 2)
            {
                element.Box = new BoundingBoxXYZ { Min = ToXYZ(data.Box[0]), Max = ToXYZ(data.Box[1]) };
            }
            else if (points.Count > 0)
            {
                element.Box = new BoundingBoxXYZ
                {
                    Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                    Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
                };
            }
        }

        private static void SetClassData(Document document, Element element, ModelElement data)
        {
            switch (element)
            {
                case FamilyInstance instance:
                    instance.FacingFlipped = data.FacingFlipped;
                    instance.HandFlipped = data.HandFlipped;
                    instance.RoomIdValue = data.RoomId;
                    instance.FromRoomIdValue = data.FromRoomId;
                    instance.ToRoomIdValue = data.ToRoomId;
                    instance.SuperComponentIdValue = data.SuperComponentId;
                    instance.OpeningArea = data.OpeningArea;
                    break;
                case Wall wall:
                    wall.Flipped = data.Flipped;
                    break;
                case FamilySymbol symbol:
                    symbol.FamilyIdValue = data.FamilyId;
                    break;
                case Family family:
                    family.FamilyCategoryValue = string.IsNullOrEmpty(data.FamilyCategory) ? BuiltInCategory.INVALID : ParseEnum<BuiltInCategory>(data.FamilyCategory);
                    break;
                case DesignOption option:
                    option.IsPrimary = data.IsPrimary;
                    break;
                case View view:
                    view.IsTemplate = data.IsTemplate;
                    if (!string.IsNullOrEmpty(data.ViewType))
                    {
                        view.ViewType = ParseEnum<ViewType>(data.ViewType);
                    }
                    break;
                case FillPatternElement pattern:
                    pattern.IsSolidFill = data.IsSolidFill;
                    break;
                case RevitLinkType link:
                    string folder = Path.GetDirectoryName(document.PathName) ?? "";
                    link.LinkPath = string.IsNullOrEmpty(data.LinkPath) ? "" : Path.Combine(folder, data.LinkPath);
                    break;
            }
        }

        // Without WPF (as on Linux) the UI types fail to load; the element classes do not need them.
        private static Dictionary<string, Type> ElementClasses()
        {
            Type[] types;
            try
            {
                types = typeof(Element).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }
            return types.Where(t => t != null && typeof(Element).IsAssignableFrom(t)).ToDictionary(t => t.Name);
        }

        private static XYZ ToXYZ(double[] p) => new XYZ(p[0], p[1], p.Length > 2 ? p[2] : 0.0);

        private static T ParseEnum<T>(string text) where T : struct
        {
            if (!Enum.TryParse(text, out T value))
            {
                throw new ArgumentException("Unknown " + typeof(T).Name + " '" + text + "'.");
            }
            return value;
        }
    }
}
