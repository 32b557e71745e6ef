using System.Runtime.CompilerServices;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Process;

/// <summary>
/// One phase inside a <see cref="MaterialStream"/>, reported flowing rather than as a fraction of moles.
/// </summary>
/// <param name="Kind">Whether this phase is vapour, liquid or a free water layer.</param>
/// <param name="Fraction">The fraction of the total moles of the stream in this phase.</param>
/// <param name="MolecularWeight">The average molecular weight of this phase, [kg/mol].</param>
/// <param name="Density">The mass density of this phase, [kg/m³].</param>
/// <param name="Viscosity">The dynamic viscosity of this phase, [Pa·s].</param>
/// <param name="ThermalConductivity">The thermal conductivity of this phase, [W/m/K].</param>
public sealed record MaterialPhase(
    PhaseKind Kind,
    double Fraction,
    double MolecularWeight,
    double Density,
    double Viscosity,
    double ThermalConductivity)
{
    /// <summary>The moles of this stream that are in this phase, [mol/s].</summary>
    public double MolarFlow { get; init; }

    /// <summary>The mass flow of this phase, [kg/s].</summary>
    public double MassFlow { get; init; }

    /// <summary>The volumetric flow of this phase at its own temperature and pressure, [m³/s].</summary>
    public double VolumetricFlow { get; init; }
}

/// <summary>
/// A continuous stream of fluid crossing a unit's boundary: a <see cref="FlashSpec"/> state together
/// with its feed flows, with every property read off the stream's own flash, so a property can never be
/// asked of a state the package did not establish.
/// </summary>
/// <remarks>
/// A stream is immutable, referentially transparent, and carries its equilibrium, so
/// <see cref="IFluidPackage.Flash"/> is not invoked for any of its properties after it is built.
/// <para>
/// Mass, volume, viscosity and phase properties follow the equilibrium: they describe the phases the
/// stream actually has at its own state, not a phase fixed by the caller. Independent variables and
/// specifications describe the solved operating state.
/// </para>
/// Energy is reported per mole of the total stream, in J/mol: build a <see cref="FlashSpec.PH"/> from a
/// heat rate divided by <see cref="TotalMolarFlow"/>.
/// </remarks>
public sealed record MaterialStream
{
    /// <summary>
    /// The raw array behind MoleFractions. MassFlow, Equals and GetHashCode read it directly. It is
    /// the same instance the read-only wrapper exposes, so it must never be written after
    /// construction.
    /// </summary>
    private readonly double[] _moleFractions;

    /// <summary>The property package that found this stream's state.</summary>
    public IFluidPackage Package { get; }

    /// <summary>The temperature the flash settled at — this stream's state — [K].</summary>
    public double Temperature { get; }

    /// <summary>The pressure the flash held this stream at — its state — [Pa].</summary>
    public double Pressure { get; }

    /// <summary>The component molar flows of this stream, [mol/s], aligned with <see cref="Package"/>'s components.</summary>
    public IReadOnlyList<double> MolarFlows { get; }

    /// <summary>The total molar flow of this stream, [mol/s].</summary>
    public double TotalMolarFlow { get; }

    /// <summary>The feed composition, summing to one.</summary>
    public IReadOnlyList<double> MoleFractions { get; }

    /// <summary>The molar enthalpy of this stream, [J/mol], measured from the package's reference state.</summary>
    public double Enthalpy { get; }

    /// <summary>The equilibrium this stream is in: the phases it actually has, and its properties.</summary>
    public PhaseEquilibrium Equilibrium { get; }

    /// <summary>The specification that determined this stream — what its <see cref="Enthalpy"/> describes.</summary>
    public FlashSpec Spec { get; }

    /// <summary>The total mass flow of this stream, [kg/s].</summary>
    public double MassFlow => TotalMolarFlow * FeedWeight.MolecularWeight(Equilibrium, _moleFractions);

    /// <summary>The total volumetric flow of the phases present at <see cref="Temperature"/>, <see cref="Pressure"/>, [m³/s].</summary>
    public double VolumetricFlow => TotalMolarFlow * Equilibrium.MolarVolume;

