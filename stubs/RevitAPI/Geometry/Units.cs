// Stand-in for Revit's API (RevitAPI.dll): units of Autodesk.Revit.DB (UnitType, DisplayUnitType, UnitSymbolType,
// Units, FormatOptions, UnitUtils, UnitFormatUtils). Values are held in Revit's internal units: feet, square and
// cubic feet, radians, kilograms, seconds; so a force is in kg·ft/s², a linear force in kg/s² (= N/m), an area force
// in kg/(ft·s²) and a density in kg/ft³. Each display unit's factor is derived from its SI definition.
// The enum members are the Revit names; their numeric values are the stand-in's own.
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
        UT_Number,
        UT_Force,
        UT_LinearForce,
        UT_AreaForce,
        UT_Stress,
        UT_Mass,
        UT_MassDensity,
    }

    /// <summary>Units in which values are shown.</summary>
    public enum DisplayUnitType
    {
        DUT_METERS,
        DUT_CENTIMETERS,
        DUT_MILLIMETERS,
        DUT_DECIMAL_FEET,
        DUT_DECIMAL_INCHES,
        DUT_SQUARE_FEET,
        DUT_SQUARE_METERS,
        DUT_SQUARE_CENTIMETERS,
        DUT_SQUARE_MILLIMETERS,
        DUT_CUBIC_FEET,
        DUT_CUBIC_METERS,
        DUT_CUBIC_CENTIMETERS,
        DUT_LITERS,
        DUT_DECIMAL_DEGREES,
        DUT_GENERAL,
        DUT_NEWTONS,
        DUT_DECANEWTONS,
        DUT_KILONEWTONS,
        DUT_MEGANEWTONS,
        DUT_KIPS,
        DUT_KILOGRAMS_FORCE,
        DUT_TONNES_FORCE,
        DUT_POUNDS_FORCE,
        DUT_NEWTONS_PER_METER,
        DUT_DECANEWTONS_PER_METER,
        DUT_KILONEWTONS_PER_METER,
        DUT_MEGANEWTONS_PER_METER,
        DUT_KIPS_PER_FOOT,
        DUT_KILOGRAMS_FORCE_PER_METER,
        DUT_TONNES_FORCE_PER_METER,
        DUT_POUNDS_FORCE_PER_FOOT,
        DUT_NEWTONS_PER_SQUARE_METER,
        DUT_DECANEWTONS_PER_SQUARE_METER,
        DUT_KILONEWTONS_PER_SQUARE_METER,
        DUT_MEGANEWTONS_PER_SQUARE_METER,
        DUT_KIPS_PER_SQUARE_FOOT,
        DUT_KILOGRAMS_FORCE_PER_SQUARE_METER,
        DUT_TONNES_FORCE_PER_SQUARE_METER,
        DUT_POUNDS_FORCE_PER_SQUARE_FOOT,
        DUT_PASCALS,
        DUT_KILOPASCALS,
        DUT_MEGAPASCALS,
        DUT_NEWTONS_PER_SQUARE_MILLIMETER,
        DUT_KIPS_PER_SQUARE_INCH,
        DUT_KILOGRAMS_MASS,
        DUT_TONNES_MASS,
        DUT_POUNDS_MASS,
        DUT_KILOGRAMS_PER_CUBIC_METER,
        DUT_POUNDS_MASS_PER_CUBIC_FOOT,
    }

    /// <summary>Symbols shown after a formatted value.</summary>
    public enum UnitSymbolType
    {
        UST_NONE,
        UST_M,
        UST_CM,
        UST_MM,
        UST_FOOT_SINGLE_QUOTE,
        UST_INCH_DOUBLE_QUOTE,
        UST_FT_SUP_2,
        UST_M_SUP_2,
        UST_CM_SUP_2,
        UST_MM_SUP_2,
        UST_FT_SUP_3,
        UST_M_SUP_3,
        UST_CM_SUP_3,
        UST_L,
        UST_DEGREE_SYMBOL,
        UST_N,
        UST_DA_N,
        UST_KN,
        UST_MN,
        UST_KIP,
        UST_KGF,
        UST_TF,
        UST_LB_FORCE,
        UST_N_PER_M,
        UST_DA_N_PER_M,
        UST_KN_PER_M,
        UST_MN_PER_M,
        UST_KIP_PER_FT,
        UST_KGF_PER_M,
        UST_TF_PER_M,
        UST_LBF_PER_FT,
        UST_N_PER_M_SUP_2,
        UST_DA_N_PER_M_SUP_2,
        UST_KN_PER_M_SUP_2,
        UST_MN_PER_M_SUP_2,
        UST_KSF,
        UST_KGF_PER_M_SUP_2,
        UST_TF_PER_M_SUP_2,
        UST_PSF,
        UST_PASCAL,
        UST_KPA,
        UST_MPA,
        UST_N_PER_MM_SUP_2,
        UST_KSI,
        UST_KG_MASS,
        UST_TONNES_MASS,
        UST_LB_MASS,
        UST_KG_PER_CU_M,
        UST_LB_PER_CU_FT,
    }

    /// <summary>The two default unit systems.</summary>
    public enum UnitSystem
    {
        Imperial = 0,
        Metric = 1,
    }

    /// <summary>Decimal separator used when formatting.</summary>
    public enum DecimalSymbol
    {
        Dot = 0,
        Comma = 1,
    }

    /// <summary>
    /// The table of display units: kind, size in internal units, symbols. Internal size of a unit worth
    /// s in SI (m, kg, s) and of length dimension L is s / 0.3048^L.
    /// </summary>
    internal static class UnitTable
    {
        internal const double Foot = 0.3048;
        private const double Lbf = 4.4482216152605;       // N
        private const double Kip = 1000 * Lbf;            // N
        private const double Lb = 0.45359237;             // kg
        private const double Gravity = 9.80665;           // m/s²
        private const double Inch = 0.0254;               // m

        internal class Def
        {
            internal UnitType Type;
            internal double Internal;
            internal UnitSymbolType[] Symbols;
        }

        private static readonly Dictionary<DisplayUnitType, Def> sDefs = new Dictionary<DisplayUnitType, Def>();
        private static readonly Dictionary<UnitSymbolType, string> sSymbols = new Dictionary<UnitSymbolType, string>();
        private static readonly List<UnitType> sTypes = new List<UnitType>();

        static UnitTable()
        {
            // Length (L = 1)
            Add(DisplayUnitType.DUT_METERS, UnitType.UT_Length, 1.0, 1, UnitSymbolType.UST_M, "m");
            Add(DisplayUnitType.DUT_CENTIMETERS, UnitType.UT_Length, 0.01, 1, UnitSymbolType.UST_CM, "cm");
            Add(DisplayUnitType.DUT_MILLIMETERS, UnitType.UT_Length, 0.001, 1, UnitSymbolType.UST_MM, "mm");
            Add(DisplayUnitType.DUT_DECIMAL_FEET, UnitType.UT_Length, Foot, 1, UnitSymbolType.UST_FOOT_SINGLE_QUOTE, "'");
            Add(DisplayUnitType.DUT_DECIMAL_INCHES, UnitType.UT_Length, Inch, 1, UnitSymbolType.UST_INCH_DOUBLE_QUOTE, "\"");
            // Area (L = 2)
            Add(DisplayUnitType.DUT_SQUARE_FEET, UnitType.UT_Area, Foot * Foot, 2, UnitSymbolType.UST_FT_SUP_2, "ft²");
            Add(DisplayUnitType.DUT_SQUARE_METERS, UnitType.UT_Area, 1.0, 2, UnitSymbolType.UST_M_SUP_2, "m²");
            Add(DisplayUnitType.DUT_SQUARE_CENTIMETERS, UnitType.UT_Area, 1.0e-4, 2, UnitSymbolType.UST_CM_SUP_2, "cm²");
            Add(DisplayUnitType.DUT_SQUARE_MILLIMETERS, UnitType.UT_Area, 1.0e-6, 2, UnitSymbolType.UST_MM_SUP_2, "mm²");
            // Volume (L = 3)
            Add(DisplayUnitType.DUT_CUBIC_FEET, UnitType.UT_Volume, Foot * Foot * Foot, 3, UnitSymbolType.UST_FT_SUP_3, "ft³");
            Add(DisplayUnitType.DUT_CUBIC_METERS, UnitType.UT_Volume, 1.0, 3, UnitSymbolType.UST_M_SUP_3, "m³");
            Add(DisplayUnitType.DUT_CUBIC_CENTIMETERS, UnitType.UT_Volume, 1.0e-6, 3, UnitSymbolType.UST_CM_SUP_3, "cm³");
            Add(DisplayUnitType.DUT_LITERS, UnitType.UT_Volume, 1.0e-3, 3, UnitSymbolType.UST_L, "L");
            // Angle (internal: radians) and plain numbers
            Add(DisplayUnitType.DUT_DECIMAL_DEGREES, UnitType.UT_Angle, Math.PI / 180.0, 0, UnitSymbolType.UST_DEGREE_SYMBOL, "°");
            Add(DisplayUnitType.DUT_GENERAL, UnitType.UT_Number, 1.0, 0, UnitSymbolType.UST_NONE, "");
            // Force, SI N = kg·m/s² (L = 1)
            Add(DisplayUnitType.DUT_NEWTONS, UnitType.UT_Force, 1.0, 1, UnitSymbolType.UST_N, "N");
            Add(DisplayUnitType.DUT_DECANEWTONS, UnitType.UT_Force, 10.0, 1, UnitSymbolType.UST_DA_N, "daN");
            Add(DisplayUnitType.DUT_KILONEWTONS, UnitType.UT_Force, 1.0e3, 1, UnitSymbolType.UST_KN, "kN");
            Add(DisplayUnitType.DUT_MEGANEWTONS, UnitType.UT_Force, 1.0e6, 1, UnitSymbolType.UST_MN, "MN");
            Add(DisplayUnitType.DUT_KIPS, UnitType.UT_Force, Kip, 1, UnitSymbolType.UST_KIP, "kip");
            Add(DisplayUnitType.DUT_KILOGRAMS_FORCE, UnitType.UT_Force, Gravity, 1, UnitSymbolType.UST_KGF, "kgf");
            Add(DisplayUnitType.DUT_TONNES_FORCE, UnitType.UT_Force, 1.0e3 * Gravity, 1, UnitSymbolType.UST_TF, "Tf");
            Add(DisplayUnitType.DUT_POUNDS_FORCE, UnitType.UT_Force, Lbf, 1, UnitSymbolType.UST_LB_FORCE, "lb");
            // Linear force, SI N/m = kg/s² (L = 0)
            Add(DisplayUnitType.DUT_NEWTONS_PER_METER, UnitType.UT_LinearForce, 1.0, 0, UnitSymbolType.UST_N_PER_M, "N/m");
            Add(DisplayUnitType.DUT_DECANEWTONS_PER_METER, UnitType.UT_LinearForce, 10.0, 0, UnitSymbolType.UST_DA_N_PER_M, "daN/m");
            Add(DisplayUnitType.DUT_KILONEWTONS_PER_METER, UnitType.UT_LinearForce, 1.0e3, 0, UnitSymbolType.UST_KN_PER_M, "kN/m");
            Add(DisplayUnitType.DUT_MEGANEWTONS_PER_METER, UnitType.UT_LinearForce, 1.0e6, 0, UnitSymbolType.UST_MN_PER_M, "MN/m");
            Add(DisplayUnitType.DUT_KIPS_PER_FOOT, UnitType.UT_LinearForce, Kip / Foot, 0, UnitSymbolType.UST_KIP_PER_FT, "kip/ft");
            Add(DisplayUnitType.DUT_KILOGRAMS_FORCE_PER_METER, UnitType.UT_LinearForce, Gravity, 0, UnitSymbolType.UST_KGF_PER_M, "kgf/m");
            Add(DisplayUnitType.DUT_TONNES_FORCE_PER_METER, UnitType.UT_LinearForce, 1.0e3 * Gravity, 0, UnitSymbolType.UST_TF_PER_M, "Tf/m");
            Add(DisplayUnitType.DUT_POUNDS_FORCE_PER_FOOT, UnitType.UT_LinearForce, Lbf / Foot, 0, UnitSymbolType.UST_LBF_PER_FT, "lb/ft");
            // Area force, SI N/m² = kg/(m·s²) (L = -1)
            Add(DisplayUnitType.DUT_NEWTONS_PER_SQUARE_METER, UnitType.UT_AreaForce, 1.0, -1, UnitSymbolType.UST_N_PER_M_SUP_2, "N/m²");
            Add(DisplayUnitType.DUT_DECANEWTONS_PER_SQUARE_METER, UnitType.UT_AreaForce, 10.0, -1, UnitSymbolType.UST_DA_N_PER_M_SUP_2, "daN/m²");
            Add(DisplayUnitType.DUT_KILONEWTONS_PER_SQUARE_METER, UnitType.UT_AreaForce, 1.0e3, -1, UnitSymbolType.UST_KN_PER_M_SUP_2, "kN/m²");
            Add(DisplayUnitType.DUT_MEGANEWTONS_PER_SQUARE_METER, UnitType.UT_AreaForce, 1.0e6, -1, UnitSymbolType.UST_MN_PER_M_SUP_2, "MN/m²");
            Add(DisplayUnitType.DUT_KIPS_PER_SQUARE_FOOT, UnitType.UT_AreaForce, Kip / (Foot * Foot), -1, UnitSymbolType.UST_KSF, "ksf");
            Add(DisplayUnitType.DUT_KILOGRAMS_FORCE_PER_SQUARE_METER, UnitType.UT_AreaForce, Gravity, -1, UnitSymbolType.UST_KGF_PER_M_SUP_2, "kgf/m²");
            Add(DisplayUnitType.DUT_TONNES_FORCE_PER_SQUARE_METER, UnitType.UT_AreaForce, 1.0e3 * Gravity, -1, UnitSymbolType.UST_TF_PER_M_SUP_2, "Tf/m²");
            Add(DisplayUnitType.DUT_POUNDS_FORCE_PER_SQUARE_FOOT, UnitType.UT_AreaForce, Lbf / (Foot * Foot), -1, UnitSymbolType.UST_PSF, "psf");
            // Stress, SI Pa = N/m² (L = -1)
            Add(DisplayUnitType.DUT_PASCALS, UnitType.UT_Stress, 1.0, -1, UnitSymbolType.UST_PASCAL, "Pa");
            Add(DisplayUnitType.DUT_KILOPASCALS, UnitType.UT_Stress, 1.0e3, -1, UnitSymbolType.UST_KPA, "kPa");
            Add(DisplayUnitType.DUT_MEGAPASCALS, UnitType.UT_Stress, 1.0e6, -1, UnitSymbolType.UST_MPA, "MPa");
            Add(DisplayUnitType.DUT_NEWTONS_PER_SQUARE_MILLIMETER, UnitType.UT_Stress, 1.0e6, -1, UnitSymbolType.UST_N_PER_MM_SUP_2, "N/mm²");
            Add(DisplayUnitType.DUT_KIPS_PER_SQUARE_INCH, UnitType.UT_Stress, Kip / (Inch * Inch), -1, UnitSymbolType.UST_KSI, "ksi");
            // Mass, SI kg (L = 0)
            Add(DisplayUnitType.DUT_KILOGRAMS_MASS, UnitType.UT_Mass, 1.0, 0, UnitSymbolType.UST_KG_MASS, "kg");
            Add(DisplayUnitType.DUT_TONNES_MASS, UnitType.UT_Mass, 1.0e3, 0, UnitSymbolType.UST_TONNES_MASS, "t");
            Add(DisplayUnitType.DUT_POUNDS_MASS, UnitType.UT_Mass, Lb, 0, UnitSymbolType.UST_LB_MASS, "lb");
            // Mass density, SI kg/m³ (L = -3)
            Add(DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER, UnitType.UT_MassDensity, 1.0, -3, UnitSymbolType.UST_KG_PER_CU_M, "kg/m³");
            Add(DisplayUnitType.DUT_POUNDS_MASS_PER_CUBIC_FOOT, UnitType.UT_MassDensity, Lb / (Foot * Foot * Foot), -3, UnitSymbolType.UST_LB_PER_CU_FT, "lb/ft³");
            sSymbols[UnitSymbolType.UST_NONE] = "";
        }

        private static void Add(DisplayUnitType dut, UnitType type, double si, int lengthPower, UnitSymbolType symbol, string text)
        {
            Def d = new Def();
            d.Type = type;
            d.Internal = si / Math.Pow(Foot, lengthPower);
            d.Symbols = symbol == UnitSymbolType.UST_NONE
                ? new[] { UnitSymbolType.UST_NONE }
                : new[] { symbol, UnitSymbolType.UST_NONE };
            sDefs[dut] = d;
            sSymbols[symbol] = text;
            if (!sTypes.Contains(type))
            {
                sTypes.Add(type);
            }
        }

        internal static Def Get(DisplayUnitType dut)
        {
            Def d;
            if (!sDefs.TryGetValue(dut, out d))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The display unit type is not a valid display unit.", "displayUnitType");
            }
            return d;
        }

        internal static bool IsDisplayUnit(DisplayUnitType dut)
        {
            return sDefs.ContainsKey(dut);
        }

        internal static string SymbolText(UnitSymbolType ust)
        {
            string s;
            return sSymbols.TryGetValue(ust, out s) ? s : "";
        }

        internal static IList<UnitType> Types
        {
            get { return sTypes.AsReadOnly(); }
        }

        internal static IList<DisplayUnitType> UnitsOf(UnitType type)
        {
            List<DisplayUnitType> r = new List<DisplayUnitType>();
            foreach (KeyValuePair<DisplayUnitType, Def> kv in sDefs)
            {
                if (kv.Value.Type == type)
                {
                    r.Add(kv.Key);
                }
            }
            return r;
        }
    }

    /// <summary>
    /// Conversion between display units and Revit's internal units.
    /// </summary>
    public static class UnitUtils
    {
        /// <summary>A value expressed in the display unit, converted to internal units.</summary>
        public static double ConvertToInternalUnits(double value, DisplayUnitType displayUnit)
        {
            return value * UnitTable.Get(displayUnit).Internal;
        }

        /// <summary>A value in internal units, expressed in the display unit.</summary>
        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit)
        {
            return value / UnitTable.Get(displayUnit).Internal;
        }

        /// <summary>A value converted from one display unit to another of the same kind.</summary>
        public static double Convert(double value, DisplayUnitType currentDisplayUnit, DisplayUnitType desiredDisplayUnit)
        {
            UnitTable.Def from = UnitTable.Get(currentDisplayUnit);
            UnitTable.Def to = UnitTable.Get(desiredDisplayUnit);
            if (from.Type != to.Type)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The display units measure different kinds of values.");
            }
            return value * from.Internal / to.Internal;
        }

        public static bool IsValidDisplayUnit(UnitType unitType, DisplayUnitType displayUnitType)
        {
            return UnitTable.IsDisplayUnit(displayUnitType) && UnitTable.Get(displayUnitType).Type == unitType;
        }

        public static IList<DisplayUnitType> GetValidDisplayUnits(UnitType unitType)
        {
            return UnitTable.UnitsOf(unitType);
        }

        /// <summary>The kind of value measured in this display unit (a stand-in helper).</summary>
        internal static UnitType GetUnitType(DisplayUnitType displayUnitType)
        {
            return UnitTable.Get(displayUnitType).Type;
        }
    }

    /// <summary>
    /// How values of one unit type are shown: display unit, symbol and rounding.
    /// </summary>
    public class FormatOptions
    {
        private DisplayUnitType mDisplayUnits;
        private UnitSymbolType mUnitSymbol;
        private double mAccuracy;

        /// <summary>The unit with its own symbol and a default accuracy (1 for millimetres, otherwise 0.01).</summary>
        public FormatOptions(DisplayUnitType displayUnits)
        {
            DisplayUnits = displayUnits;
            mUnitSymbol = UnitTable.Get(displayUnits).Symbols[0];
            mAccuracy = displayUnits == DisplayUnitType.DUT_MILLIMETERS ? 1.0 : 0.01;
        }

        public FormatOptions(DisplayUnitType displayUnits, double accuracy)
            : this(displayUnits)
        {
            Accuracy = accuracy;
        }

        public FormatOptions(DisplayUnitType displayUnits, UnitSymbolType unitSymbol)
            : this(displayUnits)
        {
            UnitSymbol = unitSymbol;
        }

        public FormatOptions(DisplayUnitType displayUnits, UnitSymbolType unitSymbol, double accuracy)
            : this(displayUnits)
        {
            UnitSymbol = unitSymbol;
            Accuracy = accuracy;
        }

        public FormatOptions(FormatOptions other)
        {
            mDisplayUnits = other.mDisplayUnits;
            mUnitSymbol = other.mUnitSymbol;
            mAccuracy = other.mAccuracy;
            SuppressTrailingZeros = other.SuppressTrailingZeros;
        }

        public DisplayUnitType DisplayUnits
        {
            get { return mDisplayUnits; }
            set
            {
                UnitTable.Def d = UnitTable.Get(value);
                mDisplayUnits = value;
                if (Array.IndexOf(d.Symbols, mUnitSymbol) < 0)
                {
                    mUnitSymbol = d.Symbols[0];
                }
            }
        }

        /// <summary>The symbol written after values; UST_NONE for none.</summary>
        public UnitSymbolType UnitSymbol
        {
            get { return mUnitSymbol; }
            set
            {
                if (!IsValidUnitSymbol(value))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The unit symbol is not valid for the display units.", "value");
                }
                mUnitSymbol = value;
            }
        }

        /// <summary>Rounding step of displayed values, in display units (0.01 shows two decimals).</summary>
        public double Accuracy
        {
            get { return mAccuracy; }
            set
            {
                if (!(value > 0) || double.IsInfinity(value))
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("The accuracy must be positive.");
                }
                mAccuracy = value;
            }
        }

        public bool SuppressTrailingZeros { get; set; }

        public bool IsValidUnitSymbol(UnitSymbolType unitSymbol)
        {
            return Array.IndexOf(UnitTable.Get(mDisplayUnits).Symbols, unitSymbol) >= 0;
        }

        public static IList<UnitSymbolType> GetValidUnitSymbols(DisplayUnitType displayUnits)
        {
            return new List<UnitSymbolType>(UnitTable.Get(displayUnits).Symbols);
        }
    }

    /// <summary>
    /// A document's display settings: the format of each unit type.
    /// </summary>
    public class Units
    {
        private readonly Dictionary<UnitType, FormatOptions> mOptions = new Dictionary<UnitType, FormatOptions>();

        /// <summary>The default units of the system (metric: mm, m², m³, °, kN, kN/m, kN/m², MPa, kg, kg/m³).</summary>
        public Units(UnitSystem unitSystem)
        {
            bool metric = unitSystem == UnitSystem.Metric;
            Set(UnitType.UT_Length, metric ? DisplayUnitType.DUT_MILLIMETERS : DisplayUnitType.DUT_DECIMAL_FEET);
            Set(UnitType.UT_Area, metric ? DisplayUnitType.DUT_SQUARE_METERS : DisplayUnitType.DUT_SQUARE_FEET);
            Set(UnitType.UT_Volume, metric ? DisplayUnitType.DUT_CUBIC_METERS : DisplayUnitType.DUT_CUBIC_FEET);
            Set(UnitType.UT_Angle, DisplayUnitType.DUT_DECIMAL_DEGREES);
            Set(UnitType.UT_Number, DisplayUnitType.DUT_GENERAL);
            Set(UnitType.UT_Force, metric ? DisplayUnitType.DUT_KILONEWTONS : DisplayUnitType.DUT_KIPS);
            Set(UnitType.UT_LinearForce, metric ? DisplayUnitType.DUT_KILONEWTONS_PER_METER : DisplayUnitType.DUT_KIPS_PER_FOOT);
            Set(UnitType.UT_AreaForce, metric ? DisplayUnitType.DUT_KILONEWTONS_PER_SQUARE_METER : DisplayUnitType.DUT_KIPS_PER_SQUARE_FOOT);
            Set(UnitType.UT_Stress, metric ? DisplayUnitType.DUT_MEGAPASCALS : DisplayUnitType.DUT_KIPS_PER_SQUARE_INCH);
            Set(UnitType.UT_Mass, metric ? DisplayUnitType.DUT_KILOGRAMS_MASS : DisplayUnitType.DUT_POUNDS_MASS);
            Set(UnitType.UT_MassDensity, metric ? DisplayUnitType.DUT_KILOGRAMS_PER_CUBIC_METER : DisplayUnitType.DUT_POUNDS_MASS_PER_CUBIC_FOOT);
            DecimalSymbol = DecimalSymbol.Dot;
        }

        private void Set(UnitType type, DisplayUnitType dut)
        {
            mOptions[type] = new FormatOptions(dut);
        }

        public DecimalSymbol DecimalSymbol { get; set; }

        /// <summary>A copy of the format of the unit type.</summary>
        public FormatOptions GetFormatOptions(UnitType unitType)
        {
            FormatOptions fo;
            if (!mOptions.TryGetValue(unitType, out fo))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The unit type is not modifiable.", "unitType");
            }
            return new FormatOptions(fo);
        }

        /// <summary>Sets the format of the unit type; its display units must measure that type.</summary>
        public void SetFormatOptions(UnitType unitType, FormatOptions options)
        {
            if (options == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("options");
            }
            if (!mOptions.ContainsKey(unitType))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The unit type is not modifiable.", "unitType");
            }
            if (!UnitUtils.IsValidDisplayUnit(unitType, options.DisplayUnits))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The display units of the format options are not valid for the unit type.", "options");
            }
            mOptions[unitType] = new FormatOptions(options);
        }

        public static bool IsModifiableUnitType(UnitType unitType)
        {
            return UnitTable.Types.Contains(unitType);
        }

        public static IList<UnitType> GetModifiableUnitTypes()
        {
            return new List<UnitType>(UnitTable.Types);
        }
    }

    /// <summary>
    /// Formatting and parsing of values in a document's units.
    /// </summary>
    public static class UnitFormatUtils
    {
        /// <summary>
        /// The value (internal units) in the display units of the unit type, rounded to the format's
        /// accuracy (all digits with maxAccuracy), followed by the unit symbol.
        /// </summary>
        public static string Format(Units units, UnitType unitType, double value, bool maxAccuracy, bool forEditing)
        {
            if (units == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("units");
            }
            FormatOptions fo = units.GetFormatOptions(unitType);
            double shown = UnitUtils.ConvertFromInternalUnits(value, fo.DisplayUnits);
            string text;
            if (maxAccuracy)
            {
                text = shown.ToString("0.############", CultureInfo.InvariantCulture);
            }
            else
            {
                double acc = fo.Accuracy;
                int decimals = (int)Math.Ceiling(-Math.Log10(acc) - 1.0e-9);
                decimals = Math.Max(0, Math.Min(12, decimals));
                double rounded = Math.Round(shown / acc, MidpointRounding.AwayFromZero) * acc;
                text = rounded.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                if (fo.SuppressTrailingZeros && text.Contains("."))
                {
                    text = text.TrimEnd('0').TrimEnd('.');
                }
            }
            if (text.StartsWith("-", StringComparison.Ordinal) && text.Trim('-', '0', '.').Length == 0)
            {
                text = text.Substring(1);
            }
            if (units.DecimalSymbol == DecimalSymbol.Comma)
            {
                text = text.Replace('.', ',');
            }
            string symbol = UnitTable.SymbolText(fo.UnitSymbol);
            if (symbol.Length == 0)
            {
                return text;
            }
            bool attached = fo.UnitSymbol == UnitSymbolType.UST_DEGREE_SYMBOL
                || fo.UnitSymbol == UnitSymbolType.UST_FOOT_SINGLE_QUOTE
                || fo.UnitSymbol == UnitSymbolType.UST_INCH_DOUBLE_QUOTE;
            return attached ? text + symbol : text + " " + symbol;
        }

        /// <summary>Reads a number, optionally followed by the symbol of a display unit of the type; without a symbol the document's display unit applies.</summary>
        public static bool TryParse(Units units, UnitType unitType, string stringToParse, out double value)
        {
            value = 0;
            if (units == null || stringToParse == null)
            {
                return false;
            }
            string s = stringToParse.Trim();
            if (units.DecimalSymbol == DecimalSymbol.Comma)
            {
                s = s.Replace(',', '.');
            }
            DisplayUnitType dut = units.GetFormatOptions(unitType).DisplayUnits;
            string best = "";
            foreach (DisplayUnitType candidate in UnitUtils.GetValidDisplayUnits(unitType))
            {
                string sym = UnitTable.SymbolText(UnitTable.Get(candidate).Symbols[0]);
                if (sym.Length > best.Length && s.EndsWith(sym, StringComparison.Ordinal))
                {
                    best = sym;
                    dut = candidate;
                }
            }
            s = s.Substring(0, s.Length - best.Length).Trim();
            double number;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            value = UnitUtils.ConvertToInternalUnits(number, dut);
            return true;
        }
    }
}
