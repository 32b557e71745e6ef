using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PVT.Correlations;

namespace Mimebex.Engineering.PVT.Facades;

/// <summary>
/// Unified black oil fluid model.
/// </summary>
public class BlackOilFluid
{
#region Internal state

    /// <summary> API gravity of the stock-tank oil. </summary>
    public ApiGravity ApiGravity { get; }

    /// <summary> Specific gravity of the free gas. </summary>
    public GasSpecificGravity GasGravity { get; }

    /// <summary> Reservoir temperature. </summary>
    public Temperature Temperature { get; }

    /// <summary> Bubble point pressure; set at construction or by <see cref="CalculateBubblePoint" />. </summary>
    public Pressure? BubblePoint { get; private set; }

    /// <summary> The correlation choices the fluid was built with. </summary>
    public OilCorrelationOptions Correlations { get; }

    /// <summary> Specific gravity of the stock-tank oil, from its API gravity. </summary>
    public OilSpecificGravity OilGravity { get; }

#endregion

#region Constructors

    /// <param name="apiGravity">Stock-tank API gravity, in degrees.</param>
    /// <param name="gasGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="temperature">Temperature, in degrees Fahrenheit.</param>
    /// <param name="bubblePoint">Bubble point pressure in PSIA; <c>null</c> if unknown.</param>
    /// <param name="correlations">Explicit choices; <c>null</c> uses <see cref="OilCorrelationOptions.Default" />.</param>
    public BlackOilFluid(double apiGravity, double gasGravity, double temperature, double? bubblePoint = null, OilCorrelationOptions? correlations = null)
    {
        // Raw inputs are checked before any measure is built from them.
        GravityBounds.Api.Validate(apiGravity);
        GravityBounds.Gas.Validate(gasGravity);
        TemperatureBounds.Reservoir.Validate(Temperature.FromDegF(temperature));
        if (bubblePoint is not null) PressureBounds.BubblePoint.Validate(Pressure.FromPsi(bubblePoint.Value));

        // Fully qualified because the property of the same name is in scope here.
        ApiGravity    = Core.Measures.ApiGravity.From(apiGravity);
        GasGravity    = GasSpecificGravity.From(gasGravity);
        Temperature   = Temperature.FromDegF(temperature);
        BubblePoint   = bubblePoint is null ? null : Pressure.FromPsi(bubblePoint.Value);
        Correlations  = correlations ?? OilCorrelationOptions.Default;
        // Must follow the ApiGravity assignment, which it reads.
        OilGravity    = OilSpecificGravity.FromApiGravity(ApiGravity);
    }

    /// <param name="preset">A named set of correlation choices.</param>
    public BlackOilFluid(double apiGravity, double gasGravity, double temperature, OilPreset preset, double? bubblePoint = null)
        : this(apiGravity, gasGravity, temperature, bubblePoint, preset.Correlations)
    {
    }

#endregion

#region Casual methods

    /// <summary> Solution gas-oil ratio at the given pressure in PSIA. </summary>
    public SolutionRelation Rs(double pressure)
    {
        var p = Pressure.FromPsi(pressure);
        // At or above the bubble point all the gas is already in solution, so Rs is held at its
        // bubble point value instead of rising with pressure.
        if (BubblePoint is not null && pressure >= BubblePoint.Psi)
            return Correlations.Rs(GasGravity, ApiGravity, BubblePoint, Temperature);
        return Correlations.Rs(GasGravity, ApiGravity, p, Temperature);
    }

    /// <summary> Oil formation volume factor at the given pressure in PSIA. </summary>
    public VolumeFactor Bo(double pressure)
    {
        var p   = Pressure.FromPsi(pressure);
        var rs  = Rs(pressure);
        // At exactly the bubble point Bo takes the saturated branch, while Rs above already used
        // the capped value at equal pressure.
        if (BubblePoint is not null && pressure > BubblePoint.Psi)
        {
            // Above the bubble point rs is already capped, so this is Bo at the bubble point. It
            // is then shrunk by compressibility from the bubble point out to p.
            var boAtBubble = Correlations.Bo(GasGravity, ApiGravity, rs, Temperature);
            var co         = Correlations.UndersaturatedOilCompressibility(rs, GasGravity, ApiGravity, Temperature, p);
            return OilVolumeFactor.UnderSaturated(boAtBubble, co, BubblePoint, p);
        }
        return Correlations.Bo(GasGravity, ApiGravity, rs, Temperature);
    }

    /// <summary> Oil viscosity at the given pressure in PSIA. </summary>
    public Viscosity Viscosity(double pressure)
    {
        var p      = Pressure.FromPsi(pressure);
        var rs     = Rs(pressure);
        var dead   = Correlations.DeadOilViscosity(ApiGravity, Temperature);
        // Live viscosity uses the capped rs, so above the bubble point it is the bubble point
        // viscosity before the pressure correction.
        var live   = Correlations.LiveOilViscosity(rs, dead);
        if (BubblePoint is not null && pressure > BubblePoint.Psi)
            return Correlations.UndersaturatedOilViscosity(p, BubblePoint, live);
        return live;
    }