    /// <summary>The phases present in this stream, each with its flow, weight, density and transport properties.</summary>
    /// <exception cref="ConvergenceException">A phase's molar volume is not a positive finite number.</exception>
    public IReadOnlyList<MaterialPhase> Phases
    {
        // This is rebuilt on every read, and each read calls the package's viscosity and
        // conductivity once per phase. Cache the result if you read it in a loop.
        get
        {
            var phases = Equilibrium.Phases;
            var result = new MaterialPhase[phases.Count];

            for (var i = 0; i < phases.Count; i++)
            {
                var phase = phases[i];
                // The phase's share of the stream's moles. For example, a fraction of 0.25 in a 4
                // mol/s stream gives 1 mol/s. At a molecular weight of 0.018 kg/mol that is 0.018
                // kg/s.
                var molarFlow = phase.Fraction * TotalMolarFlow;
                var volume = phase.State.MolarVolume;

                // Written as !(volume > 0) so that NaN is rejected along with zero and negative
                // values. Without this, a bad phase would report a NaN or zero volumetric flow
                // instead of failing.
                if (!(volume > 0) || !double.IsFinite(volume))
                    throw new ConvergenceException(
                        $"Phase {phase.Kind} needs a positive finite molar volume to report a volumetric flow.");

                result[i] = new MaterialPhase(
                        phase.Kind,
                        phase.Fraction,
                        phase.MolecularWeight,
                        phase.Density,
                        Package.Viscosity(phase),
                        Package.ThermalConductivity(phase))
                    {
                        MolarFlow = molarFlow,
                        MassFlow = molarFlow * phase.MolecularWeight,
                        VolumetricFlow = molarFlow * volume,
                    };
            }

            return result;
        }
    }

    /// <summary>The interfacial tension between this stream's liquid and vapour, [N/m]; zero when either is missing.</summary>
    public double InterfacialTension => Package.InterfacialTension(Equilibrium);

    /// <summary>
    /// Builds a stream at a given temperature and pressure from its component molar flows — the natural
    /// input for a material balance. The composition is their normalisation.
    /// </summary>
    public static MaterialStream FromTP(
        IFluidPackage package, Quantity temperature, Quantity pressure,
        IReadOnlyList<Quantity> molarFlows)
    {
        // Flows are validated and normalised before the flash, which sees only the mole fractions,
        // never the absolute flows.
        var (flows, moleFractions) = Flows(package, molarFlows);

        var spec = new FlashSpec.TP(Si.Kelvin(temperature), Si.Pascal(pressure));
        var equilibrium = package.Flash(spec, moleFractions);

        // Temperature, pressure and enthalpy are read back from the equilibrium, not the request.
        // The spec is kept separately to record what was asked for.
        return new MaterialStream(package, equilibrium.T, equilibrium.P, flows, moleFractions, equilibrium.Enthalpy, equilibrium, spec);
    }

    /// <summary>
    /// Builds a stream at a given pressure and enthalpy from its component molar flows — the natural
    /// output of an energy balance.
    /// </summary>
    public static MaterialStream FromPH(
        IFluidPackage package, Quantity pressure, Quantity enthalpy,
        IReadOnlyList<Quantity> molarFlows)
    {
        var (flows, moleFractions) = Flows(package, molarFlows);

        var spec = new FlashSpec.PH(Si.Pascal(pressure), Si.JoulePerMole(enthalpy));
        var equilibrium = package.Flash(spec, moleFractions);

        // For a PH flash the temperature exists only as the equilibrium's answer, which is why it
        // is taken from there.
        return new MaterialStream(package, equilibrium.T, equilibrium.P, flows, moleFractions, equilibrium.Enthalpy, equilibrium, spec);
    }

