/*
 * Turns a feed composition into VFP fluid properties by flashing it at a given pressure and
 * temperature, then separating the local liquid and vapour again at standard conditions. The
 * constructor takes the feed's package, molar flows, temperature and total flow. Evaluate consults
 * a one-entry cache and otherwise calls Calculate, which derives densities, viscosities, formation
 * volume factors, solution gas-oil ratio and volumetric rates. GetState returns only the fluid
 * state, while EvaluationForRates also checks caller surface rates against the same separation.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Process;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Numerics;
using System.Diagnostics.CodeAnalysis;

namespace Mimebex.Engineering.VFP.Providers;

/// <summary>The VFP fluid state from a two-phase equilibrium flash feed.</summary>
public sealed class EquilibriumFluidProvider : IVfpFluidProvider
{
    private readonly IFluidPackage package;
    private readonly Quantity[] flows;
    private readonly Temperature feedTemperature;
    private readonly StandardConditions standard;
    private readonly double totalMoles;
    /// <summary>
    /// Cubic feet per barrel; turns the m³/m³ ratio of released gas to stock-tank oil into scf/stb.
    /// </summary>
    private const double CubicFeetPerBarrel = 5.614583333333333;
    private sealed record LastEvaluation(
        long PressureBits,
        long TemperatureBits,
        EquilibriumFluidEvaluation Value);
    /// <summary>
    /// Single-entry cache of the latest evaluation, replaced as a whole immutable record, so a
    /// reader sees a matching key and value; concurrent misses may each compute, and the last write
    /// wins.
    /// </summary>
    private volatile LastEvaluation? last;

    [SuppressMessage("Reliability", "CA1062:Validate arguments of public methods", Justification = "Arguments are validated by ArgumentNullException.ThrowIfNull.")]
    public EquilibriumFluidProvider(
        MaterialStream feed,
        StandardConditions? standard = null)
    {
        ArgumentNullException.ThrowIfNull(feed);
        // Rejects zero, negative, NaN and infinite totals; totalMoles later scales every rate.
        if (feed.TotalMolarFlow <= 0 || !double.IsFinite(feed.TotalMolarFlow))
            throw new ArgumentException("Feed molar flow must be finite and positive.", nameof(feed));
        package = feed.Package;
        // The collection expression enumerates the projection at once, so the flows are fixed as
        // they are at construction.
        flows = [.. feed.MolarFlows.Select(Quantity.MolePerSecond)];
        totalMoles = feed.TotalMolarFlow;
        feedTemperature = Temperature.FromDegK(feed.Temperature);
        this.standard = standard ?? StandardConditions.Oilfield;
    }

    /// <summary>Calculate the fluid state at one pressure and the feed temperature.</summary>
    public VfpFluidState GetState(Pressure p) => GetState(p, feedTemperature);

    public VfpFluidState GetState(Pressure p, Temperature t)
        => Evaluate(p, t).State;

    internal EquilibriumFluidEvaluation EvaluationForRates(
        Pressure p,
        Temperature? t,
        double oilBblPerDay,
        double gasMmscfPerDay)
    {
        // Tolerance is 1e-8 of the larger magnitude plus 1e-12 absolute; for 543.4 bbl/d a
        // difference up to about 5.4e-6 passes. NaN or infinite caller rates always fail.
        static bool Matches(double actual, double expected)
            => double.IsFinite(actual) &&
               Math.Abs(actual - expected) <= 1e-8 * Math.Max(Math.Abs(actual), Math.Abs(expected)) + 1e-12;
        var equilibrium = Evaluate(p, t ?? feedTemperature);
        // Converts m³/s to bbl/d with 86400 s per day over 0.158987294928 m³ per barrel, e.g.
        // 0.001 m³/s gives about 543.4. Condensate is included, so callers must pass total
        // stock-tank liquid.
        double oil = equilibrium.TotalStockTankLiquidRate * 86400 / 0.158987294928;
        // m³/s to MMscf/d via 0.028316846592 m³ per cubic foot; 0.01 m³/s gives about 0.0305.
        double gas = equilibrium.StandardGasRate * 86400 / 0.028316846592 / 1_000_000;
        if (!Matches(oilBblPerDay, oil) || !Matches(gasMmscfPerDay, gas))
            throw new VfpFluidBasisException(
                VfpFluidRejection.SurfaceRatesDoNotMatchBasis,
                "VFP surface rates do not match the local equilibrium separation. Use the total stock-tank liquid and standard gas rates returned by EquilibriumFluidProvider.Evaluate for this pressure and temperature.");
        return equilibrium;
    }

    /// <summary>Flash the local state and standard-separate it into its local and stock-tank equilibria.</summary>
    public EquilibriumFluidEvaluation Evaluate(Pressure p, Temperature t)
    {
        ArgumentNullException.ThrowIfNull(p);
        ArgumentNullException.ThrowIfNull(t);
        // The cache is keyed on exact bit patterns, so only identical doubles hit; a pressure
        // differing in the last bit, or 0.0 against -0.0, recomputes.
        long pressureBits = BitConverter.DoubleToInt64Bits(p.Pa);
        long temperatureBits = BitConverter.DoubleToInt64Bits(t.DegK);
        var cached = last;
        if (cached is not null && cached.PressureBits == pressureBits &&
            cached.TemperatureBits == temperatureBits)
            return cached.Value;
        var evaluation = Calculate(p, t);
        last = new(pressureBits, temperatureBits, evaluation);
        return evaluation;
    }

    private EquilibriumFluidEvaluation Calculate(Pressure p, Temperature t)
    {
        var feed = MaterialStream.FromTP(package, Quantity.Kelvin(t.DegK), Quantity.Pascal(p.Pa), [.. flows]);
        var local = feed.Equilibrium;
        // Only a converged, uncapped split into one vapour and one hydrocarbon liquid, both with
        // positive fractions and no water, is accepted.
        if (!local.Converged || local.PhaseLimitReached ||
            local.PhaseCount != 2 || local.V <= 0 || local.L <= 0 || local.W > 0)
            throw new VfpFluidBasisException(
                VfpFluidRejection.LocalStateUnsupported,
                "The equilibrium VFP provider requires a converged, uncapped vapour and one hydrocarbon liquid phase.");

        var vapor = local.Phases.Single(x => x.Kind == PhaseKind.Vapor);
        var liquid = local.Phases.Single(x => x.Kind == PhaseKind.Liquid);
        // Both local phases are separated at standard temperature and pressure: the liquid yields
        // stock-tank oil and released gas, the vapour yields standard gas and possibly condensate.
        var spec = new FlashSpec.TP(standard.Temperature, standard.Pressure);
        var stockTank = package.Flash(spec, liquid.State.Mixture.GetMoleFractions());
        var standardGas = package.Flash(spec, vapor.State.Mixture.GetMoleFractions());
        // The stock-tank flash may be liquid alone or liquid plus vapour but needs exactly one
        // liquid with positive fraction; the gas flash needs vapour and allows at most one liquid.
        if (!stockTank.Converged || stockTank.PhaseLimitReached || stockTank.W > 0 ||
            stockTank.PhaseCount > 2 || stockTank.L <= 0 ||
            stockTank.Phases.Count(x => x.Kind == PhaseKind.Liquid) != 1)
            throw new VfpFluidBasisException(
                VfpFluidRejection.StandardSeparationUnsupported,
                "The separated oil has no supported stock-tank oil phase.");
        if (!standardGas.Converged || standardGas.PhaseLimitReached || standardGas.W > 0 ||
            standardGas.PhaseCount > 2 || standardGas.V <= 0 ||
            standardGas.Phases.Count(x => x.Kind == PhaseKind.Liquid) > 1)
            throw new VfpFluidBasisException(
                VfpFluidRejection.StandardSeparationUnsupported,
                "The separated gas has no supported standard separation.");
        double Positive(double value, string property)
        {
            if (!(value > 0) || !double.IsFinite(value))
                throw new ConvergenceException($"The flashed {property} must be finite and positive.");
            return value;
        }
        // Each volume is phase fraction times molar volume, giving volume per mole of the
        // separated local phase; e.g. L = 0.9 and 2e-4 m³/mol give 1.8e-4.
        double stockTankOilVolume = stockTank.L * stockTank.Liquid.MolarVolume;
        double releasedGasVolume = stockTank.V > 0 ? stockTank.V * stockTank.Vapor.MolarVolume : 0;
        double standardGasVolume = standardGas.V * standardGas.Vapor.MolarVolume;
        double condensateVolume = standardGas.L > 0 ? standardGas.L * standardGas.Liquid.MolarVolume : 0;
        if (!(stockTankOilVolume > 0) || !double.IsFinite(stockTankOilVolume) ||
            !(standardGasVolume > 0) || !double.IsFinite(standardGasVolume) ||
            releasedGasVolume < 0 || !double.IsFinite(releasedGasVolume) ||
            condensateVolume < 0 || !double.IsFinite(condensateVolume))
            throw new ConvergenceException("Standard separation returned an invalid phase volume.");
        double localGasDensity = Positive(vapor.Density, "gas density");
        double localLiquidDensity = Positive(liquid.Density, "liquid density");
        double localGasViscosity = Positive(package.Viscosity(vapor), "gas viscosity");
        double localLiquidViscosity = Positive(package.Viscosity(liquid), "liquid viscosity");
        double localGasMolarVolume = Positive(vapor.State.MolarVolume, "gas molar volume");
        double localLiquidMolarVolume = Positive(liquid.State.MolarVolume, "liquid molar volume");
        double surfaceTension = feed.InterfacialTension;
        if (!double.IsFinite(surfaceTension) || surfaceTension < 0)
            throw new ConvergenceException("The flashed interfacial tension must be finite and nonnegative.");
        // Local liquid volume over stock-tank oil volume per mole of that liquid; both are m³, so
        // the ratio is also bbl/stb, e.g. 2.4e-4 / 1.8e-4 gives 1.333.
        double oilFormationVolumeFactor = Positive(localLiquidMolarVolume / stockTankOilVolume, "oil formation volume factor");
        double gasFormationVolumeFactor = Positive(localGasMolarVolume / standardGasVolume, "gas formation volume factor");
        // Released gas volume per stock-tank oil volume, converted to scf/stb; a ratio of 100
        // gives about 561.5, and no released gas gives 0.
        double solutionGasOilRatio = releasedGasVolume / stockTankOilVolume * CubicFeetPerBarrel;
        if (!double.IsFinite(solutionGasOilRatio))
            throw new ConvergenceException("The solution gas-oil ratio must be finite.");
        // Rates scale per-mole volumes by the feed molar flow and the local phase fraction, so oil
        // comes from the liquid fraction L only.
        double oilRate = Positive(totalMoles * local.L * stockTankOilVolume, "stock-tank oil rate");
        // Standard gas adds the gas freed when the liquid is separated to the gas from separating
        // the vapour.
        double gasRate = Positive(
            totalMoles * (local.L * releasedGasVolume + local.V * standardGasVolume),
            "standard gas rate");
        double liquidRate = Positive(totalMoles * local.L * localLiquidMolarVolume, "local liquid rate");
        double gasVolumeRate = Positive(totalMoles * local.V * localGasMolarVolume, "local gas rate");
        // Condensate comes only from the vapour and may be zero; TotalStockTankLiquidRate adds it
        // to stock-tank oil.
        double condensateRate = totalMoles * local.V * condensateVolume;
        if (!double.IsFinite(condensateRate) || condensateRate < 0)
            throw new ConvergenceException("The condensate rate must be finite and nonnegative.");
        // Package viscosities are multiplied by 1000 before FromCP, which treats them as Pa·s.
        var state = new VfpFluidState(
            Density.FromKgPerM3(localGasDensity),
            Viscosity.FromCP(localGasViscosity * 1000),
            Density.FromKgPerM3(localLiquidDensity),
            Viscosity.FromCP(localLiquidViscosity * 1000),
            InterfacialTension.FromNewtonPerMetre(surfaceTension),
            VolumeFactor.FromBblPerStb(oilFormationVolumeFactor),
            VolumeFactor.FromRcfPerScf(gasFormationVolumeFactor),
            SolutionRelation.FromScfPerStb(solutionGasOilRatio));
        return new EquilibriumFluidEvaluation(
            state,
            oilRate,
            gasRate,
            liquidRate,
            gasVolumeRate)
        {
            CondensateRate = condensateRate
        };
    }
}
