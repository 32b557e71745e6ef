/*
 * Computes steady-state radial injectivity for a vertical injector and uses it to screen polymer
 * injection. Index and DrawdownPsi share IndexFromSi, which works in SI units and converts back to
 * bbl/d per psi. HallSlope inverts that index, while HallSlopeFromConstantRate takes a measured
 * drawdown over rate. InterpretHallSlope places a polymer/water slope ratio in a ±25% band around
 * an expected ratio. MatrixOrFracture compares the drawdown needed at a target rate with the gap
 * between fracture and reservoir pressure. The Cannella overloads first turn the sandface Darcy
 * velocity into an apparent polymer viscosity, then delegate to the Newtonian versions.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Result of InterpretHallSlope: the observed and expected slope ratios plus the signature band the
/// observation fell into.
/// </summary>
public sealed class HallPlotInterpretation
{
    public HallPlotInterpretation(
        double observedSlopeRatio,
        double expectedSlopeRatio,
        HallPlotSignature signature)
    {
        ObservedSlopeRatio = observedSlopeRatio;
        ExpectedSlopeRatio = expectedSlopeRatio;
        Signature = signature;
    }

    public double ObservedSlopeRatio { get; }

    public double ExpectedSlopeRatio { get; }

    public HallPlotSignature Signature { get; }
}

/// <summary>
/// Result of MatrixOrFracture, keeping both drawdowns in psi alongside the injectivity ratio.
/// </summary>
public sealed class MatrixFractureScreen
{
    public MatrixFractureScreen(
        InjectionMode mode,
        double requiredDrawdownPsi,
        double availableDrawdownPsi,
        double injectivityRatio)
    {
        Mode = mode;
        RequiredDrawdownPsi = requiredDrawdownPsi;
        AvailableDrawdownPsi = availableDrawdownPsi;
        InjectivityRatio = injectivityRatio;
    }

    public InjectionMode Mode { get; }

    public double RequiredDrawdownPsi { get; }

    public double AvailableDrawdownPsi { get; }

    public double InjectivityRatio { get; }

    /// <summary>
    /// True only for Fracture mode, which MatrixOrFracture also assigns when the required drawdown
    /// ties the available one.
    /// </summary>
    public bool FracturesExpected => Mode == InjectionMode.Fracture;
}

/// <summary>
/// Steady-state vertical-well injectivity index and Hall-plot interpretation for polymer injection.
/// </summary>
public static class Injectivity
{
    /// <summary>
    /// Pascals per psi, used by IndexFromSi to express its SI pressure drop per psi.
    /// </summary>
    public const double PsiToPascal = 6894.757293168;
    /// <summary>
    /// Exact cubic feet to cubic metres factor, applied to the rate's ft³/s value in
    /// CubicMetresPerSecond.
    /// </summary>
    public const double CubicFeetToCubicMetres = 0.028316846592;

    /// <summary>
    /// ±25% relative band around expected slope ratio counted as the expected Hall signature.
    /// </summary>
    public const double HallSignatureRelativeBand = 0.25;

    /// <summary>
    /// Steady-state radial inflow index Q / Δp (bbl/d/psi) for a vertical injector.
    /// </summary>
    public static double Index(
        double permeabilityMilliDarcy,
        Length netPay,
        Length wellboreRadius,
        Length drainageRadius,
        Viscosity viscosity,
        double skin = 0.0)
    {
        ValidateWell(permeabilityMilliDarcy, netPay, wellboreRadius, drainageRadius, skin);
        ViscosityBounds.Any.Validate(viscosity, nameof(viscosity));
        var j = IndexFromSi(permeabilityMilliDarcy, netPay, wellboreRadius, drainageRadius, viscosity.CP, skin);
        ProductionBounds.ProductivityIndex.Validate(j, nameof(j));
        return j;
    }

    /// <summary>
    /// Injectivity ratio μw / (μp · permeability reduction) at matched rate and geometry.
    /// </summary>
    public static double Ratio(
        Viscosity waterViscosity,
        Viscosity polymerViscosity,
        double permeabilityReduction = 1.0)
    {
        ViscosityBounds.Any.Validate(waterViscosity, nameof(waterViscosity));
        ViscosityBounds.Any.Validate(polymerViscosity, nameof(polymerViscosity));
        PolymerBounds.ResidualResistanceFactor.Validate(permeabilityReduction, nameof(permeabilityReduction));
        // Example: water 0.5 cP, polymer 10 cP and reduction 2 give 0.5/(10·2) = 0.025.
        var ratio = waterViscosity.CP / (polymerViscosity.CP * permeabilityReduction);
        PolymerBounds.InjectivityRatio.Validate(ratio, nameof(ratio));
        return ratio;
    }

    /// <summary>
    /// Injectivity ratio computed from a Cannella shear-thinning apparent viscosity at the sandface.
    /// </summary>
    public static double Ratio(
        FlowRate rate,
        Length netPay,
        Length wellboreRadius,
        Viscosity waterViscosity,
        double consistencyIndex,
        double flowBehaviorIndex,
        double permeabilityMilliDarcy,
        Porosity porosity,
        double permeabilityReduction = 1.0,
        double cannellaCoefficient = 6.0)
    {
        PolymerBounds.InjectionRate.Validate(rate, nameof(rate));
        ReservoirLengthBounds.FormationThicknessPositive.Validate(netPay.Feet, nameof(netPay.Feet));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(wellboreRadius.Feet, nameof(wellboreRadius.Feet));
        ViscosityBounds.Any.Validate(waterViscosity, nameof(waterViscosity));
        // Velocity is taken at the wellbore radius, where the flow area is smallest. The apparent
        // viscosity it yields then passes through the Newtonian overload and its bounds.
        var darcyVelocity = SandfaceDarcyVelocity(rate, netPay, wellboreRadius);
        var polymerViscosity = InSituRheology.ApparentViscosity(
            consistencyIndex,
            flowBehaviorIndex,
            darcyVelocity,
            permeabilityMilliDarcy,
            porosity,
            cannellaCoefficient);
        return Ratio(waterViscosity, polymerViscosity, permeabilityReduction);
    }

    /// <summary>
    /// Sandface Darcy velocity q / (2π rw h) used by the Cannella rheology.
    /// </summary>
    public static Velocity SandfaceDarcyVelocity(FlowRate rate, Length netPay, Length wellboreRadius)
    {
        PolymerBounds.InjectionRate.Validate(rate, nameof(rate));
        ReservoirLengthBounds.FormationThicknessPositive.Validate(netPay.Feet, nameof(netPay.Feet));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(wellboreRadius.Feet, nameof(wellboreRadius.Feet));
        // Rate goes to m³/s and the area 2π·rw·h to m², so the quotient is in m/s. For example, rw
        // 0.1 m and h 10 m give an area of about 6.28 m².
        var qSi = CubicMetresPerSecond(rate);
        var areaSi = 2.0 * Math.PI * wellboreRadius.Metres * netPay.Metres;
        var vSi = qSi / areaSi;
        var u = Velocity.FromMPerS(vSi);
        PolymerBounds.DarcyVelocity.Validate(u, nameof(u));
        return u;
    }

    /// <summary>
    /// Hall plot slope 1/J (psi / (STB/d)) for a water or polymer slug design.
    /// </summary>
    public static double HallSlope(
        double permeabilityMilliDarcy,
        Length netPay,
        Length wellboreRadius,
        Length drainageRadius,
        Viscosity viscosity,
        double skin = 0.0)
    {
        var index = Index(permeabilityMilliDarcy, netPay, wellboreRadius, drainageRadius, viscosity, skin);
        // Inverting J gives psi per bbl/d; an index of 2 bbl/d/psi gives a slope of 0.5.
        var slope = 1.0 / index;
        PolymerBounds.HallSlope.Validate(slope, nameof(slope));
        return slope;
    }

    /// <summary>
    /// Hall slope Δp / q from a constant-rate injection period.
    /// </summary>
    public static double HallSlopeFromConstantRate(Pressure drawdown, FlowRate rate)
    {
        Mimebex.Engineering.Core.Validation.PressureBounds.Any.Validate(drawdown, nameof(drawdown));
        PolymerBounds.InjectionRate.Validate(rate, nameof(rate));
        // Requires a strictly positive drawdown in addition to the bounds check.
        if (drawdown.Psi <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(drawdown),
                drawdown.Psi,
                "Hall slope from a constant-rate period needs a positive drawdown.");
        }

        var slope = drawdown.Psi / rate.BblPerD;
        PolymerBounds.HallSlope.Validate(slope, nameof(slope));
        return slope;
    }

    /// <summary>
    /// Ratio of polymer slug slope to preceding water slug slope.
    /// </summary>
    public static double HallSlopeRatio(double polymerSlope, double waterSlope)
    {
        PolymerBounds.HallSlope.Validate(polymerSlope, nameof(polymerSlope));
        PolymerBounds.HallSlope.Validate(waterSlope, nameof(waterSlope));
        // A ratio above 1 means the polymer slug needs more pressure per unit rate than the water
        // slug.
        return polymerSlope / waterSlope;
    }

    /// <summary>
    /// Compares observed polymer Hall slope against the expected Hall signature.
    /// </summary>
    public static HallPlotInterpretation InterpretHallSlope(
        double polymerSlope,
        double waterSlope,
        double expectedSlopeRatio)
    {
        var observedRatio = HallSlopeRatio(polymerSlope, waterSlope);
        if (expectedSlopeRatio <= 0.0 || !double.IsFinite(expectedSlopeRatio))
        {
            throw new ArgumentOutOfRangeException(
                nameof(expectedSlopeRatio),
                expectedSlopeRatio,
                "Expected Hall slope ratio must be finite and positive.");
        }

        // Relative deviation from the expected ratio. With expected 3, observed 4 gives +0.33,
        // above 0.25, so Plugging; observed 2 gives -0.33, so Fracturing; observed 3.5 gives
        // +0.17, so ConsistentWithViscosity. Values exactly at ±0.25 count as consistent.
        var relative = (observedRatio - expectedSlopeRatio) / expectedSlopeRatio;
        var signature = relative > HallSignatureRelativeBand
            ? HallPlotSignature.Plugging
            : relative < -HallSignatureRelativeBand
                ? HallPlotSignature.Fracturing
                : HallPlotSignature.ConsistentWithViscosity;
        return new HallPlotInterpretation(observedRatio, expectedSlopeRatio, signature);
    }

    /// <summary>
    /// Screens whether a polymer injection rate fits matrix limits against the fracture pressure.
    /// </summary>
    public static MatrixFractureScreen MatrixOrFracture(
        FlowRate targetRate,
        Pressure reservoirPressure,
        Pressure fracturePressure,
        double permeabilityMilliDarcy,
        Length netPay,
        Length wellboreRadius,
        Length drainageRadius,
        Viscosity waterViscosity,
        Viscosity polymerViscosity,
        double permeabilityReduction = 1.0,
        double skin = 0.0)
    {
        PolymerBounds.InjectionRate.Validate(targetRate, nameof(targetRate));
        PressureBounds.Reservoir.Validate(reservoirPressure, nameof(reservoirPressure));
        PressureBounds.Any.Validate(fracturePressure, nameof(fracturePressure));
        ValidateWell(permeabilityMilliDarcy, netPay, wellboreRadius, drainageRadius, skin);
        ViscosityBounds.Any.Validate(waterViscosity, nameof(waterViscosity));
        ViscosityBounds.Any.Validate(polymerViscosity, nameof(polymerViscosity));
        PolymerBounds.ResidualResistanceFactor.Validate(permeabilityReduction, nameof(permeabilityReduction));
        // Pressure headroom before fracturing; for example, fracture 4000 psi and reservoir 3000
        // psi leave 1000 psi.
        var availableDrawdown = fracturePressure.Psi - reservoirPressure.Psi;
        if (availableDrawdown <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(fracturePressure),
                fracturePressure.Psi,
                "Fracture pressure must exceed reservoir pressure.");
        }

        // The index scales with 1/μ, so folding the permeability reduction into viscosity makes
        // DrawdownPsi see the polymer's combined resistance.
        var effectiveViscosity = polymerViscosity.CP * permeabilityReduction;
        var requiredDrawdown = DrawdownPsi(
            targetRate,
            permeabilityMilliDarcy,
            netPay,
            wellboreRadius,
            drainageRadius,
            effectiveViscosity,
            skin);
        var ratio = Ratio(waterViscosity, polymerViscosity, permeabilityReduction);
        // The 1e-9 tolerance sends a required drawdown equal to the available one to Fracture
        // rather than Matrix.
        var mode = requiredDrawdown >= availableDrawdown - 1e-9
            ? InjectionMode.Fracture
            : InjectionMode.Matrix;
        return new MatrixFractureScreen(mode, requiredDrawdown, availableDrawdown, ratio);
    }

    /// <summary>
    /// Matrix-or-fracture screen using a shear-thinning Cannella viscosity at the target rate.
    /// </summary>
    public static MatrixFractureScreen MatrixOrFracture(
        FlowRate targetRate,
        Pressure reservoirPressure,
        Pressure fracturePressure,
        double permeabilityMilliDarcy,
        Length netPay,
        Length wellboreRadius,
        Length drainageRadius,
        Viscosity waterViscosity,
        double consistencyIndex,
        double flowBehaviorIndex,
        Porosity porosity,
        double permeabilityReduction = 1.0,
        double skin = 0.0,
        double cannellaCoefficient = 6.0)
    {
        // SandfaceDarcyVelocity validates rate, net pay and wellbore radius before rheology runs.
        // The delegated overload validates the rest.
        var darcyVelocity = SandfaceDarcyVelocity(targetRate, netPay, wellboreRadius);
        var polymerViscosity = InSituRheology.ApparentViscosity(
            consistencyIndex,
            flowBehaviorIndex,
            darcyVelocity,
            permeabilityMilliDarcy,
            porosity,
            cannellaCoefficient);
        return MatrixOrFracture(
            targetRate,
            reservoirPressure,
            fracturePressure,
            permeabilityMilliDarcy,
            netPay,
            wellboreRadius,
            drainageRadius,
            waterViscosity,
            polymerViscosity,
            permeabilityReduction,
            skin);
    }

    /// <summary>
    /// FlowRate supplies ft³/s, which this converts to m³/s for the SI formulas.
    /// </summary>
    internal static double CubicMetresPerSecond(FlowRate rate)
        => rate.Ft3PerS * CubicFeetToCubicMetres;

    private static void ValidateWell(
        double permeabilityMilliDarcy,
        Length netPay,
        Length wellboreRadius,
        Length drainageRadius,
        double skin)
    {
        Mimebex.Engineering.Core.Validation.PermeabilityBounds.Positive.Validate(
            permeabilityMilliDarcy,
            nameof(permeabilityMilliDarcy));
        ReservoirLengthBounds.FormationThicknessPositive.Validate(netPay.Feet, nameof(netPay.Feet));
        ReservoirLengthBounds.WellboreRadiusPositive.Validate(wellboreRadius.Feet, nameof(wellboreRadius.Feet));
        ProductionBounds.DrainageRadius.Validate(drainageRadius.Feet, nameof(drainageRadius.Feet));
        ProductionBounds.SkinFactor.Validate(skin, nameof(skin));
        // Drainage radius must exceed wellbore radius so that ln(re/rw) is positive. A strongly
        // negative skin can still bring ln(re/rw) + s to zero or below, which would make the index
        // infinite or negative, so that case is rejected too.
        if (drainageRadius.Metres <= wellboreRadius.Metres)
        {
            throw new ArgumentOutOfRangeException(
                nameof(drainageRadius),
                drainageRadius.Feet,
                "Drainage radius must exceed the wellbore radius.");
        }

        if (Math.Log(drainageRadius.Metres / wellboreRadius.Metres) + skin <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(skin),
                skin,
                "ln(re/rw) + s must be positive for radial injectivity.");
        }
    }

    private static double IndexFromSi(
        double permeabilityMilliDarcy,
        Length netPay,
        Length wellboreRadius,
        Length drainageRadius,
        double viscosityCp,
        double skin)
    {
        // Works per unit rate: converts 1 bbl/d to m³/s, millidarcy to m² and cP to Pa·s. It then
        // computes the Darcy radial pressure drop qμ(ln(re/rw)+s)/(2πkh) in pascals for that unit
        // rate.
        var qPerPsi = CubicMetresPerSecond(FlowRate.FromBblPerD(1.0));
        var kSi = permeabilityMilliDarcy * 9.869233e-16;
        var muPaS = viscosityCp * 1.0e-3;
        var theta = Math.Log(drainageRadius.Metres / wellboreRadius.Metres) + skin;
        var deltaPPerPsi = (qPerPsi * muPaS * theta) / (2.0 * Math.PI * kSi * netPay.Metres);
        // Pascals per psi over pascals per bbl/d gives bbl/d per psi, the index units that Index
        // and DrawdownPsi use.
        return PsiToPascal / deltaPPerPsi;
    }

    private static double DrawdownPsi(
        FlowRate rate,
        double permeabilityMilliDarcy,
        Length netPay,
        Length wellboreRadius,
        Length drainageRadius,
        double viscosityCp,
        double skin)
    {
        var index = IndexFromSi(permeabilityMilliDarcy, netPay, wellboreRadius, drainageRadius, viscosityCp, skin);
        // Drawdown in psi is rate over index; for example, 1000 bbl/d at 2 bbl/d/psi needs 500
        // psi.
        return rate.BblPerD / index;
    }
}
