// Stand-in for Revit's API (RevitAPI.dll): reader and writer of the stand-in's own plain-text
// document format, used for models (.rvt), templates (.rte) and families (.rfa) instead of
// Revit's binary files.
//
// ===================================================================================== FORMAT
// One UTF-8 text format for the three kinds of files, meant to be written by hand too.
//
// Syntax
// - Lines whose first non-blank character is '#' are comments; blank lines are ignored.
// - An element starts with a header line at column 0:  <Kind> <Id>  (Id: a positive integer,
//   unique in the file; `Document 0` is the only id 0). References between elements use these
//   ids; every element keeps its file id as its ElementId (new elements get ids above the
//   largest), and the writer writes the current ids, so ids are stable across save and re-open.
// - Its data follow as indented lines `Key = Value` (trimmed; the first '=' splits). Keys are
//   case-sensitive; a key may be repeated where a list is meant (Param, Layer, Boundary, Loop,
//   Filter, Rule, Binding, Default..., FamilyParam, Units).
// - Unknown kinds and keys are errors (the reader throws with the line number).
// - Element order is free (references may point forward).
//
// Values and units (the reader converts to Revit internal units, the writer back)
// - Lengths and coordinates: metres. Areas: m². Forces: N. Linear forces: N/m. Area forces
//   (surface loads): N/m². Density: kg/m³. Angles: degrees. Numbers use '.' (e.g. 0.2, 1e-3).
// - Point: x y z  (Start = 0 0 3).  Point list: x y z; x y z; ...  (a loop is closed
//   implicitly: do not repeat the first point).  Booleans: true / false.  Colours: r g b (0..255).
// - Element reference: the file id of another element, or -1 for none (InvalidElementId).
// - Category: a BuiltInCategory name, e.g. OST_StructuralFraming, OST_StructuralColumns,
//   OST_Floors, OST_Walls, OST_Materials, OST_AreaLoads, OST_Levels, OST_Views.
//
// Parameters (on any element)
//   Param = <Name> | <Type> | <Value>
//   <Name>: a BuiltInParameter name (e.g. ALL_MODEL_TYPE_COMMENTS), else the parameter's user
//   name (shared, family or project parameter, e.g. MivoDorInitialised, Charge Permanente).
//   <Type>: Text | Integer | YesNo | Double | Length | Area | Volume | Force | LinearForce |
//   AreaForce | Density | Angle | Material | ElementId  (units as above; YesNo is 0/1; Material
//   and ElementId values are file ids, -1 for none).
//   e.g. Param = ALL_MODEL_TYPE_COMMENTS | Text | ConnectedMivoDor
//        Param = Charge Permanente | AreaForce | 1000
//   The definition of a user parameter comes from a Binding (project parameters) or from the
//   FamilyParam of the element's family; without one, the parameter belongs to this element only
//   (kept and written back). Built-in parameters that mirror a key below (e.g.
//   WALL_BASE_CONSTRAINT = the wall's Level) are not written as Param lines.
//
// ------------------------------------------------------------------------------- Kinds
// Document 0          (optional, at most one)
//   Title = <text>                 informative only; Document.Title is the file name
//   Units = <UnitType> | <DisplayUnitType>   repeated (Document.GetUnits()), e.g.
//                                  Units = UT_Length | DUT_MILLIMETERS. Default: Revit's metric
//                                  units (mm, m², m³, °, kN, kN/m, kN/m², kg/m³)
//   AnalyticalModelAutoCheckMemberSupports = true|false   (StructuralSettings; default false)
//   DefaultElementType = <ElementTypeGroup> | <id>    repeated, e.g. FloorType | 20
//   DefaultFamilyType = <Category> | <id>             repeated, e.g. OST_StructuralFraming | 31
//   Binding = <Name> | <Type> | Instance|Type | <Guid> | <BuiltInParameterGroup> | <Category>, ...
//            a project parameter (Document.ParameterBindings): every element of those categories
//            (instances, or types for Type) has it (0 / empty / -1 until set), e.g.
//            Binding = MivoDorInitialised | Integer | Instance | 5b1c7e0e-8f0c-4c49-9a70-3d7b7d0f0e11 | PG_DATA | OST_StructuralFraming, OST_StructuralColumns
//
// Level <id>           Name = Niveau 1     Elevation = 3  (m)
// PropertySet <id>     (PropertySetElement with a structural asset)  Name = Béton   Density = 2500 (kg/m³)
// Material <id>        Name = ...   StructuralAsset = <PropertySet id> (optional)   Color = r g b (optional)
// FillPattern <id>     Name = Triangle   Target = Drafting|Model (default Drafting)   Solid = true|false
//
// FloorType <id>       (OST_Floors)
//   Name = _MivoDor_Collaborant_18 cm
//   Layer = <MaterialFunctionAssignment> | <Material id or -1> | <width m>   repeated, top to
//           bottom; functions: Structure, Substrate, Insulation, Finish1, Finish2, Membrane,
//           StructuralDeck.  e.g. Layer = Structure | 11 | 0.18
//   StructuralLayer = <index>   (CompoundStructure.StructuralMaterialIndex; default: the first
//                                Structure layer, else 0; -1 none)
//   The type's thickness is the sum of the layer widths.
// WallType <id>        (OST_Walls)  Name = ...   Width = 0.2   Material = <id> (optional)
//
// Family <id>          (a loadable family)
//   Name = IPE          (in an .rfa file the default is the file name)
//   Category = OST_StructuralFraming
//   FamilyParam = <Name> | <Type> | Instance|Type [| <Guid>]   repeated; the family's parameters;
//                 a Guid makes it shared, e.g. FamilyParam = MivoDorConnected | Integer | Type | 0a0b...
// FamilySymbol <id>    (a type of a family)
//   Family = <Family id>   Name = IPE200_MivoDor   Material = <Material id> (optional)
//   Param = h | Length | 0.2, Param = b | Length | 0.1   (type parameter values; h and b, when
//                         present, give the section height and width of the stand-in geometry)
//   Active = true|false   (FamilySymbol.IsActive; default true; types loaded into a project
//                          start inactive)
//
// Beam <id>            (FamilyInstance, StructuralType.Beam; geometry: the type's h x b section
//                       hanging below the line)
//   Symbol = <FamilySymbol id>   Level = <Level id>
//   Start = x y z   End = x y z   (the analytical line = location line = top axis)
//   Material = <Material id>      (optional; default the symbol's)
//   Supports = <id>, <id>...      (optional; see "Analytical supports")
// Column <id>          (FamilyInstance, StructuralType.Column; geometry: the section centred on
//                       Base-Top)
//   Symbol, Level (base), TopLevel = <Level id> (optional), Base = x y z, Top = x y z,
//   Material, Supports   as for Beam
// Wall <id>            (LocationCurve Start-End at the base)
//   Type = <WallType id>   Level = <base Level id>   TopLevel = <Level id or -1>
//   Start = x y z   End = x y z   Height = 3  (m; the unconnected height, used without TopLevel;
//                                  with a TopLevel the wall reaches it)
//   (z of Start/End is written as the base elevation: Level elevation + WALL_BASE_OFFSET,
//    e.g. Param = WALL_BASE_OFFSET | Length | 0.5)
//   Structural = true|false   (default true; only structural walls have an analytical model)
//   Supports   as for Beam.   Built-in parameters: WALL_BASE_CONSTRAINT = Level,
//   WALL_HEIGHT_TYPE = TopLevel.
// Floor <id>
//   Type = <FloorType id>   Level = <Level id>
//   Boundary = x y z; ...   repeated: the outer loop, then openings; the points describe the top
//                           face (only x and y are read; z is written as the top elevation)
//   Offset = 0              (m, top face above the level; default 0)
//   SpanDirection = 0       (degrees from the X axis; Floor.SpanDirectionAngle)
//   Structural = true|false (default true)    Supports   as for Beam
//   Geometry: the boundary extruded downwards by the floor type's thickness.
// AreaLoad <id>        (OST_AreaLoads)
//   Name = Charge surfacique 1
//   Host = <Floor id>       (optional; AreaLoad.IsHosted / HostElement)
//   Loop = x y z; ...       repeated (AreaLoad.GetLoops(); a hosted load without Loop uses the
//                           host's boundary)
//   Force = fx fy fz        (N/m², ForceVector1; downwards: fz < 0)
//
// View <id>            (View3D for ThreeD, ViewPlan for FloorPlan/CeilingPlan/EngineeringPlan,
//                       else View)
//   Name = {3D}   ViewType = ThreeD | FloorPlan | CeilingPlan | Elevation | Section |
//                            EngineeringPlan | DrawingSheet | Schedule
//   Level = <Level id>      (optional)
//   Active = true           the document's active view (else the first ThreeD view, else the
//                           first view; none without views); written on the active view only
//   Filter = <ParameterFilter id> | <visible true|false> [| <override>; <override>...]
//            repeated, in the view's filter order; overrides (any subset):
//            ProjectionLineColor=r g b, ProjectionLineWeight=n, SurfaceForegroundPatternId=id,
//            SurfaceForegroundPatternColor=r g b
//            e.g. Filter = 40 | true | ProjectionLineColor=0 255 0; SurfaceForegroundPatternColor=0 255 0
//
// ParameterFilter <id> (ParameterFilterElement)
//   Name = MivoDor_ConnectedOssature_Filter
//   Categories = OST_StructuralFraming, OST_StructuralColumns
//   Rule = <parameter Name> | Equals | Text|Integer|YesNo | <Value> [| CaseSensitive|CaseInsensitive]
//          repeated, all must pass; <parameter Name> as in Param lines; a Text rule is case
//          sensitive unless it ends with | CaseInsensitive.
//          e.g. Rule = ALL_MODEL_TYPE_COMMENTS | Equals | Text | ConnectedMivoDor | CaseSensitive
//               Rule = MivoDorInitialised | Equals | Integer | 1
//
// Analytical supports
//   Beams, columns, floors and structural walls get an analytical model element
//   (AnalyticalModelStick, AnalyticalModelSurface) from the reader, not written. `Supports = a, b`
//   lists the physical elements (file ids) that support the element; each becomes an
//   AnalyticalModelSupport whose GetSupportingElement() is the analytical model of that element.
//   The list is written back unchanged (copies keep none); without it the element has no support.
//
// Family files (.rfa)
//   Exactly one Family element (Document.OwnerFamily; Name defaults to the file name) and its
//   FamilySymbol elements (the family types), type values as Param lines; optionally a
//   Document 0 header and the Material/PropertySet elements the symbols use (copied into the
//   project on loading when it lacks a material of that name). Example "IPE.rfa":
//     Family 1
//       Name = IPE
//       Category = OST_StructuralFraming
//       FamilyParam = MivoDorConnected | Integer | Type | 3c5f0f1d-1111-2222-3333-444455556666
//     FamilySymbol 2
//       Family = 1
//       Name = IPE000_MivoDor
//       Param = h | Length | 0.2
//       Param = MivoDorConnected | Integer | 0
//
// Templates (.rte) and models (.rvt) hold any kinds above, with any number of families.
// Application.OpenDocumentFile opens a template as a project document (PathName = that file).
//
// FORMAT SPEC COMPLETE

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    /// <summary>One element of a file: its Kind, id and key/value lines.</summary>
    internal class Record
    {
        public string Kind;
        public int Id;
        public int Line;
        public string Source = "";
        public readonly List<KeyValuePair<string, string>> Items = new List<KeyValuePair<string, string>>();
        private readonly HashSet<int> mUsed = new HashSet<int>();

        public Record(string kind, int id)
        {
            Kind = kind;
            Id = id;
        }

        /// <summary>The value of a key (the last one when repeated), or null.</summary>
        public string Get(string key)
        {
            List<string> all = All(key);
            return all.Count == 0 ? null : all[all.Count - 1];
        }

        public string Req(string key)
        {
            string v = Get(key);
            if (v == null)
            {
                throw new FormatException("missing key \"" + key + "\"");
            }
            return v;
        }

        public List<string> All(string key)
        {
            List<string> values = new List<string>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Key == key)
                {
                    mUsed.Add(i);
                    values.Add(Items[i].Value);
                }
            }
            return values;
        }

        public void CheckAllUsed()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (!mUsed.Contains(i))
                {
                    throw new FormatException("unknown key \"" + Items[i].Key + "\" for " + Kind);
                }
            }
        }
    }

    /// <summary>Conversions from file text to internal values while reading (ids mapped when
    /// copying).</summary>
    internal class ReadCtx
    {
        public Document Doc;
        public Func<int, int> MapId = id => id;

        public static double Num(string s)
        {
            return double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static int Int(string s)
        {
            return int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static bool Bool(string s)
        {
            string t = s.Trim();
            if (t != "true" && t != "false")
            {
                throw new FormatException("\"" + s + "\" is not true or false");
            }
            return t == "true";
        }

        public ElementId Id(string s)
        {
            int v = Int(s);
            return v == -1 ? ElementId.InvalidElementId : new ElementId(MapId(v));
        }

        public double Len(string s)
        {
            return UnitConv.FromFile(ParameterType.Length, Num(s));
        }

        /// <summary>Three numbers "x y z" in the file unit of the type.</summary>
        public static XYZ Vec(string s, ParameterType type)
        {
            double[] v = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(p => UnitConv.FromFile(type, Num(p))).ToArray();
            if (v.Length != 3)
            {
                throw new FormatException("\"" + s + "\" is not \"x y z\"");
            }
            return new XYZ(v[0], v[1], v[2]);
        }

        public XYZ Pt(string s)
        {
            return Vec(s, ParameterType.Length);
        }

        public List<XYZ> Pts(string s)
        {
            return s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(t => t.Trim().Length > 0).Select(Pt).ToList();
        }

        public static Color ColorOf(string s)
        {
            byte[] c = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(p => (byte)Int(p)).ToArray();
            if (c.Length != 3)
            {
                throw new FormatException("\"" + s + "\" is not a colour \"r g b\"");
            }
            return new Color(c[0], c[1], c[2]);
        }

        public static T EnumOf<T>(string s) where T : struct
        {
            T v;
            if (!Enum.TryParse(s.Trim(), false, out v) || !Enum.IsDefined(typeof(T), v))
            {
                throw new FormatException("\"" + s + "\" is not a " + typeof(T).Name);
            }
            return v;
        }

        /// <summary>A parameter value of the given definition, written with the given type.</summary>
        public object Value(ParamDef def, ParameterType lineType, string s)
        {
            switch (def.Storage)
            {
                case StorageType.String:
                    return s;
                case StorageType.Integer:
                    return Int(s);
                case StorageType.ElementId:
                    return Id(s);
                default:
                    return UnitConv.FromFile(def.Type == ParameterType.Invalid ? lineType : def.Type, Num(s));
            }
        }
    }

    /// <summary>Builds the record of an element, noting the ids it refers to.</summary>
    internal class RecordWriter
    {
        public readonly Record Rec;
        public readonly HashSet<int> Refs = new HashSet<int>();

        public RecordWriter(string kind, int id)
        {
            Rec = new Record(kind, id);
        }

        public static string F(double v)
        {
            double r = Math.Round(v, 9);
            return (Math.Abs(r) < 1e-12 ? 0 : r).ToString("0.#########", CultureInfo.InvariantCulture);
        }

        public void Add(string key, string value)
        {
            Rec.Items.Add(new KeyValuePair<string, string>(key, value));
        }

        public string IdText(ElementId id)
        {
            if (id == null || !id.IsValid)
            {
                return "-1";
            }
            Refs.Add(id.IntegerValue);
            return id.ToString();
        }

        public void Id(string key, ElementId id)
        {
            Add(key, IdText(id));
        }

        public void Len(string key, double feet)
        {
            Add(key, F(UnitConv.ToFile(ParameterType.Length, feet)));
        }

        public static string VecText(XYZ p, ParameterType type)
        {
            return F(UnitConv.ToFile(type, p.X)) + " " + F(UnitConv.ToFile(type, p.Y)) + " " + F(UnitConv.ToFile(type, p.Z));
        }

        public void Pt(string key, XYZ p)
        {
            Add(key, VecText(p, ParameterType.Length));
        }

        public void Pts(string key, IEnumerable<XYZ> points)
        {
            Add(key, string.Join("; ", points.Select(p => VecText(p, ParameterType.Length))));
        }

        public void Bool(string key, bool v)
        {
            Add(key, v ? "true" : "false");
        }

        public static string ColorText(Color c)
        {
            return c.Red + " " + c.Green + " " + c.Blue;
        }

        public string ValueText(ParamDef def, object value)
        {
            switch (def.Storage)
            {
                case StorageType.String:
                    return (string)value;
                case StorageType.Integer:
                    return ((int)value).ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    return IdText((ElementId)value);
                default:
                    return F(UnitConv.ToFile(def.Type, (double)value));
            }
        }
    }

    /// <summary>Reads and writes documents in the stand-in's text format.</summary>
    internal static class DocumentFile
    {
        /// <summary>Makes the element of a Kind (null for an unknown Kind).</summary>
        internal static Element Create(string kind, Record record)
        {
            switch (kind)
            {
                case "Level": return new Level();
                case "PropertySet": return new PropertySetElement();
                case "Material": return new Material();
                case "FillPattern": return new FillPatternElement();
                case "FloorType": return new FloorType();
                case "WallType": return new WallType();
                case "Family": return new Family();
                case "FamilySymbol": return new FamilySymbol();
                case "Beam": return new FamilyInstance(StructuralType.Beam);
                case "Column": return new FamilyInstance(StructuralType.Column);
                case "Wall": return new Wall();
                case "Floor": return new Floor();
                case "AreaLoad": return new AreaLoad();
                case "ParameterFilter": return new ParameterFilterElement();
                case "View":
                    string vt = record == null ? null : record.Get("ViewType");
                    return vt == "ThreeD" ? new View3D() : vt == "FloorPlan" || vt == "CeilingPlan" || vt == "EngineeringPlan" ? new ViewPlan() : new View();
                default: return null;
            }
        }

        /// <summary>Splits a file's text into records.</summary>
        internal static List<Record> Parse(string text, string source)
        {
            List<Record> records = new List<Record>();
            Record current = null;
            string[] lines = text.TrimStart('\uFEFF').Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            HashSet<int> ids = new HashSet<int>();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (!char.IsWhiteSpace(line[0]))
                {
                    string[] parts = trimmed.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    int id;
                    if (parts.Length != 2 || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out id)
                        || id < 0 || (id == 0) != (parts[0] == "Document") || (parts[0] != "Document" && Create(parts[0], null) == null))
                    {
                        throw Error(source, i + 1, "expected an element header \"<Kind> <Id>\" with a known Kind, got \"" + trimmed + "\"");
                    }
                    if (!ids.Add(id))
                    {
                        throw Error(source, i + 1, "the id " + id + " is used twice");
                    }
                    current = new Record(parts[0], id) { Line = i + 1, Source = source };
                    records.Add(current);
                }
                else
                {
                    int eq = trimmed.IndexOf('=');
                    if (current == null || eq <= 0)
                    {
                        throw Error(source, i + 1, "expected \"Key = Value\" inside an element, got \"" + trimmed + "\"");
                    }
                    current.Items.Add(new KeyValuePair<string, string>(trimmed.Substring(0, eq).Trim(), trimmed.Substring(eq + 1).Trim()));
                }
            }
            return records;
        }

        private static Exception Error(string source, int line, string message)
        {
            return new Autodesk.Revit.Exceptions.CorruptModelException(source + ", line " + line + ": " + message);
        }

        /// <summary>Opens a file as a new document (a family document for .rfa).</summary>
        internal static Document Open(Autodesk.Revit.ApplicationServices.Application app, string path)
        {
            bool isFamily = string.Equals(Path.GetExtension(path), ".rfa", StringComparison.OrdinalIgnoreCase);
            Document doc = new Document(app, isFamily);
            doc.mPath = Path.GetFullPath(path);
            string text;
            using (StreamReader sr = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
            {
                text = sr.ReadToEnd();
            }
            List<Record> records = Parse(text, path);
            ReadCtx ctx = new ReadCtx { Doc = doc };
            foreach (Record r in records.Where(r => r.Kind == "Document"))
            {
                Guard(r, () => ReadHeader(doc, r, ctx));
            }
            List<Record> elements = records.Where(r => r.Kind != "Document").ToList();
            foreach (Record r in elements)
            {
                doc.AddElementInternal(Create(r.Kind, r), r.Id);
            }
            List<Element> created = elements.Select(r => doc.mElements[r.Id]).ToList();
            for (int i = 0; i < elements.Count; i++)
            {
                ReadElement(created[i], elements[i], ctx);
            }
            if (isFamily)
            {
                List<Family> families = created.OfType<Family>().ToList();
                if (families.Count != 1)
                {
                    throw new Autodesk.Revit.Exceptions.CorruptModelException(path + ": a family file must hold exactly one Family element.");
                }
                if (families[0].mName.Length == 0)
                {
                    families[0].mName = Path.GetFileNameWithoutExtension(path);
                }
            }
            foreach (Element e in created)
            {
                AnalyticalModel am = e.CreateAnalyticalModel();
                if (am != null)
                {
                    doc.AddElementInternal(am, -1);
                    e.mAnalyticalId = am.Id;
                }
            }
            List<View> views = created.OfType<View>().ToList();
            View active = views.FirstOrDefault(v => v.mActiveInFile) ?? views.FirstOrDefault(v => v.ViewType == ViewType.ThreeD) ?? views.FirstOrDefault();
            doc.mActiveViewId = active == null ? ElementId.InvalidElementId : active.Id;
            return doc;
        }

        private static void Guard(Record r, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (e is FormatException || e is KeyNotFoundException || e is OverflowException || e is IndexOutOfRangeException)
            {
                throw Error(r.Source, r.Line, r.Kind + " " + r.Id + ": " + e.Message);
            }
        }

        /// <summary>Reads an element's keys and Param lines.</summary>
        internal static void ReadElement(Element e, Record r, ReadCtx ctx)
        {
            Guard(r, () =>
            {
                e.Read(r, ctx);
                foreach (string p in r.All("Param"))
                {
                    string[] parts = p.Split(new[] { '|' }, 3);
                    if (parts.Length != 3)
                    {
                        throw new FormatException("Param must be \"<Name> | <Type> | <Value>\"");
                    }
                    ParameterType type = UnitConv.ParseFileType(parts[1].Trim());
                    ParamDef def = ParamDef.ForName(parts[0].Trim(), type);
                    e.mValues[def.Key] = ctx.Value(def, type, parts[2].Trim());
                    if (!e.mOwnDefs.ContainsKey(def.Key))
                    {
                        e.mOwnDefs[def.Key] = def;
                    }
                }
                r.CheckAllUsed();
            });
        }

        /// <summary>The record of an element (its keys then its Param lines).</summary>
        internal static RecordWriter WriteElement(Element e)
        {
            RecordWriter w = new RecordWriter(e.FileKind, e.mId);
            e.Write(w);
            HashSet<string> mirrored = new HashSet<string>(e.MirroredKeys());
            foreach (KeyValuePair<string, object> kv in e.mValues)
            {
                ParamDef def = kv.Value == null || mirrored.Contains(kv.Key) ? null : e.FindDef(kv.Key);
                if (def != null)
                {
                    w.Add("Param", def.Key + " | " + UnitConv.FileTypeName(def) + " | " + w.ValueText(def, kv.Value));
                }
            }
            return w;
        }

        /// <summary>The parts of a repeated "a | b | ..." value, trimmed; throws unless there are
        /// as many as the usage names.</summary>
        internal static string[] Split(string value, int count, string usage)
        {
            string[] parts = value.Split('|').Select(s => s.Trim()).ToArray();
            if (parts.Length != count)
            {
                throw new FormatException(usage);
            }
            return parts;
        }

        private static void ReadHeader(Document doc, Record r, ReadCtx ctx)
        {
            r.Get("Title");
            foreach (string u in r.All("Units"))
            {
                string[] p = Split(u, 2, "Units = <UnitType> | <DisplayUnitType>");
                doc.mUnits.SetFormatOptions(ReadCtx.EnumOf<UnitType>(p[0]), new FormatOptions(ReadCtx.EnumOf<DisplayUnitType>(p[1])));
            }
            string auto = r.Get("AnalyticalModelAutoCheckMemberSupports");
            doc.mAutoCheckSupports = auto != null && ReadCtx.Bool(auto);
            foreach (string d in r.All("DefaultElementType"))
            {
                string[] p = Split(d, 2, "DefaultElementType = <ElementTypeGroup> | <id>");
                doc.mDefaultTypes[ReadCtx.EnumOf<ElementTypeGroup>(p[0])] = ctx.Id(p[1]);
            }
            foreach (string d in r.All("DefaultFamilyType"))
            {
                string[] p = Split(d, 2, "DefaultFamilyType = <Category> | <id>");
                doc.mDefaultFamilyTypes[(int)CategoryTable.Parse(p[0])] = ctx.Id(p[1]);
            }
            foreach (string b in r.All("Binding"))
            {
                string[] p = Split(b, 6, "Binding = <Name> | <Type> | Instance|Type | <Guid> | <Group> | <Categories>");
                BindingEntry entry = new BindingEntry();
                entry.Def = ParamDef.User(p[0], UnitConv.ParseFileType(p[1]), p[2] == "Instance", p[3].Length > 0 ? Guid.Parse(p[3]) : Guid.Empty);
                entry.Def.Group = ReadCtx.EnumOf<BuiltInParameterGroup>(p[4]);
                entry.Categories = new HashSet<int>(p[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => (int)CategoryTable.Parse(c)));
                doc.mBindings.mEntries.Add(entry);
            }
            r.CheckAllUsed();
        }

        private static readonly UnitType[] sWrittenUnits =
        {
            UnitType.UT_Length, UnitType.UT_Area, UnitType.UT_Volume, UnitType.UT_Angle, UnitType.UT_Force,
            UnitType.UT_LinearForce, UnitType.UT_AreaForce, UnitType.UT_MassDensity
        };

        private static RecordWriter WriteHeader(Document doc)
        {
            RecordWriter w = new RecordWriter("Document", 0);
            w.Add("Title", doc.Title);
            foreach (UnitType ut in sWrittenUnits)
            {
                w.Add("Units", ut + " | " + doc.mUnits.GetFormatOptions(ut).DisplayUnits);
            }
            w.Bool("AnalyticalModelAutoCheckMemberSupports", doc.mAutoCheckSupports);
            foreach (KeyValuePair<ElementTypeGroup, ElementId> kv in doc.mDefaultTypes.Where(kv => doc.GetElement(kv.Value) != null))
            {
                w.Add("DefaultElementType", kv.Key + " | " + w.IdText(kv.Value));
            }
            foreach (KeyValuePair<int, ElementId> kv in doc.mDefaultFamilyTypes.Where(kv => doc.GetElement(kv.Value) != null))
            {
                w.Add("DefaultFamilyType", CategoryTable.NameOf(kv.Key) + " | " + w.IdText(kv.Value));
            }
            foreach (BindingEntry b in doc.mBindings.mEntries)
            {
                w.Add("Binding", string.Join(" | ", b.Def.Name, UnitConv.FileTypeName(b.Def), b.Def.IsInstance ? "Instance" : "Type",
                    b.Def.Guid == Guid.Empty ? "" : b.Def.Guid.ToString("D"), b.Def.Group.ToString(), string.Join(", ", b.Categories.Select(CategoryTable.NameOf))));
            }
            return w;
        }

        /// <summary>Writes the whole document to the file.</summary>
        internal static void Save(Document doc, string path)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("# Stand-in document (").Append(doc.IsFamilyDocument ? "family" : "project").Append("), see stubs/RevitAPI/DB/DocumentFile.cs for the format.\n");
            List<RecordWriter> records = new List<RecordWriter> { WriteHeader(doc) };
            records.AddRange(doc.mElements.Values.Where(e => e.FileKind != null).Select(WriteElement));
            foreach (RecordWriter w in records)
            {
                sb.Append(w.Rec.Kind).Append(' ').Append(w.Rec.Id.ToString(CultureInfo.InvariantCulture)).Append('\n');
                foreach (KeyValuePair<string, string> kv in w.Rec.Items)
                {
                    sb.Append("  ").Append(kv.Key).Append(" = ").Append(kv.Value).Append('\n');
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
