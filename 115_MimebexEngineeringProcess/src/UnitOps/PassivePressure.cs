/*
 * Shared pressure checks for units that cannot raise pressure, with a 1 Pa allowance on the
 * comparison.
 */
namespace Mimebex.Engineering.Process.UnitOps
{
    public static class PassivePressure
    {
        public const double RiseTolerance = 1.0;

        internal static void RejectRise(string unit, string port, double outletPressure, double inletPressure, bool lowest)
        {
            // The comparison is negated, so NaN on either side does not throw. Example: an inlet
            // at 100000 Pa allows an outlet up to 100001 Pa, and 100001.5 Pa throws.
            if (!(outletPressure > inletPressure + RiseTolerance))
                return;

            string reference = lowest ? "the lowest inlet" : "the inlet";
            throw new UnitOperationException(unit, port,
                $"{unit} outlet pressure is {outletPressure:G6} Pa and {reference} is {inletPressure:G6} Pa. " +
                "The outlet pressure is above the inlet.");
        }

        /// <summary>
        /// NaN in either argument fails both comparisons and falls through to "equal to".
        /// </summary>
        internal static string Relation(double outletPressure, double inletPressure)
        {
            if (outletPressure > inletPressure)
                return "above";
            if (outletPressure < inletPressure)
                return "below";
            return "equal to";
        }
    }
}
