// Stand-in for Revit's API (RevitAPI.dll): the document (an in-memory model read from and saved
// to the stand-in's text format, see DocumentFile.cs) and its transactions with undo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    /// <summary>An open project, template or family document.</summary>
    public class Document
    {
        internal readonly Autodesk.Revit.ApplicationServices.Application mApp;
        internal readonly SortedDictionary<int, Element> mElements = new SortedDictionary<int, Element>();
        internal int mNextId = 1;
        internal string mPath = "";
        internal string mTitle = "";
        internal bool mIsFamily;
        internal bool mClosed;
        internal readonly BindingMap mBindings;
        internal Units mUnits = new Units();
        internal readonly Dictionary<ElementTypeGroup, ElementId> mDefaultTypes = new Dictionary<ElementTypeGroup, ElementId>();
        internal readonly Dictionary<int, ElementId> mDefaultFamilyTypes = new Dictionary<int, ElementId>();
        internal bool mAutoCheckSupports;
        internal ElementId mActiveViewId = ElementId.InvalidElementId;
        private readonly Settings mSettings = new Settings();
        private FamilyManager mFamilyManager;
        internal readonly Dictionary<string, ParameterElement> mParamElements = new Dictionary<string, ParameterElement>();

        // Open transaction: its undo actions and the ids it added or modified (for updaters).
        internal Transaction mTransaction;
        internal List<Action> mUndo;
        internal List<int> mAdded, mModified;

        internal Document(Autodesk.Revit.ApplicationServices.Application app, bool isFamily)
        {
            mApp = app;
            mIsFamily = isFamily;
            mBindings = new BindingMap(this);
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get { return mApp; } }

        /// <summary>The full path of the file, or "" for a document never saved.</summary>
        public string PathName { get { return mPath; } }

        /// <summary>The file name without extension (the family name for a family being edited).</summary>
        public string Title
        {
            get { return mPath.Length > 0 ? Path.GetFileNameWithoutExtension(mPath) : mTitle; }
        }

        public bool IsFamilyDocument { get { return mIsFamily; } }

        public bool IsModifiable { get { return mUndo != null; } }

        public Settings Settings { get { return mSettings; } }

        public BindingMap ParameterBindings { get { return mBindings; } }

        /// <summary>The family manager of a family document (null for projects).</summary>
        public FamilyManager FamilyManager
        {
            get { return !mIsFamily ? null : mFamilyManager ?? (mFamilyManager = new FamilyManager(this)); }
        }

        /// <summary>The family that a family document defines.</summary>
        public Family OwnerFamily
        {
            get { return mIsFamily ? mElements.Values.OfType<Family>().FirstOrDefault() : null; }
        }

        /// <summary>The active view. The setter is a stand-in addition for the host program, which
        /// plays Revit's user interface (Revit changes it through UIDocument).</summary>
        public View ActiveView
        {
            get { return GetElement(mActiveViewId) as View; }
            set { mActiveViewId = value == null ? ElementId.InvalidElementId : value.Id; }
        }

        public Units GetUnits()
        {
            return mUnits;
        }

        public Element GetElement(ElementId id)
        {
            Element e;
            return mElements.TryGetValue(id.IntegerValue, out e) ? e : null;
        }

        /// <summary>Adds a new element (and its analytical model) inside the open transaction.</summary>
        internal void AddElement(Element e)
        {
            CheckModifiable();
            e.mDoc = this;
            e.mId = mNextId++;
            mElements[e.mId] = e;
            mUndo.Add(() => mElements.Remove(e.mId));
            mAdded.Add(e.mId);
            AnalyticalModel am = e.CreateAnalyticalModel();
            if (am != null)
            {
                AddElement(am);
                e.mAnalyticalId = am.Id;
            }
        }

        /// <summary>Adds an element outside any transaction (reading a file, internal elements).</summary>
        internal void AddElementInternal(Element e, int id)
        {
            e.mDoc = this;
            e.mId = id < 0 ? mNextId : id;
            mElements[e.mId] = e;
            mNextId = Math.Max(mNextId, e.mId + 1);
        }

        /// <summary>The id of the parameter element of a non built-in parameter (made on demand).</summary>
        internal ElementId GetParameterElementId(ParamDef def)
        {
            if (def.Guid == Guid.Empty)
            {
                // A name may stand for a shared parameter bound in the document or owned by a family.
                def = mBindings.mEntries.Select(b => b.Def).Concat(mElements.Values.OfType<Family>().SelectMany(f => f.mParams))
                    .FirstOrDefault(d => d.Key == def.Key && d.Guid != Guid.Empty) ?? def;
            }
            string key = def.Guid != Guid.Empty ? def.Guid.ToString() : def.Key;
            ParameterElement pe;
            if (!mParamElements.TryGetValue(key, out pe))
            {
                pe = new ParameterElement(def.Clone());
                AddElementInternal(pe, -1);
                mParamElements[key] = pe;
            }
            return pe.Id;
        }

        /// <summary>The definition of the parameter an id stands for (built-in or parameter element).</summary>
        internal ParamDef ParameterDefOf(ElementId parameterId)
        {
            if (parameterId.IntegerValue != -1 && Enum.IsDefined(typeof(BuiltInParameter), parameterId.IntegerValue))
            {
                return ParamDef.ForName(((BuiltInParameter)parameterId.IntegerValue).ToString(), ParameterType.Text);
            }
            ParameterElement pe = GetElement(parameterId) as ParameterElement;
            return pe == null ? null : pe.mDef;
        }

        public void SetDefaultElementTypeId(ElementTypeGroup defaultTypeId, ElementId typeId)
        {
            SetUndoable(mDefaultTypes, defaultTypeId, typeId);
        }

        public void SetDefaultFamilyTypeId(ElementId familyCategoryId, ElementId familyTypeId)
        {
            SetUndoable(mDefaultFamilyTypes, familyCategoryId.IntegerValue, familyTypeId);
        }

        /// <summary>Sets a dictionary entry inside the open transaction.</summary>
        internal void SetUndoable<K, V>(Dictionary<K, V> map, K key, V value)
        {
            V old;
            bool had = map.TryGetValue(key, out old);
            RecordUndo(() =>
            {
                if (had)
                {
                    map[key] = old;
                }
                else
                {
                    map.Remove(key);
                }
            });
            map[key] = value;
        }

        /// <summary>Opens a family of this project for editing, as a family document.</summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is currently modifiable (a transaction is open): EditFamily cannot be called.");
            }
            return FamilyLoader.MakeFamilyDocument(this, loadedFamily);
        }

        /// <summary>Loads the family of this family document into a project.</summary>
        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
        {
            if (IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The family document is currently modifiable: close its transaction before calling LoadFamily.");
            }
            if (targetDocument.IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The target document is currently modifiable: the family cannot be loaded into it.");
            }
            Family result = null;
            targetDocument.RunInternalTransaction("Load Family", () =>
            {
                FamilySymbol dummy;
                result = FamilyLoader.Load(this, targetDocument, familyLoadOptions, null, out dummy);
            });
            return result;
        }

        /// <summary>Loads one type of a family file (.rfa).</summary>
        public bool LoadFamilySymbol(string filename, string name, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol)
        {
            CheckModifiable();
            if (!File.Exists(filename))
            {
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The family file " + filename + " does not exist.");
            }
            Family f = FamilyLoader.Load(DocumentFile.Open(mApp, filename), this, familyLoadOptions, name, out symbol);
            return f != null && symbol != null;
        }

        /// <summary>Saves to the document's file.</summary>
        public void Save()
        {
            CheckSavable(mPath);
            DocumentFile.Save(this, mPath);
        }

        public void SaveAs(string filepath, SaveAsOptions options)
        {
            CheckSavable(filepath);
            if (File.Exists(filepath) && !options.OverwriteExistingFile)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file " + filepath + " already exists.");
            }
            mPath = Path.GetFullPath(filepath);
            DocumentFile.Save(this, mPath);
        }

        private void CheckSavable(string path)
        {
            if (IsModifiable || path.Length == 0)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document cannot be saved while a transaction is open, nor without a path.");
            }
        }

        /// <summary>Closes the document (saving it first when asked).</summary>
        public bool Close(bool saveModified)
        {
            if (IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document cannot be closed while a transaction is open.");
            }
            if (saveModified && mPath.Length > 0)
            {
                Save();
            }
            mClosed = true;
            mApp.mDocuments.Remove(this);
            return true;
        }

        /// <summary>Throws as Revit does when the document is changed outside a transaction.</summary>
        internal void CheckModifiable()
        {
            if (mUndo == null)
            {
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
            }
        }

        internal void RecordUndo(Action undo)
        {
            CheckModifiable();
            mUndo.Add(undo);
        }

        /// <summary>Notes a change of an element inside the open transaction, with its undo action.</summary>
        internal void Modify(int id, Action undo)
        {
            RecordUndo(undo);
            mModified.Add(id);
        }

        internal void BeginTransaction(Transaction t)
        {
            if (mTransaction != null || mClosed)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed yet, or the document is in a state in which it cannot start a new transaction.");
            }
            mTransaction = t;
            mUndo = new List<Action>();
            mAdded = new List<int>();
            mModified = new List<int>();
        }

        /// <summary>Ends the open transaction: registered updaters run before a commit, inside
        /// it; a rollback undoes every change.</summary>
        internal void EndTransaction(bool commit)
        {
            if (commit)
            {
                UpdaterRegistry.RunUpdaters(this);
            }
            else
            {
                for (int i = mUndo.Count - 1; i >= 0; i--)
                {
                    mUndo[i]();
                }
            }
            mTransaction = null;
            mUndo = null;
        }

        /// <summary>Runs an action inside a transaction of its own (Revit's internal transactions,
        /// e.g. loading a family from a family document).</summary>
        internal void RunInternalTransaction(string name, Action action)
        {
            using (Transaction t = new Transaction(this, name))
            {
                t.Start();
                action();
                t.Commit();
            }
        }

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>Options of Document.SaveAs.</summary>
    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    /// <summary>A set of changes to a document, undone as a whole on RollBack.</summary>
    public class Transaction : IDisposable
    {
        private readonly Document mDoc;
        private readonly string mName;
        private TransactionStatus mStatus = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name)
        {
            mDoc = document;
            mName = name;
        }

        public TransactionStatus Start()
        {
            mDoc.BeginTransaction(this);
            return mStatus = TransactionStatus.Started;
        }

        /// <summary>Commits the changes; registered updaters run first, inside the transaction.</summary>
        public TransactionStatus Commit()
        {
            CheckStarted();
            mDoc.EndTransaction(true);
            return mStatus = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            mDoc.EndTransaction(false);
            return mStatus = TransactionStatus.RolledBack;
        }

        private void CheckStarted()
        {
            if (mStatus != TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            }
        }

        public void Dispose()
        {
            if (mStatus == TransactionStatus.Started)
            {
                RollBack();
            }
        }
    }
}
