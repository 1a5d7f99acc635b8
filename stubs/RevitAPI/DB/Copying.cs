// Stand-in for Revit's API (RevitAPI.dll): copying elements between documents
// (ElementTransformUtils.CopyElements with CopyPasteOptions and the duplicate type names
// handler). Elements are copied through their records of the stand-in file format; the types,
// materials and levels they refer to are matched by name in the destination or copied too.
using System;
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
        private readonly List<ElementId> mTypeIds;

        internal DuplicateTypeNamesHandlerArgs(List<ElementId> typeIds)
        {
            mTypeIds = typeIds;
        }

        /// <summary>Ids (in the source document) of the types whose names exist in the destination.</summary>
        public ICollection<ElementId> GetTypeIds()
        {
            return mTypeIds.ToList();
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
        private IDuplicateTypeNamesHandler mHandler;

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler)
        {
            mHandler = handler;
        }

        public IDuplicateTypeNamesHandler GetDuplicateTypeNamesHandler()
        {
            return mHandler;
        }
    }

    /// <summary>Copying (and moving) elements.</summary>
    public static class ElementTransformUtils
    {
        /// <summary>Copies elements from one document to another; returns the ids of the new
        /// elements made for the given ids (those replaced by destination types are not listed).</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            if (sourceDocument == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("sourceDocument");
            }
            if (destinationDocument == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("destinationDocument");
            }
            if (elementsToCopy == null || elementsToCopy.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The input collection of elements to copy is empty.", "elementsToCopy");
            }
            if (sourceDocument == destinationDocument)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The source and destination documents are the same.");
            }
            destinationDocument.CheckModifiable();
            List<Element> elements = new List<Element>();
            foreach (ElementId id in elementsToCopy)
            {
                Element e = sourceDocument.GetElement(id);
                if (e == null || e.FileKind == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " cannot be copied.", "elementsToCopy");
                }
                elements.Add(e);
            }
            Transform xf = transform == null || transform.IsIdentity ? null : transform;
            ElementCopier copier = new ElementCopier(sourceDocument, destinationDocument, options == null ? null : options.GetDuplicateTypeNamesHandler(), xf);

            List<ElementId> duplicates = elements.Where(e => e.CopyMatchKey != null && copier.FindMatch(e) != null).Select(e => e.Id).ToList();
            if (duplicates.Count > 0)
            {
                IDuplicateTypeNamesHandler handler = options == null ? null : options.GetDuplicateTypeNamesHandler();
                DuplicateTypeAction action = handler == null ? DuplicateTypeAction.UseDestinationTypes : handler.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(duplicates));
                if (action == DuplicateTypeAction.Abort)
                {
                    throw new Autodesk.Revit.Exceptions.OperationCanceledException("The copy was cancelled because of duplicate type names.");
                }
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
                Element match = e.CopyMatchKey != null ? copier.FindMatch(e) : null;
                if (match != null)
                {
                    copier.MapTo(e, match);
                    continue;
                }
                result.Add(copier.CopyAsNew(e).Id);
            }
            return result;
        }

        /// <summary>Copies elements within their document, moved by a vector.</summary>
        public static ICollection<ElementId> CopyElements(Document document, ICollection<ElementId> elementsToCopy, XYZ translation)
        {
            document.CheckModifiable();
            List<ElementId> result = new List<ElementId>();
            foreach (ElementId id in elementsToCopy)
            {
                Element e = document.GetElement(id);
                if (e == null || e.FileKind == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " cannot be copied.", "elementsToCopy");
                }
                Element copy = ElementCopier.CloneWithinDocument(e, Transform.CreateTranslation(translation));
                if (e is ElementType || e.CopyMatchKey != null)
                {
                    copy.mName = UniqueName(document, e);
                }
                document.AddElement(copy);
                result.Add(copy.Id);
            }
            return result;
        }

        private static string UniqueName(Document doc, Element e)
        {
            for (int i = 2; ; i++)
            {
                string name = e.Name + " " + i;
                if (!doc.mElements.Values.Any(x => x.GetType() == e.GetType() && x.Name == name && e.SameNameScope(x)))
                {
                    return name;
                }
            }
        }
    }

    /// <summary>Copies elements into a document, with the elements they refer to.</summary>
    internal class ElementCopier
    {
        private readonly Document mSrc, mDst;
        private readonly Transform mXf;
        private readonly Dictionary<int, int> mMap = new Dictionary<int, int>();
        private readonly HashSet<int> mNew = new HashSet<int>();
        private readonly HashSet<int> mInProgress = new HashSet<int>();

        internal ElementCopier(Document source, Document destination, IDuplicateTypeNamesHandler handler, Transform transform)
        {
            mSrc = source;
            mDst = destination;
            mXf = transform;
        }

        internal bool TryGetMapped(int sourceId, out int destId)
        {
            return mMap.TryGetValue(sourceId, out destId);
        }

        internal bool IsNew(int destId)
        {
            return mNew.Contains(destId);
        }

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
        internal int Resolve(int sourceId)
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
                mMap[sourceId] = match.mId;
                return match.mId;
            }
            return CopyAsNew(e).mId;
        }

        internal object MapValue(object value)
        {
            ElementId id = value as ElementId;
            if (id != null && id.IsValid)
            {
                return new ElementId(Resolve(id.IntegerValue));
            }
            return value;
        }

        /// <summary>Copies the element (and what it refers to) into the destination.</summary>
        internal Element CopyAsNew(Element e)
        {
            mInProgress.Add(e.mId);
            RecordWriter w = DocumentFile.WriteElement(e);
            foreach (int r in w.Refs)
            {
                if (r != e.mId)
                {
                    Resolve(r);
                }
            }
            Element n = DocumentFile.Create(e.FileKind, w.Rec);
            ReadCtx ctx = new ReadCtx { Doc = mDst, Xf = mXf };
            ctx.MapId = id =>
            {
                int m;
                return mMap.TryGetValue(id, out m) ? m : -1;
            };
            DocumentFile.ReadElement(n, w.Rec, ctx);
            n.mSupports = new List<ElementId>();
            mDst.AddElement(n);
            mMap[e.mId] = n.mId;
            mNew.Add(n.mId);
            mInProgress.Remove(e.mId);
            return n;
        }

        /// <summary>A copy of an element for the same document (not yet added to it).</summary>
        internal static Element CloneWithinDocument(Element e)
        {
            return CloneWithinDocument(e, null);
        }

        internal static Element CloneWithinDocument(Element e, Transform xf)
        {
            RecordWriter w = DocumentFile.WriteElement(e);
            Element n = DocumentFile.Create(e.FileKind, w.Rec);
            ReadCtx ctx = new ReadCtx { Doc = e.mDoc, Xf = xf };
            DocumentFile.ReadElement(n, w.Rec, ctx);
            n.mSupports = new List<ElementId>();
            return n;
        }
    }
}
