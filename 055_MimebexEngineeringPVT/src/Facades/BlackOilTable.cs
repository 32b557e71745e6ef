using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PVT.Correlations;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary> The input that pins a black oil fluid table. </summary>
public record BlackOilTableInput
{
#region Internal state

    /// <summary>Stock tank oil API gravity.</summary>
    public required ApiGravity ApiGravity { get; init; }

    /// <summary>Average specific gravity of all free gas produced.</summary>
    public required GasSpecificGravity GasGravity { get; init; }

    /// <summary>Separator gas specific gravity, for the free gas properties; defaults to <see cref="GasGravity"/>.</summary>
    public GasSpecificGravity? SeparatorGasGravity { get; init; }

    /// <summary>Reservoir temperature, for isothermal PVT evaluation.</summary>
    public required Temperature Temperature { get; init; }

    /// <summary>Solution gas-oil ratio at the bubble point: exactly one of <see cref="Rsb"/> and <see cref="BubblePoint"/> must be given, and the table resolves the other from it through the correlation set.</summary>
    public SolutionRelation? Rsb { get; init; }

    /// <summary>Bubble point pressure: exactly one of <see cref="Rsb"/> and <see cref="BubblePoint"/> must be given.</summary>
    public Pressure? BubblePoint { get; init; }

    /// <summary>The correlation choices the table is computed with.</summary>
    public required OilCorrelationOptions Correlations { get; init; }

    /// <summary>The correlation choices for the free gas.</summary>
    public GasCorrelationOptions? GasCorrelations { get; init; }

    /// <summary>Dead oil viscosity: given as the lab measured it, when known, or left <c>null</c> and the table computes it from the API gravity and the temperature through <see cref="OilCorrelationOptions.DeadOilViscosity" />.</summary>
    public Viscosity? DeadOilViscosity { get; init; }
#endregion
}

/// <summary>
/// Resolves the bubble point once, then builds one row per requested pressure, in the order given.
/// </summary>
public static class BlackOilTable
{
#region Private constants

    /// <summary>Pressure, in PSIA, below which saturated oil compressibility is taken from the slopes of Rs and Bo instead of the correlation.</summary>
    private const double SaturatedCorrelationMinPressure = 500;

    /// <summary> Cubic feet per barrel. </summary>
    private const double RcfPerBbl = 5.614583333;

    /// <summary> Initial pressure step of the saturated slopes, relative to the pressure; halved until a stencil fits inside the saturated range. </summary>
    private const double SlopeStep = 0.001;

#endregion

#region Public methods

    /// <summary>Generate a fluid property table at a list of pressures, in PSIA.</summary>
    public static BlackOilTableResult Generate(BlackOilTableInput input, IReadOnlyList<double> pressures)
    {
        ArgumentNullException.ThrowIfNull(input);
        ArgumentNullException.ThrowIfNull(pressures);
        if (pressures.Count == 0) throw new ArgumentException("A table needs at least one pressure.", nameof(pressures));

        ValidateInput(input);

        var (bubblePoint, rsb, rsAtBubblePoint) = ResolveBubblePoint(input);

        var fluid    = new BlackOilFluid(input.ApiGravity.Dmnl, input.GasGravity.Dmnl, input.Temperature.DegF, bubblePoint.Psi, input.Correlations);
        // The separator gas gravity, when given, takes precedence for the free gas properties.
        var gasFluid = new GasFluid(input.SeparatorGasGravity?.Dmnl ?? input.GasGravity.Dmnl, input.Temperature.DegF, input.GasCorrelations);
        // A measured dead oil viscosity replaces the correlation. That is why BuildRow computes
        // viscosity itself rather than calling fluid.Viscosity.
        var deadOilViscosity = input.DeadOilViscosity
            ?? input.Correlations.DeadOilViscosity(input.ApiGravity, input.Temperature);

        var rows = new List<BlackOilTableRow>(pressures.Count);
        foreach (var pressure in pressures)
            rows.Add(BuildRow(input, fluid, gasFluid, deadOilViscosity, bubblePoint, rsb, pressure));

        // The residual is the relative round-trip error. For example, rsb 500 and Rs at the bubble
        // point 510 give 0.02.
        return new()
        {
            Rows              = rows,
            BubblePoint       = bubblePoint,
            Rsb               = rsb,
            RsAtBubblePoint   = rsAtBubblePoint,
            RsbResidual       = rsAtBubblePoint.ScfPerStb / rsb.ScfPerStb - 1,
        };
    }

#endregion

#region Private methods

