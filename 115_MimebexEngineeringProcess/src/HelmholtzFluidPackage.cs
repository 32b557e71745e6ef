/*
 * Wraps a residual Helmholtz equation of state as a fluid package. The constructor builds one
 * flash solver from the given or automatic options and exposes component names in the equation of
 * state's order, while viscosity, thermal conductivity and interfacial tension go to separate
 * models, defaulting to LBC, Pedersen and parachor. Static factories pick components from a
 * model's own catalogue, the component database or given records, build the equation of state for
 * GERG-2008, EOS-CG or CPA, and pass the transport models and options through unchanged. Flash
 * calls check the composition length and delegate to the solver, and the two-phase view builds a
 * new package around the same model objects.
 */
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Helmholtz;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Engineering.Thermodynamics.Properties.Conductivity;
using Mimebex.Engineering.Thermodynamics.Properties.InterfacialTension;
using Mimebex.Engineering.Thermodynamics.Properties.Viscosity;

namespace Mimebex.Engineering.Process;

/// <summary>
/// A fluid package from a multiparameter residual Helmholtz model, plus one
/// transport model per property class.
/// </summary>
public sealed class HelmholtzFluidPackage : IFluidPackage, ITwoPhasePackage
{
    /// <summary>
    /// Every field is assigned once in the constructor, so a package and the two-phase packages
    /// derived from it share these model objects.
    /// </summary>
    private readonly HelmholtzEoS _eos;
    private readonly HelmholtzFlash _flash;
    /// <summary>
    /// Kept so PhaseCap can report MaxPhases; the flash solver receives the same options.
    /// </summary>
    private readonly FlashOptions _options;
    private readonly IViscosityModel _viscosity;
    private readonly IThermalConductivityModel _conductivity;
    private readonly IInterfacialTensionModel _tension;

    public HelmholtzFluidPackage(HelmholtzEoS eos,
        IViscosityModel? viscosity = null, IThermalConductivityModel? conductivity = null,
        IInterfacialTensionModel? tension = null, FlashOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(eos);
        _eos = eos;

        // A null options argument means FlashOptions.Auto; the solver is built once here and
        // reused by every Flash and FlashPVFNear call.
        _options = options ?? FlashOptions.Auto;
        _flash = new HelmholtzFlash(eos, _options);
        // Names are copied into an array in the equation of state's component order, which is the
        // order every composition passed to Flash must follow.
        Components = Array.AsReadOnly(eos.Components.Select(c => c.Name).ToArray());

        // Each null transport argument is replaced by its default model independently, so callers
        // may override one property and keep the others.
        _viscosity = viscosity ?? new LBCViscosity();
        _conductivity = conductivity ?? new PedersenThermalConductivity();
        _tension = tension ?? new ParachorInterfacialTension();
    }

    // ---- model catalogue ------------------------------------------------------------------

    /// <summary>The GERG-2008 natural-gas reference mixture (Kunz &amp; Wagner, 2012).</summary>
    public static HelmholtzFluidPackage Gerg2008(
        IReadOnlyList<string> componentNames,
        IViscosityModel? viscosity = null, IThermalConductivityModel? conductivity = null,
        IInterfacialTensionModel? tension = null, FlashOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(componentNames);
        // Components come from the GERG-2008 model's own list, and the same component array goes
        // to both the model and the equation of state.
        var components = Mimebex.Engineering.Thermodynamics.Helmholtz.Gerg2008.Components(componentNames);
        var eos = new HelmholtzEoS(
            new Mimebex.Engineering.Thermodynamics.Helmholtz.Gerg2008(components), components);
        return new HelmholtzFluidPackage(eos, viscosity, conductivity, tension, options);
    }

    /// <summary>The EOS-CG residual Helmholtz model.</summary>
    public static HelmholtzFluidPackage EosCg(
        IReadOnlyList<string> componentNames,
        IViscosityModel? viscosity = null, IThermalConductivityModel? conductivity = null,
        IInterfacialTensionModel? tension = null, FlashOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(componentNames);
        // As for GERG-2008, but the names are resolved through the EOS-CG model's own list.
        var components = Mimebex.Engineering.Thermodynamics.Helmholtz.EosCg.Components(componentNames);
        var eos = new HelmholtzEoS(
            new Mimebex.Engineering.Thermodynamics.Helmholtz.EosCg(components), components);
        return new HelmholtzFluidPackage(eos, viscosity, conductivity, tension, options);
    }

