using Mimebex.Engineering.Core;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// What a <see cref="Saturator"/> accepts as close enough to water saturation.
/// </summary>
public sealed record SaturatorSpec
{
    /// <summary>The default: <c>1e-4</c>.</summary>
    public static SaturatorSpec Default { get; } = new(0.0001);

    /// <summary>
    /// The fraction of the saturated water content within which the feed counts as already
    /// saturated.
    /// </summary>
    public double SaturationTolerance { get; }

    /// <summary>
    /// The constructor is private, so a spec comes only from Default or from the validated At.
    /// </summary>
    private SaturatorSpec(double saturationTolerance) => SaturationTolerance = saturationTolerance;

    /// <summary>A saturator permitted to be this close to water saturation before it stands down.</summary>
    /// <exception cref="ArgumentOutOfRangeException">Not a positive, finite fraction.</exception>
    public static SaturatorSpec At(double saturationTolerance)
    {
        // The negated comparison also rejects NaN, because every comparison with NaN is false.
        // IsFinite then rejects positive infinity.
        if (!(saturationTolerance > 0.0) || !double.IsFinite(saturationTolerance))
        {
            throw new ArgumentOutOfRangeException(nameof(saturationTolerance), saturationTolerance, "The tolerance must be positive and finite.");
        }

        return new SaturatorSpec(saturationTolerance);
    }
}

/// <summary>
/// A one-stream operation that brings a stream to water saturation at its own temperature and
/// pressure. Free water in the feed is dropped; the outlet carries the saturated gas only.
/// </summary>
/// <remarks>
/// When the package flash forms no free-water phase, the water content at saturation is undefined:
/// the outlet is the inlet and an error <see cref="Diagnostic"/> names the condition.
/// </remarks>
public sealed class Saturator : IUnitOperation
{
    /// <summary>The inlet port.</summary>
    public const string InletPort = "feed";

    /// <summary>The outlet port.</summary>
    public const string OutletPort = "gas";

    /// <inheritdoc/>
    public string Name { get; }

    /// <inheritdoc/>
    public IReadOnlyList<Port> Inlets { get; }

    /// <inheritdoc/>
    public IReadOnlyList<Port> Outlets { get; }

    /// <summary>What this operation resolves the feed to.</summary>
    public SaturatorSpec Spec { get; }

    /// <summary>Builds one at <paramref name="name"/>.</summary>
    public Saturator(string name, SaturatorSpec spec)
    {
        Name = SpecRules.UnitName(name);
        ArgumentNullException.ThrowIfNull(spec);
        Spec = spec;

        Inlets = [new Port(InletPort, PortKind.Material, PortCount.Exactly(1))];
        Outlets = [new Port(OutletPort, PortKind.Material, PortCount.Exactly(1))];
    }

