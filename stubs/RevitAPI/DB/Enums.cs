// Stand-in for Revit's API (RevitAPI.dll): enumerations, with Revit's member names and values.
namespace Autodesk.Revit.DB
{
    // Values are negative and unique: Enum.GetValues must not repeat one.
    public enum BuiltInCategory
    {
        /// <summary>
        /// Revit's enumeration has hundreds of categories, but this stub defines only these. So
        /// Enum.GetValues returns far fewer members, and Enum.Parse throws for any Revit category
        /// name that is missing here.
        /// </summary>
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_Lines = -2000051,
        OST_Furniture = -2000080,
        OST_IOSModelGroups = -2000095,
        OST_Columns = -2000100,
        OST_Stairs = -2000120,
        OST_StairsRailing = -2000126,
        OST_GenericAnnotation = -2000150,
        OST_GenericModel = -2000151,
        OST_Rooms = -2000160,
        OST_CurtainWallPanels = -2000170,
        OST_CurtainWallMullions = -2000171,
        OST_Cornices = -2000207,
        OST_Levels = -2000240,
        OST_DesignOptions = -2000248,
        OST_Dimensions = -2000260,
        OST_Phases = -2000270,
        OST_Views = -2000279,
        OST_RoomTags = -2000480,
        OST_Materials = -2000700,
        OST_Casework = -2001000,
        OST_ElectricalFixtures = -2001060,
        OST_LightingFixtures = -2001120,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_ProjectBasePoint = -2001271,
        OST_StructuralFoundation = -2001300,
        OST_StructuralFraming = -2001320,
        OST_StructuralColumns = -2001330,
        OST_SpecialityEquipment = -2001350,
        OST_RvtLinks = -2001352,
        OST_DetailComponents = -2002000,
        OST_Sheets = -2003100,
        OST_ProjectInformation = -2003101,
        OST_Areas = -2003200,
        OST_Parts = -2006000,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        // The add-in reads this one as (BuiltInParameter)(-1002108L) on doors and windows; its Revit name is not used.
        PARAM_1002108 = -1002108,
        FUNCTION_PARAM = -1001063,
        VIEW_FAMILY = -1011128,
        WORKSET_NAME = -1002061,
    }

    public enum StorageType
    {
        None = 0,
        Integer = 1,
        Double = 2,
        String = 3,
        ElementId = 4,
    }

    public enum ViewType
    {
        /// <summary>
        /// Revit's ViewType also has members that this stub lacks, such as EngineeringPlan and
        /// Walkthrough. Casting one of their values gives an unnamed enum value here.
        /// </summary>
        Undefined = 0,
        FloorPlan = 1,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        Schedule = 5,
        DrawingSheet = 6,
        ProjectBrowser = 7,
        Report = 8,
        DraftingView = 10,
        Legend = 11,
        SystemBrowser = 12,
        AreaPlan = 116,
        Section = 117,
        Detail = 118,
    }

    public enum TemporaryViewMode
    {
        RevealHiddenElements = 1,
        TemporaryHideIsolate = 2,
        WorksharingDisplay = 3,
        RevealConstraints = 4,
    }

    public enum ShellLayerType
    {
        Exterior = 0,
        Interior = 1,
    }

    public enum LinkedFileStatus
    {
        Invalid = 0,
        NotFound = 1,
        Loaded = 2,
        Unloaded = 3,
        LocallyUnloaded = 4,
        InClosedWorkset = 5,
        Imported = 6,
        NotLoaded = 7,
    }

    public enum WallFunction
    {
        Interior = 0,
        Exterior = 1,
        Foundation = 2,
        Retaining = 3,
        Soffit = 4,
        CoreShaft = 5,
    }

    public enum WallLocationLine
    {
        WallCenterline = 0,
        CoreCenterline = 1,
        FinishFaceExterior = 2,
        FinishFaceInterior = 3,
        CoreExterior = 4,
        CoreInterior = 5,
    }

    public enum FailureSeverity
    {
        None = 0,
        Warning = 1,
        Error = 2,
        DocumentCorruption = 3,
    }

    public enum FailureProcessingResult
    {
        Continue = 0,
        ProceedWithRollBack = 1,
        ProceedWithCommit = 2,
        WaitForUserInput = 3,
    }

    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3,
        Pending = 4,
        Error = 5,
        Proceed = 6,
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralWallUsage
    {
        NonBearing = 0,
        Bearing = 1,
        Shear = 2,
        Combined = 3,
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual = 1,
        ReadOnly = 2,
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    // Thrown by a pick that the user cancels (here: when the scripted pick queue is empty).
    public class OperationCanceledException : System.ApplicationException
    {
        public OperationCanceledException(string message) : base(message)
        {
        }
    }
}
