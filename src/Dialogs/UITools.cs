using Autodesk.Revit.DB;

namespace MivoDor.Dialogs
{
    /// <summary>
    /// Formats values held in Revit's internal units for display, in the units that the
    /// document's settings choose (Gérer > Unités du projet), followed by the unit's symbol.
    /// </summary>
    public static class UITools
    {
        #region Public methods
        /// <summary>
        /// A length (internal unit: foot).
        /// </summary>
        public static string UserLengthValue(Document doc, double internalValue)
        {
            return FormatUserValue(doc, UnitType.UT_Length, internalValue);
        }

        /// <summary>
        /// A force, such as the total load of a beam or a column.
        /// </summary>
        public static string UserWeightValue(Document doc, double internalValue)
        {
            return FormatUserValue(doc, UnitType.UT_Force, internalValue);
        }

        /// <summary>
        /// A force per length, such as the linear load of a beam.
        /// </summary>
        public static string UserLinearWeightValue(Document doc, double internalValue)
        {
            return FormatUserValue(doc, UnitType.UT_LinearForce, internalValue);
        }

        /// <summary>
        /// A force per area, such as the permanent or the live load of a floor.
        /// </summary>
        public static string UserSurfacicWeightValue(Document doc, double internalValue)
        {
            return FormatUserValue(doc, UnitType.UT_AreaForce, internalValue);
        }
        #endregion

        #region Private methods
        private static string FormatUserValue(Document doc, UnitType unitType, double internalValue)
        {
            return UnitFormatUtils.Format(doc.GetUnits(), unitType, internalValue, false, false);
        }
        #endregion
    }
}
