namespace Mimebex.Engineering.AL.ESP;

/// <summary>
/// Viscosity correction factors for ESP performance. The main coefficients follow the US Hydraulic
/// Institute viscosity correction (centrifugal pump tables); a simpler "quick" factor is also provided.
/// </summary>
public static class Viscosity
{
    // Viscosity thresholds in centistokes (cSt).
    private const double ModerateFromCst = 10.0;
    /// <summary>
    /// These thresholds are shared by QuickFactor and ViscosityRecommendation; the 4 cSt cut-off in
    /// CorrectionFactors is separate from them.
    /// </summary>
    private const double HighFromCst = 100.0;
    private const double VeryHighFromCst = 200.0;
    private const double ExtremeFromCst = 500.0;

    /// <summary>
    /// Full Hydraulic Institute viscosity-correction factors for a pump operating point. Below
    /// 4 cSt the pump is treated as operating on water, so every factor is 1.0 (no correction).
    /// </summary>
    /// <returns>The correction factors; all equal 1.0 when viscosity is below 4 cSt.</returns>
    /// <param name="flowRateGpm">Pump flow rate in gallons per minute (rated, pre-correction).</param>
    /// <param name="headFt">Pump head in feet (rated, pre-correction).</param>
    /// <param name="viscosityCst">Fluid kinematic viscosity in centistokes.</param>
    public static ViscosityCorrectionFactors CorrectionFactors(double flowRateGpm, double headFt, double viscosityCst)
    {
        // All three inputs must be positive. Math.Pow returns NaN for a negative base with a
        // fractional exponent, and a zero base would collapse B to 0.
        if (flowRateGpm <= 0)
        {
            throw new ArgumentException("Flow rate must be greater than zero.", nameof(flowRateGpm));
        }
        if (headFt <= 0)
        {
            throw new ArgumentException("Head must be greater than zero.", nameof(headFt));
        }
        if (viscosityCst <= 0)
        {
            throw new ArgumentException("Viscosity must be greater than zero.", nameof(viscosityCst));
        }

        // Below 4 cSt the pump is treated as running on water: no viscosity correction.
        if (viscosityCst < 4)
        {
            // The boundary is strict, so exactly 4 cSt takes the corrected path.
            return new ViscosityCorrectionFactors
            {
                FlowRateCorrection = 1.0,
                HeadCorrection = 1.0,
                EfficiencyCorrection = 1.0,
                BParameter = 0,
            };
        }

        // Hydraulic Institute "B" parameter.
        var b = 26.6 * Math.Pow(headFt, 0.0547) * Math.Pow(flowRateGpm, 0.26) * Math.Pow(viscosityCst, 0.5);

        // Each factor falls as B grows. With 1 gpm, 1 ft and 4 cSt, B is 53.2 and the head factor
        // is about 0.91.
        var flowRateCorrection = 1.0 - (3.79e-6 * Math.Pow(b, 2.38));
        var headCorrection = 1.0 - (9.74e-6 * Math.Pow(b, 2.3));
        var efficiencyCorrection = 1.0 - (6.27e-6 * Math.Pow(b, 2.34));

        // Clamp so a large B cannot push a factor below 0.3 or above 1.
        flowRateCorrection = Math.Clamp(flowRateCorrection, 0.3, 1.0);
        // The 0.3 floor is reached from about B = 129 for head, 144 for efficiency and 163 for
        // flow rate.
        headCorrection = Math.Clamp(headCorrection, 0.3, 1.0);
        efficiencyCorrection = Math.Clamp(efficiencyCorrection, 0.3, 1.0);

        return new ViscosityCorrectionFactors
        {
            FlowRateCorrection = flowRateCorrection,
            HeadCorrection = headCorrection,
            EfficiencyCorrection = efficiencyCorrection,
            BParameter = b,
        };
    }

    /// <summary>Corrected head on viscous fluid: <c>head * headCorrectionFactor</c>.</summary>
    /// <returns>Head corrected for viscosity, in feet.</returns>
    /// <param name="headOnWater">Head on water, in feet.</param>
    /// <param name="headCorrectionFactor">Head correction factor (1.0 at water level).</param>
    public static double CorrectedHead(double headOnWater, double headCorrectionFactor) =>
        headOnWater * headCorrectionFactor;

    /// <summary>Corrected efficiency on viscous fluid: <c>efficiency * efficiencyCorrectionFactor</c>.</summary>
    /// <returns>Efficiency corrected for viscosity, as a fraction.</returns>
    /// <param name="efficiencyOnWater">Efficiency on water, as a fraction.</param>
    /// <param name="efficiencyCorrectionFactor">Efficiency correction factor (1.0 at water level).</param>
    public static double CorrectedEfficiency(double efficiencyOnWater, double efficiencyCorrectionFactor) =>
        efficiencyOnWater * efficiencyCorrectionFactor;

    /// <summary>Corrected flow rate on viscous fluid: <c>flowRate * flowRateCorrectionFactor</c>.</summary>
    /// <returns>Flow rate corrected for viscosity, in the same units as flowRateOnWater.</returns>
    /// <param name="flowRateOnWater">Flow rate on water, in the pump's rating units.</param>
    /// <param name="flowRateCorrectionFactor">Flow rate correction factor (1.0 at water level).</param>
    public static double CorrectedFlowRate(double flowRateOnWater, double flowRateCorrectionFactor) =>
        flowRateOnWater * flowRateCorrectionFactor;

