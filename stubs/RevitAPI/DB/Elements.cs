// Stand-in for Revit's API (RevitAPI.dll): elements and their classes.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class Element : IDisposable
    {
        internal long ElementIdValue;
        internal bool Deleted;
        internal string UniqueIdValue;
        internal BuiltInCategory CategoryValue = BuiltInCategory.INVALID;
        internal long TypeIdValue = -1;
        internal long LevelIdValue = -1;
        internal long DesignOptionIdValue = -1;
        internal long PhaseCreatedValue = -1;
        internal long PhaseDemolishedValue = -1;
        internal long HostIdValue = -1;
        internal long OwnerViewIdValue = -1;
        internal readonly List<Parameter> ParameterList = new List<Parameter>();
        internal readonly List<MaterialQuantity> Materials = new List<MaterialQuantity>();
        internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
        internal BoundingBoxXYZ Box;

        public Document Document { get; internal set; }
        public ElementId Id => new ElementId(ElementIdValue);
        public string UniqueId => UniqueIdValue;
        public virtual string Name { get; set; } = "";
        public bool IsValidObject => !Deleted;
        public Location Location { get; internal set; }
        public ElementId LevelId => new ElementId(LevelIdValue);
        public ElementId CreatedPhaseId => new ElementId(PhaseCreatedValue);
        public ElementId DemolishedPhaseId => new ElementId(PhaseDemolishedValue);
        public ElementId OwnerViewId => new ElementId(OwnerViewIdValue);
        public DesignOption DesignOption => Document?.GetElement(new ElementId(DesignOptionIdValue)) as DesignOption;

        public Category Category => CategoryValue == BuiltInCategory.INVALID ? null : Document?.Settings.Categories.get_Item(CategoryValue);

        public ElementId GetTypeId() => new ElementId(TypeIdValue);

        public ParameterSet Parameters => new ParameterSet(ParameterList);

        public ParameterMap ParametersMap => new ParameterMap(ParameterList);

        public Parameter LookupParameter(string name) => ParameterList.FirstOrDefault(p => p.Definition.Name == name);

        public IList<Parameter> GetParameters(string name) => ParameterList.Where(p => p.Definition.Name == name).ToList();

        // Revit's indexed properties, called as methods by the add-in.
        public Parameter get_Parameter(BuiltInParameter parameterId) => ParameterList.FirstOrDefault(p => p.BuiltIn == parameterId);

        /// <summary>
        /// The view argument is ignored and the same stored box is returned for every view, whereas
        /// Revit can give a view-specific box.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => Box;

        /// <summary>
        /// This always gives null in this stub, while Revit returns the geometry object the
        /// reference points to.
        /// </summary>
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => null;

        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
        {
            return Materials.Where(m => m.Paint == returnPaintMaterials).Select(m => new ElementId(m.MaterialId)).ToList();
        }

        public double GetMaterialArea(ElementId materialId, bool usePaintMaterial)
        {
            return Materials.Where(m => m.MaterialId == materialId.Value && m.Paint == usePaintMaterial).Sum(m => m.Area);
        }

        public double GetMaterialVolume(ElementId materialId)
        {
            return Materials.Where(m => m.MaterialId == materialId.Value && !m.Paint).Sum(m => m.Volume);
        }

        public Entity GetEntity(Schema schema)
        {
            return Entities.TryGetValue(schema.GUID, out Entity entity) ? entity.Copy() : new Entity();
        }

        /// <summary>
        /// Revit allows this only inside an open transaction. This stub stores the entity at any
        /// time and records an undo step only when a transaction is open.
        /// </summary>
        public void SetEntity(Entity entity)
        {
            Guid guid = entity.Schema.GUID;
            Entities.TryGetValue(guid, out Entity old);
            Entities[guid] = entity.Copy();
            Document?.Undo?.Add(() => RestoreEntity(guid, old));
        }

        public bool DeleteEntity(Schema schema)
        {
            if (!Entities.TryGetValue(schema.GUID, out Entity old))
            {
                return false;
            }
            Entities.Remove(schema.GUID);
            Document?.Undo?.Add(() => RestoreEntity(schema.GUID, old));
            return true;
        }

        public void Dispose()
        {
        }

        private void RestoreEntity(Guid guid, Entity entity)
        {
            if (entity == null)
            {
                Entities.Remove(guid);
            }
            else
            {
                Entities[guid] = entity;
            }
        }
    }

    internal class MaterialQuantity
    {
        internal long MaterialId;
        internal double Area;
        internal double Volume;
        internal bool Paint;
    }

    public class ElementType : Element
    {
        public string FamilyName => LookupParameter("Family Name")?.AsString() ?? "";
    }

    public class FamilySymbol : ElementType
    {
        internal long FamilyIdValue = -1;

        public Family Family => Document?.GetElement(new ElementId(FamilyIdValue)) as Family;
    }

    public class GroupType : ElementType
    {
    }

    public class RevitLinkType : ElementType
    {
        // Full path of the linked model file; empty when not given.
        internal string LinkPath = "";
        internal Document LinkDocument;

        public LinkedFileStatus GetLinkedFileStatus()
        {
            if (LinkDocument == null && System.IO.File.Exists(LinkPath))
            {
                LinkDocument = RevitAPI.Model.ModelLoader.Load(Document.Application, LinkPath);
            }
            return LinkDocument != null ? LinkedFileStatus.Loaded : LinkedFileStatus.NotFound;
        }
    }

    public class Instance : Element
    {
    }

    public class FamilyInstance : Instance
    {
        internal long RoomIdValue = -1;
        internal long FromRoomIdValue = -1;
        internal long ToRoomIdValue = -1;
        internal long SuperComponentIdValue = -1;
        // The area this insert cuts from its host's Area; deleting the insert gives it back.
        internal double OpeningArea;

        public bool FacingFlipped { get; internal set; }
        public bool HandFlipped { get; internal set; }
        public FamilySymbol Symbol => Document?.GetElement(GetTypeId()) as FamilySymbol;
        public Element Host => Document?.GetElement(new ElementId(HostIdValue));
        public Room Room => Document?.GetElement(new ElementId(RoomIdValue)) as Room;
        public Room FromRoom => Document?.GetElement(new ElementId(FromRoomIdValue)) as Room;
        public Room ToRoom => Document?.GetElement(new ElementId(ToRoomIdValue)) as Room;
        public Element SuperComponent => Document?.GetElement(new ElementId(SuperComponentIdValue));
    }

    public class RevitLinkInstance : Instance
    {
        public Document GetLinkDocument()
        {
            RevitLinkType type = Document?.GetElement(GetTypeId()) as RevitLinkType;
            return type != null && type.GetLinkedFileStatus() == LinkedFileStatus.Loaded ? type.LinkDocument : null;
        }
    }

    public class HostObject : Element
    {
        /// <summary>
        /// All four flags are ignored: every element whose host id equals this one's is returned,
        /// where Revit would filter by these options.
        /// </summary>
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts)
        {
            return Document.Elements.Where(e => e.HostIdValue == ElementIdValue).Select(e => e.Id).ToList();
        }
    }

    public static class HostObjectUtils
    {
        // The in-memory model holds no faces.
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType side) => new List<Reference>();

        public static IList<Reference> GetTopFaces(HostObject hostObject) => new List<Reference>();
    }

    public class Wall : HostObject
    {
        public bool Flipped { get; internal set; }
    }

    public class Floor : HostObject
    {
    }

    public class Ceiling : HostObject
    {
    }

    public class RoofBase : HostObject
    {
    }

    public class WallSweep : HostObject
    {
    }

    public class Part : Element
    {
    }

    public class SpatialElement : Element
    {
        public string Number => LookupParameter("Number")?.AsString() ?? "";
        public double Area => LookupParameter("Area")?.AsDouble() ?? 0.0;
        public double Perimeter => LookupParameter("Perimeter")?.AsDouble() ?? 0.0;
        public Level Level => Document?.GetElement(LevelId) as Level;
    }

    public class Level : Element
    {
        public double Elevation => LookupParameter("Elevation")?.AsDouble() ?? 0.0;
    }

    public class Material : Element
    {
    }

    public class Phase : Element
    {
    }

    public class ProjectInfo : Element
    {
    }

    public class DesignOption : Element
    {
        public bool IsPrimary { get; internal set; }
    }

    public class Family : Element
    {
        internal BuiltInCategory FamilyCategoryValue = BuiltInCategory.INVALID;

        public Category FamilyCategory => FamilyCategoryValue == BuiltInCategory.INVALID ? null : Document?.Settings.Categories.get_Item(FamilyCategoryValue);
    }

    public class FillPatternElement : Element
    {
        internal bool IsSolidFill;

        public FillPattern GetFillPattern() => new FillPattern { IsSolidFill = IsSolidFill };
    }

    public class Dimension : Element
    {
        public FamilyParameter FamilyLabel { get; set; }
        public bool IsLocked { get; set; }
        public int NumberOfSegments => Segments.Size;
        public ReferenceArray References { get; } = new ReferenceArray();
        public DimensionSegmentArray Segments { get; } = new DimensionSegmentArray();
    }

    public class View : Element
    {
        private readonly Dictionary<long, OverrideGraphicSettings> overrides = new Dictionary<long, OverrideGraphicSettings>();

        public ViewType ViewType { get; internal set; } = ViewType.ThreeD;
        public bool IsTemplate { get; internal set; }

        // Ids isolated by IsolateElementsTemporary; empty when no temporary isolate is active.
        public ICollection<ElementId> TemporaryIsolatedElementIds { get; private set; } = new List<ElementId>();

        public bool IsInTemporaryViewMode(TemporaryViewMode mode)
        {
            // Only the hide/isolate mode is tracked here, and any other mode gives false, while
            // Revit also reports its other temporary modes.
            return mode == TemporaryViewMode.TemporaryHideIsolate && TemporaryIsolatedElementIds.Count > 0;
        }

        public void IsolateElementsTemporary(ICollection<ElementId> elementIds)
        {
            TemporaryIsolatedElementIds = new List<ElementId>(elementIds);
        }

        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            if (mode == TemporaryViewMode.TemporaryHideIsolate)
            {
                TemporaryIsolatedElementIds = new List<ElementId>();
            }
        }

        /// <summary>
        /// Revit requires an open transaction for this. The stub stores the settings at once and
        /// records no undo step, so a rollback keeps them.
        /// </summary>
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            overrides[elementId.Value] = overrideGraphicSettings;
        }

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId)
        {
            return overrides.TryGetValue(elementId.Value, out OverrideGraphicSettings settings) ? settings : new OverrideGraphicSettings();
        }
    }

    public class ViewSheet : View
    {
        public string SheetNumber => LookupParameter("Sheet Number")?.AsString() ?? "";
    }

    public class CurveElement : Element
    {
        public Curve GeometryCurve => (Location as LocationCurve)?.Curve;
    }

    public class ModelCurve : CurveElement
    {
    }

    public class ModelLine : ModelCurve
    {
    }

    public class ModelArc : ModelCurve
    {
    }

    public class ModelEllipse : ModelCurve
    {
    }

    public class ModelHermiteSpline : ModelCurve
    {
    }

    public class ModelNurbSpline : ModelCurve
    {
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        public double Volume => LookupParameter("Volume")?.AsDouble() ?? 0.0;
    }
}