    /// <summary>
    /// Builds a stream from its component mass flows at a given temperature and pressure, converting them
    /// to molar flows through each component's molecular weight.
    /// </summary>
    /// <param name="package">The package the stream is found in.</param>
    /// <param name="temperature">The temperature of the stream, &gt; 0.</param>
    /// <param name="pressure">The pressure of the stream, &gt; 0.</param>
    /// <param name="massFlows">The component mass flows, one per component, each not negative.</param>
    /// <returns>The stream the state found.</returns>
    public static MaterialStream FromMass(
        IFluidPackage package, Quantity temperature, Quantity pressure,
        IReadOnlyList<Quantity> massFlows)
    {
        var (kelvin, pascal) = State(temperature, pressure);
        // Values checks only the count and sign of the mass flows. The positive-total check
        // happens later, in Flows, once FromMolar reaches FromTP. So all-zero mass flows fail
        // there.
        return FromMolar(package, kelvin, pascal, StreamBasis.MolarFromMass(package, kelvin, pascal, Values(package, massFlows, Si.KilogramPerSecond, "mass flow", nameof(massFlows))));
    }

    /// <summary>
    /// Builds a stream from its total mass flow and its component mass fractions, at a given temperature
    /// and pressure.
    /// </summary>
    /// <param name="package">The package the stream is found in.</param>
    /// <param name="temperature">The temperature of the stream, &gt; 0.</param>
    /// <param name="pressure">The pressure of the stream, &gt; 0.</param>
    /// <param name="totalMassFlow">The total mass flow of the stream, not negative.</param>
    /// <param name="massFractions">The mass fractions, one per component, each in [0, 1] and summing to one.</param>
    /// <returns>The stream the state found.</returns>
    public static MaterialStream FromMassFractions(
        IFluidPackage package, Quantity temperature, Quantity pressure,
        Quantity totalMassFlow, IReadOnlyList<Quantity> massFractions)
    {
        var (kelvin, pascal) = State(temperature, pressure);
        // This checks only the count and sign of each fraction.
        var fractions = Values(package, massFractions, f => Si.MassFraction(f), "mass fraction", nameof(massFractions));
        var masses = StreamBasis.MassesFromFractions(package, Si.KilogramPerSecond(totalMassFlow), fractions);
        return FromMolar(package, kelvin, pascal, StreamBasis.MolarFromMass(package, kelvin, pascal, masses));
    }

    /// <summary>
    /// Builds a stream from its component volumetric flows at standard conditions, at a given temperature
    /// and pressure.
    /// </summary>
    /// <param name="package">The package the stream is found in.</param>
    /// <param name="temperature">The temperature of the stream, &gt; 0.</param>
    /// <param name="pressure">The pressure of the stream, &gt; 0.</param>
    /// <param name="componentVolumeFlows">The component volumetric flows at standard conditions, one per component, each not negative.</param>
    /// <param name="conditions">The standard conditions; <see cref="StandardConditions.Default"/> when not given.</param>
    /// <returns>The stream the state found.</returns>
    public static MaterialStream FromStandardVolume(
        IFluidPackage package, Quantity temperature, Quantity pressure,
        IReadOnlyList<Quantity> componentVolumeFlows, StandardConditions? conditions = null)
    {
        var (kelvin, pascal) = State(temperature, pressure);
        var standard = Values(package, componentVolumeFlows, Si.CubicMetrePerSecond, "volumetric flow", nameof(componentVolumeFlows));
        // A null conditions argument falls back to StandardConditions.Default.
        return FromMolar(package, kelvin, pascal, StreamBasis.MolarFromStandardVolume(package, standard, conditions ?? StandardConditions.Default));
    }

    /// <summary>Returns a copy of this stream flashed to another temperature, at its current pressure and flows.</summary>
    public MaterialStream WithTemperature(Quantity temperature) => FromTP(Package, temperature, Quantity.Pascal(Pressure), FlowsAsQuantities());

    /// <summary>Returns a copy of this stream flashed to another pressure, at its current temperature and flows.</summary>
    public MaterialStream WithPressure(Quantity pressure) => FromTP(Package, Quantity.Kelvin(Temperature), pressure, FlowsAsQuantities());

    /// <summary>Returns a copy of this stream at a new set of component flows, at its current temperature and pressure.</summary>
    public MaterialStream WithMolarFlows(IReadOnlyList<Quantity> molarFlows) => FromTP(Package, Quantity.Kelvin(Temperature), Quantity.Pascal(Pressure), molarFlows);

