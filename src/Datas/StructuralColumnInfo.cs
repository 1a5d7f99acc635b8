/*
 * Wraps a Revit structural column, taking its end points from the analytical model curve; they
 * stay null when there is no analytical model or curve, and the request builder then skips the
 * column.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace MivoDor.Datas
{
    public class StructuralColumnInfo : StructuralStickInfo
    {
        public StructuralColumnInfo(FamilyInstance inColumn)
            : base(inColumn)
        {
            SelfCategory = BuiltInCategory.OST_StructuralColumns;

            RevitColumn = inColumn;
            AnalyticalModel mod = this.AnalyticalModel;
            if (mod != null)
            {
                Autodesk.Revit.DB.Curve curve = mod.GetCurve();
                if (curve != null)
                {
                    StartPt = curve.GetEndPoint(0);
                    EndPt = curve.GetEndPoint(1);
                }
            }
        }
        public override double GetLinearWeight(bool forceCalcul = false, bool applyFloorCoeff = true)
        {
            // Divides the total weight by the length in internal units, as the beam version does.
            double totalW = this.GetTotalWeight(forceCalcul, applyFloorCoeff);
            double length = (EndPt - StartPt).GetLength();
            return totalW / length;
        }
        public XYZ StartPt { get; set; }
        public XYZ EndPt { get; set; }
        public FamilyInstance RevitColumn { get; set; }
    }
}
