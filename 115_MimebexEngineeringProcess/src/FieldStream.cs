/*
 * Turns a material stream into field reporting quantities by re-flashing its component molar flows
 * at standard temperature and pressure through the stream's own fluid package, then summing the
 * resulting phase flows by phase kind. Standard rates, stock-tank oil properties and the gas-oil
 * ratio all go through AtStandardConditions, and the gas-oil ratio rejects any gas stream whose
 * package instance differs from the oil's. Water saturation flashes the feed with added water and
 * rebuilds the stream holding only the water dissolved in the non-aqueous phases. The only stored
 * state is the volume-ratio factor computed when the type initialises.
 */
using System.Diagnostics;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;
using UoM = Mimebex.UnitsOfMeasure.UnitConverter;

namespace Mimebex.Engineering.Process;

// Field-stream conventions built on the fluid package: standard-condition rates, stock-tank oil,
// gas-oil ratio reporting and water saturation.
//
// Gas and oil must share ONE fluid-package instance so both were flashed by the same equation of
// state — enforced rather than trusted.
public static class FieldStream
{
    // Water density used for API gravity, kg/m3.
    public const double ApiWaterDensity = 999.016;

    // Converts standard cubic metres per standard cubic metre to standard cubic feet per barrel.
    private static readonly double Sm3PerSm3ToScfPerBarrel = CubicMetres("bbl") / CubicMetres("scf");

    /// <summary>
    /// Builds a new stream from the same per-component molar flows at standard temperature and
    /// pressure, so its phases show what the stream releases at those conditions.
    /// </summary>
    public static MaterialStream AtStandardConditions(MaterialStream stream,
        StandardConditions? conditions = null)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // A null argument falls back to StandardConditions.Default, so every caller that passes
        // null down the chain gets the same reference state.
        conditions ??= StandardConditions.Default;

        var flows = new Quantity[stream.MolarFlows.Count];
        for (var i = 0; i < flows.Length; i++)
            flows[i] = Quantity.MolePerSecond(stream.MolarFlows[i]);

