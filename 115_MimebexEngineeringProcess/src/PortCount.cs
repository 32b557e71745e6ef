namespace Mimebex.Engineering.Process;

/// <summary>How many streams a port accepts.</summary>
public readonly record struct PortCount
{
    /// <summary>
    /// default(PortCount) skips the constructor and gives a minimum of 0 with no maximum: unbounded
    /// and not required.
    /// </summary>
    private readonly int _minimum;
    private readonly int? _maximum;

    /// <summary>
    /// The constructor is private, so every instance built through it keeps 0 &lt;= minimum &lt;=
    /// maximum.
    /// </summary>
    private PortCount(int minimum, int? maximum)
    {
        if (minimum < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(minimum), minimum, "A port count cannot be negative.");
        }

        // A null maximum means no upper bound, so it skips the ordering check.
        if (maximum.HasValue && maximum.Value < minimum)
        {
            throw new ArgumentOutOfRangeException(
                nameof(maximum), maximum.Value, "The maximum count cannot be below the minimum.");
        }

        _minimum = minimum;
        _maximum = maximum;
    }

    /// <summary>The port accepts exactly this many streams.</summary>
    public static PortCount Exactly(int count) => new(count, count);

    /// <summary>The port accepts up to this many streams.</summary>
    public static PortCount Optional(int maximum = 1) => new(0, maximum);

    /// <summary>The port accepts at least this many streams, with no upper bound.</summary>
    public static PortCount AtLeast(int minimum) => new(minimum, null);

    /// <summary>The fewest streams the port accepts.</summary>
    public int Minimum => _minimum;

    /// <summary>The most streams the port accepts; <see langword="null"/> means no limit.</summary>
    public int? Maximum => _maximum;

    /// <summary>Whether the port must be given at least one stream.</summary>
    public bool IsRequired => Minimum > 0;
}
