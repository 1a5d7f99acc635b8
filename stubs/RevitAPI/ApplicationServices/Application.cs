// Stand-in for Revit's API (RevitAPI.dll): the Revit application (Autodesk.Revit
// .ApplicationServices.Application): opening documents of the stand-in's format and the shared
// parameter file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The Revit application.</summary>
    public class Application
    {
        internal readonly List<Document> mDocuments = new List<Document>();
        private readonly Autodesk.Revit.Creation.Application mCreate = new Autodesk.Revit.Creation.Application();
        private string mSharedParametersFilename = "";

        /// <summary>Stand-in only: the host program (playing Revit) creates the application.</summary>
        public Application()
        {
        }

        public Autodesk.Revit.Creation.Application Create
        {
            get { return mCreate; }
        }

        public string VersionNumber
        {
            get { return "2019"; }
        }

        public string VersionName
        {
            get { return "Autodesk Revit 2019"; }
        }

        public string VersionBuild
        {
            get { return "20180806_1515(x64)"; }
        }

        /// <summary>The path of the shared parameter file.</summary>
        public string SharedParametersFilename
        {
            get { return mSharedParametersFilename; }
            set { mSharedParametersFilename = value ?? ""; }
        }

        /// <summary>Opens the shared parameter file; null when no file is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            return DefinitionFile.Read(mSharedParametersFilename);
        }

        /// <summary>The open documents.</summary>
        public DocumentSet Documents
        {
            get { return new DocumentSet(mDocuments); }
        }

        /// <summary>Opens a project (.rvt), template (.rte) or family (.rfa) file of the stand-in
        /// format; an already open file gives its open document; a missing file gives null.</summary>
        public Document OpenDocumentFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The file name is empty.", "fileName");
            }
            if (!File.Exists(fileName))
            {
                return null;
            }
            string full = Path.GetFullPath(fileName);
            Document open = mDocuments.FirstOrDefault(d => d.IsValidObject && string.Equals(d.PathName, full, StringComparison.Ordinal));
            if (open != null)
            {
                return open;
            }
            Document doc = DocumentFile.Open(this, full);
            mDocuments.Add(doc);
            return doc;
        }

        /// <summary>A new, unsaved project made from a template file.</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            if (string.IsNullOrEmpty(templateFileName) || !File.Exists(templateFileName))
            {
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The template " + templateFileName + " does not exist.");
            }
            Document doc = DocumentFile.Open(this, Path.GetFullPath(templateFileName));
            doc.mPath = "";
            doc.mTitle = "Project" + (mDocuments.Count(d => d.PathName.Length == 0) + 1);
            mDocuments.Add(doc);
            return doc;
        }

        /// <summary>Raised after a transaction that changed a document is committed.</summary>
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        internal void RaiseDocumentChanged(Document doc, List<Document.Change> changes, string transactionName)
        {
            EventHandler<DocumentChangedEventArgs> handler = DocumentChanged;
            if (handler == null)
            {
                return;
            }
            HashSet<int> added = new HashSet<int>(changes.Where(c => c.Kind == Document.ChangeKind.Added).Select(c => c.Id));
            HashSet<int> deleted = new HashSet<int>(changes.Where(c => c.Kind == Document.ChangeKind.Deleted).Select(c => c.Id));
            HashSet<int> both = new HashSet<int>(added.Intersect(deleted));
            List<ElementId> a = added.Except(both).Select(i => new ElementId(i)).ToList();
            List<ElementId> d = deleted.Except(both).Select(i => new ElementId(i)).ToList();
            List<ElementId> m = changes.Where(c => c.Kind == Document.ChangeKind.Modified && !added.Contains(c.Id) && !deleted.Contains(c.Id))
                .Select(c => c.Id).Distinct().Select(i => new ElementId(i)).ToList();
            handler(this, new DocumentChangedEventArgs(doc, a, d, m, transactionName));
        }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>A set of documents.</summary>
    public class DocumentSet : System.Collections.IEnumerable
    {
        private readonly List<Document> mItems;

        internal DocumentSet(List<Document> items)
        {
            mItems = items.ToList();
        }

        public int Size
        {
            get { return mItems.Count; }
        }

        public bool IsEmpty
        {
            get { return mItems.Count == 0; }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
