using Mimebex.Engineering.Process.Flowsheet;

namespace Mimebex.Engineering.Process.Specs;

/// <summary>
/// A set spec: the sources it reads, the value it computes from them, and the write that applies that
/// value to the dependent unit.
///
/// The write returns a new operation instead of changing the unit in place.
/// </summary>
public sealed class SetSpec
{
    public SetSpec(string name, string unit, IReadOnlyList<SetSource> sources,
                   Func<SetContext, double> value, Func<IUnitOperation, double, IUnitOperation> apply)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("A set spec needs a name.", nameof(name));
        if (string.IsNullOrWhiteSpace(unit))
            throw new ArgumentException("A set spec needs the dependent unit.", nameof(unit));
        ArgumentNullException.ThrowIfNull(sources);
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(apply);

        // Copying into a fresh array keeps later changes to the caller's list out of the spec. An
        // empty list gives a spec with no sources. A null entry throws.
        var kept = new SetSource[sources.Count];
        for (int i = 0; i < kept.Length; i++)
            kept[i] = sources[i] ?? throw new ArgumentException("A set source is null.", nameof(sources));

        Name = name;
        Unit = unit;
        Sources = Array.AsReadOnly(kept);
        Value = value;
        Apply = apply;
    }

    public string Name { get; }

    public string Unit { get; }

    public IReadOnlyList<SetSource> Sources { get; }

    public Func<SetContext, double> Value { get; }

    /// <summary>
    /// This gives back a new operation and leaves the unit passed in unchanged.
    /// </summary>
    public Func<IUnitOperation, double, IUnitOperation> Apply { get; }
}
