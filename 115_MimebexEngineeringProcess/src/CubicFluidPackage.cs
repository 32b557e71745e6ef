using Mimebex.Engineering.Process.Fluids;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Eos.Builders;
using Mimebex.Engineering.Thermodynamics.Eos.Construction;
using Mimebex.Engineering.Thermodynamics.Eos.Kij;
using Mimebex.Engineering.Thermodynamics.Eos.VolumeTranslation;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Mixing;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Engineering.Thermodynamics.Properties.Conductivity;
using Mimebex.Engineering.Thermodynamics.Properties.InterfacialTension;
using Mimebex.Engineering.Thermodynamics.Properties.Viscosity;
using System.Collections.Concurrent;
using PengRobinsonAlpha = Mimebex.Engineering.Thermodynamics.Eos.Alpha.PengRobinsonAlpha;
using GraboskiDaubertAlpha = Mimebex.Engineering.Thermodynamics.Eos.Alpha.GraboskiDaubertAlpha;

namespace Mimebex.Engineering.Process;

/// <summary>Assembles a cubic <see cref="IFluidPackage"/> from components and binary interaction parameters.</summary>
public sealed class CubicFluidPackage : IFluidPackage, ITwoPhasePackage
{
    /// <summary>
    /// Shared by every package built without its own transport models, so one instance serves many
    /// packages at once.
    /// </summary>
    private static readonly IViscosityModel DefaultViscosity = new LBCViscosity();
    private static readonly IThermalConductivityModel DefaultConductivity = new PedersenThermalConductivity();
    private static readonly IInterfacialTensionModel DefaultTension = new ParachorInterfacialTension();

    /// <summary>Bound on retained compositions, so a long sweep cannot outgrow memory.</summary>
    internal const int DefaultFlashCacheLimit = 512;

    /// <summary>
    /// Counts retained calculators; it never exceeds FlashCacheLimit, because eviction runs before
    /// each insert.
    /// </summary>
    internal int FlashCacheCount => _flashes.Count;

    internal int FlashCacheLimit { get; init; } = DefaultFlashCacheLimit;

    private readonly CubicEoS _eos;
    private readonly Component[] _components;
    private readonly FlashOptions _options;
    private readonly IViscosityModel _viscosity;
    private readonly IThermalConductivityModel _conductivity;
    private readonly IInterfacialTensionModel _tension;

    // Flash calculators are stateful — a warm start remembers the last split — and a stream's
    // composition is fixed, so each composition gets its own calculator, built once and kept.
    private readonly ConcurrentDictionary<CompositionKey, FlashCalculator> _flashes = new();
    /// <summary>
    /// Keys in insertion order for eviction. It is changed only under _flashCacheLock, together
    /// with _flashes, so both always hold the same keys.
    /// </summary>
    private readonly Queue<CompositionKey> _flashOrder = new();
    private readonly object _flashCacheLock = new();

    /// <summary>Bit-exact composition identity, compared on the double values themselves.</summary>
    private sealed class CompositionKey : IEquatable<CompositionKey>
    {
        /// <summary>
        /// Not copied here: FlashFor hands in a fresh array that nothing else references. The hash
        /// below is computed once, so the array must never change after construction.
        /// </summary>
        private readonly double[] _fractions;
        private readonly int _hash;

        internal CompositionKey(double[] fractions)
        {
            _fractions = fractions;
            var hash = new HashCode();
            // Folding in the length keeps a prefix from hashing like the longer composition it
            // starts.
            hash.Add(fractions.Length);
            foreach (var fraction in fractions)
                hash.Add(fraction);
            _hash = hash.ToHashCode();
        }

        internal double[] Fractions => _fractions;

        public bool Equals(CompositionKey? other)
        {
            if (other is null || other._fractions.Length != _fractions.Length)
                return false;

            for (var i = 0; i < _fractions.Length; i++)
            {
                // Compared with !=, so 0.0 and -0.0 count as equal, and a composition holding NaN
                // never equals itself and never finds a cached calculator.
                if (other._fractions[i] != _fractions[i])
                    return false;
            }

            return true;
        }

