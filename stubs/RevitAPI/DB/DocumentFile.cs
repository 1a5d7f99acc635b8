// Stand-in for Revit's API (RevitAPI.dll): reader and writer of the stand-in's own plain-text
// document format, used for models (.rvt), templates (.rte) and families (.rfa) instead of
// Revit's binary files.
//
// ===================================================================================== FORMAT
// One UTF-8 text format for the three kinds of files. A person can write it by hand.
//
// General syntax
// - A line whose first non-blank character is '#' is a comment; blank lines are ignored.
// - An element starts with a header line at column 0:  <Kind> <Id>
//   Id is a positive integer, unique in the file (the header `Document 0` is the only id 0).
//   References between elements use these ids. On reading, every element keeps its file id as
//   its ElementId (elements created later get ids above the largest one). The writer writes
//   the elements' current ids, so ids are stable across a save and a re-open.
// - The element's data follow as indented lines `Key = Value` (key and value trimmed; only the
//   first '=' splits). Keys are case-sensitive. A key may be repeated where a list is meant
//   (Param, Layer, Boundary, Loop, Filter, Rule, Binding, Default..., FamilyParam, Supports...).
// - Unknown kinds and unknown keys are errors (the reader throws with the line number), so
//   typing mistakes are found at once.
// - Element order in the file is free (references may point forward).
//
// Values and units (the reader converts to Revit internal units, the writer back)
// - Lengths and coordinates: metres. Areas: m². Forces: N. Linear forces: N/m.
//   Area forces (surface loads): N/m². Density: kg/m³. Angles: degrees.
//   Numbers use '.' as the decimal separator (invariant culture), e.g. 0.2, -3.5, 1e-3.
// - Point:       x y z                     e.g.  Start = 0 0 3
// - Point list:  x y z; x y z; ...         e.g.  Boundary = 0 0 3; 6 0 3; 6 5 3; 0 5 3
//   (a loop is closed implicitly: do not repeat the first point at the end).
// - Booleans: true / false.  Colours: r g b (0..255).
// - Element reference: the file id of another element, or -1 for none (InvalidElementId).
// - Category: a BuiltInCategory name, e.g. OST_StructuralFraming, OST_StructuralColumns,
//   OST_Floors, OST_Walls, OST_Materials, OST_AreaLoads, OST_Levels, OST_Views.
//
// Parameters (on any element)
//   Param = <Name> | <Type> | <Value>
//   <Name>: a BuiltInParameter enum name for Revit's built-in parameters (e.g.
//   ALL_MODEL_TYPE_COMMENTS), otherwise the parameter's user name (shared, family or project
//   parameter, e.g. MivoDorInitialised, Charge Permanente).
//   <Type>: Text | Integer | YesNo | Double | Length | Area | Volume | Force | LinearForce |
//   AreaForce | Density | Angle | Material | ElementId   (units as above; YesNo is stored as
//   0/1; Material and ElementId values are file ids, -1 for none).
//   Examples:   Param = ALL_MODEL_TYPE_COMMENTS | Text | ConnectedMivoDor
//               Param = MivoDorInitialised | Integer | 1
//               Param = Charge Permanente | AreaForce | 1000
//   A value for a shared/family/project parameter sets that parameter's value on the element;
//   the definition itself comes from a Binding (project parameters) or from the FamilyParam of
//   the element's family; a Param line with no such definition makes a parameter that only this
//   element has (stored and written back as is).
//   Built-in parameters that mirror a key below (e.g. WALL_BASE_CONSTRAINT = the wall's Level)
//   are not written as Param lines.
//
// ------------------------------------------------------------------------------- Kinds
// Document 0          (optional, at most one; document-level data)
//   Title = <text>                     only informative; Document.Title is the file name
//                                      without extension, as in Revit
//   Units = <UnitType> | <DisplayUnitType>   repeated; display units (Document.GetUnits()),
//                                      e.g. Units = UT_Length | DUT_MILLIMETERS
//                                      default: Revit's metric units (UT_Length DUT_MILLIMETERS,
//                                      UT_Area DUT_SQUARE_METERS, UT_Volume DUT_CUBIC_METERS,
//                                      UT_Force DUT_KILONEWTONS, UT_LinearForce
//                                      DUT_KILONEWTONS_PER_METER, UT_AreaForce
//                                      DUT_KILONEWTONS_PER_SQUARE_METER, UT_MassDensity
//                                      DUT_KILOGRAMS_PER_CUBIC_METER)
//   AnalyticalModelAutoCheckMemberSupports = true|false   (StructuralSettings; default false)
//   DefaultElementType = <ElementTypeGroup> | <id>    repeated, e.g. DefaultElementType = FloorType | 20
//   DefaultFamilyType = <Category> | <id>              repeated, e.g. DefaultFamilyType = OST_StructuralFraming | 31
//   Binding = <Name> | <Type> | Instance|Type | <Guid> | <BuiltInParameterGroup> | <Category>, <Category>...
//            a project parameter (shared parameter bound to categories, Document.ParameterBindings);
//            every element of those categories (instances for Instance, element types for Type)
//            has the parameter (value 0 / empty / -1 until set by a Param line or by code).
//            e.g. Binding = MivoDorInitialised | Integer | Instance | 5b1c7e0e-8f0c-4c49-9a70-3d7b7d0f0e11 | PG_DATA | OST_StructuralFraming, OST_StructuralColumns
//
// Level <id>
//   Name = Niveau 1            Elevation = 3     (m)
//
// PropertySet <id>              (PropertySetElement holding a structural asset)
//   Name = Béton               Density = 2500   (kg/m³)
//
// Material <id>
//   Name = Béton - C25/30
//   StructuralAsset = <PropertySet id>          (optional; Material.StructuralAssetId)
//   Color = 128 128 128                          (optional)
//
// FillPattern <id>              (FillPatternElement)
//   Name = Triangle            Target = Drafting|Model (default Drafting)   Solid = true|false
//
// FloorType <id>                (category OST_Floors)
//   Name = _MivoDor_Collaborant_18 cm
//   Layer = <MaterialFunctionAssignment> | <Material id or -1> | <width m>    repeated, top to bottom
//           functions: Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck
//           e.g. Layer = Structure | 11 | 0.18
//   StructuralLayer = <index>   (CompoundStructure.StructuralMaterialIndex; default: first
//                                Structure layer, else 0; -1 none)
//   Param = ALL_MODEL_TYPE_COMMENTS | Text | _MivoDor_Collaborant_18 cm
//   The type's thickness is the sum of the layer widths.
//
// WallType <id>                 (category OST_Walls)
//   Name = Voile béton 20 cm    Width = 0.2    Material = <id>  (optional)
//
// Family <id>                   (a loadable family, category OST_StructuralFraming or OST_StructuralColumns)
//   Name = IPE                  (family name; in an .rfa file the default is the file name)
//   Category = OST_StructuralFraming
//   FamilyParam = <Name> | <Type> | Instance|Type [| <Guid>]     repeated; the family's own
//                 parameters (FamilyManager.Parameters); a Guid makes it a shared parameter.
//                 e.g. FamilyParam = MivoDorConnected | Integer | Type | 0a0b...
//
// FamilySymbol <id>             (a type of a family; category = the family's)
//   Family = <Family id>        Name = IPE200_MivoDor
//   Material = <Material id>    (optional; structural material of the type)
//   Param = h | Length | 0.2    (values of the family's type parameters; h/b, when present,
//   Param = b | Length | 0.1     give the section height/width of the stand-in geometry)
//   Active = true|false         (FamilySymbol.IsActive; default true; types loaded into a
//                                project by LoadFamily/LoadFamilySymbol start inactive)
//
// Beam <id>                     (FamilyInstance, StructuralType.Beam, LocationCurve; geometry: the
//                                type's section (h x b) hanging below the line, along it)
//   Symbol = <FamilySymbol id>  Level = <Level id>
//   Start = x y z               End = x y z        (the analytical line = location line = top axis)
//   Material = <Material id>    (optional; FamilyInstance.StructuralMaterialId, default the symbol's)
//   Supports = <id>, <id>...    (optional; see "Analytical supports")
//   Param = MivoDorInitialised | Integer | 0      (instance parameter values)
//
// Column <id>                   (FamilyInstance, StructuralType.Column, LocationPoint at Base;
//                                geometry: the section (h x b) centred on Base-Top)
//   Symbol = <FamilySymbol id>  Level = <base Level id>   TopLevel = <Level id> (optional)
//   Base = x y z                Top = x y z     (analytical curve from Base to Top)
//   Material, Supports, Param   as for Beam
//
// Wall <id>                     (LocationCurve Start-End at the base)
//   Type = <WallType id>        Level = <base Level id>   TopLevel = <Level id or -1>
//   Start = x y z               End = x y z      Height = 3   (m; the unconnected height, used
//                                when TopLevel is -1 or absent; with a TopLevel the wall reaches it)
//   (z of Start/End is ignored and written as the base elevation: Level elevation +
//    WALL_BASE_OFFSET, given if needed as `Param = WALL_BASE_OFFSET | Length | 0.5`)
//   Structural = true|false     (default true; only structural walls have an AnalyticalModelSurface)
//   Supports, Param             as for Beam
//   Built-in parameters: WALL_BASE_CONSTRAINT = Level, WALL_HEIGHT_TYPE = TopLevel.
//
// Floor <id>
//   Type = <FloorType id>       Level = <Level id>
//   Boundary = x y z; x y z; ...   repeated: the first is the outer loop, others are openings;
//                                  points describe the top face (their z is written as the top
//                                  elevation; the reader uses only x and y)
//   Offset = 0                  (m, height of the top face above the level; default 0)
//   SpanDirection = 0           (degrees from the X axis; Floor.SpanDirectionAngle)
//   Structural = true|false     (default true; only structural floors have an AnalyticalModelSurface)
//   Supports, Param             as for Beam   e.g. Param = Charge Permanente | AreaForce | 1000
//   Geometry: the boundary extruded downwards by the floor type's thickness.
//
// AreaLoad <id>                 (category OST_AreaLoads)
//   Name = Charge surfacique 1
//   Host = <Floor id>           (optional; AreaLoad.IsHosted / HostElement)
//   Loop = x y z; x y z; ...    repeated (AreaLoad.GetLoops(); with a Host and no Loop, the
//                                host's boundary loops are used)
//   Force = fx fy fz            (N/m², ForceVector1; a downward load has fz < 0)
//
// View <id>                     (View3D for ThreeD, ViewPlan for the plan types, else View)
//   Name = {3D}                 ViewType = ThreeD | FloorPlan | CeilingPlan | Elevation | Section
//                                          | EngineeringPlan | DrawingSheet | Schedule ...
//   Level = <Level id>          (optional, plans)
//   Active = true               (the document's active view; see below)
//   Filter = <ParameterFilter id> | <visible true|false> [| <override>; <override>...]
//            repeated, in the view's filter order; overrides (any subset):
//            ProjectionLineColor=r g b, ProjectionLineWeight=n, ProjectionLinePatternId=id,
//            CutLineColor=r g b, CutLineWeight=n, SurfaceForegroundPatternId=id,
//            SurfaceForegroundPatternColor=r g b, SurfaceForegroundPatternVisible=true|false,
//            SurfaceBackgroundPatternId=id, SurfaceBackgroundPatternColor=r g b,
//            CutForegroundPatternId=id, CutForegroundPatternColor=r g b,
//            SurfaceTransparency=0..100, Halftone=true|false, DetailLevel=Coarse|Medium|Fine
//            e.g. Filter = 40 | true | ProjectionLineColor=0 255 0; SurfaceForegroundPatternColor=0 255 0
//   Active view: the view with `Active = true`; if none, the first ThreeD view (lowest id),
//   else the first view; a file without views gets no active view (null). The writer writes
//   `Active = true` on the current active view only.
//
// ParameterFilter <id>          (ParameterFilterElement)
//   Name = MivoDor_ConnectedOssature_Filter
//   Categories = OST_StructuralFraming, OST_StructuralColumns
//   Rule = <parameter Name> | <Evaluator> | <Type> | <Value> [| CaseSensitive|CaseInsensitive]
//          repeated, all must pass (logical and). <parameter Name> as in Param lines.
//          Evaluators: Equals, Greater, GreaterOrEqual, Less, LessOrEqual (all types), Contains,
//          BeginsWith, EndsWith (Text), each also with the prefix Not (NotEquals, NotContains...),
//          and HasValue, HasNoValue (no value). Type and units as for Param; a Text rule is case
//          sensitive unless it ends with | CaseInsensitive.
//          e.g. Rule = ALL_MODEL_TYPE_COMMENTS | Equals | Text | ConnectedMivoDor | CaseSensitive
//               Rule = MivoDorInitialised | Equals | Integer | 1
//
// Analytical supports
//   Structural elements (Beam, Column, Floor, structural Wall) have an analytical model element
//   (AnalyticalModelStick for beams and columns, AnalyticalModelSurface for floors and walls),
//   made by the reader, not written. `Supports = a, b` on an element lists the physical
//   elements (file ids) that support it; each becomes an AnalyticalModelSupport whose
//   GetSupportingElement() is the analytical model of that supporting element. The list is
//   written back unchanged (copied elements keep none). Elements with no Supports key have no
//   supports (then the add-in asks for a support analysis).
//
// Family files (.rfa)
//   A family document holds exactly one Family element (the edited family, Document.OwnerFamily;
//   its Name defaults to the file name without extension) and its FamilySymbol elements (the
//   family types, FamilyManager.Types), with FamilyParam lines on the Family and type values as
//   Param lines on the symbols. Optional: a Document 0 header, Material/PropertySet elements
//   referenced by the symbols (copied into the project by LoadFamily/LoadFamilySymbol when the
//   project lacks a material of that name).
//   Example  "IPE.rfa":
//     Family 1
//       Name = IPE
//       Category = OST_StructuralFraming
//       FamilyParam = MivoDorConnected | Integer | Type | 3c5f0f1d-1111-2222-3333-444455556666
//     FamilySymbol 2
//       Family = 1
//       Name = IPE000_MivoDor
//       Param = h | Length | 0.2
//       Param = b | Length | 0.1
//       Param = MivoDorConnected | Integer | 0
//
// Templates (.rte) and models (.rvt) hold any kinds above except that a project holds any
// number of families. Opening a template with Application.OpenDocumentFile opens it as a
// project document (Document.PathName = that file).
//
// Example model fragment:
//   Document 0
//     AnalyticalModelAutoCheckMemberSupports = true
//   Level 1
//     Name = Niveau 0
//     Elevation = 0
//   Level 2
//     Name = Niveau 1
//     Elevation = 3
//   Beam 50
//     Symbol = 31
//     Level = 2
//     Start = 0 0 3
//     End = 6 0 3
//     Supports = 60, 61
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
            string value = null;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Key == key)
                {
                    mUsed.Add(i);
                    value = Items[i].Value;
                }
            }
            return value;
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

    /// <summary>Conversions from file text to internal values while reading (ids mapped, points
    /// transformed when copying).</summary>
    internal class ReadCtx
    {
        public Document Doc;
        public Func<int, int> MapId = id => id;
        public Transform Xf;

        public static double Num(string s)
        {
            double v;
            if (!double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
            {
                throw new FormatException("\"" + s + "\" is not a number");
            }
            return v;
        }

        public static int Int(string s)
        {
            int v;
            if (!int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
            {
                throw new FormatException("\"" + s + "\" is not an integer");
            }
            return v;
        }

        public static bool Bool(string s)
        {
            string t = s.Trim().ToLowerInvariant();
            if (t == "true" || t == "1" || t == "yes")
            {
                return true;
            }
            if (t == "false" || t == "0" || t == "no")
            {
                return false;
            }
            throw new FormatException("\"" + s + "\" is not true or false");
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

        public XYZ Pt(string s)
        {
            string[] parts = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
            {
                throw new FormatException("\"" + s + "\" is not a point \"x y z\"");
            }
            XYZ p = new XYZ(Len(parts[0]), Len(parts[1]), Len(parts[2]));
            return Xf == null ? p : Xf.OfPoint(p);
        }

        public List<XYZ> Pts(string s)
        {
            return s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(t => t.Trim().Length > 0).Select(Pt).ToList();
        }

        public XYZ Vec(string s, ParameterType type)
        {
            string[] parts = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
            {
                throw new FormatException("\"" + s + "\" is not a vector \"x y z\"");
            }
            XYZ v = new XYZ(UnitConv.FromFile(type, Num(parts[0])), UnitConv.FromFile(type, Num(parts[1])), UnitConv.FromFile(type, Num(parts[2])));
            return Xf == null ? v : Xf.OfVector(v);
        }

        public static Color ColorOf(string s)
        {
            string[] parts = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
            {
                throw new FormatException("\"" + s + "\" is not a colour \"r g b\"");
            }
            return new Color((byte)Int(parts[0]), (byte)Int(parts[1]), (byte)Int(parts[2]));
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
                    {
                        string t = s.Trim().ToLowerInvariant();
                        if (t == "true" || t == "false")
                        {
                            return t == "true" ? 1 : 0;
                        }
                        return Int(s);
                    }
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
            if (Math.Abs(r) < 1e-12)
            {
                r = 0;
            }
            return r.ToString("0.#########", CultureInfo.InvariantCulture);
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
            return id.IntegerValue.ToString(CultureInfo.InvariantCulture);
        }

        public void Id(string key, ElementId id)
        {
            Add(key, IdText(id));
        }

        public void Len(string key, double feet)
        {
            Add(key, F(UnitConv.ToFile(ParameterType.Length, feet)));
        }

        public static string PtText(XYZ p)
        {
            return F(UnitConv.ToFile(ParameterType.Length, p.X)) + " " + F(UnitConv.ToFile(ParameterType.Length, p.Y)) + " " + F(UnitConv.ToFile(ParameterType.Length, p.Z));
        }

        public void Pt(string key, XYZ p)
        {
            Add(key, PtText(p));
        }

        public void Pts(string key, IEnumerable<XYZ> points)
        {
            Add(key, string.Join("; ", points.Select(PtText)));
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
                case "View":
                    {
                        KeyValuePair<string, string> vt = record == null ? new KeyValuePair<string, string>() : record.Items.LastOrDefault(i => i.Key == "ViewType");
                        if (vt.Value == "ThreeD")
                        {
                            return new View3D();
                        }
                        if (vt.Value == "FloorPlan" || vt.Value == "CeilingPlan" || vt.Value == "EngineeringPlan" || vt.Value == "AreaPlan")
                        {
                            return new ViewPlan();
                        }
                        return new View();
                    }
                case "ParameterFilter": return new ParameterFilterElement();
                default: return null;
            }
        }

        /// <summary>Splits a file's text into records.</summary>
        internal static List<Record> Parse(string text, string source)
        {
            List<Record> records = new List<Record>();
            Record current = null;
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            HashSet<int> ids = new HashSet<int>();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (i == 0 && trimmed[0] == '\uFEFF')
                {
                    trimmed = trimmed.Substring(1);
                }
                if (!char.IsWhiteSpace(line[0]) && line[0] != '\uFEFF')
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
                    current = new Record(parts[0], id);
                    current.Line = i + 1;
                    current.Source = source;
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
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    text = sr.ReadToEnd();
                }
            }
            catch (IOException e)
            {
                throw new Autodesk.Revit.Exceptions.FileAccessException("Cannot read " + path + ": " + e.Message);
            }
            List<Record> records = Parse(text, path);
            ReadCtx ctx = new ReadCtx { Doc = doc };
            List<Element> created = new List<Element>();
            Record header = records.FirstOrDefault(r => r.Kind == "Document");
            if (header != null)
            {
                Guard(header, () => ReadHeader(doc, header, ctx));
            }
            foreach (Record r in records)
            {
                if (r.Kind != "Document")
                {
                    doc.AddElementInternal(Create(r.Kind, r), r.Id);
                }
            }
            foreach (Record r in records)
            {
                if (r.Kind != "Document")
                {
                    Element e = doc.mElements[r.Id];
                    ReadElement(e, r, ctx);
                    created.Add(e);
                }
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
                Guard(records.First(r => r.Id == e.mId), () => e.CheckReferences());
            }
            MakeAnalyticalModels(doc, created);
            View active = created.OfType<View>().FirstOrDefault(v => v.mActiveInFile)
                ?? created.OfType<View>().FirstOrDefault(v => v.ViewType == ViewType.ThreeD)
                ?? created.OfType<View>().FirstOrDefault();
            doc.mActiveViewId = active == null ? ElementId.InvalidElementId : active.Id;
            return doc;
        }

        internal static void MakeAnalyticalModels(Document doc, IEnumerable<Element> elements)
        {
            foreach (Element e in elements.ToList())
            {
                AnalyticalModel am = e.CreateAnalyticalModel();
                if (am != null)
                {
                    doc.AddElementInternal(am, -1);
                    e.mAnalyticalId = am.Id;
                }
            }
        }

        private static void Guard(Record r, Action action)
        {
            try
            {
                action();
            }
            catch (FormatException e)
            {
                throw Error(r.Source, r.Line, r.Kind + " " + r.Id + ": " + e.Message);
            }
            catch (KeyNotFoundException e)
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
                    string name = parts[0].Trim();
                    ParameterType type = UnitConv.ParseFileType(parts[1].Trim());
                    ParamDef def = ParamDef.ForName(name, type);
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
                if (kv.Value == null || mirrored.Contains(kv.Key))
                {
                    continue;
                }
                ParamDef def = e.FindDef(kv.Key);
                if (def == null)
                {
                    continue;
                }
                w.Add("Param", def.Key + " | " + UnitConv.FileTypeName(def) + " | " + w.ValueText(def, kv.Value));
            }
            return w;
        }

        private static void ReadHeader(Document doc, Record r, ReadCtx ctx)
        {
            r.Get("Title");
            foreach (string u in r.All("Units"))
            {
                string[] parts = u.Split('|');
                if (parts.Length != 2)
                {
                    throw new FormatException("Units must be \"<UnitType> | <DisplayUnitType>\"");
                }
                doc.mUnits.SetFormatOptions(ReadCtx.EnumOf<UnitType>(parts[0]), new FormatOptions(ReadCtx.EnumOf<DisplayUnitType>(parts[1])));
            }
            string auto = r.Get("AnalyticalModelAutoCheckMemberSupports");
            if (auto != null)
            {
                doc.mAutoCheckSupports = ReadCtx.Bool(auto);
            }
            foreach (string d in r.All("DefaultElementType"))
            {
                string[] parts = d.Split('|');
                if (parts.Length != 2)
                {
                    throw new FormatException("DefaultElementType must be \"<ElementTypeGroup> | <id>\"");
                }
                doc.mDefaultTypes[ReadCtx.EnumOf<ElementTypeGroup>(parts[0])] = ctx.Id(parts[1]);
            }
            foreach (string d in r.All("DefaultFamilyType"))
            {
                string[] parts = d.Split('|');
                if (parts.Length != 2)
                {
                    throw new FormatException("DefaultFamilyType must be \"<Category> | <id>\"");
                }
                doc.mDefaultFamilyTypes[(int)CategoryTable.Parse(parts[0])] = ctx.Id(parts[1]);
            }
            foreach (string b in r.All("Binding"))
            {
                string[] parts = b.Split('|');
                if (parts.Length != 6)
                {
                    throw new FormatException("Binding must be \"<Name> | <Type> | Instance|Type | <Guid> | <Group> | <Categories>\"");
                }
                string kind = parts[2].Trim();
                if (kind != "Instance" && kind != "Type")
                {
                    throw new FormatException("a binding is Instance or Type, not \"" + kind + "\"");
                }
                Guid guid = Guid.Empty;
                if (parts[3].Trim().Length > 0 && !Guid.TryParse(parts[3].Trim(), out guid))
                {
                    throw new FormatException("\"" + parts[3].Trim() + "\" is not a GUID");
                }
                BindingEntry entry = new BindingEntry();
                entry.Def = ParamDef.User(parts[0].Trim(), UnitConv.ParseFileType(parts[1].Trim()), kind == "Instance", guid);
                entry.Def.Group = ReadCtx.EnumOf<BuiltInParameterGroup>(parts[4]);
                entry.Categories = new HashSet<int>(parts[5].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => (int)CategoryTable.Parse(c)));
                if (entry.Categories.Count == 0)
                {
                    throw new FormatException("a binding needs at least one category");
                }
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
                FormatOptions fo = doc.mUnits.GetFormatOptions(ut);
                if (fo != null)
                {
                    w.Add("Units", ut + " | " + fo.DisplayUnits);
                }
            }
            w.Bool("AnalyticalModelAutoCheckMemberSupports", doc.mAutoCheckSupports);
            foreach (KeyValuePair<ElementTypeGroup, ElementId> kv in doc.mDefaultTypes)
            {
                if (doc.GetElement(kv.Value) != null)
                {
                    w.Add("DefaultElementType", kv.Key + " | " + w.IdText(kv.Value));
                }
            }
            foreach (KeyValuePair<int, ElementId> kv in doc.mDefaultFamilyTypes)
            {
                if (doc.GetElement(kv.Value) != null)
                {
                    w.Add("DefaultFamilyType", CategoryTable.NameOf((BuiltInCategory)kv.Key) + " | " + w.IdText(kv.Value));
                }
            }
            foreach (BindingEntry b in doc.mBindings.mEntries)
            {
                w.Add("Binding", string.Join(" | ", b.Def.Name, UnitConv.FileTypeName(b.Def), b.Def.IsInstance ? "Instance" : "Type",
                    b.Def.Guid == Guid.Empty ? "" : b.Def.Guid.ToString("D"), b.Def.Group.ToString(),
                    string.Join(", ", b.Categories.Select(c => CategoryTable.NameOf((BuiltInCategory)c)))));
            }
            return w;
        }

        /// <summary>The whole document as text.</summary>
        internal static string Write(Document doc)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("# Stand-in document (").Append(doc.IsFamilyDocument ? "family" : "project").Append("), see stubs/RevitAPI/DB/DocumentFile.cs for the format.\n");
            List<RecordWriter> records = new List<RecordWriter> { WriteHeader(doc) };
            foreach (Element e in doc.mElements.Values)
            {
                if (e.FileKind != null && !e.mDeleted)
                {
                    records.Add(WriteElement(e));
                }
            }
            foreach (RecordWriter w in records)
            {
                sb.Append(w.Rec.Kind).Append(' ').Append(w.Rec.Id.ToString(CultureInfo.InvariantCulture)).Append('\n');
                foreach (KeyValuePair<string, string> kv in w.Rec.Items)
                {
                    sb.Append("  ").Append(kv.Key).Append(" = ").Append(kv.Value).Append('\n');
                }
            }
            return sb.ToString();
        }

        internal static void Save(Document doc, string path)
        {
            string text = Write(doc);
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllText(path, text, new UTF8Encoding(false));
            }
            catch (IOException e)
            {
                throw new Autodesk.Revit.Exceptions.FileAccessException("Cannot write " + path + ": " + e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new Autodesk.Revit.Exceptions.FileAccessException("Cannot write " + path + ": " + e.Message);
            }
        }
    }
}