    /// <summary>Returns a copy of this stream at a new specific enthalpy, at its current pressure and flows.</summary>
    public MaterialStream WithEnthalpy(Quantity enthalpy) => FromPH(Package, Quantity.Pascal(Pressure), enthalpy, FlowsAsQuantities());

    /// <summary>Adopts flows and results already known to be consistent.</summary>
    internal static MaterialStream Adopt(
        IFluidPackage package, PhaseEquilibrium equilibrium, ReadOnlySpan<double> molarFlows,
        double molarEnthalpy, FlashSpec spec)
    {
        // Unlike the public builders, this does not flash. The equilibrium, flows and enthalpy are
        // trusted to describe the same state, and only their shapes and finiteness are checked.
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(equilibrium);
        ArgumentNullException.ThrowIfNull(spec);
        if (!double.IsFinite(molarEnthalpy))
            throw new ArgumentOutOfRangeException(nameof(molarEnthalpy), molarEnthalpy, "Molar enthalpy must be finite.");

        // CopyFlows also rejects non-finite flows and a zero total, so the stored fractions always
        // come from dividing by a positive total.
        var (flows, moleFractions) = CopyFlows(package, molarFlows);
        // Temperature and pressure come from the equilibrium, while the enthalpy is the one passed
        // in, not the equilibrium's own.
        return new MaterialStream(package, equilibrium.T, equilibrium.P, flows, moleFractions,
                                  molarEnthalpy, equilibrium, spec);
    }

    /// <summary>Adopts known results for a stream with no flow.</summary>
    /// <remarks>
    /// The component count and finiteness of the supplied values are checked. The phase identity,
    /// enthalpy and specification are not checked against each other.
    /// </remarks>
    internal static MaterialStream AdoptZero(
        IFluidPackage package, PhaseEquilibrium equilibrium, ReadOnlySpan<double> moleFractions,
        double molarEnthalpy, FlashSpec spec, double? temperature = null, double? pressure = null)
    {
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(equilibrium);
        ArgumentNullException.ThrowIfNull(spec);

        if (moleFractions.Length != package.Components.Count)
            throw new ArgumentException(
                $"Expected {package.Components.Count} mole fractions and got {moleFractions.Length}.",
                nameof(moleFractions));

        if (!double.IsFinite(molarEnthalpy))
            throw new ArgumentOutOfRangeException(nameof(molarEnthalpy), molarEnthalpy, "Molar enthalpy must be finite.");

        // An explicit temperature or pressure overrides the equilibrium's. Both are validated
        // after the override is applied.
        var kelvin = temperature ?? equilibrium.T;
        var pascal = pressure ?? equilibrium.P;

        // The negated comparison also catches NaN, which a plain kelvin <= 0 test would let
        // through.
        if (!(kelvin > 0) || !double.IsFinite(kelvin))
            throw new ArgumentOutOfRangeException(nameof(temperature), kelvin, "Temperature must be finite and positive, [K].");
        if (!(pascal > 0) || !double.IsFinite(pascal))
            throw new ArgumentOutOfRangeException(nameof(pressure), pascal, "Pressure must be finite and positive, [Pa].");

        var fractions = new double[moleFractions.Length];
        var sum = 0.0;

        for (var i = 0; i < fractions.Length; i++)
        {
            var value = moleFractions[i];
            if (!double.IsFinite(value) || value < 0)
                throw new ArgumentOutOfRangeException(nameof(moleFractions), value,
                                                      $"Mole fraction of {package.Components[i]} must be finite and non-negative.");
            fractions[i] = value;
            sum += value;
        }

        // This is a tolerance, not a renormalisation: fractions summing to 0.9999995 are accepted
        // and stored exactly as given.
        if (Math.Abs(sum - 1) > 1e-6)
            throw new ArgumentException($"Mole fractions must sum to 1, got {sum:G10}.", nameof(moleFractions));

        // The flow array is all zeros, so TotalMolarFlow, MassFlow, VolumetricFlow and every phase
        // flow are zero. Phases still throws if a phase's molar volume is not positive.
        return new MaterialStream(package, kelvin, pascal, new double[fractions.Length], fractions,
                                  molarEnthalpy, equilibrium, spec);
    }