        public override bool Equals(object? obj) => Equals(obj as CompositionKey);
        public override int GetHashCode() => _hash;
    }

    /// <summary>Builds a package over an existing equation of state and optional transport models.</summary>
    public CubicFluidPackage(CubicEoS eos, IReadOnlyList<Component> components,
        FlashOptions? options = null, IViscosityModel? viscosity = null,
        IThermalConductivityModel? conductivity = null, IInterfacialTensionModel? tension = null)
    {
        ArgumentNullException.ThrowIfNull(eos);
        ArgumentNullException.ThrowIfNull(components);

        if (components.Count == 0)
            throw new ArgumentException("A fluid package needs at least one component.", nameof(components));

        // eos is stored as given and shared with any package derived from this one.
        _eos = eos;
        // Own a flat array, not the caller's list (aliasing), and project the names from it so the
        // two views are one source of truth.
        _components = new Component[components.Count];
        var names = new string[components.Count];
        for (var i = 0; i < components.Count; i++)
        {
            _components[i] = components[i];
            names[i] = components[i].Name;
        }

        Components = Array.AsReadOnly(names);
        ComponentDefinitions = Array.AsReadOnly(_components);
        // Without options the flash runs with FlashOptions.Auto.
        _options = options ?? FlashOptions.Auto;
        _viscosity = viscosity ?? DefaultViscosity;
        _conductivity = conductivity ?? DefaultConductivity;
        _tension = tension ?? DefaultTension;
    }

    /// <summary>A pure-component Peng–Robinson package from short names, with estimated kᵢⱼ.</summary>
    public static CubicFluidPackage PengRobinson(IReadOnlyList<string> componentNames,
        FlashOptions? options = null, IViscosityModel? viscosity = null,
        IThermalConductivityModel? conductivity = null, IInterfacialTensionModel? tension = null)
        => FromNames(componentNames, options, viscosity, conductivity, tension,
            (components, kij) => CubicEoSBuilder.PengRobinson(components, kij), "PR");

    /// <summary>A pure-component Soave–Redlich–Kwong package from short names, with estimated kᵢⱼ.</summary>
    public static CubicFluidPackage SRK(IReadOnlyList<string> componentNames,
        FlashOptions? options = null, IViscosityModel? viscosity = null,
        IThermalConductivityModel? conductivity = null, IInterfacialTensionModel? tension = null)
        => FromNames(componentNames, options, viscosity, conductivity, tension,
            (components, kij) => CubicEoSBuilder.SRK(components, kij), "SRK");

    /// <summary>A package over exact component properties — petroleum fractions, extended cuts and the
    /// like — with an explicit kᵢⱼ, or zeros when none is given.</summary>
    /// <exception cref="ArgumentException">A supplied kᵢⱼ is not square over the components.</exception>
    public static CubicFluidPackage FromComponents(string model,
        IReadOnlyList<Component> components,
        IReadOnlyList<IReadOnlyList<double>>? kij = null,
        FlashOptions? options = null, IViscosityModel? viscosity = null,
        IThermalConductivityModel? conductivity = null, IInterfacialTensionModel? tension = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(model);
        ArgumentNullException.ThrowIfNull(components);

        if (components.Count == 0)
            throw new ArgumentException("A fluid package needs at least one component.", nameof(components));

        var defined = new Component[components.Count];
        for (var i = 0; i < defined.Length; i++)
            defined[i] = components[i];

        // Stays all zeros when no kij is supplied.
        var binary = new double[defined.Length, defined.Length];
        if (kij is not null)
        {
            if (kij.Count != defined.Length)
                throw new ArgumentException($"kij has {kij.Count} rows for {defined.Length} components.", nameof(kij));

            for (var i = 0; i < defined.Length; i++)
            {
                // A null row is reported by its index instead of failing later on Count.
                var row = kij[i] ?? throw new ArgumentException($"kij row {i} is null.", nameof(kij));
                if (row.Count != defined.Length)
                    throw new ArgumentException($"kij row {i} has {row.Count} values for {defined.Length} components.", nameof(kij));

                // Copied as given into a fresh matrix, so later changes to the caller's lists do
                // not reach the equation of state.
                for (var j = 0; j < defined.Length; j++)
                    binary[i, j] = row[j];
            }
        }

        // Matched exactly and case-sensitively: only "PR" and "SRK" are accepted.
        var equation = model switch
        {
            "PR" => CubicEoSBuilder.PengRobinson(defined, binary),
            "SRK" => CubicEoSBuilder.SRK(defined, binary),
            _ => throw new ArgumentOutOfRangeException(nameof(model), model, "PR or SRK.")
        };

        // The constructor copies defined again into its own array.
        return new CubicFluidPackage(equation, defined, options, viscosity, conductivity, tension);
    }

