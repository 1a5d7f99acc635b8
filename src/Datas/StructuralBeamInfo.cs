/*
 * Wraps a Revit structural framing instance as a beam in the structural graph. It keeps its end
 * points, the floor loads it carries, its force handles, and the parameters behind the connected
 * flag and, for the CB family only, the void diameter and spacing. Diameter and Spacing convert
 * between those parameters and millimetre strings, and GetLinearWeight divides the inherited total
 * weight by the beam length.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MivoDor.Datas
{
    public class StructuralBeamInfo : StructuralStickInfo
    {
        public const string sConnectedParameterName = "MivoDorConnected";
        public const string sCBDiametreParameterName = "Diametre_vides";
        public const string sCBSpacingParameterName = "Distance_entre_deux_vides";
        public const string sCBCalibreParameterName = "Tombant";

        public const string sTypeNameIPE000Connected = "IPE000_MivoDor_Connectée";
        public const string sTypeNameHEA000Connected = "HEA000_MivoDor_Connectée";
        public const string sTypeNameHEB000Connected = "HEB000_MivoDor_Connectée";
        public const string sTypeNamePoutreCB = "PoutreCB000_MivoDor_Connectée";
        public const string sFamilyNameCB = "Poutre CB";

        private Parameter mConnectedParameter;
        private Parameter mDiameterParameter;
        private Parameter mSpacingParameter;

        public FamilyInstance RevitBeam { get; set; }
        public XYZ StartPt { get; set; }
        public XYZ EndPt { get; set; }
        public List<FloorLoad> FloorLoads { get; set; }

        public List<XYZ> ForceHandles { get; set; }

        /// <summary>
        /// True only when the connected parameter was found and holds the integer 1; any other
        /// value, or no parameter, reads as not connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return mConnectedParameter != null && mConnectedParameter.AsInteger() == 1;
            }
        }

        // Represent a load, it is composed of a structural floor load
        // And the amount of load that this floor has contributed to the beam
        public class FloorLoad
        {
            /// <summary>
            /// When SLI is null, ComputeSurfacicWeigth scales FloorCP and FloorCS by PermanentCoef
            /// and FloorCE by ExploitationCoef.
            /// </summary>
            public double FloorCE;
            public double FloorCS;

            public int FloorId { get; set;}
            public StructuralLoadInfo SLI { get; set; }
            // If no load object exist (ie: floor have been add since the last update of the
            // Load generator), we extract the whole surface of each floors
            public double Area { get; set; }
            public double FloorCP { get; set; }

            public double PermanentCoef { get; set; }
            public double ExploitationCoef { get; set; }
        }

        public StructuralBeamInfo(FamilyInstance inBeam)
            : base(inBeam)
        {
            RevitBeam = inBeam;
            FloorLoads = new List<FloorLoad>();
            ForceHandles = new List<XYZ>();

            LocationCurve lc = inBeam.Location as LocationCurve;
            if (lc != null)
            {
                // End points are copied into new XYZ values; they stay null when the location is
                // not a curve.
                StartPt = new XYZ(lc.Curve.GetEndPoint(0).X, lc.Curve.GetEndPoint(0).Y, lc.Curve.GetEndPoint(0).Z);
                EndPt = new XYZ(lc.Curve.GetEndPoint(1).X, lc.Curve.GetEndPoint(1).Y, lc.Curve.GetEndPoint(1).Z);
            }
            mConnectedParameter = ParametersMgr.FindParameter(inBeam.Document, sConnectedParameterName, inBeam);

            // Can be null
            if (this.RevitBeam.Symbol.FamilyName == sFamilyNameCB)
            {
                // Only CB-family beams look up these parameters, so other beams fall back to the
                // defaults in Diameter and Spacing and ignore writes.
                mDiameterParameter = ParametersMgr.FindParameter(inBeam.Document, sCBDiametreParameterName, inBeam);
                mSpacingParameter = ParametersMgr.FindParameter(inBeam.Document, sCBSpacingParameterName, inBeam);
            }
        }

        public string Diameter
        {
            get
            {
                // Converts the stored internal length to millimetres and formats it with the
                // current culture; without the parameter it returns the text 0.1.
                if (mDiameterParameter != null)
                {
                    return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(mDiameterParameter.AsDouble(), Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS).ToString();
                }
                else
                {
                    return "0.1";
                }
            }
            set
            {
                if (mDiameterParameter != null)
                {
                    // The text is parsed with the current culture, so its decimal separator must
                    // match that culture, and the number is taken as millimetres.
                    double val = double.Parse(value);
                    mDiameterParameter.Set(Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(val, Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS));
                }
            }
        }

        /// <summary>
        /// Uses the same conversion, culture and 0.1 fallback as Diameter, applied to the spacing
        /// parameter.
        /// </summary>
        public string Spacing
        {
            get
            {
                if (mSpacingParameter != null)
                {
                    return Autodesk.Revit.DB.UnitUtils.ConvertFromInternalUnits(mSpacingParameter.AsDouble(), Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS).ToString();
                }
                else
                {
                    return "0.1";
                }
            }
            set
            {
                if (mSpacingParameter != null)
                {
                    double val = double.Parse(value);
                    mSpacingParameter.Set(Autodesk.Revit.DB.UnitUtils.ConvertToInternalUnits(val, Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS));
                }
            }
        }

        public override double GetLinearWeight(bool forceCalcul = false, bool applyFloorCoeff = true)
        {
            double totalW = this.GetTotalWeight(forceCalcul, applyFloorCoeff);
            // Length stays in internal units, so the result is weight per internal length unit; a
            // zero-length beam gives infinity or NaN from the division.
            double length = (EndPt - StartPt).GetLength();
            return totalW / length;
        }
    }
}
