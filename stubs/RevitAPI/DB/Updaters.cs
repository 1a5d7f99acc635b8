// Stand-in for Revit's API (RevitAPI.dll): dynamic model updaters. Registered updaters run when a
// transaction commits, inside it, with the elements added or modified that match their triggers
// (element filter and change type). Nothing here deletes elements, so no deletion is reported.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Identifies an add-in.</summary>
    public class AddInId
    {
        internal readonly Guid mGuid;

        public AddInId(Guid val)
        {
            mGuid = val;
        }
    }

    /// <summary>Identifies an updater.</summary>
    public class UpdaterId
    {
        private readonly Guid mAddIn, mGuid;

        public UpdaterId(AddInId id, Guid GUID)
        {
            mAddIn = id.mGuid;
            mGuid = GUID;
        }

        public override bool Equals(object obj)
        {
            UpdaterId o = obj as UpdaterId;
            return o != null && o.mGuid == mGuid && o.mAddIn == mAddIn;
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
            Deletion
        }

        internal readonly List<Kind> mKinds = new List<Kind>();

        internal ChangeType(params Kind[] kinds)
        {
            mKinds.AddRange(kinds);
        }

        public static ChangeType ConcatenateChangeTypes(ChangeType type1, ChangeType type2)
        {
            return new ChangeType(type1.mKinds.Concat(type2.mKinds).ToArray());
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
        private readonly List<ElementId> mAdded, mModified;

        internal UpdaterData(Document doc, List<ElementId> added, List<ElementId> modified)
        {
            mDoc = doc;
            mAdded = added;
            mModified = modified;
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
            return new List<ElementId>();
        }

        public ICollection<ElementId> GetModifiedElementIds()
        {
            return mModified.ToList();
        }
    }

    /// <summary>The registry of updaters and their triggers.</summary>
    public static class UpdaterRegistry
    {
        private class Registration
        {
            public IUpdater Updater;
            public UpdaterId Id;
            public bool Enabled = true;
            public readonly List<Tuple<Document, ElementFilter, ChangeType>> Triggers = new List<Tuple<Document, ElementFilter, ChangeType>>();
        }

        private static readonly List<Registration> sRegistrations = new List<Registration>();

        private static Registration Find(UpdaterId id)
        {
            Registration r = sRegistrations.FirstOrDefault(x => x.Id.Equals(id));
            if (r == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater is not registered.", "id");
            }
            return r;
        }

        /// <summary>
        /// The isOptional argument is ignored in this stub, and every updater is registered the
        /// same way; in Revit it marks the updater as optional, which changes whether a warning is
        /// shown when a document holding its data is opened without it.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            UpdaterId id = updater.GetUpdaterId();
            if (sRegistrations.Any(x => x.Id.Equals(id)))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The updater " + updater.GetUpdaterName() + " is already registered.", "updater");
            }
            sRegistrations.Add(new Registration { Updater = updater, Id = id });
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            sRegistrations.Remove(Find(id));
        }

        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change)
        {
            Find(id).Triggers.Add(Tuple.Create(document, filter, change));
        }

        /// <summary>Runs the updaters triggered by the open transaction's changes, by priority.</summary>
        internal static void RunUpdaters(Document doc)
        {
            List<Element> added = doc.mAdded.Distinct().Select(id => doc.GetElement(new ElementId(id))).Where(e => e != null).ToList();
            List<Element> modified = doc.mModified.Distinct().Where(id => !doc.mAdded.Contains(id)).Select(id => doc.GetElement(new ElementId(id))).Where(e => e != null).ToList();
            foreach (Registration r in sRegistrations.Where(x => x.Enabled).OrderBy(x => x.Updater.GetChangePriority()).ToList())
            {
                Func<List<Element>, ChangeType.Kind, List<ElementId>> matching = (elements, kind) => elements
                    .Where(e => r.Triggers.Any(t => t.Item1 == doc && t.Item2.Passes(e) && t.Item3.mKinds.Contains(kind)))
                    .Select(e => e.Id).OrderBy(i => i.IntegerValue).ToList();
                List<ElementId> a = matching(added, ChangeType.Kind.Addition), mod = matching(modified, ChangeType.Kind.Any);
                if (a.Count + mod.Count == 0)
                {
                    continue;
                }
                try
                {
                    r.Updater.Execute(new UpdaterData(doc, a, mod));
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