    /// <summary>The component short names, in package order. The mixture is zᵢ over these names.</summary>
    public IReadOnlyList<string> Components { get; }

    /// <summary>The package's components in order, for a caller that builds a fluid from the
    /// package's own definitions.</summary>
    /// <remarks>
    /// Owned and read-only: the package was built over exactly these definitions. Kept beside
    /// <see cref="Components"/> — names and definitions come from the same array.
    /// </remarks>
    public IReadOnlyList<Component> ComponentDefinitions { get; }

    /// <summary>The package's components as a fresh array in order.</summary>
    /// <remarks>
    /// The owned array is never handed out itself: a returned reference would let a caller
    /// mutate the package's components.
    /// </remarks>
    internal Component[] CopyComponentDefinitions() => (Component[])_components.Clone();

    /// <summary>How the kᵢⱼ and volume shift were chosen, once a configuration path has built the package.</summary>
    /// <remarks>
    /// Null for a package built directly.
    /// </remarks>
    public FluidProvenance? Provenance { get; internal init; }

    /// <summary>The flash's limit on the number of phases, when one is set.</summary>
    /// <remarks>
    /// Null is an uncapped search.
    /// </remarks>
    public int? PhaseCap => _options.MaxPhases;

    public IViscosityModel? ViscosityModel => _viscosity;
    public IThermalConductivityModel? ConductivityModel => _conductivity;
    public IInterfacialTensionModel? InterfacialTensionModel => _tension;

    public PhaseEquilibrium Flash(FlashSpec spec, ReadOnlySpan<double> z, FlashGuess? guess = null)
    {
        ArgumentNullException.ThrowIfNull(spec);

        if (z.Length != _components.Length)
            throw new ArgumentException(
                $"Composition has {z.Length} values for {_components.Length} components.", nameof(z));

        return FlashFor(z).Calculate(spec, guess);
    }

    // Each distinct composition keeps its own calculator, however fully they are interleaved, so
    // alternating vapour and liquid fractions do not throw away each other's warm state.
    //
    // The key is bit-exact on doubles, not a quantised snap, so no bias is introduced; the cache is
    // bounded so a quantity swept every step cannot accrue calculators without limit.
    private FlashCalculator FlashFor(ReadOnlySpan<double> z)
    {
        // The span may point at caller memory that changes later, so the key is built over a
        // private copy. This allocates on every call, even on a cache hit.
        var fractions = new double[z.Length];
        z.CopyTo(fractions);
        var key = new CompositionKey(fractions);
        // Hits are read without the lock; only a miss takes it.
        return _flashes.TryGetValue(key, out var calculator) ? calculator : AddFlash(key);
    }

