// Stand-in for the beam prescription web service (webapp.beamservice.example): the Eurocode
// load factors, the steel section tables and the sizing rules that BeamService.exe answers
// get_constants and compute_beams with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace BeamService
{
    /// <summary>
    /// One steel section of a family, with the properties the checks use.
    /// </summary>
    internal class Section
    {
        public string Family;
        public int Calibre;
        public double H;        // depth, mm
        public double Mass;     // kg/m
        public double A;        // area, cm²
        public double Wpl;      // plastic modulus about y-y, cm³
        public double Iy;       // second moment of area about y-y, cm⁴
        public double Iz;       // radius of gyration about z-z (i_z), cm
        public double Avz;      // shear area along z, cm²
        public int Diametre;    // CB only: hole diameter, mm
        public int Spacing;     // CB only: distance between hole centres, mm
    }

    /// <summary>
    /// A section in a steel grade: one answer of the service.
    /// </summary>
    internal class Solution
    {
        public Section Section;
        public int Grade;
    }

    /// <summary>
    /// Sizes the beams and columns of a compute_beams request and writes the answer.
    ///
    /// Rules (EN 1993-1-1, γM0 = γM1 = 1.0, E = 210 GPa, f_y = Nuance in MPa):
    /// - Load (kN) is the member's total load, already factored (ULS); Length (cm) its span.
    /// - Horizontal beam, load Q spread uniformly over L: bending M_Ed = Q·L/8 ≤ W_pl,y·f_y;
    ///   shear V_Ed = Q/2 ≤ A_vz·f_y/√3; deflection under the service load Q/1.4
    ///   (5·q·L⁴/384·E·I_y) ≤ L/250. Lateral-torsional buckling is not checked (the floor
    ///   restrains the top flange), nor section classes (W_pl is used throughout).
    /// - Column (Vertical = true), axial N = Q: N ≤ χ·A·f_y with χ from EN 1993-1-1 §6.3.1,
    ///   curve b (α = 0.34), buckling length = Length, weak axis i_z. CB is never a column.
    /// - The answer is the lightest section (kg/m) of the requested family in the requested grade.
    /// - Nuance missing: S275 (the add-in's own default). Nuance other than 275/355/460 (an
    ///   optional leading "S" is accepted): an error, with alternates in every grade.
    /// - When the family cannot carry it (or is unknown, or the grade is unknown): an Error
    ///   (French) and at most 4 AlternateSolutions, lightest first, from the other families in
    ///   the requested grade or higher and from the same family in a higher grade; a higher grade
    ///   is only offered where it gives a lighter section than a lower grade of that family.
    /// </summary>
    internal static class BeamSizer
    {
        public const double PermanentLoadCoef = 1.35;   // γG, EN 1990 table A1.2(B)
        public const double ExploitationLoadCoef = 1.5; // γQ
        const double E = 210000.0;                       // MPa
        const double ServiceLoadRatio = 1.4;             // ULS load / service load
        const double DeflectionLimit = 250.0;            // L/250
        const double AlphaCurveB = 0.34;

        static readonly int[] sGrades = { 275, 355, 460 };
        static readonly string[] sFamilies = { "IPE", "HEA", "HEB", "CB" };
        static readonly int[] sCBDepths = { 300, 350, 400, 450, 500, 550, 600, 700, 800, 900, 1000 };

        // Arcelor / Euronorm 19-57 (IPE) and 53-62 (HEA, HEB) sections:
        // family calibre  h(mm)  mass(kg/m)  A(cm²)  Wpl,y(cm³)  Iy(cm⁴)  iz(cm)  Avz(cm²)
        static readonly string[] sTable =
        {
            "IPE 80   80  6.0   7.64  23.2   80.1   1.05  3.58",
            "IPE 100  100 8.1   10.3  39.4   171    1.24  5.08",
            "IPE 120  120 10.4  13.2  60.7   318    1.45  6.31",
            "IPE 140  140 12.9  16.4  88.3   541    1.65  7.64",
            "IPE 160  160 15.8  20.1  124    869    1.84  9.66",
            "IPE 180  180 18.8  23.9  166    1317   2.05  11.3",
            "IPE 200  200 22.4  28.5  221    1943   2.24  14.0",
            "IPE 220  220 26.2  33.4  285    2772   2.48  15.9",
            "IPE 240  240 30.7  39.1  367    3892   2.69  19.1",
            "IPE 270  270 36.1  45.9  484    5790   3.02  22.1",
            "IPE 300  300 42.2  53.8  628    8356   3.35  25.7",
            "IPE 330  330 49.1  62.6  804    11770  3.55  30.8",
            "IPE 360  360 57.1  72.7  1019   16270  3.79  35.1",
            "IPE 400  400 66.3  84.5  1307   23130  3.95  42.7",
            "IPE 450  450 77.6  98.8  1702   33740  4.12  50.9",
            "IPE 500  500 90.7  116   2194   48200  4.31  59.9",
            "IPE 550  550 106   134   2787   67120  4.45  72.3",
            "IPE 600  600 122   156   3512   92080  4.66  83.8",
            "HEA 100  96  16.7  21.2  83.0   349    2.51  7.56",
            "HEA 120  114 19.9  25.3  119.5  606    3.02  8.46",
            "HEA 140  133 24.7  31.4  173.5  1033   3.52  10.1",
            "HEA 160  152 30.4  38.8  245.1  1673   3.98  13.2",
            "HEA 180  171 35.5  45.3  324.9  2510   4.52  14.5",
            "HEA 200  190 42.3  53.8  429.5  3692   4.98  18.1",
            "HEA 220  210 50.5  64.3  568.5  5410   5.51  20.7",
            "HEA 240  230 60.3  76.8  744.6  7763   6.00  25.2",
            "HEA 260  250 68.2  86.8  919.8  10450  6.50  28.8",
            "HEA 280  270 76.4  97.3  1112   13670  7.00  31.7",
            "HEA 300  290 88.3  112.5 1383   18260  7.49  37.3",
            "HEA 320  310 97.6  124.4 1628   22930  7.49  41.1",
            "HEA 340  330 104.8 133.5 1850   27690  7.46  45.0",
            "HEA 360  350 112.1 142.8 2088   33090  7.43  49.0",
            "HEA 400  390 124.8 159.0 2562   45070  7.34  57.3",
            "HEA 450  440 139.8 178.0 3216   63720  7.29  65.8",
            "HEA 500  490 155.1 197.5 3949   86970  7.24  74.7",
            "HEA 550  540 166.2 211.8 4622   111900 7.15  83.7",
            "HEA 600  590 177.8 226.5 5350   141200 7.05  93.2",
            "HEA 650  640 189.7 241.6 6136   175200 6.97  103.2",
            "HEA 700  690 204.5 260.5 7032   215300 6.84  117.0",
            "HEA 800  790 224.4 285.8 8699   303400 6.65  138.8",
            "HEA 900  890 251.6 320.5 10810  422100 6.50  163.3",
            "HEA 1000 990 272.3 346.8 12820  553800 6.35  184.6",
            "HEB 100  100 20.4  26.0  104.2  449.5  2.53  9.04",
            "HEB 120  120 26.7  34.0  165.2  864.4  3.06  11.0",
            "HEB 140  140 33.7  43.0  245.4  1509   3.58  13.1",
            "HEB 160  160 42.6  54.3  354.0  2492   4.05  17.6",
            "HEB 180  180 51.2  65.3  481.4  3831   4.57  20.2",
            "HEB 200  200 61.3  78.1  642.5  5696   5.07  24.8",
            "HEB 220  220 71.5  91.0  827.0  8091   5.59  27.9",
            "HEB 240  240 83.2  106.0 1053   11260  6.08  33.2",
            "HEB 260  260 93.0  118.4 1283   14920  6.58  37.6",
            "HEB 280  280 103.1 131.4 1534   19270  7.09  41.1",
            "HEB 300  300 117.0 149.1 1869   25170  7.58  47.4",
            "HEB 320  320 126.7 161.3 2149   30820  7.57  51.8",
            "HEB 340  340 134.2 170.9 2408   36660  7.53  56.1",
            "HEB 360  360 141.8 180.6 2683   43190  7.49  60.6",
            "HEB 400  400 155.3 197.8 3232   57680  7.40  70.0",
            "HEB 450  450 171.1 218.0 3982   79890  7.33  79.7",
            "HEB 500  500 187.3 238.6 4815   107200 7.27  89.8",
            "HEB 550  550 199.4 254.1 5591   136700 7.17  100.1",
            "HEB 600  600 211.9 270.0 6425   171000 7.08  110.8",
            "HEB 650  650 224.8 286.3 7320   210600 6.99  122.0",
            "HEB 700  700 240.5 306.4 8327   256900 6.87  137.1",
            "HEB 800  800 262.3 334.2 10230  359100 6.68  161.8",
            "HEB 900  900 291.5 371.3 12580  494100 6.53  188.8",
            "HEB 1000 1000 314.0 400.0 14860 644700 6.38  212.5",
        };

        static readonly List<Section> sSections = BuildSections();

        static List<Section> BuildSections()
        {
            List<Section> list = new List<Section>();
            foreach (string line in sTable)
            {
                string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Func<int, double> d = i => double.Parse(f[i], CultureInfo.InvariantCulture);
                list.Add(new Section
                {
                    Family = f[0], Calibre = int.Parse(f[1]), H = d(2), Mass = d(3), A = d(4),
                    Wpl = d(5), Iy = d(6), Iz = d(7), Avz = d(8)
                });
            }
            // Cellular beams (CB, calibre = depth H after cutting and re-welding): cut from the
            // IPE parent whose depth h is the largest not above H/1.5. Hole diameter = h (rounded
            // to 10 mm), hole spacing = 1.25 × diameter (rounded to 10 mm). Mass = the parent's.
            // Net section at a hole: W_pl = 0.9·W_pl,parent·H/h, I_y = 0.9·I_y,parent·(H/h)²,
            // shear area = A_vz,parent·(H − diameter)/h (the two web stubs left beside the hole).
            foreach (int depth in sCBDepths)
            {
                Section p = list.Where(s => s.Family == "IPE" && s.H <= depth / 1.5).OrderBy(s => s.H).Last();
                double k = depth / p.H;
                int diametre = (int)(Math.Round(p.H / 10.0) * 10);
                list.Add(new Section
                {
                    Family = "CB", Calibre = depth, H = depth, Mass = p.Mass, A = p.A,
                    Wpl = 0.9 * p.Wpl * k, Iy = 0.9 * p.Iy * k * k, Iz = p.Iz,
                    Avz = p.Avz * (depth - diametre) / p.H,
                    Diametre = diametre, Spacing = (int)(Math.Round(1.25 * diametre / 10.0) * 10)
                });
            }
            return list;
        }

        /// <summary>The get_constants answer: the ULS partial factors γG and γQ.</summary>
        public static string Constants()
        {
            return WriteXml(w =>
            {
                w.WriteElementString("PermanentLoadCoef", PermanentLoadCoef.ToString(CultureInfo.InvariantCulture));
                w.WriteElementString("ExploitationLoadCoef", ExploitationLoadCoef.ToString(CultureInfo.InvariantCulture));
            });
        }

        /// <summary>
        /// The compute_beams answer for the request XML (every Beam of a Beams element, whether
        /// Beams is under one MivoDor root or two). Throws XmlException on malformed XML.
        /// </summary>
        public static string ComputeBeams(string inputXml, out int count)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(inputXml.TrimStart('\uFEFF'));
            List<XmlElement> beams = doc.GetElementsByTagName("Beam").OfType<XmlElement>()
                .Where(b => b.ParentNode != null && b.ParentNode.Name == "Beams").ToList();
            count = beams.Count;
            return WriteXml(w =>
            {
                foreach (XmlElement beam in beams)
                {
                    WriteBeam(w, beam);
                }
            });
        }

        static void WriteBeam(XmlWriter w, XmlElement beam)
        {
            string family = Child(beam, "Family");
            string fam = new string(family.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
            bool knownFamily = sFamilies.Contains(fam);
            bool vertical = Child(beam, "Vertical").Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            string nuance = Child(beam, "Nuance").Trim();
            int grade = 275;
            if ((nuance.Length > 0 && !int.TryParse(nuance.TrimStart('S', 's'), out grade)) || !sGrades.Contains(grade))
            {
                grade = 0;
            }
            double lengthCm, load;
            bool lengthOk = ReadNumber(Child(beam, "Length"), out lengthCm) && lengthCm > 0;
            bool loadOk = ReadNumber(Child(beam, "Load"), out load);
            double span = lengthCm / 100.0;
            load = Math.Abs(load);

            Solution answer = null;
            string error = null;
            if (!lengthOk)
            {
                error = "Longueur de l'élément manquante ou nulle";
            }
            else if (!loadOk)
            {
                error = "Charge de l'élément manquante ou illisible";
            }
            else if (!knownFamily)
            {
                error = "Famille de profilé « " + family + " » inconnue (IPE, HEA, HEB ou CB)";
            }
            else if (grade == 0)
            {
                error = "Nuance d'acier « " + nuance + " » inconnue (S275, S355 ou S460)";
            }
            else if (vertical && fam == "CB")
            {
                error = "Une poutre alvéolaire CB ne peut pas servir de poteau";
            }
            else
            {
                answer = Lightest(fam, grade, vertical, span, load);
                if (answer == null)
                {
                    error = "Aucun profilé " + fam + " en S" + grade + " ne reprend la charge";
                }
            }

            w.WriteStartElement("Beam");
            foreach (XmlElement id in beam.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Id"))
            {
                w.WriteElementString("Id", id.InnerText.Trim());
            }
            if (answer != null)
            {
                w.WriteElementString("Vertical", vertical ? "true" : "false");
                WriteSolution(w, answer);
            }
            else
            {
                // No top-level Vertical here: the add-in's parser would make it a solution of its own.
                w.WriteElementString("Error", error);
                if (lengthOk && loadOk)
                {
                    foreach (Solution alt in Alternates(knownFamily ? fam : null, grade, vertical, span, load))
                    {
                        w.WriteStartElement("AlternateSolution");
                        WriteSolution(w, alt);
                        w.WriteElementString("Vertical", vertical ? "true" : "false");
                        w.WriteEndElement();
                    }
                }
            }
            w.WriteEndElement();
        }

        static void WriteSolution(XmlWriter w, Solution s)
        {
            w.WriteElementString("Family", s.Section.Family);
            w.WriteElementString("Calibre", s.Section.Calibre.ToString(CultureInfo.InvariantCulture));
            w.WriteElementString("Nuance", s.Grade.ToString(CultureInfo.InvariantCulture));
            if (s.Section.Family == "CB")
            {
                w.WriteElementString("Diametre", s.Section.Diametre.ToString(CultureInfo.InvariantCulture));
                w.WriteElementString("Spacing", s.Section.Spacing.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>The lightest section of the family that carries the load in that grade, or null.</summary>
        static Solution Lightest(string family, int grade, bool vertical, double spanM, double loadKN)
        {
            Section s = sSections.Where(x => x.Family == family).OrderBy(x => x.Mass).ThenBy(x => x.Calibre)
                .FirstOrDefault(x => vertical ? CarriesAxial(x, grade, spanM, loadKN) : CarriesBending(x, grade, spanM, loadKN));
            return s == null ? null : new Solution { Section = s, Grade = grade };
        }

        /// <summary>
        /// Other solutions, lightest first, at most 4: every family but the failed one in the
        /// requested grade or higher (all grades when the grade is unknown); CB never for a column.
        /// </summary>
        static List<Solution> Alternates(string family, int grade, bool vertical, double spanM, double loadKN)
        {
            List<Solution> found = new List<Solution>();
            foreach (string f in sFamilies.Where(x => !(vertical && x == "CB")))
            {
                foreach (int g in sGrades.Where(x => x >= grade && !(f == family && x == grade)))
                {
                    Solution s = Lightest(f, g, vertical, spanM, loadKN);
                    // A higher grade is only worth offering if it gives a lighter section.
                    if (s != null && !found.Any(x => x.Section == s.Section))
                    {
                        found.Add(s);
                    }
                }
            }
            return found.OrderBy(x => x.Section.Mass).ThenBy(x => x.Grade).Take(4).ToList();
        }

        static bool CarriesBending(Section s, int fy, double spanM, double q)
        {
            double mEd = q * spanM / 8.0;                               // kN·m
            double mRd = s.Wpl * fy / 1000.0;                           // cm³·MPa → kN·m
            double vEd = q / 2.0;                                       // kN
            double vRd = s.Avz * 100.0 * fy / Math.Sqrt(3.0) / 1000.0;  // cm² → mm², N → kN
            double l = spanM * 1000.0;                                  // mm
            double deflection = 5.0 * (q / ServiceLoadRatio * 1000.0) * l * l * l / (384.0 * E * s.Iy * 1e4);
            return mEd <= mRd && vEd <= vRd && deflection <= l / DeflectionLimit;
        }

        static bool CarriesAxial(Section s, int fy, double lengthM, double n)
        {
            double lambda1 = Math.PI * Math.Sqrt(E / fy);
            double lambdaBar = lengthM * 1000.0 / (s.Iz * 10.0) / lambda1;
            double phi = 0.5 * (1.0 + AlphaCurveB * (lambdaBar - 0.2) + lambdaBar * lambdaBar);
            double chi = Math.Min(1.0, 1.0 / (phi + Math.Sqrt(phi * phi - lambdaBar * lambdaBar)));
            double nRd = chi * s.A * 100.0 * fy / 1000.0;              // kN
            return n <= nRd;
        }

        static string Child(XmlElement e, string name)
        {
            XmlElement c = e.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.Name == name);
            return c == null ? "" : c.InnerText;
        }

        /// <summary>Reads a number written under any culture: decimal point or comma, spaces as group separators.</summary>
        static bool ReadNumber(string text, out double value)
        {
            string t = new string(text.Where(ch => !char.IsWhiteSpace(ch)).ToArray()).Replace(',', '.');
            return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        static string WriteXml(Action<XmlWriter> body)
        {
            MemoryStream ms = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
            using (XmlWriter w = XmlWriter.Create(ms, settings))
            {
                w.WriteStartElement("MivoDor");
                body(w);
                w.WriteEndElement();
            }
            return new UTF8Encoding(false).GetString(ms.ToArray());
        }
    }
}
