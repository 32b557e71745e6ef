using System;
using System.Collections.Generic;
using Mimebex.Engineering.Core;
using Mimebex.Engineering.Thermodynamics;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Counts, kinds and pressures: what a column is, with its feeds and operating specifications. The
/// caller names the stage each feed enters on.
/// </summary>
public sealed record ColumnSpec : IEquatable<ColumnSpec>
{
    /// <summary>
    /// Every rule is checked here, so any instance already satisfies them. Create only converts the
    /// pressures first.
    /// </summary>
    public ColumnSpec(
        int stages, CondenserKind condenser, double topPressure, double bottomPressure,
        IReadOnlyList<ColumnFeed> feeds, ColumnOperatingSpec first, ColumnOperatingSpec second)
    {
        if (stages < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(stages), stages, "A column needs at least two stages.");
        }

        SpecRules.Defined(condenser, nameof(condenser));

        // The negated form also rejects NaN, and IsFinite rejects positive infinity.
        if (!(topPressure > 0) || !double.IsFinite(topPressure))
        {
            throw new ArgumentOutOfRangeException(nameof(topPressure), topPressure, "Top pressure must be positive, [Pa].");
        }

        if (!(bottomPressure > 0) || !double.IsFinite(bottomPressure))
        {
            throw new ArgumentOutOfRangeException(nameof(bottomPressure), bottomPressure, "Bottom pressure must be positive, [Pa].");
        }

        ArgumentNullException.ThrowIfNull(feeds);
        // Second is not null-checked here, because null is required without a condenser and
        // rejected with one, below.
        ArgumentNullException.ThrowIfNull(first);

        if (feeds.Count == 0)
        {
            throw new ArgumentException("A column needs a feed.", nameof(feeds));
        }

        // The feeds are copied into a private array, so later changes to the caller's list do not
        // reach Feeds.
        var copy = new ColumnFeed[feeds.Count];
        // The comparison is ordinal, so ports that differ only in case count as distinct.
        var ports = new HashSet<string>(StringComparer.Ordinal);
        for (int i = 0; i < copy.Length; i++)
        {
            ColumnFeed feed = feeds[i] ?? throw new ArgumentException("A column feed is null.", nameof(feeds));
            // A feed may enter on the last stage, whose number equals stages.
            if (feed.Stage > stages)
            {
                throw new ArgumentOutOfRangeException(nameof(feeds), feed.Stage, $"Feed '{feed.Port}' is on stage {feed.Stage}. The column has {stages} stages.");
            }

            if (!ports.Add(feed.Port))
            {
                throw new ArgumentException($"Feed port '{feed.Port}' is listed twice.", nameof(feeds));
            }

            copy[i] = feed;
        }

        if (condenser == CondenserKind.None)
        {
            // Without a condenser exactly one specification is taken, and it cannot be a reflux
            // ratio.
            if (first.Kind == ColumnSpecificationKind.RefluxRatio)
            {
                throw new ArgumentException("A column with no condenser has no reflux ratio.", nameof(first));
            }

            if (second is not null)
            {
                throw new ArgumentException("A reboiled stabiliser takes one specification. Condenser duty is zero.", nameof(second));
            }
        }
        else
        {
            if (second is null)
            {
                throw new ArgumentException("A column with a condenser takes two specifications.", nameof(second));
            }

            // Two specifications of the same kind fix only one quantity.
            if (second.Kind == first.Kind)
            {
                throw new ArgumentException("The two column specifications must differ.", nameof(second));
            }

            // Distillate rate and bottoms rate are one number: D + B is the feed. Two of them
            // read as two specifications and are not.
            if (IsSplit(first.Kind) && IsSplit(second.Kind))
            {
                throw new ArgumentException("Distillate rate and bottoms rate are one split. Pair a rate with a reflux or a boilup ratio.", nameof(second));
            }
        }

        Stages = stages;
        Condenser = condenser;
        TopPressure = topPressure;
        BottomPressure = bottomPressure;
        // Record equality compares Feeds by reference, so two specs are equal only when they share
        // this collection, as after a with-expression.
        Feeds = Array.AsReadOnly(copy);
        First = first;
        Second = second;
    }

    /// <summary>
    /// Number of stages.
    /// </summary>
    public int Stages
    {
        get;
    }

    /// <summary>
    /// Condenser kind.
    /// </summary>
    public CondenserKind Condenser
    {
        get;
    }

    /// <summary>
    /// Pressure at the top.
    /// </summary>
    public double TopPressure
    {
        get;
    }

    /// <summary>
    /// Pressure at the bottom.
    /// </summary>
    public double BottomPressure
    {
        get;
    }

    /// <summary>
    /// The feeds, each naming its stage and its port.
    /// </summary>
    public IReadOnlyList<ColumnFeed> Feeds
    {
        get;
    }

    /// <summary>
    /// The first specification.
    /// </summary>
    public ColumnOperatingSpec First
    {
        get;
    }

    /// <summary>
    /// Second specification (might be null).
    /// </summary>
    public ColumnOperatingSpec Second
    {
        get;
    }

    /// <summary>
    /// Converts the pressures to Pascals, [Pa].
    /// </summary>
    public static ColumnSpec Create(int stages, CondenserKind condenser, Quantity topPressure, Quantity bottomPressure,
        IReadOnlyList<ColumnFeed> feeds, ColumnOperatingSpec first, ColumnOperatingSpec second = null)
    {
        // Second defaults to null, the form a column with no condenser needs.
        return new(stages, condenser, SpecRules.PositivePressure(topPressure, nameof(topPressure)),
            SpecRules.PositivePressure(bottomPressure, nameof(bottomPressure)), feeds, first, second);
    }

    private static bool IsSplit(ColumnSpecificationKind kind)
    {
        return kind == ColumnSpecificationKind.DistillateRate || kind == ColumnSpecificationKind.BottomsRate;
    }
}