    // Bounded by count, oldest first. Eviction only forgoes a warm seed and rebuilds the mixture.
    private FlashCalculator AddFlash(CompositionKey key)
    {
        // Built outside the lock so a slow construction does not block other threads. A thread
        // that loses the race discards its calculator.
        var mixture = Mixture.FromFractions(_components, key.Fractions);
        var fresh = new FlashCalculator(_eos, mixture, _options);
        lock (_flashCacheLock)
        {
            // Another thread may have added this key between the lock-free miss and taking the
            // lock; its calculator is returned so one composition keeps one warm state.
            if (_flashes.TryGetValue(key, out var existing))
                return existing;
            // First in, first out: a hit does not refresh a key's place, so a heavily used
            // composition is still evicted in turn. A caller already holding an evicted calculator
            // keeps using it; it is only dropped from the cache.
            if (_flashOrder.Count >= FlashCacheLimit)
                _flashes.TryRemove(_flashOrder.Dequeue(), out _);
            _flashes[key] = fresh;
            _flashOrder.Enqueue(key);
            return fresh;
        }
    }

    /// <summary>Fixed pressure and vapour-fraction flash seeded near a known solution, for an outer
    /// loop whose spec sweeps.</summary>
    /// <remarks>
    /// The temperature and optional <paramref name="k"/>-values seed the calculation. Each composition
    /// keeps its own cached calculator, so interleaved vapour and liquid streams never thrash one slot.
    /// </remarks>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="temperature"/> is not positive and finite.</exception>
    public PhaseEquilibrium FlashPVFNear(double pressure, double beta,
        ReadOnlySpan<double> z, double temperature,
        IReadOnlyList<double>? k = null)
    {
        // Written as !(temperature > 0) so NaN fails along with zero and negatives; IsFinite
        // rejects positive infinity.
        if (!(temperature > 0d) || !double.IsFinite(temperature))
            throw new ArgumentOutOfRangeException(nameof(temperature), "Temperature must be positive and finite, [K].");
        return FlashFor(z).CalculatePVFNear(pressure, beta, temperature, k);
    }

    public double Viscosity(EquilibriumPhase phase) => PhaseTransport.Viscosity(_viscosity, phase);

    public double ThermalConductivity(EquilibriumPhase phase) => PhaseTransport.ThermalConductivity(_conductivity, phase);

    public double InterfacialTension(PhaseEquilibrium equilibrium) => PhaseTransport.InterfacialTension(_tension, equilibrium);

    /// <summary>
    /// Each access builds a new package with an empty calculator cache, so warm starts are not
    /// shared with this package. The EoS, transport models and provenance carry over.
    /// </summary>
    IFluidPackage ITwoPhasePackage.TwoPhase => new CubicFluidPackage(_eos, _components,
        FlashOptions.TwoPhase, _viscosity, _conductivity, _tension)
    { Provenance = Provenance };

    private static CubicFluidPackage FromNames(
        IReadOnlyList<string> componentNames,
        FlashOptions? options,
        IViscosityModel? viscosity,
        IThermalConductivityModel? conductivity,
        IInterfacialTensionModel? tension,
        Func<Component[], double[,], CubicEoS> build,
        string eosType)
    {
        ArgumentNullException.ThrowIfNull(componentNames);

        var names = new string[componentNames.Count];
        // A null name is rejected with its index before the database lookup.
        for (var i = 0; i < names.Length; i++)
            names[i] = componentNames[i] ?? throw new ArgumentException($"Component name {i} is null.", nameof(componentNames));

        // The database's own constants, with kij estimated at 298.15 K.
        var components = ComponentDatabase.Get(names);
        // The eosType string ("PR" or "SRK") selects the estimation correlation; 298.15 K is the
        // fixed estimation temperature.
        var kij = KijEstimation.GenerateMatrix(components, eosType, 298.15);

        return new CubicFluidPackage(build(components, kij), components, options, viscosity, conductivity, tension);
    }

