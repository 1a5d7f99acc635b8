// Stand-in for Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.Selection.Selection.

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>
    /// The current selection of a document; every UIDocument of the same document shares it.
    /// </summary>
    public class Selection
    {
        private static readonly ConditionalWeakTable<Document, List<ElementId>> sSelections = new ConditionalWeakTable<Document, List<ElementId>>();

        private readonly Document mDocument;

        internal Selection(Document document)
        {
            mDocument = document;
        }

        /// <summary>The ids of the selected elements (a copy).</summary>
        public ICollection<ElementId> GetElementIds()
        {
            lock (sSelections)
            {
                return new List<ElementId>(sSelections.GetOrCreateValue(mDocument));
            }
        }

        /// <summary>
        /// Replaces the selection. Throws ArgumentException when an id names no element of the
        /// document.
        /// </summary>
        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null)
            {
                throw new ArgumentNullException("elementIds");
            }
            var ids = new List<ElementId>();
            foreach (ElementId id in elementIds)
            {
                if (id == null || mDocument.GetElement(id) == null)
                {
                    throw new ArgumentException("The selection contains an id that is not an element of the document.", "elementIds");
                }
                if (!ids.Contains(id))
                {
                    ids.Add(id);
                }
            }
            lock (sSelections)
            {
                List<ElementId> current = sSelections.GetOrCreateValue(mDocument);
                current.Clear();
                current.AddRange(ids);
            }
        }
    }
}
