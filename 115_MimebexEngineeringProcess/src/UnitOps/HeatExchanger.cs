using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Countercurrent exchanger closed at one fixed operating point.
/// </summary>
/// <remarks>
/// <para>
/// Each side leaves at its inlet pressure less the pressure drop its specification names.
/// </para>
/// <para>
/// Internals live in private nested structs to avoid extra top-level types that are only
/// used by this unit operation.
/// </para>
/// </remarks>
public sealed class HeatExchanger : IUnitOperation
{
    #region Reverse duty tolerance

    // A duty materially below zero means the cold inlet has crossed the hot inlet. That is a
    // specification contradiction, not rounding, and is reported rather than emitted as a
    // negative duty.
    private const double ReverseDutyAbsolute = 1.0E-4;                               // W
    private const double ReverseDutyRelative = 1.0E-9;

    #endregion

    #region End approach tolerance

    /// <summary>
    /// Applies to both end approaches and to the interior minimum of the zone profile.
    /// </summary>
    private const double EndApproachTolerance = 1.0E-3;                              // K

    #endregion

    #region Port names

    /// <summary>The name the hot stream travels on.</summary>
    public const string HotPort = "hot";

    /// <summary>The name the cold stream travels on.</summary>
    public const string ColdPort = "cold";

    #endregion

    #region Pressure

    private static double OutletPressure(string unit, string port, double inlet, double drop)
    {
        // Both a non-positive result and a NaN fail the check below.
        var outlet = inlet - drop;

        // The primitive flash refuses anything not positive and finite, so catching it here names
        // both the port and the pressures instead of leaving the caller to localise an arithmetic
        // failure inside the flash solver.
        if (!(outlet > 0.0))
            throw Fail(unit, port, $"{unit} outlet pressure on port '{port}' is {G6(outlet)} Pa. A pressure must be positive.");

        return outlet;
    }

    #endregion

    #region Duty direction

    // Heat must flow from the hot side to the cold side. A clearly negative calculated duty
    // means the feeds or the specification cross the two streams. This is a bounded rejection.
    private static bool IsReverseDuty(double duty, MaterialStream hot)
    {
        var magnitude = Math.Abs(hot.TotalMolarFlow * hot.Enthalpy);
        // Example: a hot feed of 10 mol/s at -2.0E5 J/mol gives a magnitude of 2.0E6 W, so the
        // tolerance is max(1.0E-4, 2.0E-3) = 2.0E-3 W. A duty of -1.0E-3 W is then accepted as
        // rounding.
        var tolerance = Math.Max(ReverseDutyAbsolute, ReverseDutyRelative * magnitude);
        return duty < -tolerance;
    }

    private static string ReversePort(HeatExchangerSpec spec)
        => spec is HeatExchangerSpec.ColdOutletTemperature ? ColdPort : HotPort;

    #endregion

    #region Profile failures

    // Picks the port whose end approach is the larger violation. The rule is deterministic,
    // not a preference: when both are negative the larger magnitude is the worse crossing.
    private static string CrossPort(double hotInletApproach, double hotOutletApproach)
    {
        // A negative hot-outlet approach is charged to the hot port and a negative hot-inlet
        // approach to the cold port, whatever the local names suggest.
        var inletCrosses = hotOutletApproach < -EndApproachTolerance;
        var outletCrosses = hotInletApproach < -EndApproachTolerance;

        if (inletCrosses && !outletCrosses)
            return HotPort;

        if (outletCrosses && !inletCrosses)
            return ColdPort;

        // Reached when both ends cross, or neither does (an interior crossing found by the zone
        // profile). The more negative end approach names the port, and a tie goes to the hot port.
        return hotOutletApproach <= hotInletApproach ? HotPort : ColdPort;
    }

    private static UnitOperationException Fail(string unit, string port, string message, Exception? inner = null)
    {
        // Returns the exception rather than throwing it, so callers write "throw Fail(...)" and
        // the compiler sees the branch end.
        ArgumentException.ThrowIfNullOrWhiteSpace(port, nameof(port));
        return new UnitOperationException(unit, port, message, inner);
    }

    /// <summary>
    /// Invariant culture keeps the numbers in messages the same on every machine locale.
    /// </summary>
    private static string G6(double value)
        => value.ToString("G6", System.Globalization.CultureInfo.InvariantCulture);

    #endregion

    #region Construction

