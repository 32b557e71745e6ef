namespace Mimebex.Engineering.SF.Choke
{
    /// <summary>
    /// Helper methods for determining choke flow regime.
    /// </summary>
    public static class ChokeFlowRegimeHelper
    {
        /// <summary>
        /// Default critical pressure ratio for many choke applications.
        /// </summary>
        public const double DefaultCriticalPressureRatio = 0.55;

        /// <summary>
        /// Determines if flow is critical (sonic) based on pressure ratio.
        /// </summary>
        /// <param name="upstreamPressure">Upstream pressure.</param>
        /// <param name="downstreamPressure">Downstream pressure.</param>
        /// <param name="criticalPressureRatio">Critical pressure ratio (default 0.55).</param>
        /// <returns>Flow regime indicator.</returns>
        public static ChokeFlowRegime Determine(
            double upstreamPressure,
            double downstreamPressure,
            double criticalPressureRatio = DefaultCriticalPressureRatio)
        {
            if (upstreamPressure <= 0)
                throw new ArgumentOutOfRangeException(nameof(upstreamPressure), "Upstream pressure must be positive.");

            // Downstream pressure is not checked, so zero or negative values give Critical. A
            // ratio exactly at the limit is also Critical.
            double pressureRatio = downstreamPressure / upstreamPressure;

            return pressureRatio <= criticalPressureRatio
                ? ChokeFlowRegime.Critical
                : ChokeFlowRegime.Subcritical;
        }

        /// <summary>
        /// Calculates the critical pressure ratio for gas flow.
        /// </summary>
        /// <param name="specificHeatRatio">Specific heat ratio (default 1.3).</param>
        /// <returns>Critical pressure ratio.</returns>
        public static double CriticalPressureRatioGas(double specificHeatRatio = 1.3)
        {
            // (2/(k+1))^(k/(k−1)). Example: k = 1.3 gives about 0.546, close to the 0.55 default.
            return Math.Pow(2.0 / (specificHeatRatio + 1.0), specificHeatRatio / (specificHeatRatio - 1.0));
        }
    }
}