    /// <summary>
    /// CPA (Kontogeorgis &amp; Folas, 2010) — the SRK cubic plus Wertheim association, for the
    /// substances named in <paramref name="componentNames"/>, looked up in the component database.
    /// </summary>
    public static HelmholtzFluidPackage Cpa(
        IReadOnlyList<string> componentNames,
        IViscosityModel? viscosity = null, IThermalConductivityModel? conductivity = null,
        IInterfacialTensionModel? tension = null, FlashOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(componentNames);
        // CPA resolves the names through ComponentDatabase instead of a model-specific list;
        // ToArray copies the caller's list first.
        var components = ComponentDatabase.Get(componentNames.ToArray());
        var eos = new HelmholtzEoS(new Mimebex.Engineering.Thermodynamics.Helmholtz.Cpa(components), components);
        return new HelmholtzFluidPackage(eos, viscosity, conductivity, tension, options);
    }

    /// <summary>Same as the names-overload, from already-built <see cref="Component"/> records.</summary>
    public static HelmholtzFluidPackage Cpa(
        IReadOnlyList<Component> components,
        IViscosityModel? viscosity = null, IThermalConductivityModel? conductivity = null,
        IInterfacialTensionModel? tension = null, FlashOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(components);
        // An empty list is rejected here before any model is built.
        if (components.Count == 0)
            throw new ArgumentException("A fluid package needs at least one component.", nameof(components));
        var array = new Component[components.Count];
        // Copying into a new array means later changes to the caller's list cannot reach the model
        // or the equation of state.
        for (var i = 0; i < array.Length; i++) array[i] = components[i];
        var eos = new HelmholtzEoS(new Mimebex.Engineering.Thermodynamics.Helmholtz.Cpa(array), array);
        return new HelmholtzFluidPackage(eos, viscosity, conductivity, tension, options);
    }

    public IReadOnlyList<string> Components { get; }
    public HelmholtzEoS EquationOfState => _eos;

    /// <summary>
    /// The phase cap of this package's flash options. The interface default is null.
    /// </summary>
    public int? PhaseCap => _options.MaxPhases;

    /// <summary>
    /// A null spec throws, and a composition whose length differs from the component count throws
    /// before the solver is called; the optional guess is passed through as given.
    /// </summary>
    public PhaseEquilibrium Flash(FlashSpec spec, ReadOnlySpan<double> z, FlashGuess? guess = null)
    {
        ArgumentNullException.ThrowIfNull(spec);
        if (z.Length != Components.Count)
            throw new ArgumentException(
                $"Composition has {z.Length} values for {Components.Count} components.", nameof(z));
        return _flash.Calculate(spec, z, guess);
    }

    /// <summary>
    /// Solves a (P, V/F) flash near a KNOWN temperature; see
    /// <see cref="IFluidPackage.FlashPVFNear"/>. The Helmholtz flash handles it directly.
    /// </summary>
    public PhaseEquilibrium FlashPVFNear(double pressure, double beta,
        ReadOnlySpan<double> z, double temperature, IReadOnlyList<double>? k = null)
        => _flash.CalculatePVFNear(pressure, beta, z, temperature, k);

    /// <summary>
    /// Each transport call hands this package's model and the phase to PhaseTransport, which
    /// computes the value.
    /// </summary>
    public double Viscosity(EquilibriumPhase phase) => PhaseTransport.Viscosity(_viscosity, phase);
    public double ThermalConductivity(EquilibriumPhase phase) =>
        PhaseTransport.ThermalConductivity(_conductivity, phase);
    /// <summary>
    /// The two-phase view below creates a new package on every access, with the same equation of
    /// state and transport models and FlashOptions.TwoPhase in place of this package's options.
    /// </summary>
    public double InterfacialTension(PhaseEquilibrium equilibrium) =>
        PhaseTransport.InterfacialTension(_tension, equilibrium);

    // Same equation of state, two-phase cap. The transport models travel with it.
    IFluidPackage ITwoPhasePackage.TwoPhase => new HelmholtzFluidPackage(
        _eos, _viscosity, _conductivity, _tension, FlashOptions.TwoPhase);
}