    /// <summary>
    /// Quick viscosity correction factor from a single fluid-viscosity input. Returns 1.0 (no correction)
    /// below 10 cSt; from 10 to 100 cSt and above 100 cSt two log-decay segments gradually reduce the
    /// factor as viscosity climbs.
    /// </summary>
    /// <returns>Quick viscosity correction factor.</returns>
    /// <param name="viscosityCp">Fluid dynamic viscosity in centipoise.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0); must be greater than zero.</param>
    public static double QuickFactor(double viscosityCp, double specificGravity)
    {
        if (specificGravity <= 0)
        {
            throw new ArgumentException("Specific gravity must be greater than zero.", nameof(specificGravity));
        }

        // Converting to cSt first means the thresholds are kinematic. 50 cP at SG 0.9 is 55.6 cSt.
        var viscosityCst = viscosityCp / specificGravity;
        if (viscosityCst < ModerateFromCst)
        {
            return 1.0;
        }
        if (viscosityCst < HighFromCst)
        {
            // 55.6 cSt gives 1 - 0.05 * log10(5.56) = 0.963. At 100 cSt this segment reaches 0.95,
            // where the next one starts, so the factor is continuous.
            return 1.0 - (0.05 * Math.Log10(viscosityCst / ModerateFromCst));
        }
        // There is no lower clamp on this segment. 1000 cSt gives 0.80, and the factor keeps
        // falling as viscosity rises.
        return 0.95 - (0.15 * Math.Log10(viscosityCst / HighFromCst));
    }

    /// <summary>Converts dynamic viscosity (cP) to kinematic viscosity (cSt): <c>cSt = cP / SG</c>.</summary>
    /// <returns>Kinematic viscosity in centistokes.</returns>
    /// <param name="viscosityCp">Fluid dynamic viscosity in centipoise.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0); must be greater than zero.</param>
    public static double CpToCst(double viscosityCp, double specificGravity)
    {
        if (specificGravity <= 0)
        {
            throw new ArgumentException("Specific gravity must be greater than zero.", nameof(specificGravity));
        }
        return viscosityCp / specificGravity;
    }

    /// <summary>Converts kinematic viscosity (cSt) to dynamic viscosity (cP): <c>cP = cSt * SG</c>.</summary>
    /// <returns>Dynamic viscosity in centipoise.</returns>
    /// <param name="viscosityCst">Fluid kinematic viscosity in centistokes.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0).</param>
    public static double CstToCp(double viscosityCst, double specificGravity) => viscosityCst * specificGravity;

    /// <summary>
    /// Converts a flow rate from barrels per day to US gallons per minute: <c>gpm = bbl/day * 42 / 1440</c>.
    /// </summary>
    /// <returns>Flow rate in gallons per minute.</returns>
    /// <param name="bblPerDay">Flow rate in barrels per day.</param>
    public static double BblPerDayToGpm(double bblPerDay) => bblPerDay * 42.0 / 1440.0;

    /// <summary>
    /// Converts a flow rate from US gallons per minute to barrels per day: <c>bbl/day = gpm * 1440 / 42</c>.
    /// </summary>
    /// <returns>Flow rate in barrels per day.</returns>
    /// <param name="gpm">Flow rate in gallons per minute.</param>
    public static double GpmToBblPerDay(double gpm) => gpm * 1440.0 / 42.0;

    /// <summary>Classifies a kinematic viscosity (cSt) into a human-readable ESP suitability recommendation.</summary>
    /// <returns>A short recommendation string describing ESP suitability at the given viscosity.</returns>
    /// <param name="viscosityCst">Fluid kinematic viscosity in centistokes.</param>
    public static string ViscosityRecommendation(double viscosityCst)
    {
        // Strict comparisons place each boundary in the higher band: exactly 10 cSt is Moderate
        // and exactly 500 cSt is Extremely high.
        if (viscosityCst < ModerateFromCst)
        {
            return "Low viscosity - standard ESP suitable";
        }
        if (viscosityCst < HighFromCst)
        {
            return "Moderate viscosity - apply HI corrections";
        }
        if (viscosityCst < VeryHighFromCst)
        {
            return "High viscosity - significant derating, consider oversizing";
        }
        if (viscosityCst < ExtremeFromCst)
        {
            return "Very high viscosity - ESP marginal, consider PCP";
        }
        return "Extremely high viscosity - ESP not recommended";
    }
}

/// <summary>
/// Viscosity correction factors for an ESP operating point.
/// All factors are 1.0 (no correction) when viscosity is below 4 cSt (water level).
/// </summary>
public record ViscosityCorrectionFactors
{
    /// <summary>Factor applied to rated flow rate on viscous fluid (1.0 at water level).</summary>
    public double FlowRateCorrection { get; init; }

    /// <summary>Factor applied to rated head on viscous fluid (1.0 at water level).</summary>
    public double HeadCorrection { get; init; }

    /// <summary>Factor applied to rated efficiency on viscous fluid (1.0 at water level).</summary>
    public double EfficiencyCorrection { get; init; }

    /// <summary>Hydraulic Institute "B" parameter driving the corrections (0 at water level).</summary>
    public double BParameter { get; init; }
}