    /// <inheritdoc/>
    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context)
        => UnitFailures.Call(Name, InletPort, () => RunCore(inlets, context));

    /// <summary>
    /// Brings the feed to water saturation and reports what happened.
    /// </summary>
    /// <exception cref="UnitOperationException">
    /// Only when the <i>interface</i> is wrong — the wrong port, a missing flash — never because the
    /// process answer was unfavourable.
    /// </exception>
    public SaturatorReport Run(UnitInputs inlets, UnitContext context)
        => UnitFailures.Call(Name, InletPort, () => RunCore(inlets, context));

    /// <summary>The single-inlet form; <paramref name="context"/> defaults to empty.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="feed"/> is <see langword="null"/>.</exception>
    public SaturatorReport Run(MaterialStream feed, UnitContext? context = null)
    {
        ArgumentNullException.ThrowIfNull(feed, InletPort);

        return Run(UnitInputs.Single(InletPort, feed), context ?? new UnitContext());
    }

    private SaturatorReport RunCore(UnitInputs inlets, UnitContext context)
    {
        UnitFeeds.Require(Name, Inlets, inlets, context);

        // Exactly one material feed.
        MaterialStream feed = UnitFeeds.Material(inlets, InletPort)[0];

        // The water content at saturation at the stream's own (T, P), from one package flash.
        FieldStream.WaterSaturation saturation = FieldStream.Saturate(feed, Quantity.Kelvin(feed.Temperature), Quantity.Pascal(feed.Pressure));

        // Without a free-water phase there is no saturation point to aim at. The feed passes
        // through unchanged, and every water quantity is reported as zero.
        if (!saturation.HasFreeWaterPhase)
        {
            List<Diagnostic> undefined =
            [
                new Diagnostic(
                    DiagnosticSeverity.Error,
                    "The package flash formed no free-water phase, so the water content at saturation is undefined. The outlet is the inlet."),
            ];

            return new SaturatorReport(new UnitResult(
                [new PortFeed<MaterialStream>(OutletPort, [feed])], [], undefined),
                SaturationOutcome.SaturationUndefined,
                0.0, 0.0, 0.0, 0.0,
                feed.Temperature, feed.Pressure);
        }

        int water = FieldStream.WaterIndex(feed.Package);
        double saturatedWater = saturation.DissolvedWater;
        double freeWater = FreeWater(feed, water);
        // Water held in aqueous phases is free water. The rest counts as dissolved. For example,
        // 10 mol/s of water with 2 mol/s free leaves 8 mol/s dissolved.
        double dissolvedWater = feed.MolarFlows[water] - freeWater;
        // This is negative when the feed already carries more dissolved water than saturation
        // allows. The report clamps it at zero. With 9 mol/s at saturation and 8 dissolved, 1
        // mol/s is added.
        double waterAdded = saturatedWater - dissolvedWater;
        // The tolerance scales with the saturated water flow. A fraction of 1e-4 on 50 mol/s gives
        // 0.005 mol/s.
        double tolerance = Spec.SaturationTolerance * saturatedWater;

        // Both conditions must hold: the dissolved water is within tolerance of saturation, and
        // free water is within tolerance of zero.
        bool wasSaturated = Math.Abs(waterAdded) <= tolerance && freeWater <= tolerance;

        List<Diagnostic> diagnostics = [];

        // The outlet is the saturated gas in every case. The tolerance only decides whether the
        // dropped free water is warned about and reported.
        if (freeWater > tolerance)
        {
            // Free water is a condensate, and the gas leaves without it.
            diagnostics.Add(new Diagnostic(
                DiagnosticSeverity.Warning,
                $"Free water was dropped from the outlet: {freeWater:F6} mol/s. The outlet carries the saturated gas only."));
        }

        MaterialStream saturatedGas = saturation.Stream;

        return new SaturatorReport(
            new UnitResult([new PortFeed<MaterialStream>(OutletPort, [saturatedGas])], [], diagnostics),
            wasSaturated ? SaturationOutcome.AlreadySaturated : SaturationOutcome.Saturated,
            saturatedWater,
            VapourWaterFraction(saturatedGas, water),
            wasSaturated ? 0.0 : Math.Max(0.0, waterAdded),
            freeWater > tolerance ? freeWater : 0.0,
            feed.Temperature,
            feed.Pressure);
    }

    /// <summary>The molar flow of water held as a free water phase.</summary>
    private static double FreeWater(MaterialStream feed, int water)
    {
        double free = 0.0;

        foreach (EquilibriumPhase phase in feed.Equilibrium.Phases)
        {
            if (phase.Kind == PhaseKind.Aqueous)
            {
                // Each aqueous phase contributes its share of the total flow times its water
                // fraction. A phase fraction of 0.1 on 100 mol/s at 0.98 water gives 9.8 mol/s.
                // With no aqueous phase the result is zero.
                free += phase.Fraction * feed.TotalMolarFlow * phase.State.Mixture.GetMoleFractions()[water];
            }
        }

        return free;
    }

    /// <summary>The mole fraction of water in the package's own vapour phase.</summary>
    private static double VapourWaterFraction(MaterialStream stream, int water)
    {
        // Only the first vapour phase found is read.
        foreach (EquilibriumPhase phase in stream.Equilibrium.Phases)
        {
            if (phase.Kind == PhaseKind.Vapor)
            {
                return phase.State.Mixture.GetMoleFractions()[water];
            }
        }

        // No vapour phase: the stream's overall water fraction.
        return stream.MoleFractions[water];
    }
}
