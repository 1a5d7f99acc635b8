// Stand-in for Revit's API (RevitAPI.dll): conversions between the stand-in file's units
// (metres, newtons...) and Revit's internal units, and display formatting of parameter values.
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    internal static class UnitConv
    {
        public static Units DefaultUnits()
        {
            return new Units(UnitSystem.Metric);
        }

        /// <summary>The unit of a measurable parameter type in the file (null: no conversion).</summary>
        private static DisplayUnitType? FileUnit(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Length: return DisplayUnitType.DUT_METERS;
                case ParameterType.Area: return DisplayUnitType.DUT_SQUARE_METERS;
                case ParameterType.Volume: return DisplayUnitType.DUT_CUBIC_METERS;
                case ParameterType.Angle: return DisplayUnitType.DUT_DECIMAL_DEGREES;
                case ParameterType.Force: return DisplayUnitType.DUT_NEWTONS;
                case ParameterType.LinearForce: return DisplayUnitType.DUT_NEWTONS_PER_METER;
                case ParameterType.AreaForce: return DisplayUnitType.DUT_NEWTONS_PER_SQUARE_METER;
                case ParameterType.MassDensity: return DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER;
                default: return null;
            }
        }

        public static double FromFile(ParameterType type, double value)
        {
            DisplayUnitType? dut = FileUnit(type);
            return dut.HasValue ? UnitUtils.ConvertToInternalUnits(value, dut.Value) : value;
        }

        public static double ToFile(ParameterType type, double value)
        {
            DisplayUnitType? dut = FileUnit(type);
            return dut.HasValue ? UnitUtils.ConvertFromInternalUnits(value, dut.Value) : value;
        }

        public static UnitType UnitTypeOf(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Length: return UnitType.UT_Length;
                case ParameterType.Area: return UnitType.UT_Area;
                case ParameterType.Volume: return UnitType.UT_Volume;
                case ParameterType.Angle: return UnitType.UT_Angle;
                case ParameterType.Force: return UnitType.UT_Force;
                case ParameterType.LinearForce: return UnitType.UT_LinearForce;
                case ParameterType.AreaForce: return UnitType.UT_AreaForce;
                case ParameterType.MassDensity: return UnitType.UT_MassDensity;
                default: return UnitType.UT_Number;
            }
        }

        /// <summary>A value (internal units) as text in the document's display units.</summary>
        public static string Format(Document doc, ParameterType type, double value)
        {
            UnitType ut = UnitTypeOf(type);
            if (ut == UnitType.UT_Number || doc == null)
            {
                return value.ToString("0.###", CultureInfo.CurrentCulture);
            }
            return UnitFormatUtils.Format(doc.GetUnits(), ut, value, false, false);
        }

        /// <summary>A value in the document's display units, to internal units.</summary>
        public static double FromDisplay(Document doc, ParameterType type, double value)
        {
            UnitType ut = UnitTypeOf(type);
            if (ut == UnitType.UT_Number || doc == null)
            {
                return value;
            }
            return UnitUtils.ConvertToInternalUnits(value, doc.GetUnits().GetFormatOptions(ut).DisplayUnits);
        }

        /// <summary>The parameter type named in a file (Param, FamilyParam, Binding, Rule lines).</summary>
        public static ParameterType ParseFileType(string name)
        {
            switch (name)
            {
                case "Text": return ParameterType.Text;
                case "Integer": return ParameterType.Integer;
                case "YesNo": return ParameterType.YesNo;
                case "Double": return ParameterType.Number;
                case "Length": return ParameterType.Length;
                case "Area": return ParameterType.Area;
                case "Volume": return ParameterType.Volume;
                case "Angle": return ParameterType.Angle;
                case "Force": return ParameterType.Force;
                case "LinearForce": return ParameterType.LinearForce;
                case "AreaForce": return ParameterType.AreaForce;
                case "Density": return ParameterType.MassDensity;
                case "Material": return ParameterType.Material;
                case "ElementId": return ParameterType.Invalid;
                default: throw new FormatException("unknown parameter type \"" + name + "\"");
            }
        }

        public static string FileTypeName(ParamDef def)
        {
            switch (def.Type)
            {
                case ParameterType.Text:
                case ParameterType.MultilineText:
                case ParameterType.URL:
                    return "Text";
                case ParameterType.Integer: return "Integer";
                case ParameterType.YesNo: return "YesNo";
                case ParameterType.Length: return "Length";
                case ParameterType.Area: return "Area";
                case ParameterType.Volume: return "Volume";
                case ParameterType.Angle: return "Angle";
                case ParameterType.Force: return "Force";
                case ParameterType.LinearForce: return "LinearForce";
                case ParameterType.AreaForce: return "AreaForce";
                case ParameterType.MassDensity: return "Density";
                case ParameterType.Material: return "Material";
                default:
                    switch (def.Storage)
                    {
                        case StorageType.String: return "Text";
                        case StorageType.Integer: return "Integer";
                        case StorageType.ElementId: return "ElementId";
                        default: return "Double";
                    }
            }
        }
    }
}