    /// <summary>
    /// The plain values are wrapped back into quantities so that FromTP's count, sign and
    /// positive-total checks apply to every builder.
    /// </summary>
    private static MaterialStream FromMolar(IFluidPackage package, double kelvin, double pascal, double[] molarFlows)
    {
        var quantities = new Quantity[molarFlows.Length];
        for (var i = 0; i < molarFlows.Length; i++) quantities[i] = Quantity.MolePerSecond(molarFlows[i]);

        return FromTP(package, Quantity.Kelvin(kelvin), Quantity.Pascal(pascal), quantities);
    }

    private static (double Kelvin, double Pascal) State(Quantity temperature, Quantity pressure) => (Si.Kelvin(temperature), Si.Pascal(pressure));

    /// <summary>Converts one quantity per component to plain values, checking the count and that none is negative.</summary>
    private static double[] Values(
        IFluidPackage package, IReadOnlyList<Quantity> quantities, Func<Quantity, double> convert,
        string what, string parameterName)
    {
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(quantities);

        // Flows must line up one-to-one with Package.Components. A length mismatch would silently
        // misassign components, so it is rejected.
        if (quantities.Count != package.Components.Count)
            throw new ArgumentException(
                $"Expected {package.Components.Count} {what}s, one per component, and got {quantities.Count}.",
                parameterName);

        var values = new double[quantities.Count];
        for (var i = 0; i < values.Length; i++)
        {
            var value = convert(quantities[i]);
            if (value < 0)
                throw new ArgumentOutOfRangeException(parameterName, value,
                                                      $"{what} of {package.Components[i]} must be non-negative.");
            values[i] = value;
        }

        return values;
    }

    private Quantity[] FlowsAsQuantities()
    {
        var result = new Quantity[MolarFlows.Count];
        for (var i = 0; i < result.Length; i++) result[i] = Quantity.MolePerSecond(MolarFlows[i]);
        return result;
    }

    private static (double[] Flows, double[] Fractions) CopyFlows(IFluidPackage package, ReadOnlySpan<double> molarFlows)
    {
        if (molarFlows.Length != package.Components.Count)
            throw new ArgumentException(
                $"Expected {package.Components.Count} molar flows, one per component, and got {molarFlows.Length}.",
                nameof(molarFlows));

        var flows = new double[molarFlows.Length];
        var total = 0.0;

        for (var i = 0; i < flows.Length; i++)
        {
            var value = molarFlows[i];
            if (!double.IsFinite(value) || value < 0)
                throw new ArgumentOutOfRangeException(nameof(molarFlows), value,
                                                      $"Molar flow of {package.Components[i]} must be finite and non-negative.");
            flows[i] = value;
            total += value;
        }

        // The total must be positive because the next loop divides by it. An all-zero flow set
        // fails here rather than producing NaN fractions.
        if (!(total > 0))
            throw new ArgumentException("Total molar flow must be positive.", nameof(molarFlows));

        var fractions = new double[flows.Length];
        for (var i = 0; i < flows.Length; i++) fractions[i] = flows[i] / total;

        return (flows, fractions);
    }

    /// <summary>Converts one quantity per component to molar flows, checking the count and that none is negative.</summary>
    private static (double[] Flows, double[] Fractions) Flows(IFluidPackage package, IReadOnlyList<Quantity> molarFlows)
    {
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(molarFlows);

        if (molarFlows.Count != package.Components.Count)
            throw new ArgumentException(
                $"Expected {package.Components.Count} molar flows, one per component, and got {molarFlows.Count}.",
                nameof(molarFlows));

        var flows = new double[molarFlows.Count];

        for (var i = 0; i < flows.Length; i++)
        {
            var value = Si.MolePerSecond(molarFlows[i]);
            if (value < 0)
                throw new ArgumentOutOfRangeException(nameof(molarFlows), value,
                                                      $"Molar flow of {package.Components[i]} must be non-negative.");
            flows[i] = value;
        }

        // For example, flows of 1 and 3 give a total of 4 and fractions of 0.25 and 0.75.
        var total = Sum(flows);
        if (!(total > 0))
            throw new ArgumentException("Total molar flow must be positive.", nameof(molarFlows));

        var fractions = new double[flows.Length];
        for (var i = 0; i < flows.Length; i++) fractions[i] = flows[i] / total;

        return (flows, fractions);
    }

