/*
 * Models a valve with one material inlet and one material outlet, whose outlet pressure is either
 * set directly or given as a drop from the inlet pressure. RunCore resolves the outlet pressure,
 * passes it to PassivePressure.RejectRise and takes a Joule–Thomson value from the inlet
 * equilibrium. It then follows one of three paths: zero flow, zero drop, where the inlet is
 * adopted unchanged, or a pressure–enthalpy flash at the inlet enthalpy through UnitFlash.Once.
 * The report holds the outlet stream and the temperature change across the valve. ValveSpec checks
 * the outlet pressure when it is resolved, and ZeroFlow gathers the helpers used for streams with
 * no flow.
 */
namespace Mimebex.Engineering.Process.UnitOps;

using System.Runtime.CompilerServices;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

public sealed class Valve : IUnitOperation
{
    public const string InletPort = "in";
    public const string OutletPort = "out";

    /// <summary>
    /// The name is validated by SpecRules.UnitName before the spec is null-checked, so a bad name
    /// is reported even when the spec is also null.
    /// </summary>
    public Valve(
        string name,
        ValveSpec spec)
    {
        Name = SpecRules.UnitName(name);
        ArgumentNullException.ThrowIfNull(spec);

        Spec = spec;
        Inlets =
        [
            new Port(InletPort, PortKind.Material, PortCount.Exactly(1)),
        ];
        Outlets =
        [
            new Port(OutletPort, PortKind.Material, PortCount.Exactly(1)),
        ];
    }

    public string Name { get; }
    public IReadOnlyList<Port> Inlets { get; }
    public IReadOnlyList<Port> Outlets { get; }
    public ValveSpec Spec { get; }

    /// <summary>
    /// The explicit interface member forwards to the typed Run, so every path goes through the same
    /// UnitFailures wrapper.
    /// </summary>
    UnitResult IUnitOperation.Run(
        UnitInputs inlets,
        UnitContext context)
    {
        return Run(inlets, context);
    }

    public ValveReport Run(
        UnitInputs inlets,
        UnitContext context)
    {
        // Any failure inside RunCore is routed through UnitFailures.Call, with the outlet port
        // named as the place it happened.
        return UnitFailures.Call(
            Name,
            OutletPort,
            () => RunCore(inlets, context));
    }

    /// <summary>
    /// This convenience overload wraps the stream as the single "in" feed, and when no context is
    /// given it builds a fresh UnitContext for this call.
    /// </summary>
    public ValveReport Run(
        MaterialStream inlet,
        UnitContext? context = null)
    {
        ArgumentNullException.ThrowIfNull(inlet);
        return Run(
            UnitInputs.Single(InletPort, inlet),
            context ?? new UnitContext());
    }

    private ValveReport RunCore(
        UnitInputs inlets,
        UnitContext context)
    {
        var inlet = UnitFeeds.Single(
            Name,
            Inlets,
            inlets,
            context,
            InletPort);

        // For example, a 50 000 Pa drop on a 300 000 Pa inlet resolves to 250 000 Pa.
        var outlet = Spec.Resolve(inlet.Pressure, Name);
        PassivePressure.RejectRise(Name, OutletPort, outlet, inlet.Pressure, false);
        // This value is taken before the branches, so it is reported on every path, including zero
        // flow.
        var jouleThomson = SinglePhase.JouleThomson(inlet.Equilibrium);

        MaterialStream result;
        // The zero-flow test comes first, so a zero-flow stream with zero drop still takes this
        // path rather than the adoption below.
        if (ZeroFlow.Is(inlet))
        {
            // The two branches that skip UnitFlash.Once miss the cancellation check it makes, so
            // they check here themselves.
            context.Cancellation.ThrowIfCancellationRequested();

            // The temperature is kept at the inlet's, and only the pressure changes.
            result = ZeroFlow.At(inlet, inlet.Temperature, outlet);
        }
        else if (outlet == inlet.Pressure)
        {
            // A zero drop is the identity: the inlet is adopted as the outlet without re-solving its enthalpy.
            context.Cancellation.ThrowIfCancellationRequested();

            // Storing the inlet equilibrium under the outlet port keeps the warm-start cache
            // filled just as a flash would, so a later run that does flash starts from it.
            context.WarmStart?.Set(OutletPort, FlashGuess.From(inlet.Equilibrium));
            result = MaterialStream.Adopt(inlet.Package, inlet.Equilibrium, UnitFeeds.Flows(inlet), inlet.Enthalpy, inlet.Spec);
        }
        else
        {
            // The test above uses exact equality, so any non-zero drop, however small, reaches
            // this flash at the outlet pressure and the inlet enthalpy.
            var spec = new FlashSpec.PH(outlet, inlet.Enthalpy);
            var equilibrium = UnitFlash.Once(
                Name,
                OutletPort,
                inlet.Package,
                spec,
                UnitFeeds.Fractions(inlet),
                context);

            // The molar flows and enthalpy are carried over from the inlet, and the PH spec is
            // recorded on the outlet stream.
            result = MaterialStream.Adopt(inlet.Package, equilibrium, UnitFeeds.Flows(inlet), inlet.Enthalpy, spec);
        }

        // The value is negative when the outlet is colder than the inlet, and 0 on the zero-drop
        // path.
        var deltaTemperature = result.Temperature - inlet.Temperature;
        var reported = new UnitResult(
            [
                new(OutletPort, [result]),
            ],
            [],
            []);
        return new(
            reported,
            deltaTemperature,
            jouleThomson);
    }
}

