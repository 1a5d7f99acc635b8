// Stand-in for Revit's API (RevitAPI.dll): the shared parameter file (Revit's own tab-separated
// text format with *META, *GROUP and *PARAM header lines) and its definition groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    /// <summary>An opened shared parameter file.</summary>
    public class DefinitionFile
    {
        private readonly List<DefinitionGroup> mGroups = new List<DefinitionGroup>();

        private DefinitionFile()
        {
        }

        /// <summary>
        /// Revit's DefinitionFile also has Filename, and its Groups can be looked up by name and
        /// created; here Groups can only be enumerated.
        /// </summary>
        public DefinitionGroups Groups { get { return new DefinitionGroups(mGroups); } }

        private static readonly Dictionary<string, ParameterType> sDataTypes = new Dictionary<string, ParameterType>
        {
            { "TEXT", ParameterType.Text }, { "MULTILINETEXT", ParameterType.MultilineText }, { "URL", ParameterType.URL },
            { "INTEGER", ParameterType.Integer }, { "NUMBER", ParameterType.Number }, { "LENGTH", ParameterType.Length },
            { "AREA", ParameterType.Area }, { "VOLUME", ParameterType.Volume }, { "ANGLE", ParameterType.Angle },
            { "YESNO", ParameterType.YesNo }, { "MATERIAL", ParameterType.Material }, { "FORCE", ParameterType.Force },
            { "LINEAR_FORCE", ParameterType.LinearForce }, { "AREA_FORCE", ParameterType.AreaForce }, { "MOMENT", ParameterType.Moment },
            { "MASS_DENSITY", ParameterType.MassDensity }, { "FAMILYTYPE", ParameterType.FamilyType }
        };

        /// <summary>Reads the file; null when it does not exist. Each data line is read through the
        /// last header line (*NAME ...) of its kind.</summary>
        internal static DefinitionFile Read(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            DefinitionFile file = new DefinitionFile();
            Dictionary<string, string[]> headers = new Dictionary<string, string[]>();
            Dictionary<string, DefinitionGroup> groups = new Dictionary<string, DefinitionGroup>();
            List<Func<string, string>> parameters = new List<Func<string, string>>();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8).Where(l => l.Trim().Length > 0 && !l.StartsWith("#", StringComparison.Ordinal)))
            {
                string[] cells = line.Split('\t');
                if (cells[0].StartsWith("*", StringComparison.Ordinal))
                {
                    headers[cells[0].Substring(1)] = cells;
                    continue;
                }
                string[] header;
                if (!headers.TryGetValue(cells[0], out header))
                {
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("Shared parameter file " + path + ": no header for \"" + cells[0] + "\".");
                }
                Func<string, string> cell = name =>
                {
                    int i = Array.IndexOf(header, name);
                    return i > 0 && i < cells.Length ? cells[i] : "";
                };
                if (cells[0] == "GROUP")
                {
                    DefinitionGroup g = new DefinitionGroup();
                    groups[cell("ID")] = g;
                    file.mGroups.Add(g);
                }
                else if (cells[0] == "PARAM")
                {
                    parameters.Add(cell);
                }
            }
            foreach (Func<string, string> cell in parameters)
            {
                ParamDef def = ParamDef.User(cell("NAME"), sDataTypes[cell("DATATYPE")], true, Guid.Parse(cell("GUID")));
                groups[cell("GROUP")].mDefinitions.Add(new ExternalDefinition(def));
            }
            return file;
        }
    }

    /// <summary>The groups of a shared parameter file.</summary>
    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly List<DefinitionGroup> mItems;

        internal DefinitionGroups(List<DefinitionGroup> items)
        {
            mItems = items;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A group of shared parameter definitions.</summary>
    public class DefinitionGroup
    {
        /// <summary>
        /// Groups carry no Name in this stub, unlike Revit's DefinitionGroup, and Definitions
        /// offers no Create, so no definition can be added to the file.
        /// </summary>
        internal readonly List<Definition> mDefinitions = new List<Definition>();

        internal DefinitionGroup()
        {
        }

        public Definitions Definitions { get { return new Definitions(mDefinitions); } }
    }

    /// <summary>The definitions of a group.</summary>
    public class Definitions : IEnumerable<Definition>
    {
        private readonly List<Definition> mItems;

        internal Definitions(List<Definition> items)
        {
            mItems = items;
        }

        public IEnumerator<Definition> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