    private static double Sum(double[] values)
    {
        var sum = 0.0;
        foreach (var value in values) sum += value;
        return sum;
    }

    /// <summary>
    /// The arrays are stored without copying; Array.AsReadOnly only wraps them. Every caller must
    /// pass arrays that nothing else keeps or later writes.
    /// </summary>
    internal MaterialStream(
        IFluidPackage package, double temperature, double pressure,
        double[] molarFlows, double[] moleFractions, double enthalpy,
        PhaseEquilibrium equilibrium, FlashSpec spec)
    {
        ArgumentNullException.ThrowIfNull(spec);

        Package = package;
        Temperature = temperature;
        Pressure = pressure;
        MolarFlows = Array.AsReadOnly(molarFlows);
        _moleFractions = moleFractions;
        MoleFractions = Array.AsReadOnly(moleFractions);
        // The total is always recomputed from the flows, never passed in, so it cannot disagree
        // with MolarFlows.
        TotalMolarFlow = Sum(molarFlows);
        Enthalpy = enthalpy;
        Equilibrium = equilibrium;
        Spec = spec;
    }

    /// <summary>
    /// This replaces the record's generated equality, which would compare the arrays and wrappers
    /// by reference. The package is compared by reference, and the doubles by double.Equals, under
    /// which NaN equals NaN.
    /// </summary>
    public bool Equals(MaterialStream? other)
        => other is not null
           && (ReferenceEquals(this, other)
               || (ReferenceEquals(Package, other.Package)
                   && Temperature.Equals(other.Temperature)
                   && Pressure.Equals(other.Pressure)
                   && Enthalpy.Equals(other.Enthalpy)
                   && TotalMolarFlow.Equals(other.TotalMolarFlow)
                   && Same(MolarFlows, other.MolarFlows)
                   && Same(_moleFractions, other._moleFractions)
                   && Spec.Equals(other.Spec)
                   && Equilibrium.Equals(other.Equilibrium)));

    /// <summary>
    /// This must hash exactly what Equals compares. RuntimeHelpers.GetHashCode matches the
    /// reference comparison of Package, and the element count is mixed in before the values.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(RuntimeHelpers.GetHashCode(Package));
        hash.Add(Temperature);
        hash.Add(Pressure);
        hash.Add(Enthalpy);
        hash.Add(TotalMolarFlow);
        Add(ref hash, MolarFlows);
        Add(ref hash, _moleFractions);
        hash.Add(Spec);
        hash.Add(Equilibrium);
        return hash.ToHashCode();
    }

    /// <summary>
    /// Used for MolarFlows, which is exposed only as a read-only list.
    /// </summary>
    private static bool Same(IReadOnlyList<double> left, IReadOnlyList<double> right)
    {
        if (left.Count != right.Count) return false;
        for (var i = 0; i < left.Count; i++) if (!left[i].Equals(right[i])) return false;
        return true;
    }

    /// <summary>
    /// Used for the mole-fraction array, which is compared element by element with the same
    /// double.Equals rule as above.
    /// </summary>
    private static bool Same(double[] left, double[] right)
    {
        if (left.Length != right.Length) return false;
        for (var i = 0; i < left.Length; i++) if (!left[i].Equals(right[i])) return false;
        return true;
    }

    private static void Add(ref HashCode hash, IReadOnlyList<double> values)
    {
        hash.Add(values.Count);
        foreach (var value in values) hash.Add(value);
    }

    private static void Add(ref HashCode hash, double[] values)
    {
        hash.Add(values.Length);
        foreach (var value in values) hash.Add(value);
    }
}
