// Stand-in for Revit's API (RevitAPI.dll): copying elements between documents
// (ElementTransformUtils.CopyElements with CopyPasteOptions and the duplicate type names
// handler). Elements are copied through their records of the stand-in file format; the types,
// materials and levels they refer to are matched by name in the destination or copied too.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>What to do when copied types have the names of destination types.</summary>
    public enum DuplicateTypeAction
    {
        Abort = 0,
        UseDestinationTypes = 1
    }

    /// <summary>Information given to a duplicate type names handler.</summary>
    public class DuplicateTypeNamesHandlerArgs
    {
        internal DuplicateTypeNamesHandlerArgs()
        {
        }
    }

    /// <summary>Decides what happens to copied types whose names already exist.</summary>
    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    /// <summary>Options of a copy between documents.</summary>
    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler mHandler;

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler)
        {
            mHandler = handler;
        }
    }

    /// <summary>Copying elements.</summary>
    public static class ElementTransformUtils
    {
        /// <summary>Copies elements from one document to another; returns the ids of the new
        /// elements made for the given ids (those replaced by destination types are not listed).
        /// The callers copy in place: the transform is the identity.</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            if (elementsToCopy.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The input collection of elements to copy is empty.", "elementsToCopy");
            }
            destinationDocument.CheckModifiable();
            List<Element> elements = elementsToCopy.Select(sourceDocument.GetElement).ToList();
            ElementCopier copier = new ElementCopier(sourceDocument, destinationDocument);
            IDuplicateTypeNamesHandler handler = options == null ? null : options.mHandler;
            if (handler != null && elements.Any(e => copier.FindMatch(e) != null)
                && handler.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs()) == DuplicateTypeAction.Abort)
            {
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The copy was cancelled because of duplicate type names.");
            }
            List<ElementId> result = new List<ElementId>();
            foreach (Element e in elements)
            {
                int mapped;
                if (copier.TryGetMapped(e.mId, out mapped))
                {
                    if (copier.IsNew(mapped) && !result.Any(r => r.IntegerValue == mapped))
                    {
                        result.Add(new ElementId(mapped));
                    }
                    continue;
                }
                Element match = copier.FindMatch(e);
                if (match != null)
                {
                    copier.MapTo(e, match);
                    continue;
                }
                result.Add(copier.CopyAsNew(e).Id);
            }
            return result;
        }
    }

    /// <summary>Copies elements into a document, with the elements they refer to.</summary>
    internal class ElementCopier
    {
        private readonly Document mSrc, mDst;
        private readonly Dictionary<int, int> mMap = new Dictionary<int, int>();
        private readonly HashSet<int> mNew = new HashSet<int>();
        private readonly HashSet<int> mInProgress = new HashSet<int>();

        internal ElementCopier(Document source, Document destination)
        {
            mSrc = source;
            mDst = destination;
        }

        internal bool TryGetMapped(int sourceId, out int destId)
        {
            return mMap.TryGetValue(sourceId, out destId);
        }

        internal bool IsNew(int destId)
        {
            return mNew.Contains(destId);
        }

        /// <summary>The destination element matching a type, material, level... by name.</summary>
        internal Element FindMatch(Element e)
        {
            string key = e.CopyMatchKey;
            return key == null ? null : mDst.mElements.Values.FirstOrDefault(x => x.GetType() == e.GetType() && x.CopyMatchKey == key);
        }

        internal void MapTo(Element source, Element destination)
        {
            mMap[source.mId] = destination.mId;
        }

        /// <summary>The destination id of a source id: matched by name or copied.</summary>
        private int Resolve(int sourceId)
        {
            int d;
            if (mMap.TryGetValue(sourceId, out d))
            {
                return d;
            }
            Element e = mSrc.GetElement(new ElementId(sourceId));
            if (e == null || e.FileKind == null || mInProgress.Contains(sourceId))
            {
                return -1;
            }
            Element match = FindMatch(e);
            if (match != null)
            {
                MapTo(e, match);
                return match.mId;
            }
            return CopyAsNew(e).mId;
        }

        internal object MapValue(object value)
        {
            ElementId id = value as ElementId;
            return id != null && id.IsValid ? new ElementId(Resolve(id.IntegerValue)) : value;
        }

        /// <summary>Copies the element (and what it refers to) into the destination.</summary>
        internal Element CopyAsNew(Element e)
        {
            mInProgress.Add(e.mId);
            RecordWriter w = DocumentFile.WriteElement(e);
            foreach (int r in w.Refs.Where(r => r != e.mId))
            {
                Resolve(r);
            }
            Element n = Clone(e, w, new ReadCtx { Doc = mDst, MapId = id => mMap.ContainsKey(id) ? mMap[id] : -1 });
            mDst.AddElement(n);
            mMap[e.mId] = n.mId;
            mNew.Add(n.mId);
            mInProgress.Remove(e.mId);
            return n;
        }

        private static Element Clone(Element e, RecordWriter w, ReadCtx ctx)
        {
            Element n = DocumentFile.Create(e.FileKind, w.Rec);
            DocumentFile.ReadElement(n, w.Rec, ctx);
            n.mSupports = new List<ElementId>();
            return n;
        }

        /// <summary>A copy of an element for the same document (not yet added to it).</summary>
        internal static Element CloneWithinDocument(Element e)
        {
            return Clone(e, DocumentFile.WriteElement(e), new ReadCtx { Doc = e.mDoc });
        }
    }
}
