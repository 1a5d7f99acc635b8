// Stand-in for Revit's API (RevitAPI.dll): dynamic model updaters. Registered updaters run when a
// transaction commits, inside it, with the elements added, deleted or modified that match their
// triggers (element filter and change type).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Identifies an add-in.</summary>
    public class AddInId
    {
        private readonly Guid mGuid;

        public AddInId(Guid val)
        {
            mGuid = val;
        }

        public Guid GetGUID()
        {
            return mGuid;
        }

        public override bool Equals(object obj)
        {
            AddInId o = obj as AddInId;
            return o != null && o.mGuid == mGuid;
        }

        public override int GetHashCode()
        {
            return mGuid.GetHashCode();
        }
    }

    /// <summary>Identifies an updater.</summary>
    public class UpdaterId
    {
        private readonly AddInId mAddIn;
        private readonly Guid mGuid;

        public UpdaterId(AddInId id, Guid GUID)
        {
            mAddIn = id;
            mGuid = GUID;
        }

        public AddInId GetAddInId()
        {
            return mAddIn;
        }

        public Guid GetGUID()
        {
            return mGuid;
        }

        public override bool Equals(object obj)
        {
            UpdaterId o = obj as UpdaterId;
            return o != null && o.mGuid == mGuid && Equals(o.mAddIn, mAddIn);
        }

        public override int GetHashCode()
        {
            return mGuid.GetHashCode();
        }
    }

    /// <summary>A kind of change that triggers an updater.</summary>
    public class ChangeType
    {
        internal enum Kind
        {
            Any,
            Addition,
            Deletion,
            Geometry,
            Parameter
        }

        internal readonly List<KeyValuePair<Kind, ElementId>> mParts = new List<KeyValuePair<Kind, ElementId>>();

        private ChangeType()
        {
        }

        internal static ChangeType Make(Kind kind, ElementId parameter)
        {
            ChangeType c = new ChangeType();
            c.mParts.Add(new KeyValuePair<Kind, ElementId>(kind, parameter));
            return c;
        }

        public static ChangeType ConcatenateChangeTypes(ChangeType type1, ChangeType type2)
        {
            ChangeType c = new ChangeType();
            c.mParts.AddRange(type1.mParts);
            c.mParts.AddRange(type2.mParts);
            return c;
        }

        public bool IsEqual(ChangeType other)
        {
            return other != null && other.mParts.Count == mParts.Count && mParts.All(p => other.mParts.Any(q => q.Key == p.Key && Equals(q.Value, p.Value)));
        }

        internal bool Has(Kind kind)
        {
            return mParts.Any(p => p.Key == kind);
        }

        /// <summary>Whether a modification (of these parameter keys / geometry) matches.</summary>
        internal bool MatchesModification(Document doc, HashSet<string> keys, bool geometry)
        {
            foreach (KeyValuePair<Kind, ElementId> p in mParts)
            {
                if (p.Key == Kind.Any)
                {
                    return true;
                }
                if (p.Key == Kind.Geometry && geometry)
                {
                    return true;
                }
                if (p.Key == Kind.Parameter)
                {
                    string key = doc.ParameterKeyOf(p.Value);
                    if (key != null && keys.Contains(key))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>An updater: Revit calls it when triggering changes are committed.</summary>
    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    /// <summary>The changes that triggered an updater.</summary>
    public class UpdaterData
    {
        private readonly Document mDoc;
        private readonly List<ElementId> mAdded, mDeleted, mModified;
        private readonly Dictionary<int, KeyValuePair<HashSet<string>, bool>> mDetails;

        internal UpdaterData(Document doc, List<ElementId> added, List<ElementId> deleted, List<ElementId> modified, Dictionary<int, KeyValuePair<HashSet<string>, bool>> details)
        {
            mDoc = doc;
            mAdded = added;
            mDeleted = deleted;
            mModified = modified;
            mDetails = details;
        }

        public Document GetDocument()
        {
            return mDoc;
        }

        public ICollection<ElementId> GetAddedElementIds()
        {
            return mAdded.ToList();
        }

        public ICollection<ElementId> GetDeletedElementIds()
        {
            return mDeleted.ToList();
        }

        public ICollection<ElementId> GetModifiedElementIds()
        {
            return mModified.ToList();
        }

        public bool IsChangeTriggered(ElementId id, ChangeType type)
        {
            if (id == null || type == null)
            {
                return false;
            }
            if (mAdded.Contains(id))
            {
                return type.Has(ChangeType.Kind.Addition);
            }
            if (mDeleted.Contains(id))
            {
                return type.Has(ChangeType.Kind.Deletion);
            }
            KeyValuePair<HashSet<string>, bool> d;
            return mDetails.TryGetValue(id.IntegerValue, out d) && type.MatchesModification(mDoc, d.Key, d.Value);
        }
    }

    /// <summary>The registry of updaters and their triggers.</summary>
    public static class UpdaterRegistry
    {
        private class Registration
        {
            public IUpdater Updater;
            public UpdaterId Id;
            public Document Doc;
            public bool Optional;
            public bool Enabled = true;
            public readonly List<Trigger> Triggers = new List<Trigger>();
        }

        private class Trigger
        {
            public Document Doc;
            public ElementFilter Filter;
            public HashSet<int> Ids;
            public ChangeType Change;

            public bool Covers(Document doc, Element e)
            {
                if (e == null || (Doc != null && Doc != doc))
                {
                    return false;
                }
                if (Ids != null)
                {
                    return Ids.Contains(e.mId);
                }
                return Filter.PassesFilter(e);
            }
        }

        private static readonly List<Registration> sRegistrations = new List<Registration>();

        private static Registration Find(UpdaterId id)
        {
            return id == null ? null : sRegistrations.FirstOrDefault(r => r.Id.Equals(id));
        }

        private static Registration Require(UpdaterId id)
        {
            Registration r = Find(id);
            if (r == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is not registered.", "id");
            }
            return r;
        }

        public static void RegisterUpdater(IUpdater updater)
        {
            RegisterUpdater(updater, null, false);
        }

        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            RegisterUpdater(updater, null, isOptional);
        }

        public static void RegisterUpdater(IUpdater updater, Document document)
        {
            RegisterUpdater(updater, document, false);
        }

        public static void RegisterUpdater(IUpdater updater, Document document, bool isOptional)
        {
            if (updater == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("updater");
            }
            UpdaterId id = updater.GetUpdaterId();
            if (Find(id) != null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater " + updater.GetUpdaterName() + " is already registered.", "updater");
            }
            sRegistrations.Add(new Registration { Updater = updater, Id = id, Doc = document, Optional = isOptional });
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            sRegistrations.Remove(Require(id));
        }

        public static void UnregisterUpdater(UpdaterId id, Document document)
        {
            Registration r = Require(id);
            if (r.Doc == null || r.Doc == document)
            {
                sRegistrations.Remove(r);
            }
        }

        public static bool IsUpdaterRegistered(UpdaterId id)
        {
            return Find(id) != null;
        }

        public static bool IsUpdaterRegistered(UpdaterId id, Document document)
        {
            Registration r = Find(id);
            return r != null && (r.Doc == null || r.Doc == document);
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            AddTrigger(id, null, filter, change);
        }

        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change)
        {
            if (filter == null || change == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(filter == null ? "filter" : "change");
            }
            Require(id).Triggers.Add(new Trigger { Doc = document, Filter = filter, Change = change });
        }

        public static void AddTrigger(UpdaterId id, Document document, ICollection<ElementId> elements, ChangeType change)
        {
            if (elements == null || change == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(elements == null ? "elements" : "change");
            }
            Require(id).Triggers.Add(new Trigger { Doc = document, Ids = new HashSet<int>(elements.Select(e => e.IntegerValue)), Change = change });
        }

        public static void RemoveAllTriggers(UpdaterId id)
        {
            Require(id).Triggers.Clear();
        }

        public static void RemoveDocumentTriggers(UpdaterId id, Document document)
        {
            Require(id).Triggers.RemoveAll(t => t.Doc == document);
        }

        public static void EnableUpdater(UpdaterId id)
        {
            Require(id).Enabled = true;
        }

        public static void DisableUpdater(UpdaterId id)
        {
            Require(id).Enabled = false;
        }

        public static bool IsUpdaterEnabled(UpdaterId id)
        {
            return Require(id).Enabled;
        }

        public static bool IsUpdaterOptional(UpdaterId id)
        {
            return Require(id).Optional;
        }

        /// <summary>Runs the updaters triggered by a transaction's changes, by priority.</summary>
        internal static void RunUpdaters(Document doc, List<Document.Change> changes)
        {
            HashSet<int> added = new HashSet<int>(changes.Where(c => c.Kind == Document.ChangeKind.Added).Select(c => c.Id));
            Dictionary<int, Element> deleted = new Dictionary<int, Element>();
            foreach (Document.Change c in changes.Where(c => c.Kind == Document.ChangeKind.Deleted))
            {
                deleted[c.Id] = c.Element;
            }
            // An element added then deleted in the same transaction is reported in neither list.
            foreach (int id in added.Where(deleted.ContainsKey).ToList())
            {
                added.Remove(id);
                deleted.Remove(id);
            }
            Dictionary<int, KeyValuePair<HashSet<string>, bool>> modified = new Dictionary<int, KeyValuePair<HashSet<string>, bool>>();
            foreach (Document.Change c in changes.Where(c => c.Kind == Document.ChangeKind.Modified))
            {
                if (added.Contains(c.Id) || deleted.ContainsKey(c.Id) || doc.GetElement(new ElementId(c.Id)) == null)
                {
                    continue;
                }
                KeyValuePair<HashSet<string>, bool> d;
                if (!modified.TryGetValue(c.Id, out d))
                {
                    d = new KeyValuePair<HashSet<string>, bool>(new HashSet<string>(), false);
                }
                if (c.Key != null)
                {
                    d.Key.Add(c.Key);
                }
                modified[c.Id] = new KeyValuePair<HashSet<string>, bool>(d.Key, d.Value || c.Geometry);
            }

            foreach (Registration r in sRegistrations.Where(x => x.Enabled && (x.Doc == null || x.Doc == doc)).OrderBy(x => x.Updater.GetChangePriority()).ToList())
            {
                List<ElementId> a = new List<ElementId>(), del = new List<ElementId>(), mod = new List<ElementId>();
                foreach (Trigger t in r.Triggers)
                {
                    if (t.Change.Has(ChangeType.Kind.Addition))
                    {
                        a.AddRange(added.Where(id => t.Covers(doc, doc.GetElement(new ElementId(id)))).Select(id => new ElementId(id)));
                    }
                    if (t.Change.Has(ChangeType.Kind.Deletion))
                    {
                        del.AddRange(deleted.Where(kv => kv.Value != null && t.Covers(doc, kv.Value)).Select(kv => new ElementId(kv.Key)));
                    }
                    mod.AddRange(modified.Where(kv => t.Change.MatchesModification(doc, kv.Value.Key, kv.Value.Value) && t.Covers(doc, doc.GetElement(new ElementId(kv.Key))))
                        .Select(kv => new ElementId(kv.Key)));
                }
                a = a.Distinct().OrderBy(i => i.IntegerValue).ToList();
                del = del.Distinct().OrderBy(i => i.IntegerValue).ToList();
                mod = mod.Distinct().OrderBy(i => i.IntegerValue).ToList();
                if (a.Count + del.Count + mod.Count == 0)
                {
                    continue;
                }
                try
                {
                    r.Updater.Execute(new UpdaterData(doc, a, del, mod, modified));
                }
                catch (Exception e)
                {
                    // Revit reports the failure and disables the updater for the session.
                    Console.Error.WriteLine("Updater " + r.Updater.GetUpdaterName() + " failed and is disabled: " + e);
                    r.Enabled = false;
                }
            }
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    /// <summary>What a committed transaction changed (Application.DocumentChanged).</summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document mDoc;
        private readonly List<ElementId> mAdded, mDeleted, mModified;
        private readonly string mName;

        internal DocumentChangedEventArgs(Document doc, List<ElementId> added, List<ElementId> deleted, List<ElementId> modified, string name)
        {
            mDoc = doc;
            mAdded = added;
            mDeleted = deleted;
            mModified = modified;
            mName = name;
        }

        public Document GetDocument()
        {
            return mDoc;
        }

        public ICollection<ElementId> GetAddedElementIds()
        {
            return mAdded.ToList();
        }

        public ICollection<ElementId> GetDeletedElementIds()
        {
            return mDeleted.ToList();
        }

        public ICollection<ElementId> GetModifiedElementIds()
        {
            return mModified.ToList();
        }

        public IList<string> GetTransactionNames()
        {
            return new List<string> { mName };
        }
    }
}
