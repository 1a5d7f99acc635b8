// Stand-in for Revit's API (RevitAPI.dll): the shared parameter file (Revit's own tab-separated
// text format with *META, *GROUP and *PARAM header lines) and its definition groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    /// <summary>An opened shared parameter file.</summary>
    public class DefinitionFile
    {
        private readonly string mPath;
        private readonly DefinitionGroups mGroups;
        internal int mVersion = 2, mMinVersion = 1;
        internal readonly Dictionary<DefinitionGroup, int> mGroupIds = new Dictionary<DefinitionGroup, int>();

        private DefinitionFile(string path)
        {
            mPath = path;
            mGroups = new DefinitionGroups(this);
        }

        public string Filename
        {
            get { return mPath; }
        }

        public DefinitionGroups Groups
        {
            get { return mGroups; }
        }

        private static readonly Dictionary<string, ParameterType> sDataTypes = new Dictionary<string, ParameterType>
        {
            { "TEXT", ParameterType.Text },
            { "MULTILINETEXT", ParameterType.MultilineText },
            { "URL", ParameterType.URL },
            { "INTEGER", ParameterType.Integer },
            { "NUMBER", ParameterType.Number },
            { "LENGTH", ParameterType.Length },
            { "AREA", ParameterType.Area },
            { "VOLUME", ParameterType.Volume },
            { "ANGLE", ParameterType.Angle },
            { "YESNO", ParameterType.YesNo },
            { "MATERIAL", ParameterType.Material },
            { "FORCE", ParameterType.Force },
            { "LINEAR_FORCE", ParameterType.LinearForce },
            { "AREA_FORCE", ParameterType.AreaForce },
            { "MOMENT", ParameterType.Moment },
            { "MASS_DENSITY", ParameterType.MassDensity },
            { "FAMILYTYPE", ParameterType.FamilyType }
        };

        internal static string DataTypeName(ParameterType type)
        {
            foreach (KeyValuePair<string, ParameterType> kv in sDataTypes)
            {
                if (kv.Value == type)
                {
                    return kv.Key;
                }
            }
            return "TEXT";
        }

        /// <summary>Reads the file; null when it does not exist.</summary>
        internal static DefinitionFile Read(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            DefinitionFile file = new DefinitionFile(path);
            Dictionary<string, string[]> headers = new Dictionary<string, string[]>();
            Dictionary<int, DefinitionGroup> groups = new Dictionary<int, DefinitionGroup>();
            List<string[]> pendingParams = new List<string[]>();
            int lineNo = 0;
            foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
            {
                lineNo++;
                string line = rawLine.TrimEnd('\r', '\n');
                if (line.Trim().Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                string[] cells = line.Split('\t');
                if (cells[0].StartsWith("*", StringComparison.Ordinal))
                {
                    headers[cells[0].Substring(1)] = cells;
                    continue;
                }
                string[] header;
                if (!headers.TryGetValue(cells[0], out header))
                {
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("Shared parameter file " + path + ", line " + lineNo + ": no header for \"" + cells[0] + "\".");
                }
                Func<string, string> cell = name =>
                {
                    int i = Array.IndexOf(header, name);
                    return i > 0 && i < cells.Length ? cells[i] : "";
                };
                switch (cells[0])
                {
                    case "META":
                        int.TryParse(cell("VERSION"), out file.mVersion);
                        int.TryParse(cell("MINVERSION"), out file.mMinVersion);
                        break;
                    case "GROUP":
                        {
                            int id;
                            if (!int.TryParse(cell("ID"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                            {
                                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Shared parameter file " + path + ", line " + lineNo + ": bad group id.");
                            }
                            DefinitionGroup g = new DefinitionGroup(file, cell("NAME"));
                            groups[id] = g;
                            file.mGroupIds[g] = id;
                            file.mGroups.mItems.Add(g);
                        }
                        break;
                    case "PARAM":
                        {
                            Guid guid;
                            ParameterType type;
                            int groupId;
                            if (!Guid.TryParse(cell("GUID"), out guid) || !sDataTypes.TryGetValue(cell("DATATYPE"), out type)
                                || !int.TryParse(cell("GROUP"), out groupId))
                            {
                                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Shared parameter file " + path + ", line " + lineNo + ": bad parameter line.");
                            }
                            pendingParams.Add(new[] { guid.ToString(), cell("NAME"), type.ToString(), groupId.ToString(CultureInfo.InvariantCulture), cell("VISIBLE"), cell("DESCRIPTION"), cell("USERMODIFIABLE") });
                        }
                        break;
                    default:
                        break;
                }
            }
            foreach (string[] p in pendingParams)
            {
                DefinitionGroup g;
                if (!groups.TryGetValue(int.Parse(p[3], CultureInfo.InvariantCulture), out g))
                {
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("Shared parameter file " + path + ": parameter " + p[1] + " in an unknown group.");
                }
                ParamDef def = ParamDef.User(p[1], (ParameterType)Enum.Parse(typeof(ParameterType), p[2]), true, new Guid(p[0]));
                ExternalDefinition ed = new ExternalDefinition(def, g);
                ed.mVisible = p[4] != "0";
                ed.mDescription = p[5];
                ed.mUserModifiable = p[6] != "0";
                g.mDefinitions.mItems.Add(ed);
            }
            return file;
        }

        /// <summary>Writes the file back (after a group or a definition was created).</summary>
        internal void Write()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("# This is a Revit shared parameter file.\r\n");
            sb.Append("# Do not edit manually.\r\n");
            sb.Append("*META\tVERSION\tMINVERSION\r\n");
            sb.AppendFormat(CultureInfo.InvariantCulture, "META\t{0}\t{1}\r\n", mVersion, mMinVersion);
            sb.Append("*GROUP\tID\tNAME\r\n");
            foreach (DefinitionGroup g in mGroups.mItems)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "GROUP\t{0}\t{1}\r\n", mGroupIds[g], g.Name);
            }
            sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\r\n");
            foreach (DefinitionGroup g in mGroups.mItems)
            {
                foreach (ExternalDefinition d in g.mDefinitions.mItems)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "PARAM\t{0}\t{1}\t{2}\t\t{3}\t{4}\t{5}\t{6}\r\n", d.GUID.ToString("D"), d.Name,
                        DataTypeName(d.ParameterType), mGroupIds[g], d.Visible ? 1 : 0, d.Description, d.UserModifiable ? 1 : 0);
                }
            }
            File.WriteAllText(mPath, sb.ToString(), Encoding.UTF8);
        }
    }

    /// <summary>The groups of a shared parameter file.</summary>
    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile mFile;
        internal readonly List<DefinitionGroup> mItems = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file)
        {
            mFile = file;
        }

        public int Size
        {
            get { return mItems.Count; }
        }

        public bool IsEmpty
        {
            get { return mItems.Count == 0; }
        }

        public DefinitionGroup get_Item(string name)
        {
            return mItems.FirstOrDefault(g => g.Name == name);
        }

        public bool Contains(DefinitionGroup group)
        {
            return mItems.Contains(group);
        }

        /// <summary>Adds a group to the file (written at once).</summary>
        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name) || get_Item(name) != null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The group name is empty or already used.");
            }
            DefinitionGroup g = new DefinitionGroup(mFile, name);
            mFile.mGroupIds[g] = mFile.mGroupIds.Count == 0 ? 1 : mFile.mGroupIds.Values.Max() + 1;
            mItems.Add(g);
            mFile.Write();
            return g;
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
        private readonly string mName;
        internal readonly Definitions mDefinitions;

        internal DefinitionGroup(DefinitionFile file, string name)
        {
            mName = name;
            mDefinitions = new Definitions(file, this);
        }

        public string Name
        {
            get { return mName; }
        }

        public Definitions Definitions
        {
            get { return mDefinitions; }
        }
    }

    /// <summary>Options for a new shared parameter definition.</summary>
    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
            GUID = Guid.NewGuid();
            Visible = true;
            UserModifiable = true;
            Description = "";
        }

        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public Guid GUID { get; set; }
        public bool Visible { get; set; }
        public bool UserModifiable { get; set; }
        public string Description { get; set; }
    }

    /// <summary>The definitions of a group.</summary>
    public class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionFile mFile;
        private readonly DefinitionGroup mGroup;
        internal readonly List<ExternalDefinition> mItems = new List<ExternalDefinition>();

        internal Definitions(DefinitionFile file, DefinitionGroup group)
        {
            mFile = file;
            mGroup = group;
        }

        public int Size
        {
            get { return mItems.Count; }
        }

        public bool IsEmpty
        {
            get { return mItems.Count == 0; }
        }

        public Definition get_Item(string name)
        {
            return mItems.FirstOrDefault(d => d.Name == name);
        }

        public bool Contains(Definition definition)
        {
            return definition != null && mItems.Any(d => d.Name == definition.Name);
        }

        /// <summary>Adds a definition to the file (written at once).</summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (options == null || string.IsNullOrEmpty(options.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The definition name is empty.");
            }
            if (mFile.Groups.SelectMany(g => g.mDefinitions.mItems).Any(d => d.GUID == options.GUID))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A definition with this GUID already exists.");
            }
            ExternalDefinition ed = new ExternalDefinition(ParamDef.User(options.Name, options.Type, true, options.GUID), mGroup);
            ed.mVisible = options.Visible;
            ed.mDescription = options.Description ?? "";
            ed.mUserModifiable = options.UserModifiable;
            mItems.Add(ed);
            mFile.Write();
            return ed;
        }

        public IEnumerator<Definition> GetEnumerator()
        {
            return mItems.Cast<Definition>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