    private static void ValidateInput(BlackOilTableInput input)
    {
        GravityBounds.Api.Validate(input.ApiGravity.Dmnl, nameof(input.ApiGravity));
        GravityBounds.Gas.Validate(input.GasGravity.Dmnl, nameof(input.GasGravity));
        if (input.SeparatorGasGravity is not null) GravityBounds.Gas.Validate(input.SeparatorGasGravity.Dmnl, nameof(input.SeparatorGasGravity));
        TemperatureBounds.Reservoir.Validate(input.Temperature, nameof(input.Temperature));
        if (input.Rsb is not null) GorBounds.Solution.Validate(input.Rsb.ScfPerStb, nameof(input.Rsb));
    }

    private static (Pressure BubblePoint, SolutionRelation Rsb, SolutionRelation RsAtBubblePoint) ResolveBubblePoint(BlackOilTableInput input)
    {
        var haveRsb = input.Rsb is not null;
        var haveBp  = input.BubblePoint is not null;
        // Both given or neither given is rejected.
        if (haveRsb == haveBp)
            throw new ArgumentException("Give exactly one of Rsb and BubblePoint: the table resolves the other from it.", nameof(input));

        if (haveRsb)
        {
            var rsb = input.Rsb!;
            Pressure bubblePoint;
            try
            {
                bubblePoint = input.Correlations.Pb(input.GasGravity, input.ApiGravity, rsb, input.Temperature);
            }
            catch (ArgumentException exception)
            {
                throw new PhysicsConstraintException(
                    $"The correlation set does not reach a bubble point for a solution gas-oil ratio of {rsb.ScfPerStb:F1} SCF/STB. {exception.Message}", exception);
            }
            // Rows need a pressure inside the reservoir range, so a bubble point below it leaves
            // the Rs form nothing to answer at.
            if (bubblePoint.Psi < PressureBounds.Reservoir.Min)
                throw new PhysicsConstraintException(
                    $"The bubble point the correlation set gives, {bubblePoint.Psi:F2} psi, is below the " +
                    $"reservoir pressure range, so the solution gas-oil ratio form has no pressure to answer at.");

            SolutionRelation rsAtBubblePoint;
            try
            {
                // Rs at the correlated bubble point may not return exactly rsb. It is kept so the
                // result can report the mismatch.
                rsAtBubblePoint = input.Correlations.Rs(input.GasGravity, input.ApiGravity, bubblePoint, input.Temperature);
            }
            catch (ArgumentException exception)
            {
                throw new PhysicsConstraintException(
                    $"The solution gas-oil ratio form of the correlation set does not answer at the bubble " +
                    $"point {bubblePoint.Psi:F2} psi the bubble point form gives. {exception.Message}", exception);
            }

            return (bubblePoint, rsb, rsAtBubblePoint);
        }

        var pb = input.BubblePoint!;
        if (pb.Psi < PressureBounds.Reservoir.Min)
            throw new PhysicsConstraintException(
                $"The bubble point {pb.Psi:F2} psi is below the reservoir pressure range, so the " +
                $"solution gas-oil ratio form has no pressure to answer at.");
        // Below the range is a physics error, while above it is an argument error.
        if (pb.Psi > PressureBounds.Reservoir.Max)
            throw new ArgumentOutOfRangeException(nameof(input.BubblePoint), pb.Psi,
                $"The bubble point must be between {PressureBounds.Reservoir.Min} and {PressureBounds.Reservoir.Max} psi. Got: {pb.Psi}");

        SolutionRelation rsAtBp;
        try
        {
            rsAtBp = input.Correlations.Rs(input.GasGravity, input.ApiGravity, pb, input.Temperature);
        }
        catch (ArgumentException exception)
        {
            throw new ArgumentOutOfRangeException(nameof(input.BubblePoint), pb.Psi,
                $"The solution gas-oil ratio form of the correlation set does not answer at the bubble " +
                $"point {pb.Psi:F2} psi. {exception.Message}");
        }
        // When the bubble point is given, both ratios are the same value, so the residual is zero.
        return (pb, rsAtBp, rsAtBp);
    }

    /// <summary> Saturated oil compressibility from the slopes of Rs and Bo with pressure below the bubble point: (Bg dRs/dp - dBo/dp) / Bo, with Bg taken in barrels. </summary>
    private static Compressibility GasExpansionCompressibility(BlackOilFluid fluid, Pressure bubblePoint, double pressure, VolumeFactor bo, VolumeFactor bg)
    {
        // The fluid caps Rs and Bo above the bubble point, so SaturatedSlope keeps every sample at
        // or below it to get the saturated slope.
        var rsSlope = SaturatedSlope(p => fluid.Rs(p).ScfPerStb, bubblePoint.Psi, pressure);
        var boSlope = SaturatedSlope(p => fluid.Bo(p).BblPerStb, bubblePoint.Psi, pressure);
        var boValue = bo.BblPerStb;
        // Dividing Bg by cubic feet per barrel turns rcf/scf into rb/scf, so Bg dRs/dp has the
        // same units as dBo/dp. For example, with Bg 0.0056 rcf/scf, a Rs slope of 0.2, a Bo slope
        // of 0.0001 and Bo 1.2, the result is (0.000997 × 0.2 − 0.0001) / 1.2 ≈ 8.3e-5 1/psi.
        var result  = (bg.RcfPerScf / RcfPerBbl * rsSlope - boSlope) / boValue;
        CompressibilityBounds.Any.Validate(result);
        return Compressibility.From1PerPsi(result);
    }

