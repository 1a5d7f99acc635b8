/*
 * Wraps a Revit wall as a structural element. LoadsCalculator reads RevitWall's location curve so
 * the wall can act as a floor support.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using MivoDor.Dialogs;
using Autodesk.Revit.UI;

namespace MivoDor.Datas
{
    public class StructuralWallInfo : StructuralElementInfo
    {
        #region Constructors
        public StructuralWallInfo(Wall inWall) : base(inWall)
        {
            RevitWall = inWall;
        }
        #endregion

        #region Member variables 
        public Wall RevitWall { get; set; }
        #endregion
    }
}
