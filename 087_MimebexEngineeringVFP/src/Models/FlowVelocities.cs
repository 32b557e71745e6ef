using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.VFP.Models;

/// <summary>
/// In-situ superficial phase velocities for the flow-map axes — one immutable
/// value carrying the liquid, gas and mixture velocities together with the
/// input-volume fractions each velocity works out to.
/// </summary>
/// <param name="LiquidFtPerS"><c>Vsl</c>, in-situ liquid superficial velocity, ft/s.</param>
/// <param name="GasFtPerS"><c>Vsg</c>, in-situ gas superficial velocity, ft/s.</param>
/// <param name="MixtureFtPerS"><c>Vm = Vsl + Vsg</c>, ft/s.</param>
/// <param name="GasInputFraction"><c>λg = Vsg / Vm</c>, dimensionless no-slip fraction.</param>
/// <param name="LiquidInputFraction"><c>λl = 1 - λg</c>, dimensionless no-slip
/// fraction — the <c>λ0L</c> a flow pattern map or Beggs &amp; Brill's no-slip terms consume.</param>
public readonly record struct FlowVelocities(
    double LiquidFtPerS,
    double GasFtPerS,
    double MixtureFtPerS,
    double GasInputFraction,
    double LiquidInputFraction)
{
    // Factors between oilfield standard flow rates and oilfield in-situ velocities.
    private const double BblToFt3 = 5.614;
    /// <summary>
    /// 86400 s per day. Rates come in per day and velocities go out per second.
    /// </summary>
    private const double SecondsPerDay = 24.0 * 60.0 * 60.0;

    /// <summary>
    /// Converts standard rates to in-situ phase velocities at the given pipe
    /// cross-section and in-situ phase properties.
    /// </summary>
    public static FlowVelocities FromInSitu(
        double qlBblPerD, double qgMmscfPerD, double areaFt2,
        double boBblPerStb, double bgRcfPerScf, double rsScfPerStb)
    {
        // bbl/d × Bo gives reservoir bbl/d, × 5.614 gives ft3/d, ÷ 86400 gives ft3/s, and ÷ area
        // gives ft/s. For 1000 bbl/d, Bo 1.2 and 0.05 ft2 this is 1.56 ft/s.
        double liquidFtPerS = qlBblPerD * boBblPerStb * BblToFt3 / SecondsPerDay / areaFt2;

        // Free gas at standard conditions — total gas rate less the gas held in
        // solution by the liquid — clamped at zero.
        double gasFtPerS = Math.Max(
            0.0,
            qgMmscfPerD * 1e6 - rsScfPerStb * qlBblPerD) * bgRcfPerScf / SecondsPerDay / areaFt2;

        double mixtureFtPerS = liquidFtPerS + gasFtPerS;
        // With no flow at all the mixture velocity is zero. The fractions then come out as all
        // liquid (gas 0, liquid 1) instead of a division by zero.
        double gasInputFraction = mixtureFtPerS > 0.0 ? gasFtPerS / mixtureFtPerS : 0.0;
        // The liquid fraction is taken as the complement of the gas one, so the two always sum to
        // one.
        return new FlowVelocities(liquidFtPerS, gasFtPerS, mixtureFtPerS, gasInputFraction, 1.0 - gasInputFraction);
    }

    /// <summary>
    /// Builds a <see cref="FlowVelocities"/> from in-situ <b>phase volume rates</b>
    /// (ft3/s) at a pipe cross-section <c>areaFt2</c>.
    /// </summary>
    public static FlowVelocities FromPhaseRates(double liquidVolumeRateFt3PerS, double gasVolumeRateFt3PerS, double areaFt2)
    {
        // These rates are already in situ, so only the division by area applies. No volume factor
        // or solution-gas deduction is made here.
        double liquidFtPerS = liquidVolumeRateFt3PerS / areaFt2;
        double gasFtPerS = gasVolumeRateFt3PerS / areaFt2;
        double mixtureFtPerS = liquidFtPerS + gasFtPerS;
        double gasInputFraction = mixtureFtPerS > 0.0 ? gasFtPerS / mixtureFtPerS : 0.0;
        return new FlowVelocities(liquidFtPerS, gasFtPerS, mixtureFtPerS, gasInputFraction, 1.0 - gasInputFraction);
    }

    /// <summary>
    /// In-situ superficial liquid velocity from a surface liquid rate, the pipe
    /// inside diameter and the oil volume factor.
    /// </summary>
    public static Velocity CalculateLiquidVelocityInSitu(FlowRate surfaceRate, Length diameter, VolumeFactor Bo)
    {
        // Inputs are checked before any arithmetic. Bo enters only afterwards, so the result is
        // checked again below.
        FlowRateBounds.Liquid.Validate(surfaceRate, nameof(surfaceRate));
        LengthBounds.Diameter.Validate(diameter, nameof(diameter));

        // Flow area is πD²/4. A 0.25 ft diameter gives about 0.0491 ft2.
        double areaFt2 = Math.PI / 4.0 * diameter.Feet * diameter.Feet;
        Velocity velocity = Velocity.FromFtPerS(surfaceRate.BblPerD * Bo.BblPerStb * BblToFt3 / SecondsPerDay / areaFt2);

        // This catches a velocity that valid inputs can still push out of range, for example
        // through Bo.
        VelocityBounds.Any.Validate(velocity, nameof(velocity));
        return velocity;
    }

    /// <summary>
    /// In-situ superficial gas velocity of the free gas — total gas rate less the
    /// gas in solution, clamped at zero — at the pipe inside diameter.
    /// </summary>
    public static Velocity CalculateGasVelocityInSitu(
        FlowRate totalGasRate, FlowRate surfaceLiquidRate, Length diameter, VolumeFactor Bg, SolutionRelation Rs)
    {
        FlowRateBounds.Gas.Validate(totalGasRate, nameof(totalGasRate));
        LengthBounds.Diameter.Validate(diameter, nameof(diameter));

        double areaFt2 = Math.PI / 4.0 * diameter.Feet * diameter.Feet;
        // MMscf/d × 1e6 gives scf/d, less the gas held in solution (Rs × liquid rate). For 2
        // MMscf/d, Rs 500 and 1000 bbl/d this leaves 1.5e6 scf/d free. When all gas is in solution
        // the result is clamped to zero.
        double freeGasScfPerD = Math.Max(0.0, totalGasRate.MmscfPerD * 1e6 - Rs.ScfPerStb * surfaceLiquidRate.BblPerD);
        // Bg turns standard ft3 into in-situ ft3, then the value is taken per second and per unit
        // area.
        Velocity velocity = Velocity.FromFtPerS(freeGasScfPerD * Bg.RcfPerScf / SecondsPerDay / areaFt2);

        VelocityBounds.Any.Validate(velocity, nameof(velocity));
        return velocity;
    }
}
