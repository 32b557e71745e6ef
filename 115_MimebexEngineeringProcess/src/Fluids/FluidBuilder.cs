using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Characterization;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.Fluids;

/// <summary>
/// Fluent construction of a composition: named databank components, explicit constants, and assay
/// plus fractions mixed freely, with the kij and the options made visible.
/// </summary>
/// <remarks>
/// A component's name resolves against the component database; a name that is not there needs the
/// explicit <c>Component</c> overload, where Tc, Pc and molar mass must be positive and the
/// acentric factor finite.
/// </remarks>
public sealed class FluidBuilder
{
    private readonly string _equation;
    private readonly List<Entry> _entries = new();
    private KijSource? _kij;
    private VolumeShift _shift = VolumeShift.None;
    private FlashOptions _flash = FlashOptions.Auto;

    private FluidBuilder(string equation)
    {
        _equation = equation;
    }

    /// <summary>A Peng–Robinson fluid.</summary>
    public static FluidBuilder PengRobinson() => new("PR");

    /// <summary>A Soave–Redlich–Kwong fluid.</summary>
    public static FluidBuilder Srk() => new("SRK");

    /// <summary>Add a component from the databank.</summary>
    /// <param name="name">
    /// The databank name, for example <c>Propane</c>.
    /// </param>
    /// <returns>This builder.</returns>
    /// <exception cref="ArgumentException">The databank does not hold the name.</exception>
    public FluidBuilder Component(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        if (!ComponentDatabase.TryGet(name, out Component component))
        {
            throw new ArgumentException(
                $"Component '{name}' is not in the component database.", nameof(name));
        }

        // The entry takes the databank's own name, not the caller's spelling, so two spellings
        // that resolve to the same component still meet in the duplicate check in Build.
        _entries.Add(new Entry(component.Name, component, FluidComponentSource.Database, null));
        return this;
    }

    /// <summary>Add several databank components in the order given.</summary>
    /// <param name="names">The databank names.</param>
    /// <returns>This builder.</returns>
    public FluidBuilder Components(params IReadOnlyList<string> names)
    {
        // Names are added one at a time, so if a later name is missing from the databank and
        // throws, the earlier names stay in the builder.
        ArgumentNullException.ThrowIfNull(names);

        foreach (string name in names)
        {
            Component(name);
        }

        return this;
    }

    /// <summary>
    /// Add a component the databank does not hold, by its constants.
    /// </summary>
    /// <param name="component">
    /// Tc, Pc and molar mass must be positive, finite numbers; <c>Component.Omega</c> is the
    /// acentric factor and need only be finite.
    /// </param>
    /// <returns>This builder.</returns>
    /// <exception cref="ArgumentException">The name is blank, or a field is not a valid number.</exception>
    public FluidBuilder Component(Component component)
    {
        // Component is a value type, so only its name can be blank; the error names the whole
        // argument.
        ArgumentException.ThrowIfNullOrWhiteSpace(component.Name, nameof(component));

        foreach ((string field, double value) in new (string, double)[]
        {
            ("Tc", component.Tc),
            ("Pc", component.Pc),
            ("molar mass", component.Mw)
        })
        {
            // NaN and infinities fail IsFinite, so they are refused here along with zero and
            // negatives.
            if (!double.IsFinite(value) || value <= 0)
            {
                throw new ArgumentException(
                    $"Component '{component.Name}' has {field} {value}; it must be positive.",
                    nameof(component));
            }
        }

        // The acentric factor may be zero or negative; only NaN and infinities are refused.
        if (!double.IsFinite(component.Omega))
        {
            throw new ArgumentException(
                $"Component '{component.Name}' has acentric factor {component.Omega}; it must be finite.",
                nameof(component));
        }

        _entries.Add(new Entry(
            component.Name, component, FluidComponentSource.Explicit, null));
        return this;
    }

    /// <summary>Add a plus fraction — the heavy end of an assay.</summary>
    /// <param name="name">A name for the fraction; the split components are prefixed with it.</param>
    /// <param name="molarMass">The fraction's molar mass, in g/mol; it is checked against the plus-fraction bounds.</param>
    /// <param name="specificGravity">
    /// The fraction's specific gravity; it must be positive and finite.
    /// </param>
    /// <param name="split">
    /// How the fraction is split; <c>PlusSplit.None</c> by default.
    /// </param>
    /// <param name="characterization">Twu by default.</param>
    /// <returns>This builder.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The molar mass is outside the plus-fraction bounds, or the specific gravity is not positive
    /// and finite.
    /// </exception>
    public FluidBuilder PlusFraction(
        string name,
        double molarMass,
        double specificGravity,
        PlusSplit? split = null,
        ICharacterization? characterization = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);

        // A result that is valid but carries a warning passes here; when the fraction is not
        // split, Characterise records that warning in the provenance.
        ValidationResult mw = EosBounds.PlusFractionMw.Check(molarMass);
        if (!mw.IsValid)
        {
            throw new ArgumentOutOfRangeException(nameof(molarMass), molarMass, mw.Message);
        }

