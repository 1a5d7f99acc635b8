// Stand-in for Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.UIDocument.

using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// A document as the user interface sees it: its active view and its selection.
    /// </summary>
    public class UIDocument
    {
        /// <summary>
        /// Wraps a document (Revit's own constructor).
        /// </summary>
        public UIDocument(Document document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            Document = document;
            Selection = new Autodesk.Revit.UI.Selection.Selection(document);
        }

        /// <summary>The database document.</summary>
        public Document Document { get; private set; }

        /// <summary>The view shown to the user; setting it activates another view.</summary>
        public View ActiveView
        {
            get { return Document.ActiveView; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                Document.ActiveView = value;
            }
        }

        /// <summary>The elements the user has selected in this document.</summary>
        public Autodesk.Revit.UI.Selection.Selection Selection { get; private set; }
    }
}