    /// <summary> The derivative of the function at the pressure, taken on a central stencil inside the saturated range, falling back to one-sided stencils at the bubble point and at the bottom of the range. </summary>
    private static double SaturatedSlope(Func<double, double> f, double bubblePoint, double pressure)
    {
        var minPressure = PressureBounds.Reservoir.Min;
        // The step is relative: at 300 psi it starts at 0.3 psi and is halved up to 60 times.
        var step = SlopeStep * pressure;
        for (var attempt = 0; attempt < 60; attempt++)
        {
            // The central difference needs room on both sides. Otherwise the second-order forward
            // form is used near the bottom of the range and the backward form near the bubble
            // point.
            if (pressure - step >= minPressure && pressure + step <= bubblePoint)
                return (f(pressure + step) - f(pressure - step)) / (2 * step);
            if (pressure + 2 * step <= bubblePoint)
                return (-3 * f(pressure) + 4 * f(pressure + step) - f(pressure + 2 * step)) / (2 * step);
            if (pressure - 2 * step >= minPressure)
                return (3 * f(pressure) - 4 * f(pressure - step) + f(pressure - 2 * step)) / (2 * step);
            step /= 2;
        }
        // This is reached when even the smallest step cannot fit, for example when the saturated
        // range is too narrow around the pressure.
        throw new PhysicsConstraintException(
            $"No saturated pressure interval around {pressure} psi is wide enough to take the slope " +
            $"of Rs and Bo between {minPressure} psi and the bubble point {bubblePoint:F2} psi.");
    }

    private static BlackOilTableRow BuildRow(BlackOilTableInput input, BlackOilFluid fluid, GasFluid gasFluid, Viscosity deadOilViscosity, Pressure bubblePoint, SolutionRelation rsb, double pressure)
    {
        var p = Pressure.FromPsi(pressure);
        // This is outside the try so the range error passes through unwrapped.
        PressureBounds.Reservoir.Validate(p, nameof(pressure));

        SolutionRelation rs;
        VolumeFactor bo, bg;
        Viscosity viscosity;
        Compressibility compressibility;
        try
        {
            rs  = fluid.Rs(pressure);
            bo  = fluid.Bo(pressure);
            bg  = gasFluid.Bg(pressure);

            var live = input.Correlations.LiveOilViscosity(rs, deadOilViscosity);
            viscosity = pressure > bubblePoint.Psi
                ? input.Correlations.UndersaturatedOilViscosity(p, bubblePoint, live)
                : live;

            // At exactly the bubble point this uses the undersaturated correlation, although the
            // row is still flagged saturated. BlackOilFluid.Compressibility returns null there
            // instead.
            if (pressure >= bubblePoint.Psi)
                compressibility = input.Correlations.UndersaturatedOilCompressibility(rs, input.GasGravity, input.ApiGravity, input.Temperature, p);
            else if (pressure < SaturatedCorrelationMinPressure)
                compressibility = GasExpansionCompressibility(fluid, bubblePoint, pressure, bo, bg);
            else
                compressibility = OilCompressibility.SaturatedByVillenaLanzi1985(p, bubblePoint, input.Temperature, rsb, input.ApiGravity);
        }
        catch (ArgumentException exception)
        {
            // Correlation argument failures are rethrown naming the pressure that caused them.
            throw new ArgumentOutOfRangeException(nameof(pressure), pressure,
                $"The correlation set does not answer at {pressure} psi. {exception.Message}");
        }

        // IsBubblePoint needs the pressure within 1e-9 psi, so the bubble point itself must be in
        // the list to get a flagged row.
        return new()
        {
            Pressure       = p,
            Rs             = rs,
            Bo             = bo,
            Bg             = bg,
            Viscosity      = viscosity,
            Compressibility = compressibility,
            IsSaturated    = pressure <= bubblePoint.Psi,
            IsBubblePoint  = Math.Abs(pressure - bubblePoint.Psi) < 1e-9,
        };
    }
#endregion
}
