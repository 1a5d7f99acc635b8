/*
 * Compares doubles with a tolerance, one millionth by default, so values closer than that count as
 * equal and the strict comparisons hold only once the gap is larger than the tolerance.
 */
using System;

namespace MivoDor.Datas
{
    public class MathUtils
    {
        // bounds
        private const double _tolerance = 0.000001;

        #region Evaluate Equalities and inequalities

        public static bool IsZero(double a, double tolerance = MathUtils._tolerance)
        {
            // Strict test: a value whose magnitude is exactly the tolerance is not zero.
            return tolerance > Math.Abs(a);
        }

        public static bool IsEqual(double a, double b, double tolerance = MathUtils._tolerance)
        {
            return MathUtils.IsZero(b - a, tolerance);
        }

        public static bool IsLower(double a, double b, double tolerance = MathUtils._tolerance)
        {
            // Example: a = 1.0 and b = 1.0000005 differ by 5e-7, below 1e-6, so this is false
            // while IsEqual is true.
            return (b - a) > tolerance;
        }

        public static bool IsHigher(double a, double b, double tolerance = MathUtils._tolerance)
        {
            return (a - b) > tolerance;
        }

        public static bool IsLowerOrEqual(double a, double b, double tolerance = MathUtils._tolerance)
        {
            return MathUtils.IsLower(a, b, tolerance) || MathUtils.IsEqual(a, b, tolerance);
        }

        public static bool IsHigherOrEqual(double a, double b, double tolerance = MathUtils._tolerance)
        {
            return MathUtils.IsHigher(a, b, tolerance) || MathUtils.IsEqual(a, b, tolerance);
        }

        #endregion
    }
}