    /// <summary>Creates a heat exchanger.</summary>
    /// <param name="name">Your name for the unit. Required.</param>
    /// <param name="spec">The operating level. Required.</param>
    public HeatExchanger(string name, HeatExchangerSpec spec)
    {
        Name = SpecRules.UnitName(name);
        ArgumentNullException.ThrowIfNull(spec);
        Spec = spec;

        Inlets =
        [
            new Port(HotPort, PortKind.Material, PortCount.Exactly(1)),
            new Port(ColdPort, PortKind.Material, PortCount.Exactly(1))
        ];

        Outlets =
        [
            new Port(HotPort, PortKind.Material, PortCount.Exactly(1)),
            new Port(ColdPort, PortKind.Material, PortCount.Exactly(1))
        ];
    }

    #endregion

    #region IUnitOperation

    /// <inheritdoc />
    public string Name { get; }

    /// <inheritdoc />
    public IReadOnlyList<Port> Inlets { get; }

    /// <inheritdoc />
    public IReadOnlyList<Port> Outlets { get; }

    /// <summary>The operating level the spec selected.</summary>
    public HeatExchangerSpec Spec { get; }

    /// <inheritdoc />
    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context)
        => Run(inlets, context);

    #endregion

    #region Run

    /// <summary>Evaluates the exchanger.</summary>
    public HeatExchangerReport Run(UnitInputs inlets, UnitContext context)
        => UnitFailures.Call(Name, HotPort, () => RunCore(inlets, context));

    private HeatExchangerReport RunCore(UnitInputs inlets, UnitContext context)
    {
        // Each port is validated to hold exactly one feed before index 0 is read below.
        UnitFeeds.Require(Name, Inlets, inlets, context);

        var hot = UnitFeeds.Material(inlets, HotPort)[0];
        var cold = UnitFeeds.Material(inlets, ColdPort)[0];

        // Outlet pressures are checked before the zero-flow branch, so a pressure drop that is too
        // large is reported even when one side carries no material.
        var hotOutPressure = OutletPressure(Name, HotPort, hot.Pressure, Spec.HotPressureDrop);
        var coldOutPressure = OutletPressure(Name, ColdPort, cold.Pressure, Spec.ColdPressureDrop);

        // A side without flow moves no heat, so the exchanger is evaluated separately and the
        // specification is checked against the side that carries material.
        if (ZeroFlow.Is(hot) || ZeroFlow.Is(cold))
            return EvaluateZero(Name, Spec, hot, cold, hotOutPressure, coldOutPressure, context);

        (double Duty, Side Hot, Side Cold) solved = Spec switch
        {
            HeatExchangerSpec.HotOutletTemperature s => FromHotTemperature(
                Name, hot, cold, s.Temperature, hotOutPressure, coldOutPressure, context),

            HeatExchangerSpec.ColdOutletTemperature s => FromColdTemperature(
                Name, hot, cold, s.Temperature, hotOutPressure, coldOutPressure, context),

            HeatExchangerSpec.Duty s => AtDuty(
                Name, hot, cold, s.Power, hotOutPressure, coldOutPressure, context),

            HeatExchangerSpec.Ua s => AtDuty(
                Name, hot, cold, SolveUa(Name, hot, cold, s.Conductance, s.Zones,
                    hotOutPressure, coldOutPressure, context), hotOutPressure, coldOutPressure, context),

            _ => throw new UnitOperationException(Name, HotPort, Name + " has no calculation for spec " + Spec.GetType().Name + ".")
        };

        var (duty, hotSide, coldSide) = solved;

        // Checked before any outlet stream is built, so a reversed duty is never turned into
        // outlet streams.
        if (IsReverseDuty(duty, hot))
        {
            var port = ReversePort(Spec);
            throw Fail(Name, port,
                $"{Name} duty is {G6(duty)} W on port '{port}'. Heat flows from the hot side to the cold side. The hot outlet is {G6(hotSide.Equilibrium.T)} K and the cold outlet is {G6(coldSide.Equilibrium.T)} K.");
        }

        // For a PH side this is the target enthalpy, not the one the flash returned. For a TP side
        // it is the flash enthalpy.
        var hotOut = MaterialStream.Adopt(hot.Package, hotSide.Equilibrium, UnitFeeds.Flows(hot), hotSide.Enthalpy, hotSide.Spec);
        var coldOut = MaterialStream.Adopt(cold.Package, coldSide.Equilibrium, UnitFeeds.Flows(cold), coldSide.Enthalpy, coldSide.Spec);

        // Countercurrent pairing: the hot inlet faces the cold outlet, and the hot outlet faces
        // the cold inlet.
        var hotInletApproach = hot.Temperature - coldOut.Temperature;
        var hotOutletApproach = hotOut.Temperature - cold.Temperature;

        // The end states are checked first; the zone profile below then catches a crossing
        // at an interior point.
        if (hotInletApproach < -EndApproachTolerance || hotOutletApproach < -EndApproachTolerance)
        {
            var port = CrossPort(hotInletApproach, hotOutletApproach);
            throw Fail(Name, port,
                $"{Name} temperature profile crosses on port '{port}'. The end approaches are {G6(hotInletApproach)} deltaK and {G6(hotOutletApproach)} deltaK.");
        }

        // Only a UA spec sets the zone count. Every other spec is profiled with 10 zones.
        var zones = Spec is HeatExchangerSpec.Ua ua ? ua.Zones : 10;
        var profile = ExchangerZones.Analyse(Name, hot, cold, hotOut, coldOut, context, zones);

        if (profile.MinimumApproach < -EndApproachTolerance)
        {
            var port = CrossPort(profile.HotInletApproach, profile.HotOutletApproach);
            throw Fail(Name, port,
                $"{Name} temperature profile crosses on port '{port}'. The minimum approach is {G6(profile.MinimumApproach)} deltaK.");
        }

        var result = new UnitResult(
        [
            new PortFeed<MaterialStream>(HotPort, new[] { hotOut }),
            new PortFeed<MaterialStream>(ColdPort, new[] { coldOut })
        ], [], []);

        return new HeatExchangerReport(
            result,
            duty,
            profile.HotInletApproach,
            profile.HotOutletApproach,
            profile.MinimumApproach,
            profile.PhaseChange,
            profile.Zones,
            profile.Lmtd,
            profile.IntegratedUa);
    }

    #endregion

    #region Specifications

    // The hot outlet fixes the hot enthalpy, the energy balance fixes the cold enthalpy, and
    // each enthalpy is flashed at its own side's outlet pressure.
    private static (double Duty, Side Hot, Side Cold) FromHotTemperature(
        string unit,
        MaterialStream hot,
        MaterialStream cold,
        double temperature,
        double hotPressure,
        double coldPressure,
        UnitContext context)
    {
        var hotSpec = new FlashSpec.TP(temperature, hotPressure);
        var hotOut = UnitFlash.Once(unit, HotPort, hot.Package, hotSpec, UnitFeeds.Fractions(hot), context);

        var duty = hot.TotalMolarFlow * (hot.Enthalpy - hotOut.Enthalpy);
        // Zero flow on either side returns earlier, so neither division can be by zero. Example: 2
        // mol/s of hot cooled from -1.0E4 to -1.5E4 J/mol gives 1.0E4 W, which raises 5 mol/s of
        // cold by 2.0E3 J/mol.
        var coldSpec = new FlashSpec.PH(coldPressure, cold.Enthalpy + duty / cold.TotalMolarFlow);
        var coldOut = UnitFlash.Once(unit, ColdPort, cold.Package, coldSpec, UnitFeeds.Fractions(cold), context);

        return (duty, new Side(hotOut, hotOut.Enthalpy, hotSpec), new Side(coldOut, coldSpec.H, coldSpec));
    }

    private static (double Duty, Side Hot, Side Cold) FromColdTemperature(
        string unit,
        MaterialStream hot,
        MaterialStream cold,
        double temperature,
        double hotPressure,
        double coldPressure,
        UnitContext context)
    {
        var coldSpec = new FlashSpec.TP(temperature, coldPressure);
        var coldOut = UnitFlash.Once(unit, ColdPort, cold.Package, coldSpec, UnitFeeds.Fractions(cold), context);

        // Positive when the cold side heats. The hot side loses the same duty spread over its own
        // flow.
        var duty = cold.TotalMolarFlow * (coldOut.Enthalpy - cold.Enthalpy);
        var hotSpec = new FlashSpec.PH(hotPressure, hot.Enthalpy - duty / hot.TotalMolarFlow);
        var hotOut = UnitFlash.Once(unit, HotPort, hot.Package, hotSpec, UnitFeeds.Fractions(hot), context);

        return (duty, new Side(hotOut, hotSpec.H, hotSpec), new Side(coldOut, coldOut.Enthalpy, coldSpec));
    }

    private static (double Duty, Side Hot, Side Cold) AtDuty(
        string unit,
        MaterialStream hot,
        MaterialStream cold,
        double duty,
        double hotPressure,
        double coldPressure,
        UnitContext context)
    {
        // Hot enthalpy falls and cold enthalpy rises by the same duty, so the energy balance
        // closes by construction whatever sign the duty has.
        var hotEnthalpy = hot.Enthalpy - duty / hot.TotalMolarFlow;
        var coldEnthalpy = cold.Enthalpy + duty / cold.TotalMolarFlow;

        var hotSpec = new FlashSpec.PH(hotPressure, hotEnthalpy);
        var coldSpec = new FlashSpec.PH(coldPressure, coldEnthalpy);

        var hotOut = UnitFlash.Once(unit, HotPort, hot.Package, hotSpec, UnitFeeds.Fractions(hot), context);
        var coldOut = UnitFlash.Once(unit, ColdPort, cold.Package, coldSpec, UnitFeeds.Fractions(cold), context);

        return (duty, new Side(hotOut, hotEnthalpy, hotSpec), new Side(coldOut, coldEnthalpy, coldSpec));
    }

    /// <summary>
    /// Finds the counter-current duty that makes the integrated UA equal the requested UA.
    /// Each evaluation resolves the enthalpies at duty <c>fraction * Qmax</c> and integrates
    /// the zone profile, so UA is not assumed equal to Q / LMTD.
    /// </summary>
    private static double SolveUa(
        string unit,
        MaterialStream hot,
        MaterialStream cold,
        double conductance,
        int zones,
        double hotPressure,
        double coldPressure,
        UnitContext context)
    {
        var limit = LimitingDuty(unit, hot, cold, hotPressure, coldPressure, context);
        // The negated test also rejects a NaN limit.
        if (!(limit.Value > 0))
            throw Fail(unit, limit.Port,
                $"{unit} has no temperature difference a counter-current duty can use on port '{limit.Port}'. The hot inlet is {G6(hot.Temperature)} K and the cold inlet is {G6(cold.Temperature)} K.");

        double Residual(double fraction)
        {
            var required = RequiredConductance(unit, hot, cold, fraction * limit.Value, hotPressure, coldPressure, context, zones);
            // A duty the zone analysis cannot size counts as -1, so the search treats it like a
            // duty that needs more UA than requested. Scaling by the requested UA keeps the
            // 1.0E-10 tolerance relative, whatever the size of the unit.
            return required is { } value ? (conductance - value) / conductance : -1;
        }

        // Strictly inside the interval, so the limiting duty itself is never evaluated.
        const double UpperFraction = 1.0 - 1.0E-6;
        // At fraction zero the required UA is expected to be near zero, so the residual there is
        // positive. If it is still positive just below the limit, no duty inside the bound uses up
        // the requested UA, and only a crossing profile could.
        if (Residual(UpperFraction) > 0)
            throw Fail(unit, limit.Port,
                $"{unit} UA of {G6(conductance)} W/deltaK crosses the temperature profile on port '{limit.Port}'.");

        SolverResult solved;
        try
        {
            // The bracket is [0, UpperFraction]. A bracketing failure from the solver is rethrown
            // with the unit and the binding port.
            solved = Solver.FindRoot(Residual, 0.0, UpperFraction,
                new SolverOptions { Tolerance = 1.0E-10, MaxIterations = 80 });
        }
        catch (SolverException inner)
        {
            throw Fail(unit, limit.Port,
                $"{unit} could not bracket the UA duty on port '{limit.Port}'.", inner);
        }

        if (!solved.Converged)
            throw Fail(unit, limit.Port,
                $"{unit} did not converge the UA duty on port '{limit.Port}' (residual {G6(solved.FinalError)}).");

        // The root is a fraction of the limiting duty. For example, 0.4 of a 2.0E5 W limit gives a
        // duty of 8.0E4 W.
        return solved.Value * limit.Value;
    }

    /// <summary>
    /// The UA the two feeds require to deliver the given duty, or nothing when the zone
    /// analysis yields none. The root search treats nothing as a duty beyond reach.
    /// </summary>
    private static double? RequiredConductance(
        string unit,
        MaterialStream hot,
        MaterialStream cold,
        double duty,
        double hotPressure,
        double coldPressure,
        UnitContext context,
        int zones)
    {
        var (_, hotSide, coldSide) = AtDuty(unit, hot, cold, duty, hotPressure, coldPressure, context);

        var hotOut = MaterialStream.Adopt(hot.Package, hotSide.Equilibrium, UnitFeeds.Flows(hot), hotSide.Enthalpy, hotSide.Spec);
        var coldOut = MaterialStream.Adopt(cold.Package, coldSide.Equilibrium, UnitFeeds.Flows(cold), coldSide.Enthalpy, coldSide.Spec);

        return ExchangerZones.Analyse(unit, hot, cold, hotOut, coldOut, context, zones).IntegratedUa;
    }

    /// <summary>
    /// The largest duty each side can deliver before it reaches the other stream's inlet
    /// temperature, and the binding side that sets it. Neither side can be heated or cooled
    /// past the opposite feed, so this bounds any requested duty.
    /// </summary>
    private static DutyLimit LimitingDuty(
        string unit,
        MaterialStream hot,
        MaterialStream cold,
        double hotPressure,
        double coldPressure,
        UnitContext context)
    {
        // Each side is flashed at the other feed's inlet temperature. This is the furthest it
        // could be cooled or heated.
        var hotAtColdInlet = UnitFlash.Once(unit, HotPort, hot.Package, new FlashSpec.TP(cold.Temperature, hotPressure), UnitFeeds.Fractions(hot), context);
        var coldAtHotInlet = UnitFlash.Once(unit, ColdPort, cold.Package, new FlashSpec.TP(hot.Temperature, coldPressure), UnitFeeds.Fractions(cold), context);

        var fromHot = hot.TotalMolarFlow * (hot.Enthalpy - hotAtColdInlet.Enthalpy);
        var fromCold = cold.TotalMolarFlow * (coldAtHotInlet.Enthalpy - cold.Enthalpy);
        return new DutyLimit(fromHot, fromCold);
    }

    /// <summary>
    /// A side that carries no material moves no enthalpy, so the duty is zero and that side holds
    /// its feed state at the outlet pressure. The other side keeps its enthalpy and is flashed at
    /// its own pressure drop. The specification is still enforced against the side it names.
    /// </summary>
    private static HeatExchangerReport EvaluateZero(
        string unit,
        HeatExchangerSpec spec,
        MaterialStream hot,
        MaterialStream cold,
        double hotPressure,
        double coldPressure,
        UnitContext context)
    {
        context.Cancellation.ThrowIfCancellationRequested();

        var hotIsZero = ZeroFlow.Is(hot);

        double duty;
        MaterialStream hotOut, coldOut;

        switch (spec)
        {
            case HeatExchangerSpec.HotOutletTemperature s:
                (duty, hotOut, coldOut) = SpecifiedTemperature(
                    unit, hot, HotPort, s.Temperature, hotPressure, cold, ColdPort, coldPressure, true, context);
                break;

            // The specified side is the cold one here, so its outlet comes back first.
            case HeatExchangerSpec.ColdOutletTemperature s:
                (duty, coldOut, hotOut) = SpecifiedTemperature(
                    unit, cold, ColdPort, s.Temperature, coldPressure, hot, HotPort, hotPressure, false, context);
                break;

            case HeatExchangerSpec.Duty s:
                // The port reported is the side with no flow.
                ZeroFlow.RejectDuty(unit, hotIsZero ? HotPort : ColdPort, s.Power);
                duty = 0.0;
                hotOut = PassThrough(unit, HotPort, hot, hotPressure, context);
                coldOut = PassThrough(unit, ColdPort, cold, coldPressure, context);
                break;

            // With one side empty, no conductance can move heat, so the duty is zero whatever UA
            // was requested.
            case HeatExchangerSpec.Ua:
                duty = 0.0;
                hotOut = PassThrough(unit, HotPort, hot, hotPressure, context);
                coldOut = PassThrough(unit, ColdPort, cold, coldPressure, context);
                break;

            default:
                throw new UnitOperationException(unit, HotPort, unit + " has no calculation for spec " + spec.GetType().Name + ".");
        }

        return ZeroReport(duty, hot, cold, hotOut, coldOut);
    }

    private static (double Duty, MaterialStream SpecifiedOut, MaterialStream OtherOut) SpecifiedTemperature(
        string unit,
        MaterialStream specified,
        string specifiedPort,
        double temperature,
        double specifiedPressure,
        MaterialStream other,
        string otherPort,
        double otherPressure,
        bool heatFromSpecified,
        UnitContext context)
    {
        // With the named side empty, its outlet takes the requested temperature, and the side with
        // flow passes through.
        if (ZeroFlow.Is(specified))
            return (0.0, ZeroFlow.At(specified, temperature, specifiedPressure), PassThrough(unit, otherPort, other, otherPressure, context));

        // Exact equality is intended. Only an untouched temperature and pressure skip the flash.
        // At this point the specified side carries flow, so the other side is the one with none.
        if (temperature == specified.Temperature && specifiedPressure == specified.Pressure)
            return (0.0, PassThrough(unit, specifiedPort, specified, specifiedPressure, context), ZeroFlow.At(other, other.Temperature, otherPressure));

        var spec = new FlashSpec.TP(temperature, specifiedPressure);
        var equilibrium = UnitFlash.Once(unit, specifiedPort, specified.Package, spec, UnitFeeds.Fractions(specified), context);
        var enthalpy = equilibrium.Enthalpy;

        var duty = heatFromSpecified
            ? specified.TotalMolarFlow * (specified.Enthalpy - enthalpy)
            : specified.TotalMolarFlow * (enthalpy - specified.Enthalpy);

        // The warm side must cool and the cold side must heat, so a derived duty of the wrong sign
        // is an inconsistent specification and is rejected rather than reported as a zero duty that
        // passes the stream through unchanged.
        ZeroFlow.RejectDerivedDuty(unit, otherPort, duty, specified);

        // The duty returned is zero because the other side carries no material. The derived duty
        // above is used only for its sign check.
        return (0.0, MaterialStream.Adopt(specified.Package, equilibrium, UnitFeeds.Flows(specified), enthalpy, spec),
            ZeroFlow.At(other, other.Temperature, otherPressure));
    }

    /// <summary>
    /// A side that carries no material keeps its feed temperature at the outlet pressure. A side
    /// whose pressure is unchanged is adopted from its own state without re-entering the solver;
    /// any other side is flashed at its inlet enthalpy and outlet pressure.
    /// </summary>
    private static MaterialStream PassThrough(string unit, string port, MaterialStream inlet, double outletPressure, UnitContext context)
    {
        if (ZeroFlow.Is(inlet))
            return ZeroFlow.At(inlet, inlet.Temperature, outletPressure);

        // Exact equality skips the solver only when the pressure drop is exactly zero.
        if (outletPressure == inlet.Pressure)
            return MaterialStream.Adopt(inlet.Package, inlet.Equilibrium, UnitFeeds.Flows(inlet), inlet.Enthalpy, inlet.Spec);

        var spec = new FlashSpec.PH(outletPressure, inlet.Enthalpy);
        var equilibrium = UnitFlash.Once(unit, port, inlet.Package, spec, UnitFeeds.Fractions(inlet), context);
        return MaterialStream.Adopt(inlet.Package, equilibrium, UnitFeeds.Flows(inlet), inlet.Enthalpy, spec);
    }

    /// <summary>The report of a zero-flow evaluation, with no phase change, no zones and zero integrated UA.</summary>
    private static HeatExchangerReport ZeroReport(double duty, MaterialStream hot, MaterialStream cold, MaterialStream hotOut, MaterialStream coldOut)
    {
        var hotInletApproach = hot.Temperature - coldOut.Temperature;
        var hotOutletApproach = hotOut.Temperature - cold.Temperature;
        // Only the two ends are compared, because a zero-flow report has no zone profile.
        var minimum = Math.Min(hotInletApproach, hotOutletApproach);

        var result = new UnitResult(new PortFeed<MaterialStream>[]
        {
            new(HotPort, new[] { hotOut }),
            new(ColdPort, new[] { coldOut })
        }, [], []);

        return new HeatExchangerReport(result, duty, hotInletApproach, hotOutletApproach, minimum,
            false, 0,
            ExchangerZones.CounterCurrentLmtd(hot.Temperature, coldOut.Temperature, hotOut.Temperature, cold.Temperature),
            0.0);
    }

    #endregion

    private readonly record struct Side(
        PhaseEquilibrium Equilibrium,
        double Enthalpy,
        FlashSpec Spec);

    private readonly record struct DutyLimit(
        double FromHot,
        double FromCold)
    {
        /// <summary>
        /// The smaller of the two side limits binds. A tie names the hot port.
        /// </summary>
        public double Value => Math.Min(FromHot, FromCold);

        public string Port => FromHot <= FromCold ? HotPort : ColdPort;
    }
}
