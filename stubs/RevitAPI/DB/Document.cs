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
    public class Document : IDisposable
    {
        internal readonly Autodesk.Revit.ApplicationServices.Application mApp;
        internal readonly SortedDictionary<int, Element> mElements = new SortedDictionary<int, Element>();
        internal int mNextId = 1;
        internal string mPath = "";
        internal string mTitle = "";
        internal bool mIsFamily;
        internal bool mClosed;
        internal bool mModified;
        internal readonly BindingMap mBindings;
        internal Units mUnits;
        internal readonly Dictionary<ElementTypeGroup, ElementId> mDefaultTypes = new Dictionary<ElementTypeGroup, ElementId>();
        internal readonly Dictionary<int, ElementId> mDefaultFamilyTypes = new Dictionary<int, ElementId>();
        internal bool mAutoCheckSupports;
        internal ElementId mActiveViewId = ElementId.InvalidElementId;
        private readonly Settings mSettings = new Settings();
        private FamilyManager mFamilyManager;
        internal readonly Dictionary<string, ParameterElement> mParamElements = new Dictionary<string, ParameterElement>();

        // Open transaction state.
        internal Transaction mTransaction;
        internal List<Action> mUndo;
        internal List<Change> mChanges;
        internal TransactionGroup mGroup;
        internal List<Action> mGroupUndo;
        internal bool mInUpdaters;
        internal int mSubTransactionDepth;

        internal Document(Autodesk.Revit.ApplicationServices.Application app, bool isFamily)
        {
            mApp = app;
            mIsFamily = isFamily;
            mBindings = new BindingMap(this);
            mUnits = UnitConv.DefaultUnits();
        }

        #region Properties
        public Autodesk.Revit.ApplicationServices.Application Application
        {
            get { return mApp; }
        }

        /// <summary>The full path of the file, or "" for a document never saved.</summary>
        public string PathName
        {
            get { return mPath; }
        }

        /// <summary>The file name without extension (the family name for a family being edited).</summary>
        public string Title
        {
            get { return mPath.Length > 0 ? Path.GetFileNameWithoutExtension(mPath) : mTitle; }
        }

        public bool IsFamilyDocument
        {
            get { return mIsFamily; }
        }

        public bool IsValidObject
        {
            get { return !mClosed; }
        }

        public bool IsModifiable
        {
            get { return mUndo != null; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsModified
        {
            get { return mModified; }
        }

        public bool IsWorkshared
        {
            get { return false; }
        }

        public bool IsLinked
        {
            get { return false; }
        }

        public Settings Settings
        {
            get { return mSettings; }
        }

        public BindingMap ParameterBindings
        {
            get { return mBindings; }
        }

        /// <summary>The family manager of a family document (null for projects).</summary>
        public FamilyManager FamilyManager
        {
            get
            {
                if (!mIsFamily)
                {
                    return null;
                }
                if (mFamilyManager == null)
                {
                    mFamilyManager = new FamilyManager(this);
                }
                return mFamilyManager;
            }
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

        public void SetUnits(Units units)
        {
            if (units == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("units");
            }
            CheckModifiable();
            Units old = mUnits;
            RecordUndo(() => mUnits = old);
            mUnits = units;
        }
        #endregion

        #region Elements
        public Element GetElement(ElementId id)
        {
            if (id == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("id");
            }
            Element e;
            return mElements.TryGetValue(id.IntegerValue, out e) ? e : null;
        }

        internal T Get<T>(ElementId id) where T : Element
        {
            return id == null ? null : GetElement(id) as T;
        }

        /// <summary>Adds a new element inside the open transaction.</summary>
        internal void AddElement(Element e)
        {
            CheckModifiable();
            e.mDoc = this;
            e.mId = mNextId++;
            e.mDeleted = false;
            mElements[e.mId] = e;
            RecordUndo(() =>
            {
                mElements.Remove(e.mId);
                e.mDeleted = true;
            });
            NoteChange(ChangeKind.Added, e.mId, null, false);
            AnalyticalModel am = e.CreateAnalyticalModel();
            if (am != null)
            {
                AddElement(am);
                ElementId old = e.mAnalyticalId;
                RecordUndo(() => e.mAnalyticalId = old);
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
            ParameterElement pe;
            if (def.Guid == Guid.Empty)
            {
                // A name may stand for a shared parameter bound in the document or owned by a family.
                ParamDef shared = mBindings.mEntries.Select(b => b.Def).Concat(mElements.Values.OfType<Family>().SelectMany(f => f.mParams))
                    .FirstOrDefault(d => d.Key == def.Key && d.Guid != Guid.Empty);
                if (shared != null)
                {
                    def = shared;
                }
            }
            string key = def.Guid != Guid.Empty ? def.Guid.ToString() : def.Key;
            if (!mParamElements.TryGetValue(key, out pe) || pe.mDeleted)
            {
                ParamDef copy = def.Clone();
                pe = def.Guid != Guid.Empty ? new SharedParameterElement(copy) : new ParameterElement(copy);
                AddElementInternal(pe, -1);
                mParamElements[key] = pe;
            }
            return pe.Id;
        }

        /// <summary>The key of the parameter an id stands for (built-in name or user name).</summary>
        internal string ParameterKeyOf(ElementId parameterId)
        {
            if (parameterId == null)
            {
                return null;
            }
            if (Enum.IsDefined(typeof(BuiltInParameter), parameterId.IntegerValue) && parameterId.IntegerValue != -1)
            {
                return ParamDef.KeyOf((BuiltInParameter)parameterId.IntegerValue);
            }
            ParameterElement pe = GetElement(parameterId) as ParameterElement;
            return pe == null ? null : pe.mDef.Key;
        }

        internal ParamDef ParameterDefOf(ElementId parameterId)
        {
            if (parameterId == null)
            {
                return null;
            }
            if (parameterId.IntegerValue != -1 && Enum.IsDefined(typeof(BuiltInParameter), parameterId.IntegerValue))
            {
                BuiltInParameter bip = (BuiltInParameter)parameterId.IntegerValue;
                try
                {
                    return ParamDef.Get(bip);
                }
                catch (KeyNotFoundException)
                {
                    return ParamDef.ForName(bip.ToString(), ParameterType.Text);
                }
            }
            ParameterElement pe = GetElement(parameterId) as ParameterElement;
            return pe == null ? null : pe.mDef;
        }

        /// <summary>Deletes an element and those that depend on it.</summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            return Delete(new List<ElementId> { elementId });
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            if (elementIds == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("elementIds");
            }
            CheckModifiable();
            List<Element> toDelete = new List<Element>();
            foreach (ElementId id in elementIds)
            {
                Element e = GetElement(id);
                if (e == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " does not exist in the document.");
                }
                CollectDependents(e, toDelete);
            }
            foreach (Element e in toDelete)
            {
                mElements.Remove(e.mId);
                e.mDeleted = true;
                Element captured = e;
                RecordUndo(() =>
                {
                    mElements[captured.mId] = captured;
                    captured.mDeleted = false;
                });
                NoteChange(ChangeKind.Deleted, e.mId, null, false, e);
                if (mActiveViewId.IntegerValue == e.mId)
                {
                    ElementId old = mActiveViewId;
                    RecordUndo(() => mActiveViewId = old);
                    mActiveViewId = ElementId.InvalidElementId;
                }
            }
            return toDelete.Select(e => e.Id).ToList();
        }

        private void CollectDependents(Element e, List<Element> list)
        {
            if (list.Contains(e))
            {
                return;
            }
            list.Add(e);
            foreach (Element other in mElements.Values.ToList())
            {
                if (!list.Contains(other) && other.DependsOn(e))
                {
                    CollectDependents(other, list);
                }
            }
        }
        #endregion

        #region Defaults
        public ElementId GetDefaultElementTypeId(ElementTypeGroup defaultTypeId)
        {
            ElementId id;
            return mDefaultTypes.TryGetValue(defaultTypeId, out id) && GetElement(id) != null ? id : ElementId.InvalidElementId;
        }

        public void SetDefaultElementTypeId(ElementTypeGroup defaultTypeId, ElementId typeId)
        {
            if (!IsDefaultElementTypeIdValid(defaultTypeId, typeId))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not valid for this type group.");
            }
            CheckModifiable();
            ElementId old;
            bool had = mDefaultTypes.TryGetValue(defaultTypeId, out old);
            RecordUndo(() =>
            {
                if (had)
                {
                    mDefaultTypes[defaultTypeId] = old;
                }
                else
                {
                    mDefaultTypes.Remove(defaultTypeId);
                }
            });
            mDefaultTypes[defaultTypeId] = typeId;
        }

        public bool IsDefaultElementTypeIdValid(ElementTypeGroup defaultTypeId, ElementId typeId)
        {
            Element e = typeId == null ? null : GetElement(typeId);
            switch (defaultTypeId)
            {
                case ElementTypeGroup.FloorType:
                    return e is FloorType;
                case ElementTypeGroup.WallType:
                    return e is WallType;
                case ElementTypeGroup.StructuralFramingType:
                    return e is FamilySymbol && e.CategoryValue == BuiltInCategory.OST_StructuralFraming;
                case ElementTypeGroup.StructuralColumnType:
                    return e is FamilySymbol && e.CategoryValue == BuiltInCategory.OST_StructuralColumns;
                default:
                    return e is ElementType;
            }
        }

        public ElementId GetDefaultFamilyTypeId(ElementId familyCategoryId)
        {
            ElementId id;
            return familyCategoryId != null && mDefaultFamilyTypes.TryGetValue(familyCategoryId.IntegerValue, out id) && GetElement(id) != null ? id : ElementId.InvalidElementId;
        }

        public void SetDefaultFamilyTypeId(ElementId familyCategoryId, ElementId familyTypeId)
        {
            if (!IsDefaultFamilyTypeIdValid(familyCategoryId, familyTypeId))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family type is not a type of this category.");
            }
            CheckModifiable();
            int cat = familyCategoryId.IntegerValue;
            ElementId old;
            bool had = mDefaultFamilyTypes.TryGetValue(cat, out old);
            RecordUndo(() =>
            {
                if (had)
                {
                    mDefaultFamilyTypes[cat] = old;
                }
                else
                {
                    mDefaultFamilyTypes.Remove(cat);
                }
            });
            mDefaultFamilyTypes[cat] = familyTypeId;
        }

        public bool IsDefaultFamilyTypeIdValid(ElementId familyCategoryId, ElementId familyTypeId)
        {
            FamilySymbol s = familyTypeId == null ? null : GetElement(familyTypeId) as FamilySymbol;
            return s != null && familyCategoryId != null && (int)s.CategoryValue == familyCategoryId.IntegerValue;
        }
        #endregion

        #region Families
        /// <summary>Opens a family of this project for editing, as a family document.</summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (loadedFamily == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("loadedFamily");
            }
            if (mIsFamily)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("EditFamily is only available in a project document.");
            }
            if (IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document is currently modifiable (a transaction is open): EditFamily cannot be called.");
            }
            if (loadedFamily.Document != this || !loadedFamily.IsEditable)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family is not an editable family of this document.");
            }
            return FamilyLoader.MakeFamilyDocument(this, loadedFamily);
        }

        /// <summary>Loads this family document into a project (the family's own LoadFamily).</summary>
        public Family LoadFamily(Document targetDocument)
        {
            return LoadFamily(targetDocument, null);
        }

        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
        {
            if (targetDocument == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("targetDocument");
            }
            if (!mIsFamily)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("This document is not a family document.");
            }
            if (targetDocument.IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The target document is currently modifiable: the family cannot be loaded into it.");
            }
            Family result = null;
            targetDocument.RunInternalTransaction("Load Family", () =>
            {
                FamilySymbol dummy;
                result = FamilyLoader.Load(this, targetDocument, familyLoadOptions, null, true, out dummy);
            });
            return result;
        }

        public bool LoadFamily(string filename)
        {
            Family family;
            return LoadFamily(filename, null, out family);
        }

        public bool LoadFamily(string filename, out Family family)
        {
            return LoadFamily(filename, null, out family);
        }

        /// <summary>Loads a family file (.rfa) with all its types.</summary>
        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            CheckModifiable();
            Document famDoc = FamilyLoader.ReadFamilyFile(mApp, filename);
            FamilySymbol dummy;
            family = FamilyLoader.Load(famDoc, this, familyLoadOptions, null, familyLoadOptions != null, out dummy);
            return family != null;
        }

        public bool LoadFamilySymbol(string filename, string name)
        {
            FamilySymbol symbol;
            return LoadFamilySymbol(filename, name, null, out symbol);
        }

        public bool LoadFamilySymbol(string filename, string name, out FamilySymbol symbol)
        {
            return LoadFamilySymbol(filename, name, null, out symbol);
        }

        /// <summary>Loads one type of a family file (.rfa).</summary>
        public bool LoadFamilySymbol(string filename, string name, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol)
        {
            CheckModifiable();
            if (string.IsNullOrEmpty(name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type name is empty.");
            }
            Document famDoc = FamilyLoader.ReadFamilyFile(mApp, filename);
            Family f = FamilyLoader.Load(famDoc, this, familyLoadOptions, name, familyLoadOptions != null, out symbol);
            return f != null && symbol != null;
        }
        #endregion

        #region Saving and closing
        public void Regenerate()
        {
        }

        /// <summary>Saves to the document's file.</summary>
        public void Save()
        {
            if (mPath.Length == 0)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has never been saved: use SaveAs.");
            }
            CheckSavable();
            DocumentFile.Save(this, mPath);
            mModified = false;
        }

        public void SaveAs(string filepath)
        {
            SaveAs(filepath, new SaveAsOptions());
        }

        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (string.IsNullOrEmpty(filepath))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The path is empty.");
            }
            CheckSavable();
            if (File.Exists(filepath) && !(options != null && options.OverwriteExistingFile) && !SamePath(filepath, mPath))
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file " + filepath + " already exists.");
            }
            string oldPath = mPath;
            mPath = Path.GetFullPath(filepath);
            try
            {
                DocumentFile.Save(this, mPath);
            }
            catch
            {
                mPath = oldPath;
                throw;
            }
            mModified = false;
        }

        private static bool SamePath(string a, string b)
        {
            return b.Length > 0 && string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.Ordinal);
        }

        private void CheckSavable()
        {
            CheckOpen();
            if (IsModifiable || mGroup != null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document cannot be saved while a transaction is open.");
            }
        }

        public bool Close()
        {
            return Close(true);
        }

        /// <summary>Closes the document (saving it first when asked and modified).</summary>
        public bool Close(bool saveModified)
        {
            CheckOpen();
            if (IsModifiable || mGroup != null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document cannot be closed while a transaction is open.");
            }
            if (saveModified && mModified && mPath.Length > 0)
            {
                Save();
            }
            mClosed = true;
            if (mApp != null)
            {
                mApp.mDocuments.Remove(this);
            }
            return true;
        }

        public void Dispose()
        {
        }

        internal void CheckOpen()
        {
            if (mClosed)
            {
                throw new Autodesk.Revit.Exceptions.InvalidObjectException("The document is closed.");
            }
        }
        #endregion

        #region Transactions, undo and change log
        /// <summary>Throws as Revit does when the document is changed outside a transaction.</summary>
        internal void CheckModifiable()
        {
            CheckOpen();
            if (mUndo == null)
            {
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
            }
        }

        internal void RecordUndo(Action undo)
        {
            if (mUndo != null)
            {
                mUndo.Add(undo);
            }
        }

        internal enum ChangeKind
        {
            Added,
            Deleted,
            Modified
        }

        internal class Change
        {
            public ChangeKind Kind;
            public int Id;
            public string Key;
            public bool Geometry;
            public Element Element;
        }

        internal void NoteModified(int id, string key, bool geometry)
        {
            NoteChange(ChangeKind.Modified, id, key, geometry);
        }

        internal void NoteChange(ChangeKind kind, int id, string key, bool geometry, Element element = null)
        {
            if (mChanges != null)
            {
                mChanges.Add(new Change { Kind = kind, Id = id, Key = key, Geometry = geometry, Element = element });
            }
        }

        internal void BeginTransaction(Transaction t)
        {
            CheckOpen();
            if (mTransaction != null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed yet, or the document is in a state in which it cannot start a new transaction (e.g. during failure handling or a read-only mode, which could be either permanent or temporary).");
            }
            mTransaction = t;
            mUndo = new List<Action>();
            mChanges = new List<Change>();
        }

        internal void EndTransaction(bool commit)
        {
            if (commit)
            {
                if (mChanges.Count > 0)
                {
                    mInUpdaters = true;
                    try
                    {
                        UpdaterRegistry.RunUpdaters(this, mChanges);
                    }
                    finally
                    {
                        mInUpdaters = false;
                    }
                }
                List<Change> changes = mChanges;
                string name = mTransaction.GetName();
                if (mGroupUndo != null)
                {
                    mGroupUndo.AddRange(mUndo);
                }
                if (changes.Count > 0 || mUndo.Count > 0)
                {
                    mModified = true;
                }
                mTransaction = null;
                mUndo = null;
                mChanges = null;
                if (mApp != null && changes.Count > 0)
                {
                    mApp.RaiseDocumentChanged(this, changes, name);
                }
            }
            else
            {
                UndoTo(0);
                mTransaction = null;
                mUndo = null;
                mChanges = null;
            }
        }

        /// <summary>Undoes the open transaction's changes back to a mark.</summary>
        internal void UndoTo(int mark)
        {
            for (int i = mUndo.Count - 1; i >= mark; i--)
            {
                mUndo[i]();
            }
            mUndo.RemoveRange(mark, mUndo.Count - mark);
        }

        /// <summary>Runs an action inside a transaction of its own (Revit's internal transactions,
        /// e.g. loading a family from a family document).</summary>
        internal void RunInternalTransaction(string name, Action action)
        {
            using (Transaction t = new Transaction(this, name))
            {
                t.Start();
                try
                {
                    action();
                }
                catch
                {
                    t.RollBack();
                    throw;
                }
                t.Commit();
            }
        }
        #endregion

        public override string ToString()
        {
            return Title;
        }
    }

    /// <summary>Options of Document.SaveAs.</summary>
    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
        public bool Compact { get; set; }
        public int MaximumBackups { get; set; }
    }

    /// <summary>A set of changes to a document, undone as a whole on RollBack.</summary>
    public class Transaction : IDisposable
    {
        private readonly Document mDoc;
        private string mName;
        private TransactionStatus mStatus = TransactionStatus.Uninitialized;

        public Transaction(Document document)
            : this(document, "")
        {
        }

        public Transaction(Document document, string name)
        {
            if (document == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            }
            mDoc = document;
            mName = name ?? "";
        }

        public TransactionStatus Start()
        {
            if (string.IsNullOrEmpty(mName))
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction's name is empty.");
            }
            if (mStatus == TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            }
            mDoc.BeginTransaction(this);
            mStatus = TransactionStatus.Started;
            return mStatus;
        }

        public TransactionStatus Start(string name)
        {
            mName = name ?? "";
            return Start();
        }

        /// <summary>Commits the changes; registered updaters run first, inside the transaction.</summary>
        public TransactionStatus Commit()
        {
            CheckStarted();
            if (mDoc.mSubTransactionDepth > 0)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A sub-transaction is still open.");
            }
            mDoc.EndTransaction(true);
            mStatus = TransactionStatus.Committed;
            return mStatus;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            mDoc.mSubTransactionDepth = 0;
            mDoc.EndTransaction(false);
            mStatus = TransactionStatus.RolledBack;
            return mStatus;
        }

        private void CheckStarted()
        {
            if (mStatus != TransactionStatus.Started || mDoc.mTransaction != this)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            }
        }

        public TransactionStatus GetStatus()
        {
            return mStatus;
        }

        public bool HasStarted()
        {
            return mStatus != TransactionStatus.Uninitialized;
        }

        public bool HasEnded()
        {
            return mStatus == TransactionStatus.Committed || mStatus == TransactionStatus.RolledBack;
        }

        public string GetName()
        {
            return mName;
        }

        public void SetName(string name)
        {
            mName = name ?? "";
        }

        public bool IsValidObject
        {
            get { return true; }
        }

        public void Dispose()
        {
            if (mStatus == TransactionStatus.Started && mDoc.mTransaction == this)
            {
                RollBack();
            }
        }
    }

    /// <summary>A part of a transaction that can be rolled back alone.</summary>
    public class SubTransaction : IDisposable
    {
        private readonly Document mDoc;
        private int mMark = -1;
        private TransactionStatus mStatus = TransactionStatus.Uninitialized;

        public SubTransaction(Document document)
        {
            mDoc = document;
        }

        public TransactionStatus Start()
        {
            if (!mDoc.IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A sub-transaction needs an open transaction.");
            }
            mMark = mDoc.mUndo.Count;
            mDoc.mSubTransactionDepth++;
            mStatus = TransactionStatus.Started;
            return mStatus;
        }

        public TransactionStatus Commit()
        {
            End();
            mStatus = TransactionStatus.Committed;
            return mStatus;
        }

        public TransactionStatus RollBack()
        {
            End();
            mDoc.UndoTo(mMark);
            mStatus = TransactionStatus.RolledBack;
            return mStatus;
        }

        private void End()
        {
            if (mStatus != TransactionStatus.Started || !mDoc.IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The sub-transaction has not been started.");
            }
            mDoc.mSubTransactionDepth--;
        }

        public TransactionStatus GetStatus()
        {
            return mStatus;
        }

        public void Dispose()
        {
            if (mStatus == TransactionStatus.Started && mDoc.IsModifiable)
            {
                RollBack();
            }
        }
    }

    /// <summary>Several transactions undone or kept together.</summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document mDoc;
        private string mName;
        private TransactionStatus mStatus = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document)
            : this(document, "")
        {
        }

        public TransactionGroup(Document document, string name)
        {
            mDoc = document;
            mName = name ?? "";
        }

        public TransactionStatus Start()
        {
            if (mDoc.mGroup != null || mDoc.IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction group cannot start now.");
            }
            mDoc.mGroup = this;
            mDoc.mGroupUndo = new List<Action>();
            mStatus = TransactionStatus.Started;
            return mStatus;
        }

        public TransactionStatus Start(string name)
        {
            mName = name ?? "";
            return Start();
        }

        public TransactionStatus Commit()
        {
            End();
            mStatus = TransactionStatus.Committed;
            return mStatus;
        }

        public TransactionStatus Assimilate()
        {
            return Commit();
        }

        public TransactionStatus RollBack()
        {
            List<Action> undo = mDoc.mGroupUndo;
            End();
            for (int i = undo.Count - 1; i >= 0; i--)
            {
                undo[i]();
            }
            mStatus = TransactionStatus.RolledBack;
            return mStatus;
        }

        private void End()
        {
            if (mStatus != TransactionStatus.Started || mDoc.mGroup != this || mDoc.IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction group cannot end now.");
            }
            mDoc.mGroup = null;
            mDoc.mGroupUndo = null;
        }

        public TransactionStatus GetStatus()
        {
            return mStatus;
        }

        public string GetName()
        {
            return mName;
        }

        public void Dispose()
        {
            if (mStatus == TransactionStatus.Started && mDoc.mGroup == this && !mDoc.IsModifiable)
            {
                RollBack();
            }
        }
    }
}