public sealed record ValveReport : UnitReport
{
    private readonly double deltaTemperature;
    private readonly double? jouleThomson;
    public ValveReport(
        UnitResult result,
        double deltaTemperature,
        double? jouleThomson)
        : base(result)
    {
        this.deltaTemperature = deltaTemperature;
        this.jouleThomson = jouleThomson;
    }

    public double DeltaTemperature => deltaTemperature;
    public double? JouleThomson => jouleThomson;
}

public sealed record ValveSpec
{
    /// <summary>
    /// The constructor is private, so only the two factories below create instances, and each sets
    /// exactly one of the two values.
    /// </summary>
    private ValveSpec(
        double? outletPressure,
        double? pressureDrop)
    {
        OutletPressure = outletPressure;
        PressureDrop = pressureDrop;
    }

    public double? OutletPressure { get; }
    public double? PressureDrop { get; }

    public static ValveSpec AtOutletPressure(Quantity pressure)
    {
        return new(SpecRules.PositivePressure(pressure, nameof(pressure)), null);
    }

    public static ValveSpec AtPressureDrop(Quantity drop)
    {
        return new(null, SpecRules.NonNegativeDrop(drop, nameof(drop)));
    }

    internal double Resolve(
        double inletPressure,
        string unitName)
    {
        // Because exactly one value is set, the PressureDrop value is read only when no outlet
        // pressure was given.
        var outlet = OutletPressure
            ?? inletPressure - PressureDrop!.Value;
        // Written as !(outlet > 0) so that NaN fails too. For example, a 400 000 Pa drop on a 300
        // 000 Pa inlet gives -100 000 Pa and throws here.
        if (!(outlet > 0.0))
        {
            throw new UnitOperationException(
                unitName,
                Valve.OutletPort,
                $"{unitName} outlet pressure is {outlet:G6} Pa. A valve pressure must be positive.",
                null);
        }

        return outlet;
    }
}

internal static class ZeroFlow
{
    /// <summary>
    /// Zero, negative and NaN flows all count as zero flow, because each of them fails the &gt; 0
    /// test.
    /// </summary>
    internal static bool Is(MaterialStream stream) =>
        !(stream.TotalMolarFlow > 0.0);

    /// <summary>
    /// When no spec is given, the stream is labelled with a TP spec at the given temperature and
    /// pressure.
    /// </summary>
    internal static MaterialStream At(
        MaterialStream inlet,
        double temperature,
        double pressure,
        FlashSpec? spec = null) =>
        MaterialStream.AdoptZero(
            inlet.Package,
            inlet.Equilibrium,
            UnitFeeds.Fractions(inlet),
            inlet.Enthalpy,
            spec ?? new FlashSpec.TP(temperature, pressure),
            temperature,
            pressure);

    /// <summary>
    /// Only an exact 0.0 duty passes; any other value, however small, throws.
    /// </summary>
    internal static void RejectDuty(string unit, string port, double duty)
    {
        if (duty == 0.0)
        {
            return;
        }

        throw new UnitOperationException(
            unit,
            port,
            $"{unit} duty is {duty:G6} W on port '{port}' and the molar flow is zero. A non-zero duty needs a positive flow.",
            null);
    }

    /// <summary>
    /// Accepts a derived duty on a zero-flow unit while it stays within <c>1e-9 × |F·h|</c> of the reference
    /// stream, with a 1e-4 W floor; any larger duty is passed on to <see cref="RejectDuty" />.
    /// </summary>
    internal static void RejectDerivedDuty(
        string unit,
        string port,
        double duty,
        MaterialStream reference)
    {
        // For example, a flow of 2 mol/s at -50 000 J/mol gives |F·h| = 1e5 and a scaled tolerance
        // of 1e-4 W, the same as the floor; with |F·h| = 1e6 the tolerance rises to 1e-3 W.
        var enthalpic = Math.Abs(reference.TotalMolarFlow * reference.Enthalpy);
        var tolerance = Math.Max(1e-4, 1e-9 * enthalpic);
        if (Math.Abs(duty) <= tolerance)
        {
            return;
        }

        RejectDuty(unit, port, duty);
    }

    /// <summary>
    /// This throws for any value, zero included, unlike RejectDuty, so it must only be reached once
    /// a non-zero power is known.
    /// </summary>
    internal static void RejectPower(string unit, string port, double power)
    {
        throw new UnitOperationException(
            unit,
            port,
            $"{unit} shaft power is {power:G6} W on port '{port}' and the molar flow is zero. A non-zero shaft power needs a positive flow.",
            null);
    }
}
