// Stand-in for Revit's API (RevitAPI.dll): a few members of namespaces that the add-in imports
// with `using` but whose other types it does not call (a `using` of an empty namespace does not
// compile).
namespace Autodesk.Revit.DB.Analysis
{
    /// <summary>Level of detail of an energy analysis model.</summary>
    public enum EnergyAnalysisDetailModelTier
    {
        NotComputed = 0,
        FirstLevelBoundaries = 1,
        SecondLevelBoundaries = 2,
        Final = 3
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>Justification of a stairs run relative to its path.</summary>
    public enum StairsRunJustification
    {
        Left = 0,
        Center = 1,
        Right = 2,
        LeftExterior = 3,
        RightExterior = 4
    }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>Who may read or write the fields of an extensible storage schema.</summary>
    public enum AccessLevel
    {
        Public = 1,
        Vendor = 2,
        Application = 3
    }
}
