using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.SCAL.CapillaryPressure;

/// <summary>
/// Inverts a capillary pressure curve into saturation against height.
/// </summary>
/// <remarks>
/// <para>
/// The height is measured upward from the free water level (where the capillary pressure is
/// zero), so it enters with the sign of the buoyancy head the capillary force balances.
/// </para>
/// <para>
/// The curve is given as capillary pressure against wetting-phase saturation, so its inverse
/// is unique: a given capillary pressure is reached at exactly one saturation. The inverse is
/// taken numerically so that any curve respecting <c>Swi</c> and <c>SwMax</c> can be used.
/// </para>
/// </remarks>
public sealed class SaturationHeight
{
    /// <summary>
    /// Each step halves the bracket, so a unit interval reaches the 1e-12 tolerance in about 40
    /// steps, well inside this cap.
    /// </summary>
    private const int MaxBisectionSteps = 100;
    private const double SaturationTolerance = 1.0e-12;
    /// <summary>
    /// This is in m/s², paired with kg/m³ and metres to give pascals.
    /// </summary>
    private const double StandardGravitySi = 9.80665;

    private readonly ICapillaryPressureCurve _capPress;
    /// <summary>
    /// The constructor ensures this is always positive.
    /// </summary>
    private readonly double _densityDifferenceKgPerM3;

    /// <param name="capPress">
    /// The capillary pressure curve, measured against the wetting-phase saturation.
    /// </param>
    /// <param name="wettingPhaseDensity">The density of the wetting phase, the denser of the two.</param>
    /// <param name="nonWettingPhaseDensity">The density of the non-wetting phase.</param>
    /// <exception cref="PhysicsConstraintException">
    /// The wetting phase is not denser than the non-wetting phase, so the buoyancy head and the
    /// sign of the height are undefined.
    /// </exception>
    public SaturationHeight(
        ICapillaryPressureCurve capPress,
        Density wettingPhaseDensity,
        Density nonWettingPhaseDensity)
    {
        ArgumentNullException.ThrowIfNull(capPress);
        ArgumentNullException.ThrowIfNull(wettingPhaseDensity);
        ArgumentNullException.ThrowIfNull(nonWettingPhaseDensity);

        double densityDifferenceKgPerM3 =
            wettingPhaseDensity.KgPerM3 - nonWettingPhaseDensity.KgPerM3;

        // Zero is rejected too, because the height divides by this difference.
        if (densityDifferenceKgPerM3 <= 0.0)
            throw new PhysicsConstraintException(
                "The wetting phase must be denser than the non-wetting phase. "
                + "The height is read upward from the free water level, so a density "
                + "difference that is not positive has no sign to give.");

        _capPress = capPress;
        _densityDifferenceKgPerM3 = densityDifferenceKgPerM3;
    }

    /// <summary>
    /// The height above the free water level where the curve gives the wetting-phase saturation.
    /// </summary>
    /// <param name="Sw">The wetting-phase saturation, fractional (0 to 1).</param>
    /// <returns>
    /// The height in feet, or null when <paramref name="Sw"/> exceeds <c>SwMax</c>, which a
    /// capillary pressure that only rises on drainage can never reach.
    /// </returns>
    public double? Height(double Sw)
    {
        // This is checked before the curve is consulted, so such saturations give null instead of
        // reaching Pc.
        if (Sw > _capPress.SwMax)
            return null;

        double pc = _capPress.Pc(Sw);
        return HeightFromPc(pc);
    }

    /// <summary>
    /// The wetting-phase saturation that the curve gives at a height above the free water level.
    /// </summary>
    /// <param name="height">The height above the free water level, in feet.</param>
    /// <returns>
    /// The unique wetting-phase saturation (fractional). Zero height returns <c>SwMax</c>.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">The height is negative.</exception>
    public double Saturation(double height)
    {
        if (height < 0.0)
            throw new ArgumentOutOfRangeException(
                nameof(height), height,
                "The height above the free water level cannot be negative.");

        return SaturationFromPc(PcFromHeight(height));
    }

    /// <summary>The height reached when the capillary force is the buoyancy-head pressure pc.</summary>
    private double HeightFromPc(double pc)
    {
        // Any non-finite pressure, NaN included, gives positive infinity.
        if (!double.IsFinite(pc))
        {
            // A Brooks-Corey curve diverges to infinity at its immobile Swi end.
            return double.PositiveInfinity;
        }

        // Height = Pc / (Δρ g): 1 psi is 6,894.76 Pa, and with Δρ 300 kg/m³, Δρ g is 2,942 Pa/m,
        // so the height is about 2.34 m, or 7.69 ft.
        return Length.FromMetres(
            Pressure.FromPsi(pc).Pa / (_densityDifferenceKgPerM3 * StandardGravitySi)).Feet;
    }

    /// <summary>The buoyancy-head pressure reached at a height above the free water level.</summary>
    private double PcFromHeight(double height)
    {
        // This is the inverse of HeightFromPc: 7.69 ft at Δρ 300 kg/m³ gives about 1 psi.
        double pa = Length.FromFeet(height).Metres * _densityDifferenceKgPerM3 * StandardGravitySi;
        return Pressure.FromPa(pa).Psi;
    }

    /// <summary>
    /// The unique saturation at which the curve gives the buoyancy-head pressure.
    /// </summary>
    /// <remarks>
    /// Bisection on a monotone interval is centred in absolute saturation, so it resolves the
    /// steepening of a Brooks-Corey curve near its irreducible saturation as well as the
    /// steepening of a van Genuchten curve near saturated, where the pressure may be infinite.
    /// </remarks>
    private double SaturationFromPc(double pc)
    {
        double swMax = _capPress.SwMax;

        // Zero height lands here, since Saturation rejects negative heights; the free water level
        // sits at SwMax.
        if (pc <= 0.0)
            return swMax;

        // Below the curve's pressure at SwMax, for example a Brooks-Corey Pd, the non-wetting
        // phase has not entered and the saturation stays at SwMax.
        if (pc < _capPress.Pc(swMax))
            return swMax;

        // The bracket spans the whole curve; a curve whose pressure never rises with saturation
        // has a single crossing inside it.
        double low = _capPress.Swi;
        double high = swMax;

        for (int step = 0; step < MaxBisectionSteps && high - low > SaturationTolerance; step++)
        {
            double mid = 0.5 * (low + high);
            // A pressure above the target means the saturation is too low, so the answer lies
            // above mid; an infinite Pc at Swi compares correctly.
            if (_capPress.Pc(mid) > pc)
                low = mid;
            else
                high = mid;
        }

        // The midpoint of the last bracket is within half the tolerance of the crossing; a
        // pressure above every finite value of the curve converges to Swi.
        return 0.5 * (low + high);
    }
}
