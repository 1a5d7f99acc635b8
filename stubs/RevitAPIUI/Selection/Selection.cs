// Stand-in for Revit's API (RevitAPIUI.dll): the Autodesk.Revit.UI.Selection namespace, which the
// add-in imports but whose members it does not call; the host has nothing to select in.

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The selection of a document (no members are called).</summary>
    public class Selection
    {
        internal Selection()
        {
        }
    }
}