    /// <summary> Oil density at the given pressure in PSIA. </summary>
    public Density Density(double pressure)
    {
        var rs = Rs(pressure);
        var bo = Bo(pressure);
        return OilDensity.WithSolutionGas(OilGravity, GasGravity, rs, bo);
    }

    /// <summary>Compressibility of the undersaturated oil in 1/PSIA, or <c>null</c> at or below the bubble point.</summary>
    public Compressibility? Compressibility(double pressure)
    {
        // Returns null for an unknown bubble point as well as for saturated oil.
        if (BubblePoint is null || pressure <= BubblePoint.Psi) return null;
        var p  = Pressure.FromPsi(pressure);
        var rs = Rs(pressure);
        return Correlations.UndersaturatedOilCompressibility(rs, GasGravity, ApiGravity, Temperature, p);
    }

    /// <summary>Calculate the bubble point pressure from the solution gas-oil ratio at it, and store the result in <see cref="BubblePoint" />.</summary>
    public Pressure CalculateBubblePoint(double solutionGorAtBubblePoint)
    {
        GorBounds.Solution.Validate(solutionGorAtBubblePoint);
        // Zero is rejected separately from the bounds check, because a fluid with no dissolved gas
        // has no bubble point.
        if (solutionGorAtBubblePoint == 0)
            throw new ArgumentOutOfRangeException(nameof(solutionGorAtBubblePoint),
                "Solution GOR at the bubble point must be greater than 0 SCF/STB. Got: 0");
        var rs = SolutionRelation.FromScfPerStb(solutionGorAtBubblePoint);
        // This replaces the bubble point on this instance, so every later Rs, Bo, viscosity and
        // compressibility result changes; the With methods return new fluids instead.
        BubblePoint = Correlations.Pb(GasGravity, ApiGravity, rs, Temperature);
        return BubblePoint;
    }

    /// <summary> All properties of the oil at the given pressure in PSIA. </summary>
    public OilPvtProperties GetProperties(double pressure) => new()
    {
        Pressure       = Pressure.FromPsi(pressure),
        Rs             = Rs(pressure),
        Bo             = Bo(pressure),
        Viscosity      = Viscosity(pressure),
        Density        = Density(pressure),
        Compressibility = Compressibility(pressure),
        IsSaturated    = BubblePoint is null || pressure <= BubblePoint.Psi,
    };

    /// <summary>Generate a pressure table across a range, including the bubble point if it falls in the range and is not already a point.</summary>
    public IEnumerable<OilPvtProperties> GenerateTable(double pressureMin, double pressureMax, int points = 20, bool includeBubblePoint = true)
    {
        Validate.That(points, nameof(points)).IsGreaterThan(1);

        var pressures = new List<double>();
        // For example, 1000 to 5000 psi with 5 points gives a step of 1000 and the pressures 1000,
        // 2000, 3000, 4000, 5000. The points check keeps the divisor above zero.
        var step = (pressureMax - pressureMin) / (points - 1);
        for (var i = 0; i < points; i++)
            pressures.Add(pressureMin + (i * step));

        if (includeBubblePoint && BubblePoint is not null)
        {
            var pb = BubblePoint.Psi;
            // The bounds are strict because an endpoint already gives a row there. The 0.01 psi
            // tolerance avoids a near-duplicate row. When the point is added, the table has points
            // + 1 rows.
            if (pb > pressureMin && pb < pressureMax && !pressures.Any(p => Math.Abs(p - pb) < 0.01))
            {
                pressures.Add(pb);
                // Sorting puts the inserted bubble point in place, since the generated list
                // ascends when pressureMax exceeds pressureMin.
                pressures.Sort();
            }
        }

        // Because this is an iterator, nothing above, including the points check, runs until the
        // table is enumerated. Each enumeration reads the current BubblePoint.
        foreach (var p in pressures)
            yield return GetProperties(p);
    }

    /// <summary>Create a copy of this fluid with different correlation choices.</summary>
    public BlackOilFluid WithCorrelations(OilCorrelationOptions correlations) => new(
        ApiGravity.Dmnl, GasGravity.Dmnl, Temperature.DegF, BubblePoint?.Psi, correlations);

    /// <summary>A copy of this fluid with the correlation choices of a named preset.</summary>
    public BlackOilFluid WithPreset(OilPreset preset) => WithCorrelations(preset.Correlations);

    /// <summary>A copy of this fluid with a different bubble point.</summary>
    public BlackOilFluid WithBubblePoint(double bubblePoint) => new(
        ApiGravity.Dmnl, GasGravity.Dmnl, Temperature.DegF, bubblePoint, Correlations);

#endregion
}
