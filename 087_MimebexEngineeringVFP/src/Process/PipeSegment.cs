using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.PVT.Abstractions;
using Mimebex.Engineering.Process;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Engineering.VFP.Builders;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.Providers;
using Mimebex.Engineering.VFP.SinglePhase;
using Mimebex.Numerics;

namespace Mimebex.Engineering.VFP.Process;

/// <summary>
/// Pipe segment that marches pressure and enthalpy along its length.
/// </summary>
/// <remarks>
/// The segment is divided into equal increments. Each increment solves its outlet pressure and enthalpy by fixed-point iteration at the
/// increment midpoint, including the potential-energy change and the wall heat Q = U * pi * D * dx * (Ta - T). Moody sections use a
/// compressible single-phase gas model whose properties come from the feed's thermodynamic package; Beggs-Brill sections use a multiphase
/// pressure gradient with equilibrium fluid properties.
/// </remarks>
public sealed class PipeSegment : IUnitOperation
{
    /// <summary>Liquid/gas inlet port.</summary>
    public const string InletPort = "in";

    /// <summary>Liquid/gas outlet port.</summary>
    public const string OutletPort = "out";
    private const double Gravity = 9.80665;
    private const double PsiToPa = 6894.757293168;
    private const double MetresPerFoot = 0.3048;
    private const double CubicMetresPerBarrel = 0.158987294928;
    private const double CubicMetresPerCubicFoot = 0.028316846592;
    private const double AirMolarMass = 0.028967;
    private const double GasConstant = 8.31446261815324;
    /// <summary>
    /// 520 degR expressed in kelvin.
    /// </summary>
    private const double StandardTemperatureK = 288.8888888888889;
    /// <summary>
    /// 14.7 psia expressed in pascals.
    /// </summary>
    private const double StandardPressurePa = 101352.9322095696;
    private readonly double length;
    private readonly double diameter;
    private readonly double roughness;
    private readonly double elevation;
    private readonly double u;
    private readonly double ambient;
    private readonly int steps;