        if (!double.IsFinite(specificGravity) || specificGravity <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(specificGravity), specificGravity,
                "A plus fraction needs a positive specific gravity.");
        }

        _entries.Add(new Entry(
            name,
            null,
            FluidComponentSource.PlusFraction,
            new Plus(molarMass, specificGravity, split ?? PlusSplit.None,
                characterization ?? new Twu())));
        return this;
    }

    /// <summary>Take the kij from a named source — say, who supplied it.</summary>
    /// <param name="kij">The source; never null.</param>
    /// <returns>This builder.</returns>
    public FluidBuilder WithKij(KijSource kij)
    {
        _kij = kij ?? throw new ArgumentNullException(nameof(kij));
        return this;
    }

    /// <summary>Apply a volume shift, and say which.</summary>
    public FluidBuilder WithVolumeShift(VolumeShift shift)
    {
        _shift = shift ?? throw new ArgumentNullException(nameof(shift));
        return this;
    }

    /// <summary>
    /// Set how the fluid is flashed. The default is <c>FlashOptions.Auto</c>.
    /// </summary>
    public FluidBuilder WithFlash(FlashOptions options)
    {
        _flash = options ?? throw new ArgumentNullException(nameof(options));
        return this;
    }

    /// <summary>Build the fluid.</summary>
    public CubicFluidPackage Build()
    {
        // The volume shift and flash options have defaults, but the kij does not, so Build refuses
        // to guess one.
        if (_entries.Count == 0)
        {
            throw new InvalidOperationException("The fluid has no components.");
        }

        if (_kij is null)
        {
            throw new InvalidOperationException(
                "The fluid has no kij source. Call WithKij with KijSource.Estimated(), " +
                "KijSource.Zero or KijSource.Supplied(...).");
        }

        var components = new List<Component>();
        var origins = new List<FluidComponentOrigin>();
        var plusFractions = new List<PlusCharacterisation>();

        foreach (Entry entry in _entries)
        {
            // Databank and explicit entries always carry a component, so Value cannot fail here.
            if (entry.Plus is null)
            {
                components.Add(entry.Component!.Value);
                origins.Add(new FluidComponentOrigin(entry.Name, entry.Source));
                continue;
            }

            (Component[] split, PlusCharacterisation characterisation) = Characterise(entry.Name, entry.Plus);
            // Split pseudo-components take the plus entry's place, so the column order follows the
            // order of declaration.
            components.AddRange(split);
            origins.AddRange(split.Select(
                c => new FluidComponentOrigin(c.Name, FluidComponentSource.PlusFraction, entry.Name)));
            plusFractions.Add(characterisation);
        }

        // A component named twice would be two indistinguishable streams and an ambiguous role;
        // refuse it here, both among the declared entries and among the resulting components.
        IGrouping<string, Entry>? entryDup = _entries
            .GroupBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(g => g.Count() > 1);
        if (entryDup is not null)
        {
            throw new ArgumentException($"Component '{entryDup.Key}' is declared more than once.");
        }

        // Even when the entry names are distinct, a prefixed split name can equal another entry's
        // name, so the expanded list is checked as well.
        IGrouping<string, Component>? splitDup = components
            .GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(g => g.Count() > 1);
        if (splitDup is not null)
        {
            throw new ArgumentException($"Component '{splitDup.Key}' is declared more than once.");
        }

        return CubicFluidPackage.Assemble(
            components.ToArray(),
            new FluidProvenance(
                _equation,
                _entries.Select(e => e.Name).ToArray(),
                origins.ToArray(),
                plusFractions.ToArray(),
                _kij,
                _shift,
                _flash));
    }

    /// <summary>
    /// Makes a plus fraction into its pseudo-components, with the characterisation spelled out
    /// for the provenance to carry.
    /// </summary>
    private static (Component[] Components, PlusCharacterisation Characterisation) Characterise(
        string name, Plus plus)
    {
        if (plus.Split.MaxCarbon is not { } maxCarbon)
        {
            // Without a maximum carbon number the whole fraction is a single pseudo-component
            // carrying the fraction's name.
            Component whole = plus.Characterization.Characterize(name, plus.MolarMass, plus.SpecificGravity) with
            {
                Name = name
            };
            whole = ParaffinIdealGasCp.Apply(whole);

            // The bound was already checked in PlusFraction, so only a warning message can come
            // back here, and it is kept for the provenance.
            ValidationResult whole_mw = EosBounds.PlusFractionMw.Check(plus.MolarMass);
            string[] whole_wiring = whole_mw.Severity == ValidationSeverity.Warning && whole_mw.Message is not null
                ? [whole_mw.Message]
                : [];

            return (
                [whole],
                new PlusCharacterisation(
                    name,
                    plus.MolarMass,
                    plus.SpecificGravity,
                    plus.Characterization.Name,
                    plus.Split,
                    [name],
                    [1.0],
                    whole_wiring));
        }

        (
            IReadOnlyList<Component> split,
            IReadOnlyList<double> zFractions,
            string characterizationName,
            IReadOnlyList<string> wiringWarnings
        ) = CubicFluidPackage.SplitPlusFraction(
            plus.MolarMass, plus.SpecificGravity, plus.Characterization, maxCarbon, plus.Split.Groups);

        // The prefix keeps splits from different fractions apart: a split named X under a fraction
        // named C7+ becomes "C7+ X".
        Component[] prefixed = split
            .Select(c => c with { Name = name + " " + c.Name })
            .ToArray();

        // The provenance lists the prefixed names, so they match the component columns exactly.
        return (
            prefixed,
            new PlusCharacterisation(
                name,
                plus.MolarMass,
                plus.SpecificGravity,
                characterizationName,
                plus.Split,
                prefixed.Select(c => c.Name).ToArray(),
                zFractions,
                wiringWarnings));
    }

    // An entry carries a component — from the databank or given explicitly — or, for a plus
    // fraction that splits into many, no component and a Plus.
    private sealed record Entry(
        string Name,
        Component? Component,
        FluidComponentSource Source,
        Plus? Plus);

    // A plus fraction: molar mass and specific gravity name it, the split and the
    // characterisation say how it is lumped.
    private sealed record Plus(
        double MolarMass,
        double SpecificGravity,
        PlusSplit Split,
        ICharacterization Characterization);
}
