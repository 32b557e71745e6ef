namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// A shortcut (Fenske-Underwood-Gilliland) column: the two keys that set the
/// separation, each key's recovery, and either the reflux ratio itself or its
/// multiple above the minimum.
/// </summary>
/// <remarks>
/// <para>
/// Exactly one of <see cref="RefluxRatio"/> and <see cref="RefluxMultiple"/> is
/// set; <see cref="AtRefluxRatio"/> and <see cref="AtRefluxMultiple"/> are the
/// two ways in. The multiple is of the <i>minimum</i> reflux, which depends on
/// the feed, so it is resolved against the feed rather than here.
/// </para>
/// </remarks>
public sealed record ShortcutColumnSpec
{
    /// <summary>
    /// Only Create reaches this constructor, so every instance has passed its checks and holds
    /// exactly one of the ratio and the multiple.
    /// </summary>
    private ShortcutColumnSpec(string lightKey, string heavyKey,
        double lightKeyRecovery, double heavyKeyRecovery,
        double? refluxRatio, double? refluxMultiple,
        CondenserKind condenser, double topPressure, double bottomPressure)
    {
        LightKey = lightKey;
        HeavyKey = heavyKey;
        LightKeyRecovery = lightKeyRecovery;
        HeavyKeyRecovery = heavyKeyRecovery;
        RefluxRatio = refluxRatio;
        RefluxMultiple = refluxMultiple;
        Condenser = condenser;
        TopPressure = topPressure;
        BottomPressure = bottomPressure;
    }

    /// <summary>The component that carries up, named as the feed names it.</summary>
    public string LightKey { get; }

    /// <summary>The component that carries down, named as the feed names it.</summary>
    public string HeavyKey { get; }

    /// <summary>The share of the light key carried to the distillate.</summary>
    public double LightKeyRecovery { get; }

    /// <summary>The share of the heavy key carried to the bottoms.</summary>
    public double HeavyKeyRecovery { get; }

    /// <summary>
    /// The reflux ratio, mole reflux to distillate, or null when
    /// <see cref="RefluxMultiple"/> is set.
    /// </summary>
    public double? RefluxRatio { get; }

    /// <summary>
    /// The reflux as a multiple of the minimum, or null when
    /// <see cref="RefluxRatio"/> is set.
    /// </summary>
    public double? RefluxMultiple { get; }

    /// <summary>
    /// Total or partial only; Create rejects any other value of the enum.
    /// </summary>
    public CondenserKind Condenser { get; }

    /// <summary>
    /// The condenser pressure in pascals, always positive.
    /// </summary>
    public double TopPressure { get; }

    /// <summary>
    /// The reboiler pressure in pascals, never below TopPressure; equal is allowed, for a column
    /// with no pressure drop.
    /// </summary>
    public double BottomPressure { get; }

    /// <summary>
    /// The column at a given reflux ratio, mole reflux to distillate.
    /// </summary>
    public static ShortcutColumnSpec AtRefluxRatio(string lightKey,
        string heavyKey, double lightKeyRecovery, double heavyKeyRecovery,
        double refluxRatio, CondenserKind condenser,
        Quantity topPressure, Quantity bottomPressure)
    {
        // The negated comparison also rejects NaN, since NaN compares false; IsFinite then rejects
        // positive infinity.
        if (!(refluxRatio > 0) || !double.IsFinite(refluxRatio))
        {
            throw new ArgumentOutOfRangeException(nameof(refluxRatio),
                refluxRatio, "A reflux ratio is positive.");
        }

        return Create(lightKey, heavyKey, lightKeyRecovery, heavyKeyRecovery,
            refluxRatio, null, condenser, topPressure, bottomPressure);
    }

    /// <summary>
    /// The column at a reflux this many times its minimum.
    /// </summary>
    /// <remarks>
    /// The minimum reflux cannot be computed without the feed, so the ratio is
    /// worked out when the column runs. A multiple of exactly one is excluded:
    /// it is the minimum, where the column needs infinitely many trays.
    /// </remarks>
    public static ShortcutColumnSpec AtRefluxMultiple(string lightKey,
        string heavyKey, double lightKeyRecovery, double heavyKeyRecovery,
        double multiple, CondenserKind condenser,
        Quantity topPressure, Quantity bottomPressure)
    {
        // Rejects NaN, infinity, and any multiple at or below one. At exactly one the column needs
        // infinitely many trays.
        if (!(multiple > 1) || !double.IsFinite(multiple))
        {
            throw new ArgumentOutOfRangeException(nameof(multiple), multiple,
                "The reflux must be above its minimum: a multiple above 1.");
        }

        return Create(lightKey, heavyKey, lightKeyRecovery, heavyKeyRecovery,
            null, multiple, condenser, topPressure, bottomPressure);
    }

    private static ShortcutColumnSpec Create(string lightKey, string heavyKey,
        double lightKeyRecovery, double heavyKeyRecovery, double? ratio,
        double? multiple, CondenserKind condenser,
        Quantity topPressure, Quantity bottomPressure)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(lightKey);
        ArgumentException.ThrowIfNullOrWhiteSpace(heavyKey);
        // Ordinal, so keys that differ only in case count as different components.
        if (string.Equals(lightKey, heavyKey, StringComparison.Ordinal))
        {
            throw new ArgumentException(
                "The light and heavy keys must differ.", nameof(heavyKey));
        }

        foreach (var (recovery, name) in new[]
        {
            (lightKeyRecovery, nameof(lightKeyRecovery)),
            (heavyKeyRecovery, nameof(heavyKeyRecovery)),
        })
        {
            // Both ends are excluded because the Fenske equation takes the log of r / (1 - r),
            // which is infinite at 0 and at 1. The negated form also rejects NaN.
            if (!(recovery > 0) || !(recovery < 1))
            {
                throw new ArgumentOutOfRangeException(name, recovery,
                    "A recovery is a share strictly between 0 and 1.");
            }
        }

        // An enum can hold any integer through a cast, so both members are checked by name.
        if (condenser != CondenserKind.Total && condenser != CondenserKind.Partial)
        {
            throw new ArgumentOutOfRangeException(nameof(condenser), condenser,
                "A shortcut column has a total or a partial condenser.");
        }

        var top = SpecRules.PositivePressure(topPressure,
            "the shortcut column top");
        var bottom = SpecRules.PositivePressure(bottomPressure,
            "the shortcut column bottom");
        // Equal pressures pass.
        if (bottom < top)
        {
            throw new ArgumentOutOfRangeException(nameof(bottomPressure), bottom,
                "The reboiler pressure is at or above the condenser pressure.");
        }

        return new ShortcutColumnSpec(lightKey, heavyKey,
            lightKeyRecovery, heavyKeyRecovery, ratio, multiple,
            condenser, top, bottom);
    }
}