    /// <summary>The configuration handoff — the EoS chosen from the equation string, the kᵢⱼ and
    /// volume shift the provenance asks for, and its flash options — with default transport models.</summary>
    /// <remarks>
    /// Péneloux fits to SRK and overshoots PR liquid density, and Jhaveri–Youngren is fitted to PR,
    /// so either cross-pairing throws rather than silently corrupting density.
    /// </remarks>
    internal static CubicFluidPackage Assemble(Component[] components, FluidProvenance provenance)
    {
        // Any equation string other than exactly "PR" builds SRK with the Graboski–Daubert alpha.
        var usePr = provenance.Equation == "PR";
        var alpha = usePr ? (IAlphaFunction)new PengRobinsonAlpha() : new GraboskiDaubertAlpha();
        // An Estimated source must carry a temperature; the null-forgiving Value throws if it does
        // not.
        var kij = provenance.Kij.Kind == KijSourceKind.Estimated
            ? KijEstimation.GenerateMatrix(components, provenance.Equation, provenance.Kij.Temperature!.Value)
            : provenance.Kij.Kind == KijSourceKind.Zero
                ? new double[components.Length, components.Length]
                : provenance.Kij.SuppliedFor(components);

        var builder = new CubicEoSBuilder()
            .WithEquation(usePr ? CubicEquation.PengRobinson : CubicEquation.SRK)
            .WithAlpha(alpha)
            .WithMixing(new VanDerWaalsMixing())
            .WithComponents(components)
            .WithKij(kij);

        // A kind not listed here falls to the last arm and is read as explicit per-component
        // shifts.
        IVolumeTranslation? translation = provenance.VolumeShift.Kind switch
        {
            VolumeShiftKind.None => null,
            VolumeShiftKind.Peneloux =>
                usePr
                    ? throw new ArgumentException(
                        "Péneloux shifts are fitted to SRK and overshoot Peng–Robinson liquid density; " +
                        "use VolumeShift.JhaveriYoungren.")
                    : new PenelouxTranslation(),
            VolumeShiftKind.JhaveriYoungren =>
                usePr
                    ? ExplicitVolumeTranslation.FromShiftParameters(
                        VolumeShiftParameters.ForPengRobinson(components),
                        components.Select(c => c.Tc).ToArray(),
                        components.Select(c => c.Pc).ToArray(),
                        CubicEquation.PengRobinson)
                    : throw new ArgumentException(
                        "Jhaveri–Youngren shift parameters are fitted to Peng–Robinson; " +
                        "use VolumeShift.Peneloux for SRK."),
            _ => new ExplicitVolumeTranslation(provenance.VolumeShift.ExplicitFor(components.Length))
        };
        if (translation is not null)
            builder.WithVolumeTranslation(translation);

        // No transport models are passed, so the defaults apply.
        return new CubicFluidPackage(builder.Build(), components, provenance.Flash)
        {
            Provenance = provenance
        };
    }

    /// <summary>The split of a fluid's plus fraction into discrete carbon pseudos, with the name
    /// of the characterization that made it and the warnings the builder produced about it.</summary>
    /// <remarks>
    /// The plus fraction is split alone, at a mole fraction of one, with no defined discrete
    /// components and no kᵢⱼ seeding.
    /// </remarks>
    internal static (Component[] Components, double[] Fractions, string Characterization, string[] Warnings)
        SplitPlusFraction(double molarMass, double specificGravity,
            ICharacterization characterization, int maxCarbon, int? groups)
    {
        // A lone plus fraction at mole fraction one means the returned fractions describe the plus
        // fraction alone. The caller must rescale them to its own total.
        var built = AssayToFluid.Build(
            new Assay
            {
                Defined = Array.Empty<DefinedAssayComponent>(),
                Plus = new PlusFraction { MoleFraction = 1.0, MolecularWeightGramsPerMol = molarMass, SpecificGravity = specificGravity }
            },
            new AssayToFluidOptions
            {
                Characterization = characterization,
                MaxCarbon = maxCarbon,
                LumpingGroups = groups,
                SeedKij = false
            });

        return (built.Mixture.GetComponents(),
            built.Mixture.GetMoleFractions(),
            built.CharacterizationName,
            built.Warnings.ToArray());
    }
}
