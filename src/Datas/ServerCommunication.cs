/*
 * Exchanges structural data with a remote beam-sizing web service over HTTP POST.
 * GetFloorLoadConstants fetches two load coefficients. RequestAffectations drives the main round
 * trip: CreateInfoXml turns every beam, and every column with known end points, of a
 * StructuralProjectInfo into request XML; RequestMivoDorServer posts it form-encoded and returns
 * the raw reply; ParseBeamAffectationsXML turns the reply into a BeamAffectations object. In
 * private mode the request and response XML are also written to files under the user's Personal
 * folder. All members are static and share no state, and network and XML failures are not caught
 * here, so they reach the caller.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Threading;

namespace MivoDor.Datas
{
    public class ServerCommunication
    {
        private class Utf8StringWriter : System.IO.StringWriter
        {
            public override System.Text.Encoding Encoding
            {
                get { return System.Text.Encoding.UTF8; }
            }
        }


        /// <summary>
        /// Both outputs start at 1, so each keeps that value when the reply is empty, lacks a
        /// matching root element or omits that coefficient; a value found in the reply replaces it.
        /// </summary>
        public static void GetFloorLoadConstants(out double permanentCoef, out double exploitationCoef)
        {
            permanentCoef = 1;
            exploitationCoef = 1;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://webapp.beamservice.example/direct_request.php?command=get_constants");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // The request carries no body because the command travels in the query string, so the
            // request stream is opened and closed at once before the response is read.
            request.GetRequestStream().Close();
            string response;
            using (WebResponse webResponse = request.GetResponse())
            {
                // The whole reply is read as UTF-8 text, and disposing the response at the end of
                // the using block closes its stream.
                response = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8).ReadToEnd();
            }
            if (!string.IsNullOrEmpty(response))
            {
                XmlDocument doc = new XmlDocument();
                // Important: we change the culture to be sure that number are used with . instead of , for decimal separator
                CultureInfo oldCult = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("");
                // The invariant culture stays in force for the double.Parse calls below and is put
                // back in the finally block even when loading or parsing throws.
                try
                {
                    try
                    {
                        doc.LoadXml(response);
                    }
                    catch
                    {
                        // If the first load fails, the first character is dropped and the text is
                        // loaded once more; a second failure leaves this method after the culture
                        // has been restored.
                        response = response.Substring(1);
                        doc.LoadXml(response);
                    }
                    foreach (XmlNode node0 in doc.ChildNodes)
                    {
                        // Root elements are matched by name in any letter case, but their children
                        // must be named exactly PermanentLoadCoef or ExploitationLoadCoef, and a
                        // later duplicate overwrites an earlier one.
                        if (node0.Name.ToLower() == "MivoDor".ToLower())
                        {
                            foreach (XmlNode node1 in node0)
                            {
                                if (node1.Name == "PermanentLoadCoef")
                                {
                                    // Under the invariant culture a text such as 1.35 parses as
                                    // one point three five, while text that is not a number throws
                                    // FormatException.
                                    permanentCoef = double.Parse(node1.InnerText);
                                }
                                else if (node1.Name == "ExploitationLoadCoef")
                                {
                                    exploitationCoef = double.Parse(node1.InnerText);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = oldCult;
                }
            }
        }
        /// <summary>
        /// Returns null when no request XML was produced or the server answered with an empty body;
        /// otherwise it returns the parsed reply.
        /// </summary>
        public static BeamAffectations RequestAffectations(StructuralProjectInfo spi)
        {
            string data = CreateInfoXml(spi);

            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            if (MivoDorApplication.App.PrivateMode)
            {
                // Private mode keeps a copy of the outgoing XML as request.xml in a MivoDor folder
                // under the Personal folder, replacing any earlier copy; the StreamWriter
                // constructor throws if that folder does not exist.
                using (StreamWriter sw = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MivoDor", "request.xml"), false))
                {
                    sw.Write(data);
                    sw.Close();
                }
            }

            string resp = RequestMivoDorServer(spi, data);

            if (string.IsNullOrEmpty(resp))
            {
                return null;
            }

            return ParseBeamAffectationsXML(resp);
        }
        /// <summary>
        /// Builds one Affectation per distinct answer from the Beam elements under any root named
        /// MivoDor in any letter case. Element names inside each beam are compared
        /// case-insensitively, and unknown elements are ignored.
        /// </summary>
        private static BeamAffectations ParseBeamAffectationsXML(string xml)
        {
            BeamAffectations bAffect = new BeamAffectations();

            XmlDocument doc = new XmlDocument();
            // Uses the same fallback as GetFloorLoadConstants: if the load fails, the first
            // character is removed and the text is reloaded, and a second failure goes to the
            // caller.
            try
            {
                doc.LoadXml(xml);
            }
            catch
            {
                xml = xml.Substring(1);
                doc.LoadXml(xml);
            }

            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.Name.ToLower() == "MivoDor".ToLower())
                {
                    foreach (XmlNode node1 in node)
                    {
                        if (node1.Name.ToLower() == "beam")
                        {
                            BeamAffectations.Affectation affect = new BeamAffectations.Affectation();

                            // Records whether this beam has any AlternateSolution element, which
                            // decides how Solutions is filled and whether CurrentSolutionIndex is
                            // set.
                            bool alternativeFound = false;

                            foreach (XmlNode node2 in node1.ChildNodes)
                            {
                                if (node2.Name.ToLower() == "id")
                                {
                                    affect.Ids.Add(int.Parse(node2.InnerText));
                                }
                                else if (node2.Name.ToLower() == "vertical")
                                {
                                    // Flat fields directly under Beam all write into Solutions[0],
                                    // creating it on first use, so Vertical, Family, Calibre,
                                    // Nuance, Diametre and Spacing combine into one solution
                                    // whatever their order.
                                    if (affect.Solutions.Count == 0)
                                    {
                                        affect.Solutions.Add(new BeamAffectations.Affectation.AlternateSolution());
                                    }
                                    affect.Solutions[0].IsVertical = node2.InnerText.ToLower() == "true";
                                }
                                else if (node2.Name.ToLower() == "family")
                                {
                                    if (affect.Solutions.Count == 0)
                                    {
                                        affect.Solutions.Add(new BeamAffectations.Affectation.AlternateSolution());
                                    }
                                    affect.Solutions[0].Family = node2.InnerText;
                                }
                                else if (node2.Name.ToLower() == "calibre")
                                {
                                    if (affect.Solutions.Count == 0)
                                    {
                                        affect.Solutions.Add(new BeamAffectations.Affectation.AlternateSolution());
                                    }
                                    affect.Solutions[0].Calibre = node2.InnerText;
                                }
                                else if (node2.Name.ToLower() == "nuance")
                                {
                                    if (affect.Solutions.Count == 0)
                                    {
                                        affect.Solutions.Add(new BeamAffectations.Affectation.AlternateSolution());
                                    }
                                    affect.Solutions[0].SteelGrade = node2.InnerText;
                                }
                                else if (node2.Name.ToLower() == "diametre")
                                {
                                    if (affect.Solutions.Count == 0)
                                    {
                                        affect.Solutions.Add(new BeamAffectations.Affectation.AlternateSolution());
                                    }
                                    affect.Solutions[0].Diametre = node2.InnerText;
                                }
                                else if (node2.Name.ToLower() == "spacing")
                                {
                                    if (affect.Solutions.Count == 0)
                                    {
                                        affect.Solutions.Add(new BeamAffectations.Affectation.AlternateSolution());
                                    }
                                    affect.Solutions[0].Spacing = node2.InnerText;
                                }
                                else if (node2.Name.ToLower() == "error")
                                {
                                    // Error leaves Solutions alone, so a beam can carry both an
                                    // error text and solution data.
                                    affect.Error = node2.InnerText;
                                }
                                else if (node2.Name.ToLower() == "alternatesolution")
                                {
                                    // The first AlternateSolution discards any solution built from
                                    // flat fields, so Solutions then holds only the alternatives,
                                    // in document order. For example, a flat Family followed by
                                    // two AlternateSolution elements ends with two solutions, not
                                    // three.
                                    if (!alternativeFound)
                                    {
                                        affect.Solutions.Clear();
                                        alternativeFound = true;
                                    }
                                    BeamAffectations.Affectation.AlternateSolution alternate = new BeamAffectations.Affectation.AlternateSolution();
                                    // An alternate has no Vertical child, so its IsVertical keeps
                                    // the value a new AlternateSolution starts with.
                                    foreach (XmlNode node3 in node2.ChildNodes)
                                    {
                                        if (node3.Name.ToLower() == "family")
                                        {
                                            alternate.Family = node3.InnerText;
                                        }
                                        else if (node3.Name.ToLower() == "calibre")
                                        {
                                            alternate.Calibre = node3.InnerText;
                                        }
                                        else if (node3.Name.ToLower() == "nuance")
                                        {
                                            alternate.SteelGrade = node3.InnerText;
                                        }
                                        else if (node3.Name.ToLower() == "diametre")
                                        {
                                            alternate.Diametre = node3.InnerText;
                                        }
                                        else if (node3.Name.ToLower() == "spacing")
                                        {
                                            alternate.Spacing = node3.InnerText;
                                        }
                                    }
                                    affect.Solutions.Add(alternate);
                                }
                            }
                            // CurrentSolutionIndex is set to 0 only for beams without
                            // alternatives; with alternatives it keeps the value a new Affectation
                            // starts with.
                            if (!alternativeFound)
                            {
                                affect.CurrentSolutionIndex = 0;
                            }
                            // Answers that IsEqual reports as equal are merged. For example, if
                            // beams 12 and 15 come back with matching answers, the result is one
                            // Affectation with Ids 12 and 15; only the first Id of the later beam
                            // is carried over.
                            BeamAffectations.Affectation sameAnswer = bAffect.Affectations.Find(x => x.IsEqual(affect));
                            
                            if (sameAnswer != null && affect.Ids.Count > 0)
                            {
                                sameAnswer.Ids.Add(affect.Ids[0]);
                            }
                            else if (affect.Ids.Count > 0 || bAffect.Affectations.Count == 0)
                            {
                                bAffect.Affectations.Add(affect);
                            }
                        }
                    }
                }
            }
            return bAffect;
        }
        /// <summary>
        /// Posts the XML to the compute command and returns the reply body as text; a connection
        /// failure or HTTP error status comes out of GetResponse as a WebException.
        /// </summary>
        private static string RequestMivoDorServer(StructuralProjectInfo spi, string xml)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://webapp.beamservice.example/direct_request_new.php?command=compute_beams");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";


            // The XML is percent-escaped and sent as the input_data form field; the leading
            // ampersand only adds an empty field before it.
            string strContent = "&input_data=" + Uri.EscapeDataString(xml);

            byte[] byteContent = System.Text.Encoding.UTF8.GetBytes(strContent);

            // ContentLength is taken from the encoded bytes and set before the request stream is
            // opened, since it cannot be changed once writing has started.
            request.ContentLength = byteContent.Length;

            Stream writer = request.GetRequestStream();
            writer.Write(byteContent, 0, byteContent.Length);
            writer.Close();
            
            string result;
            using (WebResponse webResponse = request.GetResponse())
            {
                result = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8).ReadToEnd();
            }

            // Private mode keeps the raw reply as response.xml beside request.xml, replacing any
            // earlier copy, before it is returned for parsing.
            if (MivoDorApplication.App.PrivateMode)
            {
                using (StreamWriter sw = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MivoDor", "response.xml"), false))
                {
                    sw.Write(result);
                    sw.Close();
                }
            }

            return result;
        }
        /// <summary>
        /// Builds the request XML: a Beams element holding one Beam element per structural beam and
        /// per column whose two end points are known. The document root and its only child are both
        /// named MivoDor, and root.InnerXml returns the child's markup, so the text sent starts
        /// with the inner element.
        /// </summary>
        private static string CreateInfoXml(StructuralProjectInfo spi)
        {
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.CreateElement("MivoDor");
            doc.AppendChild(root);

            XmlNode subroot = doc.CreateElement("MivoDor");
            root.AppendChild(subroot);

            XmlNode nodeBeams = doc.CreateElement("Beams");
            subroot.AppendChild(nodeBeams);

            foreach (StructuralElementInfo sei in spi.mAllStructuralElements)
            {
                if (sei is StructuralBeamInfo || sei is StructuralColumnInfo)
                {
                    StructuralBeamInfo sbi = sei as StructuralBeamInfo;
                    StructuralColumnInfo sci = sei as StructuralColumnInfo;
                    // Because && binds tighter than ||, beams always pass, since sci is null for
                    // them, while columns pass only when both end points are set; a column gets
                    // its end points only when it has an analytical curve.
                    if (sci == null || sci.StartPt != null && sci.EndPt != null)
                    {
                        XmlNode nodeBeam = doc.CreateElement("Beam");
                        nodeBeams.AppendChild(nodeBeam);
                        // Every Beam element carries the element id as an integer; the reply's Id
                        // nodes are parsed back as integers in ParseBeamAffectationsXML.
                        CreateNode(doc, "Id", sei.RevitElement.Id.IntegerValue.ToString(), nodeBeam);

                        if (sbi != null)
                        {
                            CreateNode(doc, "Family", FamilyManager.RevitFamilyNameToMivoDor(sbi.RevitBeam.Symbol.FamilyName), nodeBeam);
                            CreateNode(doc, "IsConnected", sbi.IsConnected ? "true" : "false", nodeBeam);
                            // Length is the straight distance between the end points, converted
                            // from internal units to centimetres and formatted with the invariant
                            // culture so the decimal separator is always a dot.
                            CreateNode(doc, "Length", Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits((sbi.EndPt - sbi.StartPt).GetLength(), Autodesk.Revit.DB.DisplayUnitType.DUT_CENTIMETERS).ToString(CultureInfo.InvariantCulture), nodeBeam);

                            // Only the first floor load is described: its load per square metre
                            // with coefficients applied, and its area in square metres.
                            if (sbi.FloorLoads != null && sbi.FloorLoads.Count > 0)
                            {
                                CreateNode(doc, "FloorTotalLoad", Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(StructuralElementInfo.ComputeSurfacicWeigthPerM2(sbi.FloorLoads[0], true), Autodesk.Revit.DB.DisplayUnitType.DUT_KILONEWTONS_PER_SQUARE_METER).ToString(CultureInfo.InvariantCulture), nodeBeam);
                                CreateNode(doc, "FloorSurfaceSupported", Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(sbi.FloorLoads[0].Area, Autodesk.Revit.DB.DisplayUnitType.DUT_SQUARE_METERS).ToString(CultureInfo.InvariantCulture), nodeBeam);
                            }
                        }
                        else if (sci != null)
                        {
                            CreateNode(doc, "Family", FamilyManager.RevitFamilyNameToMivoDor(sci.RevitColumn.Symbol.FamilyName), nodeBeam);
                            CreateNode(doc, "Vertical", "true", nodeBeam);
                            CreateNode(doc, "Length", Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits((sci.EndPt - sci.StartPt).GetLength(), Autodesk.Revit.DB.DisplayUnitType.DUT_CENTIMETERS).ToString(CultureInfo.InvariantCulture), nodeBeam);
                        }

                        // Beams and columns both derive from StructuralStickInfo, so every element
                        // reaching this point gets a Nuance node with its steel grade; an empty
                        // grade leaves the node empty.
                        if (sei is StructuralStickInfo)
                        {
                            StructuralStickInfo cssi = sei as StructuralStickInfo;
                            CreateNode(doc, "Nuance", cssi.SteelGrade, nodeBeam);
                        }


                        // Load is the total weight in kilonewtons with floor coefficients applied.
                        // GetTotalWeight may return its cached value, so an earlier call with the
                        // same setting decides it.
                        CreateNode(doc, "Load", Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(sei.GetTotalWeight(false, true), Autodesk.Revit.DB.DisplayUnitType.DUT_KILONEWTONS).ToString(CultureInfo.InvariantCulture), nodeBeam);

                        // Beams report one anchor point per force handle, which is zero when they
                        // have none; columns always report one.
                        if (sbi != null)
                        {
                            CreateNode(doc, "NbAnchorPts", sbi.ForceHandles.Count.ToString(), nodeBeam);
                        }
                        else
                        {
                            CreateNode(doc, "NbAnchorPts", "1", nodeBeam);
                        }

                        // Each supported floor adds a floor node whose service name comes from the
                        // text of its floor type's parameter; an unknown text or a missing
                        // parameter gives collaborant.
                        foreach (StructuralElementInfo sel in sei.AllSupportedChilds)
                        {
                            if (sel is StructuralFloorInfo)
                            {
                                StructuralFloorInfo sfi = sel as StructuralFloorInfo;
                                string strService = "collaborant";
                                Autodesk.Revit.DB.Parameter param = sfi.RevitFloor.FloorType.get_Parameter((Autodesk.Revit.DB.BuiltInParameter)(-1010105));
                                if (param != null)
                                {
                                    string str = param.AsString();
                                    if (str == "_MivoDor_Collaborant_18 cm")
                                    {
                                        strService = "collaborant";
                                    }
                                    else if (str == "_MivoDor_Alveolé_37cm")
                                    {
                                        strService = "dalles_alveolees";
                                    }
                                    else if (str == "_MivoDor_Predalles_22 cm")
                                    {
                                        strService = "predalles_precontraintes";
                                    }
                                }

                                CreateNode(doc, "floor", strService, nodeBeam);
                            }
                        }

                        // FatherIds lists the id of every supporting element with a Kind
                        // attribute; supports of any other type still get the attribute, but with
                        // empty text.
                        XmlElement fatherIds = doc.CreateElement("FatherIds");
                        nodeBeam.AppendChild(fatherIds);
                        foreach (StructuralElementInfo sef in sei.AllSupportingFathers)
                        {
                            XmlNode idNode = CreateNode(doc, "Id", sef.RevitElement.Id.IntegerValue.ToString(), fatherIds);
                            XmlAttribute attrib = doc.CreateAttribute("Kind");
                            if (sef is StructuralBeamInfo)
                            {
                                attrib.InnerText = "Beam";
                            }
                            else if (sef is StructuralColumnInfo)
                            {
                                attrib.InnerText = "Column";
                            }
                            else if (sef is StructuralWallInfo)
                            {
                                attrib.InnerText = "Wall";
                            }
                            else if (sef is StructuralFloorInfo)
                            {
                                attrib.InnerText = "Floor";
                            }
                            idNode.Attributes.Append(attrib);
                        }
                    }
                }
            }

            return root.InnerXml;
        }
        /// <summary>
        /// Creates an element named inName under inParent and returns it so callers can add
        /// attributes; a null or empty value leaves it without text.
        /// </summary>
        private static XmlNode CreateNode(XmlDocument inXmlDoc, String inName, String inValue, XmlNode inParent)
        {
            XmlNode node = inXmlDoc.CreateElement(inName);
            if (!string.IsNullOrEmpty(inValue))
            {
                node.InnerText = inValue;
            }
            inParent.AppendChild(node);
            return node;
        }
    }
}