    /// <summary>
    /// Creates a pipe segment.
    /// </summary>
    /// <param name="name">Unit name used in diagnostics; must not be null, empty, or whitespace.</param>
    /// <param name="lengthMetres">Measured length in metres; zero passes the feed through unchanged.</param>
    /// <param name="diameterMetres">Positive effective internal diameter in metres.</param>
    /// <param name="roughnessMetres">Absolute wall roughness in metres; must be non-negative and smaller than the diameter.</param>
    /// <param name="elevationMetres">Elevation change from inlet to outlet in metres; its magnitude must not exceed the length.</param>
    /// <param name="correlation">Pressure-loss correlation; must be a defined value.</param>
    /// <param name="heatTransferCoefficient">Overall HTC in watts per square metre per kelvin; zero gives adiabatic transport.</param>
    /// <param name="ambientTemperatureK">Ambient sink in kelvin; zero, negative, and non-finite values are invalid.</param>
    /// <param name="steps">Number of marching increments; must be in the inclusive range 1 through 10000.</param>
    public PipeSegment(
        string name,
        double lengthMetres,
        double diameterMetres,
        double roughnessMetres,
        double elevationMetres,
        PipeCorrelation correlation,
        double heatTransferCoefficient = 0,
        double ambientTemperatureK = 288.15,
        int steps = 20)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        // Zero length is allowed and returns the feed unchanged from Run.
        if (!double.IsFinite(lengthMetres) || lengthMetres < 0) throw new ArgumentOutOfRangeException(nameof(lengthMetres));
        if (!double.IsFinite(diameterMetres) || diameterMetres <= 0) throw new ArgumentOutOfRangeException(nameof(diameterMetres));
        // Keeps the relative roughness passed to Pipe below one.
        if (!double.IsFinite(roughnessMetres) || roughnessMetres < 0 || roughnessMetres >= diameterMetres) throw new ArgumentOutOfRangeException(nameof(roughnessMetres));
        // Keeps elevation / length inside [-1, 1] for Math.Asin in March; zero length therefore
        // forces zero elevation.
        if (!double.IsFinite(elevationMetres) || Math.Abs(elevationMetres) > lengthMetres) throw new ArgumentOutOfRangeException(nameof(elevationMetres));
        if (!Enum.IsDefined(correlation)) throw new ArgumentOutOfRangeException(nameof(correlation));
        if (!double.IsFinite(heatTransferCoefficient) || heatTransferCoefficient < 0) throw new ArgumentOutOfRangeException(nameof(heatTransferCoefficient));
        if (!double.IsFinite(ambientTemperatureK) || ambientTemperatureK <= 0) throw new ArgumentOutOfRangeException(nameof(ambientTemperatureK));
        if (steps < 1 || steps > 10000) throw new ArgumentOutOfRangeException(nameof(steps));
        Name = name;
        this.length = lengthMetres;
        this.diameter = diameterMetres;
        this.roughness = roughnessMetres;
        this.elevation = elevationMetres;
        Correlation = correlation;
        this.u = heatTransferCoefficient;
        this.ambient = ambientTemperatureK;
        this.steps = steps;
        Inlets = [new Port(InletPort, PortKind.Material, PortCount.Exactly(1))];
        Outlets = [new Port(OutletPort, PortKind.Material, PortCount.Exactly(1))];
    }

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public IReadOnlyList<Port> Inlets { get; }

    /// <inheritdoc />
    public IReadOnlyList<Port> Outlets { get; }

    /// <summary>
    /// Pressure-loss correlation selected for every marching increment.
    /// </summary>
    public PipeCorrelation Correlation { get; }

    /// <inheritdoc />
    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

    /// <summary>
    /// Convenience entry for a single liquid/gas inlet stream.
    /// </summary>
    /// <param name="inlet">Inlet stream; its total molar flow must be positive for a non-zero length.</param>
    /// <param name="context">Optional solve context; null uses a default context.</param>
    public PipeSegmentResult Run(MaterialStream inlet, UnitContext? context = null)
        => Run(UnitInputs.Single(InletPort, inlet), context ?? new UnitContext());

    /// <summary>
    /// Marches the inlet stream across the pipe.
    /// </summary>
    /// <param name="inlets">Port feeds containing the inlet stream.</param>
    /// <param name="context">Solve context; cancellation is checked at each marching step.</param>
    /// <exception cref="ArgumentNullException"><paramref name="inlets"/> or <paramref name="context"/> is null.</exception>
    /// <exception cref="UnitOperationException">The port feeds are invalid, the inlet flow is non-positive for a non-zero-length pipe, or the outlet cannot be calculated.</exception>
    public PipeSegmentResult Run(UnitInputs inlets, UnitContext context)
    {
        ArgumentNullException.ThrowIfNull(inlets);
        ArgumentNullException.ThrowIfNull(context);
        UnitPorts.Require(Name, Inlets, inlets.Material, inlets.Energy);
        // Exactly one stream on the inlet port is expected; Single throws otherwise.
        var feed = inlets.Material.Single(p => p.Port == InletPort).Streams.Single();
        var cancellation = context.Cancellation;
        cancellation.ThrowIfCancellationRequested();
        // Handled before the flow check, so a zero-length pipe accepts zero flow, and March never
        // divides by zero length.
        if (length == 0)
        {
            return new PipeSegmentResult(feed, 0, 0);
        }
        // Negated comparison so NaN flow is rejected; March divides by the molar flow.
        if (!(feed.TotalMolarFlow > 0))
        {
            throw new UnitOperationException(Name, InletPort, Name + " needs a positive feed flow.", null);
        }
        try
        {
            return March(feed, context);
        }
        catch (OperationCanceledException)
        {
            // Cancellation and unit errors pass through as they are, outside the wrapping below.
            throw;
        }
        catch (UnitOperationException)
        {
            throw;
        }
        catch (Exception exception) when (exception is InvalidOperationException or ArgumentException or ArithmeticException)
        {
            // Wraps the original exception as the inner exception.
            throw new UnitOperationException(Name, OutletPort, Name + " could not calculate its pipe outlet: " + exception.Message, exception);
        }
    }

    private PipeSegmentResult March(MaterialStream inlet, UnitContext context)
    {
        // Equal increments; e.g. 1000 m in 20 steps gives dx = 50 m.
        var dx = length / steps;
        var dz = elevation / steps;
        // Inclination in degrees; e.g. 50 m of rise over 100 m gives 30 degrees.
        var angle = Math.Asin(elevation / length) * 180 / Math.PI;
        // Component molar flows stay fixed, so every flash along the pipe uses the feed
        // composition.
        var molar = inlet.MolarFlows.Select(Quantity.MolePerSecond).ToArray();
        var currentState = inlet;
        var totalWallHeat = 0.0;
        // Whole-pipe value, e.g. 10 kg/s rising 100 m gives about 9807 W.
        var potentialEnergyChange = inlet.MassFlow * Gravity * elevation;
        // Only the provider for the selected correlation is built; the other stays null.
        FlashedGas? thermoGas = Correlation == PipeCorrelation.Gas ? new FlashedGas(inlet) : null;
        EquilibriumFluidProvider? equilibriumFluid = Correlation == PipeCorrelation.BeggsBrill ? new EquilibriumFluidProvider(inlet, null) : null;
        // Describes one increment, with roughness given relative to diameter.
        var pipe = new Pipe(
            Length.FromMetres(dx),
            Angle.FromDegrees(angle),
            Roughness.From(roughness / diameter),
            Length.FromMetres(diameter));
        var flowModel = equilibriumFluid is null
            ? null
            : FlowModelBuilder.BeggsAndBrill(pipe, equilibriumFluid);
        for (var step = 0; step < steps; step++)
        {
            context.Cancellation.ThrowIfCancellationRequested();
            var p = currentState.Pressure;
            var h = currentState.Enthalpy;
            // The first guess for the outlet is the inlet pressure.
            var outP = p;
            // Potential-energy change per mole over one increment.
            var massEnthalpy = -Gravity * dz * inlet.MassFlow / inlet.TotalMolarFlow;
            var h2 = h + massEnthalpy;
            var heat = 0.0;
            var converged = false;
            // Fixed-point iteration with at most 30 passes per increment.
            for (var iter = 0; iter < 30; iter++)
            {
                // Properties are taken at the increment midpoint of the current guesses.
                var pm = 0.5 * (p + outP);
                var hm = 0.5 * (h + h2);
                var state = MaterialStream.FromPH(inlet.Package, Quantity.Pascal(pm), Quantity.JoulePerMole(hm), molar);
                var temperature = Mimebex.Engineering.Core.Measures.Temperature.FromDegK(state.Temperature);
                double outlet;
                if (thermoGas is not null)
                {
                    thermoGas.RequireGas(state.Equilibrium);
                    // Integrates from the inlet pressure over one increment, using the midpoint
                    // temperature at both ends.
                    outlet = new PipeFlowCompressible(
                        new ThermoPipe(pipe.Length, pipe.Angle, pipe.Roughness, pipe.InnerDiameter, temperature, temperature),
                        thermoGas,
                        0.0001,
                        null).OutletPressure(Pressure.FromPa(p), thermoGas.Rate).Pa;
                }
                else
                {
                    var section = equilibriumFluid!.Evaluate(Pressure.FromPa(pm), temperature);
                    // Rates are converted from per second to per day; e.g. 0.001 m3/s is about 543
                    // bbl/d.
                    var sectionLiquidRate = FlowRate.FromBblPerD(section.TotalStockTankLiquidRate * 86400 / CubicMetresPerBarrel);
                    // For example, 1 m3/s of standard gas is about 3.05 MMscf/d.
                    var sectionGasRate = FlowRate.FromMmscfPerD(section.StandardGasRate * 86400 / CubicMetresPerCubicFoot / 1e6);
                    var gradient = flowModel!.PressureGradient(sectionLiquidRate, sectionGasRate, Pressure.FromPa(pm), temperature);
                    // 1 psi/ft is about 22621 Pa/m.
                    var pressureLossPa = gradient.PsiPerFt * PsiToPa / MetresPerFoot;
                    // The midpoint gradient is applied over the whole increment length.
                    outlet = p - pressureLossPa * dx;
                }
                // A non-positive or non-finite prediction stops the march before the next flash.
                if (!double.IsFinite(outlet) || outlet <= 0) throw new ConvergenceException("The predicted outlet pressure is not positive and finite.");
                // Positive when ambient is warmer; e.g. U = 10, D = 0.1 m, dx = 50 m, 20 K gives
                // about 3142 W.
                heat = u * Math.PI * diameter * dx * (ambient - state.Temperature);
                var next = h + heat / inlet.TotalMolarFlow + massEnthalpy;
                // Pressure tolerance is the larger of 0.01 Pa and 1e-8 of the inlet pressure; at
                // 10 MPa that is 0.1 Pa.
                if (Math.Abs(outlet - outP) <= Math.Max(0.01, p * 1e-8) && Math.Abs(next - h2) <= 1e-5)
                {
                    outP = outlet;
                    h2 = next;
                    converged = true;
                    break;
                }
                outP = outlet;
                h2 = next;
            }
            // After 30 passes without meeting both tolerances the march fails; the last guess is
            // never used.
            if (!converged)
            {
                throw new ConvergenceException($"Marching increment {step + 1} did not converge.");
            }
            currentState = MaterialStream.FromPH(inlet.Package, Quantity.Pascal(outP), Quantity.JoulePerMole(h2), molar);
            // The increment end must also satisfy the selected model, so phase changes surface at
            // the step where they occur.
            if (thermoGas is not null)
            {
                thermoGas.RequireGas(currentState.Equilibrium);
            }
            else
            {
                // The result is discarded; the call only subjects the outlet station to the same
                // evaluation.
                equilibriumFluid!.Evaluate(Pressure.FromPa(outP), Mimebex.Engineering.Core.Measures.Temperature.FromDegK(currentState.Temperature));
            }
            // Accumulates the heat from the converged pass of each increment.
            totalWallHeat += heat;
        }
        return new PipeSegmentResult(currentState, totalWallHeat, potentialEnergyChange);
    }

    // Gas property provider backed by the feed's thermodynamic package. The latest flash is cached for its exact pressure and temperature.
    private sealed class FlashedGas : IGasPropProvider
    {
        private readonly MaterialStream feed;
        private long lastPressureBits;
        private long lastTemperatureBits;
        private EquilibriumPhase? lastPhase;

        internal FlashedGas(MaterialStream feed)
        {
            this.feed = feed;
            // The inlet itself must already be a single converged vapour phase.
            RequireGas(feed.Equilibrium);
            // Gas gravity is the vapour molecular weight over that of air; both must share units.
            GasSpecificGravity = GasSpecificGravity.From(feed.Equilibrium.Vapor.Mixture.MolecularWeight / AirMolarMass);
            // Ideal-gas standard volume flow nRT/P; e.g. 100 mol/s gives 2.37 m3/s, about 7.23
            // MMscf/d.
            var volumeFlux = feed.TotalMolarFlow * GasConstant * StandardTemperatureK / StandardPressurePa;
            Rate = FlowRate.FromMmscfPerD(
                volumeFlux * 86400 / CubicMetresPerCubicFoot / 1e6);
        }

        public GasSpecificGravity GasSpecificGravity { get; }

        internal FlowRate Rate { get; }

        /// <summary>
        /// Requires a converged flash, no phase limit, exactly one phase, and a positive vapour
        /// fraction.
        /// </summary>
        internal void RequireGas(PhaseEquilibrium equilibrium)
        {
            if (!equilibrium.Converged || equilibrium.PhaseLimitReached || equilibrium.PhaseCount != 1 || equilibrium.V <= 0)
            {
                throw new ConvergenceException("The gas correlation requires a converged single vapour phase at every station.");
            }
        }

        private EquilibriumPhase At(Pressure p, Mimebex.Engineering.Core.Measures.Temperature t)
        {
            // The cache matches on exact bit patterns, so any change in the last bit triggers a
            // new flash.
            var paBits = BitConverter.DoubleToInt64Bits(p.Pa);
            var tBits = BitConverter.DoubleToInt64Bits(t.DegK);
            // Only the most recent pressure and temperature are held.
            if (lastPhase is not null && paBits == lastPressureBits && tBits == lastTemperatureBits) { return lastPhase; }
            var phase = feed.Package.Flash(new FlashSpec.TP(t.DegK, p.Pa), feed.MoleFractions.ToArray(), null);
            RequireGas(phase);
            // Single is safe to call because RequireGas has already demanded exactly one phase.
            lastPhase = phase.Phases.Single();
            lastPressureBits = paBits;
            lastTemperatureBits = tBits;
            return lastPhase;
        }

        public GasCompressibilityFactor GasZFactor(Pressure p, Mimebex.Engineering.Core.Measures.Temperature t)
            => GasCompressibilityFactor.From(At(p, t).State.Z);

        public Density GasDensity(Pressure p, Mimebex.Engineering.Core.Measures.Temperature t)
            => Density.FromKgPerM3(At(p, t).Density);

        public Viscosity GasViscosity(Pressure p, Mimebex.Engineering.Core.Measures.Temperature t)
            => Viscosity.FromCP(feed.Package.Viscosity(At(p, t)) * 1000);
    }
}
