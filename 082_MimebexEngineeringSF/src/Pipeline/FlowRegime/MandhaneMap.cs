/*
 * Classifies two-phase flow into a FlowRegime from superficial gas and liquid velocities using
 * fixed velocity thresholds. Predict divides volumetric rates by the circular pipe area, and
 * PredictFromVelocities takes velocities directly. Both check for non-negative input before
 * DetermineFlowRegime applies its ordered tests. CalculateVelocitiesFromFieldUnits converts
 * field-unit rates into ft/s velocities that can then be passed to PredictFromVelocities.
 */
namespace Mimebex.Engineering.SF.Pipeline.FlowRegime
{
    /// <summary>
    /// Implements Mandhane Map for flow regime pattern prediction.
    /// </summary>
    public static class MandhaneMap
    {
        /// <summary>
        /// Rates and diameter are used as given with no unit conversion, so the velocities come out
        /// in whatever units the inputs share.
        /// </summary>
        public static FlowRegime Predict(double gasRate, double liquidRate, double pipeDiameter)
        {
            if (gasRate < 0)
                throw new ArgumentOutOfRangeException(nameof(gasRate), "Gas rate cannot be negative.");
            if (liquidRate < 0)
                throw new ArgumentOutOfRangeException(nameof(liquidRate), "Liquid rate cannot be negative.");
            if (pipeDiameter <= 0)
                throw new ArgumentOutOfRangeException(nameof(pipeDiameter), "Pipe diameter must be positive.");

            double area = Math.PI * pipeDiameter * pipeDiameter / 4.0;
            double vsg = gasRate / area;
            double vsl = liquidRate / area;

            return DetermineFlowRegime(vsg, vsl);
        }

        public static FlowRegime PredictFromVelocities(double vsg, double vsl)
        {
            if (vsg < 0)
                throw new ArgumentOutOfRangeException(nameof(vsg), "Superficial gas velocity cannot be negative.");
            if (vsl < 0)
                throw new ArgumentOutOfRangeException(nameof(vsl), "Superficial liquid velocity cannot be negative.");

            return DetermineFlowRegime(vsg, vsl);
        }

        /// <summary>
        /// Order matters: when both velocities exceed 10, Dispersed is returned before the vsg &gt;
        /// 50 annular test, so vsg 60 with vsl 20 is dispersed, not annular.
        /// </summary>
        public static FlowRegime DetermineFlowRegime(double vsg, double vsl)
        {
            // No-flow boundaries. Dividing by zero would yield NaN, and NaN thresholds
            // compare false in every branch, wrongly falling through to slug flow.
            if (vsg <= 0 && vsl <= 0)
                return FlowRegime.Stratified;

            if (vsg <= 0)
                return vsl > 1 ? FlowRegime.Bubble : FlowRegime.Stratified;

            if (vsl <= 0)
                return vsg > 50 ? FlowRegime.Annular : FlowRegime.Stratified;

            if (vsl > 10 && vsg > 10)
                return FlowRegime.Dispersed;

            if (vsg > 50)
                return FlowRegime.Annular;

            if (vsg < 4 && vsl > 3)
                return FlowRegime.Bubble;

            if (vsg < 2 && vsl > 0.3 && vsl <= 3)
                return FlowRegime.Plug;

            // Stratified needs vsl below 0.01, so points with vsg from 2 up to 10 and vsl from
            // 0.01 to 0.3 miss every region and return slug, for example vsg 3 with vsl 0.1.
            if (vsg < 10 && vsl < 0.01)
                return FlowRegime.Stratified;

            if (vsg >= 10 && vsg < 50 && vsl < 0.3)
                return FlowRegime.Wavy;

            return FlowRegime.Slug;
        }

        /// <summary>
        /// Uses the same area formula as Predict, for callers that need a single velocity.
        /// </summary>
        public static double CalculateSuperficialVelocity(double volumetricRate, double pipeDiameter)
        {
            if (volumetricRate < 0)
                throw new ArgumentOutOfRangeException(nameof(volumetricRate), "Volumetric rate cannot be negative.");
            if (pipeDiameter <= 0)
                throw new ArgumentOutOfRangeException(nameof(pipeDiameter), "Pipe diameter must be positive.");

            double area = Math.PI * pipeDiameter * pipeDiameter / 4.0;
            return volumetricRate / area;
        }

        /// <summary>
        /// Returns (vsl, vsg), the reverse of DetermineFlowRegime's argument order, so callers must
        /// swap the values when passing the tuple on.
        /// </summary>
        public static (double vsl, double vsg) CalculateVelocitiesFromFieldUnits(
            double liquidRate,
            double gasRate,
            double pipeDiameterInches,
            double pressure,
            double temperature,
            double gasCompressibility)
        {
            if (liquidRate < 0)
                throw new ArgumentOutOfRangeException(nameof(liquidRate), "Liquid rate cannot be negative.");
            if (gasRate < 0)
                throw new ArgumentOutOfRangeException(nameof(gasRate), "Gas rate cannot be negative.");
            if (pipeDiameterInches <= 0)
                throw new ArgumentOutOfRangeException(nameof(pipeDiameterInches), "Pipe diameter must be positive.");
            if (pressure <= 0)
                throw new ArgumentOutOfRangeException(nameof(pressure), "Pressure must be positive.");
            // Temperature is in °F and is converted to Rankine below by adding 460.
            if (temperature < -460)
                throw new ArgumentOutOfRangeException(nameof(temperature), "Temperature must be above absolute zero.");
            if (gasCompressibility <= 0)
                throw new ArgumentOutOfRangeException(nameof(gasCompressibility), "Gas compressibility must be positive.");

            double diameterFeet = pipeDiameterInches / 12.0;
            double area = Math.PI * diameterFeet * diameterFeet / 4.0;

            // Liquid bbl/d × 5.615 ft³/bbl ÷ 86400 s/d gives ft³/s; the gas rate × 1e6 per day is
            // corrected from 14.7 psia and 520 °R to line pressure and temperature, then
            // multiplied by Z.
            double liquidFtPerS = liquidRate * 5.615 / 86400.0;
            double gasFtPerS = (gasRate * 1e6 / 86400.0) * (14.7 / pressure) * ((temperature + 460.0) / 520.0) * gasCompressibility;

            // Example: liquidRate 1000 and gasRate 1 at 14.7 psia, 60 °F and Z = 1 in a 12-in pipe
            // (0.7854 ft²) give vsl ≈ 0.083 and vsg ≈ 14.7 ft/s, which DetermineFlowRegime
            // classifies as Wavy.
            double vsl = liquidFtPerS / area;
            double vsg = gasFtPerS / area;

            return (vsl, vsg);
        }
    }
}
