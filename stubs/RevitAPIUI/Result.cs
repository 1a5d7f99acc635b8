// Stand-in for Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.Result.

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// What an external command or application tells Revit when it returns (Revit's own values).
    /// </summary>
    public enum Result
    {
        /// <summary>The operation failed; Revit reports the message and undoes the command.</summary>
        Failed = -1,
        /// <summary>The operation succeeded.</summary>
        Succeeded = 0,
        /// <summary>The user cancelled; Revit shows nothing.</summary>
        Cancelled = 1
    }
}