        return MaterialStream.FromTP(stream.Package,
            Quantity.Kelvin(conditions.Temperature),
            Quantity.Pascal(conditions.Pressure), flows);
    }

    // What one phase is worth at standard conditions.
    public static double StandardRate(MaterialStream stream, PhaseKind kind,
        StandardConditions? conditions = null)
    {
        ArgumentNullException.ThrowIfNull(stream);
        // Only an exact zero total short-circuits to 0.0 without a flash; every other stream is
        // flashed.
        if (stream.TotalMolarFlow == 0) return 0.0;

        var released = AtStandardConditions(stream, conditions);
        var total = 0.0;
        // Every phase of the requested kind is summed, so a flash with two liquid phases counts
        // both, and a kind that does not appear gives 0.0.
        foreach (var phase in released.Phases)
            if (phase.Kind == kind) total += phase.VolumetricFlow;
        return total;
    }

    public static double StandardGasRate(MaterialStream stream, StandardConditions? conditions = null)
        => StandardRate(stream, PhaseKind.Vapor, conditions);

    public static double StandardLiquidRate(MaterialStream stream,
        StandardConditions? conditions = null)
        => StandardRate(stream, PhaseKind.Liquid, conditions);

    public static double StandardWaterRate(MaterialStream stream,
        StandardConditions? conditions = null)
        => StandardRate(stream, PhaseKind.Aqueous, conditions);

    // Derives density, API gravity and molar mass of the liquid at standard conditions.
    public static StockTankOil StockTank(MaterialStream oil, StandardConditions? conditions = null)
    {
        ArgumentNullException.ThrowIfNull(oil);
        // A zero-flow stream throws instead of returning zeros, because density and molar mass
        // would both divide by zero.
        if (oil.TotalMolarFlow == 0)
            throw new ArgumentException("The stock-tank flash has no hydrocarbon liquid.");

        var released = AtStandardConditions(oil, conditions);
        var molar = 0.0; var mass = 0.0; var volume = 0.0;
        foreach (var phase in released.Phases)
        {
            // Only liquid phases count, so a stream that flashes entirely to vapor or water
            // reaches the throw below.
            if (phase.Kind != PhaseKind.Liquid) continue;
            molar += phase.MolarFlow; mass += phase.MassFlow; volume += phase.VolumetricFlow;
        }
        if (molar <= 0 || volume <= 0)
            throw new ArgumentException("The stock-tank flash has no hydrocarbon liquid.");

        var density = mass / volume;
        // The negated comparison also rejects NaN, which a plain density <= 0 test would let
        // through.
        if (!(density > 0) || !double.IsFinite(density))
            throw new ConvergenceException("The stock-tank oil has no positive density.");

        // API gravity is 141.5 over specific gravity minus 131.5, where specific gravity is
        // density over ApiWaterDensity; for example 850 kg/m3 gives 0.8508, then 166.3 minus
        // 131.5, about 34.8 degrees API.
        return new StockTankOil(density, volume, mass / molar, molar,
            141.5 / (density / ApiWaterDensity) - 131.5);
    }

    public static ReportedGasOilRatio GasOilRatio(MaterialStream gas, MaterialStream oil,
        StandardConditions? conditions = null)
        => GasOilRatio([gas], oil, conditions);

    public static ReportedGasOilRatio GasOilRatio(IReadOnlyList<MaterialStream> gases,
        MaterialStream oil, StandardConditions? conditions = null)
    {
        ArgumentNullException.ThrowIfNull(gases);
        ArgumentNullException.ThrowIfNull(oil);
        conditions ??= StandardConditions.Default;

        var gasVolume = 0.0;
        for (var i = 0; i < gases.Count; i++)
        {
            // A null entry throws; an empty list leaves the gas volume at zero and reports a ratio
            // of zero.
            var gas = gases[i] ?? throw new ArgumentException("A gas stream is null.", nameof(gases));
            // The package is checked for each gas before that gas is flashed, so a mismatch fails
            // before any flash work is done on it.
            SamePackage(gas, oil);
            gasVolume += StandardGasRate(gas, conditions);
        }
        var stockTank = StockTank(oil, conditions);
        // The divisor must be positive and finite before the ratio is formed.
        if (!(stockTank.VolumetricFlow > 0) || !double.IsFinite(stockTank.VolumetricFlow))
            throw new ConvergenceException("The stock-tank oil volume is not positive, so the gas-oil ratio is undefined.");

        var ratio = gasVolume / stockTank.VolumetricFlow;
        // The second value rescales the Sm3/Sm3 ratio by the catalogue's barrel-to-m3 volume over
        // its scf-to-m3 volume.
        return new ReportedGasOilRatio(ratio, ratio * Sm3PerSm3ToScfPerBarrel);
    }

    public static MaterialStream SaturateWithWater(MaterialStream feed, Quantity temperature,
        Quantity pressure)
    {
        // The only difference from Saturate is that a missing free-water phase becomes an
        // exception instead of returning the feed unchanged.
        var result = Saturate(feed, temperature, pressure);
        if (!result.HasFreeWaterPhase)
            throw new ArgumentException("SaturateWithWater found no free-water phase. The flash did not form an aqueous phase.");
        return result.Stream;
    }

    public static WaterSaturation Saturate(MaterialStream feed, Quantity temperature,
        Quantity pressure)
    {
        ArgumentNullException.ThrowIfNull(feed);
        // The negated test also rejects negative and NaN totals.
        if (!(feed.TotalMolarFlow > 0))
            throw new ArgumentException("A zero-flow stream has no water to dissolve.", nameof(feed));

        var i = WaterIndex(feed.Package);
        var n = feed.Package.Components.Count;

        // Water as much again as the whole stream, so that free water can form.
        var moles = new double[n];
        for (var j = 0; j < n; j++) moles[j] = feed.MolarFlows[j];
        // The water flow is raised by the whole stream's total; for example, 10 mol/s containing 1
        // mol/s of water becomes 11 mol/s of water in a 20 mol/s mixture.
        moles[i] += feed.TotalMolarFlow;

        var total = 0.0;
        for (var j = 0; j < n; j++) total += moles[j];
        var z = new double[n];
        // The flash works on mole fractions, so the enlarged flows are normalised by their sum.
        for (var j = 0; j < n; j++) z[j] = moles[j] / total;

        var spec = new FlashSpec.TP(Si.Kelvin(temperature), Si.Pascal(pressure));
        var equilibrium = feed.Package.Flash(spec, z);

        var dissolved = 0.0; var freeWater = false;
        foreach (var phase in equilibrium.Phases)
        {
            // Aqueous phases only set the flag; their water is not counted as dissolved.
            if (phase.Kind == PhaseKind.Aqueous) { freeWater = true; continue; }
            var fractions = phase.State.Mixture.GetMoleFractions();
            // The phase's Fraction times the enlarged total gives that phase's moles, and the
            // water mole fraction gives its water; for example, 0.5 of 20 at 0.01 water adds 0.1.
            dissolved += phase.Fraction * total * fractions[i];
        }

        // The water the conditions can hold is the amount dissolved in the non-aqueous phases.
        if (!freeWater)
            return new WaterSaturation(false, 0.0, feed);
        if (!double.IsFinite(dissolved) || dissolved < 0)
            throw new ConvergenceException("The water dissolved in the non-aqueous phases is not a finite non-negative amount.");

        var flows = new Quantity[n];
        // Water is replaced by the dissolved amount and every other flow is copied from the feed,
        // then the stream is flashed at the saturation temperature and pressure.
        for (var j = 0; j < n; j++)
            flows[j] = Quantity.MolePerSecond(j == i ? dissolved : feed.MolarFlows[j]);
        return new WaterSaturation(true, dissolved,
            MaterialStream.FromTP(feed.Package, temperature, pressure, flows));
    }

    /// <summary>
    /// Finds the component named water, ignoring case, and requires exactly one match; none or two
    /// or more throw.
    /// </summary>
    internal static int WaterIndex(IFluidPackage package)
    {
        var index = -1;
        for (var i = 0; i < package.Components.Count; i++)
        {
            if (!package.Components[i].Equals("water", StringComparison.OrdinalIgnoreCase)) continue;
            if (index >= 0)
                throw new ArgumentException("The fluid package has more than one component named water.", nameof(package));
            index = i;
        }
        if (index < 0)
            throw new ArgumentException("The fluid package has no component named water.", nameof(package));
        return index;
    }

    private static void SamePackage(MaterialStream gas, MaterialStream oil)
    {
        // Reference equality is used, so two separately built packages with identical models are
        // still rejected.
        if (!ReferenceEquals(gas.Package, oil.Package))
            throw new ArgumentException("Gas and oil must share one fluid-package instance.", nameof(gas));
    }

    private static double CubicMetres(string abbreviation)
    {
        // Transforms one unit into cubic metres; because this runs from a static initialiser, a
        // missing unit surfaces as a TypeInitializationException on first use of FieldStream.
        var unit = UoM.GetUnit(abbreviation) ?? throw new UnreachableException($"The unit catalogue has no '{abbreviation}'.");
        var cubicMetres = UoM.GetUnit("m3") ?? throw new UnreachableException("The unit catalogue has no 'm3'.");
        return (unit.GetTransformationTo(cubicMetres)
            ?? throw new UnreachableException($"Cannot convert {abbreviation} to m3.")).Transform(1.0);
    }

    /// <summary>
    /// What SaturateWithWater measured, and whether there was anything to measure.
    /// </summary>
    public sealed record WaterSaturation
    {
        public WaterSaturation(bool hasFreeWaterPhase, double dissolvedWater, MaterialStream stream)
        {
            // The stream is required even when no free water formed; in that case Saturate passes
            // the unchanged feed.
            ArgumentNullException.ThrowIfNull(stream);
            HasFreeWaterPhase = hasFreeWaterPhase;
            DissolvedWater = dissolvedWater;
            Stream = stream;
        }

        public bool HasFreeWaterPhase { get; }
        public double DissolvedWater { get; }
        public MaterialStream Stream { get; }
    }
}
