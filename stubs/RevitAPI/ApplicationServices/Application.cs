// Stand-in for Revit's API (RevitAPI.dll): the Revit application (Autodesk.Revit
// .ApplicationServices.Application): opening documents of the stand-in's format and the shared
// parameter file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The Revit application.</summary>
    public class Application
    {
        internal readonly List<Document> mDocuments = new List<Document>();
        private readonly Autodesk.Revit.Creation.Application mCreate = new Autodesk.Revit.Creation.Application();

        /// <summary>Stand-in only: the host program (playing Revit) creates the application.</summary>
        public Application()
        {
            SharedParametersFilename = "";
        }

        public Autodesk.Revit.Creation.Application Create { get { return mCreate; } }

        /// <summary>The path of the shared parameter file.</summary>
        public string SharedParametersFilename { get; set; }

        /// <summary>Opens the shared parameter file; null when no file is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            return DefinitionFile.Read(SharedParametersFilename);
        }

        /// <summary>Opens a project (.rvt), template (.rte) or family (.rfa) file of the stand-in
        /// format; an already open file gives its open document; a missing file throws.</summary>
        public Document OpenDocumentFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The file " + fileName + " does not exist.");
            }
            string full = Path.GetFullPath(fileName);
            Document doc = mDocuments.FirstOrDefault(d => d.PathName == full);
            if (doc == null)
            {
                doc = DocumentFile.Open(this, full);
                mDocuments.Add(doc);
            }
            return doc;
        }
    }
}
