// Stand-in for Revit's API (RevitAPI.dll): the enumerations of Autodesk.Revit.DB that the add-in
// and the stand-in use. BuiltInCategory values are Revit's; BuiltInParameter values are Revit's
// for the members the add-in casts from numbers (ALL_MODEL_TYPE_COMMENTS = -1010105).
namespace Autodesk.Revit.DB
{
    /// <summary>Revit's built-in categories (only the members used here).</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_Materials = -2000700,
        OST_StructuralFraming = -2001320,
        OST_StructuralColumns = -2001330,
        OST_AreaLoads = -2005203,
        /// <summary>The add-in's spelling of OST_AreaLoads (same value).</summary>
        OST_AreaLoad = -2005203,
        OST_BeamAnalytical = -2009630,
        OST_ColumnAnalytical = -2009636,
        OST_FloorAnalytical = -2009639,
        OST_WallAnalytical = -2009640
    }

    /// <summary>Revit's built-in parameters (only the members used here).</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        WALL_BASE_OFFSET = -1001105,
        WALL_BASE_CONSTRAINT = -1001107,
        WALL_HEIGHT_TYPE = -1001108,
        WALL_TOP_OFFSET = -1001109,
        WALL_USER_HEIGHT_PARAM = -1001300,
        WALL_STRUCTURAL_SIGNIFICANT = -1001131,
        STRUCTURAL_MATERIAL_PARAM = -1001311,
        FAMILY_BASE_LEVEL_PARAM = -1001352,
        FAMILY_TOP_LEVEL_PARAM = -1001353,
        INSTANCE_REFERENCE_LEVEL_PARAM = -1001367,
        FLOOR_PARAM_IS_STRUCTURAL = -1006116,
        FLOOR_HEIGHTABOVELEVEL_PARAM = -1006160,
        LEVEL_PARAM = -1006162,
        LEVEL_ELEV = -1007200,
        ALL_MODEL_TYPE_COMMENTS = -1010105
    }

    /// <summary>Groups under which parameters appear in the properties palette.</summary>
    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_DATA = -5000100
    }

    /// <summary>Data type of a parameter definition.</summary>
    public enum ParameterType
    {
        Invalid = 0,
        Text = 1,
        Integer = 2,
        Number = 3,
        Length = 4,
        Area = 5,
        Volume = 6,
        Angle = 7,
        URL = 8,
        Material = 9,
        YesNo = 10,
        Force = 11,
        LinearForce = 12,
        AreaForce = 13,
        Moment = 14,
        FamilyType = 17,
        MultilineText = 20,
        MassDensity = 156
    }

    /// <summary>How a parameter's value is stored.</summary>
    public enum StorageType
    {
        None = 0,
        Integer = 1,
        Double = 2,
        String = 3,
        ElementId = 4
    }

    /// <summary>Groups of element types that have a document default.</summary>
    public enum ElementTypeGroup
    {
        AreaLoadType = 0,
        FloorType = 5,
        StructuralFramingType = 11,
        StructuralColumnType = 12,
        WallType = 16
    }

    /// <summary>Kind of a view.</summary>
    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        Schedule = 5,
        DrawingSheet = 6,
        EngineeringPlan = 115,
        Section = 117
    }

    /// <summary>Function of a layer of a compound structure.</summary>
    public enum MaterialFunctionAssignment
    {
        None = 0,
        Structure = 1,
        Substrate = 2,
        Insulation = 3,
        Finish1 = 4,
        Finish2 = 5,
        Membrane = 100,
        StructuralDeck = 200
    }

    /// <summary>Target of a fill pattern.</summary>
    public enum FillPatternTarget
    {
        Drafting = 0,
        Model = 1
    }

    /// <summary>State of a transaction, sub-transaction or transaction group.</summary>
    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3
    }

    /// <summary>Order in which updaters of one transaction run.</summary>
    public enum ChangePriority
    {
        GridsLevelsReferencePlanes = 0,
        Structure = 4,
        RoomsSpacesZones = 5
    }
}
