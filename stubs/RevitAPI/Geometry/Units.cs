// Stand-in for Revit's API (RevitAPI.dll): units of Autodesk.Revit.DB (UnitType, DisplayUnitType,
// Units, UnitUtils, UnitFormatUtils) and the conversions of the stand-in file's units. Values are
// held in Revit's internal units: feet, square and cubic feet, radians, kilograms, seconds; so a
// force is in kg·ft/s², a linear force in kg/s² (= N/m), an area force in kg/(ft·s²) and a density
// in kg/ft³. Each display unit's factor is derived from its SI definition. The enum members are
// the Revit names; their numeric values are the stand-in's own.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    /// <summary>Measurable kinds of values.</summary>
    public enum UnitType
    {
        UT_Length,
        UT_Area,
        UT_Volume,
        UT_Angle,
        UT_Force,
        UT_LinearForce,
        UT_AreaForce,
        UT_MassDensity
    }

    /// <summary>Units in which values are shown.</summary>
    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_CENTIMETERS,
        DUT_MILLIMETERS,
        DUT_SQUARE_METERS,
        DUT_CUBIC_METERS,
        DUT_DECIMAL_DEGREES,
        DUT_NEWTONS,
        DUT_KILONEWTONS,
        DUT_NEWTONS_PER_METER,
        DUT_KILONEWTONS_PER_METER,
        DUT_NEWTONS_PER_SQUARE_METER,
        DUT_DECANEWTONS_PER_SQUARE_METER,
        DUT_KILONEWTONS_PER_SQUARE_METER,
        DUT_KILOGRAMS_PER_CUBIC_METER
    }

    /// <summary>The display units: kind, size in internal units (a unit worth s in SI and of length
    /// dimension L is s / 0.3048^L), symbol.</summary>
    internal static class UnitTable
    {
        internal class Def
        {
            internal UnitType Type;
            internal double Internal;
            internal string Symbol;
        }

        private static readonly Dictionary<DisplayUnitType, Def> sDefs = new Dictionary<DisplayUnitType, Def>();

        static UnitTable()
        {
            Add(DisplayUnitType.DUT_METERS, UnitType.UT_Length, 1.0, 1, "m");
            Add(DisplayUnitType.DUT_CENTIMETERS, UnitType.UT_Length, 0.01, 1, "cm");
            Add(DisplayUnitType.DUT_MILLIMETERS, UnitType.UT_Length, 0.001, 1, "mm");
            Add(DisplayUnitType.DUT_SQUARE_METERS, UnitType.UT_Area, 1.0, 2, "m²");
            Add(DisplayUnitType.DUT_CUBIC_METERS, UnitType.UT_Volume, 1.0, 3, "m³");
            Add(DisplayUnitType.DUT_DECIMAL_DEGREES, UnitType.UT_Angle, Math.PI / 180.0, 0, "°");
            // Force, SI N = kg·m/s² (L = 1); linear force N/m = kg/s² (L = 0); area force N/m² (L = -1)
            Add(DisplayUnitType.DUT_NEWTONS, UnitType.UT_Force, 1.0, 1, "N");
            Add(DisplayUnitType.DUT_KILONEWTONS, UnitType.UT_Force, 1.0e3, 1, "kN");
            Add(DisplayUnitType.DUT_NEWTONS_PER_METER, UnitType.UT_LinearForce, 1.0, 0, "N/m");
            Add(DisplayUnitType.DUT_KILONEWTONS_PER_METER, UnitType.UT_LinearForce, 1.0e3, 0, "kN/m");
            Add(DisplayUnitType.DUT_NEWTONS_PER_SQUARE_METER, UnitType.UT_AreaForce, 1.0, -1, "N/m²");
            Add(DisplayUnitType.DUT_DECANEWTONS_PER_SQUARE_METER, UnitType.UT_AreaForce, 10.0, -1, "daN/m²");
            Add(DisplayUnitType.DUT_KILONEWTONS_PER_SQUARE_METER, UnitType.UT_AreaForce, 1.0e3, -1, "kN/m²");
            Add(DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER, UnitType.UT_MassDensity, 1.0, -3, "kg/m³");
        }

        private static void Add(DisplayUnitType dut, UnitType type, double si, int lengthPower, string symbol)
        {
            sDefs[dut] = new Def { Type = type, Internal = si / Math.Pow(0.3048, lengthPower), Symbol = symbol };
        }

        internal static Def Get(DisplayUnitType dut)
        {
            return sDefs[dut];
        }
    }

    /// <summary>Conversion between display units and Revit's internal units.</summary>
    public static class UnitUtils
    {
        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit)
        {
            return value * UnitTable.Get(displayUnit).Internal;
        }

        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit)
        {
            return value / UnitTable.Get(displayUnit).Internal;
        }
    }

    /// <summary>How values of one unit type are shown: display unit and rounding.</summary>
    internal class FormatOptions
    {
        internal FormatOptions(DisplayUnitType displayUnits)
        {
            DisplayUnits = displayUnits;
            Accuracy = displayUnits == DisplayUnitType.DUT_MILLIMETERS ? 1.0 : 0.01;
        }

        public DisplayUnitType DisplayUnits { get; private set; }

        /// <summary>Rounding step of displayed values, in display units (0.01 shows two decimals).</summary>
        public double Accuracy { get; private set; }
    }

    /// <summary>A document's display settings: the format of each unit type.</summary>
    public class Units
    {
        private readonly Dictionary<UnitType, FormatOptions> mOptions = new Dictionary<UnitType, FormatOptions>();

        /// <summary>Revit's default metric units (mm, m², m³, °, kN, kN/m, kN/m², kg/m³).</summary>
        internal Units()
        {
            DisplayUnitType[] units =
            {
                DisplayUnitType.DUT_MILLIMETERS, DisplayUnitType.DUT_SQUARE_METERS, DisplayUnitType.DUT_CUBIC_METERS, DisplayUnitType.DUT_DECIMAL_DEGREES,
                DisplayUnitType.DUT_KILONEWTONS, DisplayUnitType.DUT_KILONEWTONS_PER_METER, DisplayUnitType.DUT_KILONEWTONS_PER_SQUARE_METER, DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER
            };
            foreach (DisplayUnitType dut in units)
            {
                mOptions[UnitTable.Get(dut).Type] = new FormatOptions(dut);
            }
        }

        internal FormatOptions GetFormatOptions(UnitType unitType)
        {
            return mOptions[unitType];
        }

        /// <summary>Sets the format of the unit type; its display units must measure that type.</summary>
        internal void SetFormatOptions(UnitType unitType, FormatOptions options)
        {
            if (UnitTable.Get(options.DisplayUnits).Type != unitType)
            {
                throw new FormatException("the display units are not valid for " + unitType);
            }
            mOptions[unitType] = options;
        }
    }

    /// <summary>Formatting of values in a document's units.</summary>
    public static class UnitFormatUtils
    {
        /// <summary>The value (internal units) in the display units of the unit type, rounded to the
        /// format's accuracy (all digits with maxAccuracy), followed by the unit symbol.</summary>
        public static string Format(Units units, UnitType unitType, double value, bool maxAccuracy, bool forEditing)
        {
            FormatOptions fo = units.GetFormatOptions(unitType);
            double shown = UnitUtils.ConvertFromInternalUnits(value, fo.DisplayUnits);
            string text;
            if (maxAccuracy)
            {
                text = shown.ToString("0.############", CultureInfo.InvariantCulture);
            }
            else
            {
                int decimals = Math.Max(0, Math.Min(12, (int)Math.Ceiling(-Math.Log10(fo.Accuracy) - 1.0e-9)));
                text = (Math.Round(shown / fo.Accuracy, MidpointRounding.AwayFromZero) * fo.Accuracy).ToString("F" + decimals, CultureInfo.InvariantCulture);
            }
            if (text.StartsWith("-", StringComparison.Ordinal) && text.Trim('-', '0', '.').Length == 0)
            {
                text = text.Substring(1);
            }
            string symbol = UnitTable.Get(fo.DisplayUnits).Symbol;
            return fo.DisplayUnits == DisplayUnitType.DUT_DECIMAL_DEGREES ? text + symbol : text + " " + symbol;
        }
    }

    /// <summary>Conversions between the stand-in file's units (metres, newtons...) and internal units.</summary>
    internal static class UnitConv
    {
        /// <summary>Metres in internal units.</summary>
        public static double M(double metres)
        {
            return UnitUtils.ConvertToInternalUnits(metres, DisplayUnitType.DUT_METERS);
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

        /// <summary>File names of the parameter types (Param, FamilyParam, Binding, Rule lines).</summary>
        private static readonly Dictionary<string, ParameterType> sFileTypes = new Dictionary<string, ParameterType>
        {
            { "Text", ParameterType.Text }, { "Integer", ParameterType.Integer }, { "YesNo", ParameterType.YesNo },
            { "Double", ParameterType.Number }, { "Length", ParameterType.Length }, { "Area", ParameterType.Area },
            { "Volume", ParameterType.Volume }, { "Angle", ParameterType.Angle }, { "Force", ParameterType.Force },
            { "LinearForce", ParameterType.LinearForce }, { "AreaForce", ParameterType.AreaForce },
            { "Density", ParameterType.MassDensity }, { "Material", ParameterType.Material }, { "ElementId", ParameterType.Invalid }
        };

        public static ParameterType ParseFileType(string name)
        {
            ParameterType t;
            if (!sFileTypes.TryGetValue(name, out t))
            {
                throw new FormatException("unknown parameter type \"" + name + "\"");
            }
            return t;
        }

        public static string FileTypeName(ParamDef def)
        {
            foreach (KeyValuePair<string, ParameterType> kv in sFileTypes)
            {
                if (kv.Value == def.Type && def.Type != ParameterType.Number && def.Type != ParameterType.Invalid)
                {
                    return kv.Key;
                }
            }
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
