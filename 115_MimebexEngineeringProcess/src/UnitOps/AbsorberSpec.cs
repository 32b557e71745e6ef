namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// An absorber's shape: how many stages it has, and the pressure at its top and bottom stages.
/// </summary>
public sealed record AbsorberSpec
{
    /// <summary>Number of stages.</summary>
    private readonly int stages;

    /// <summary>Pressure of the top stage, where the gas leaves and the liquid enters, [Pa].</summary>
    private readonly double topPressure;

    /// <summary>Pressure of the bottom stage, where the gas enters and the liquid leaves, [Pa].</summary>
    private readonly double bottomPressure;

    /// <summary>Validates <paramref name="stages"/> and both pressures at construction.</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="stages"/> is less than 1.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="topPressure"/> is not a positive, finite number.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="bottomPressure"/> is not a positive, finite number.</exception>
    public AbsorberSpec(int stages, double topPressure, double bottomPressure)
    {
        // One stage is accepted, and then both feeds enter that same stage.
        if (stages < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(stages), stages, message: "An absorber needs at least one stage.");
        }

        // The negated comparison rejects NaN as well as zero and negatives. IsFinite rejects
        // positive infinity.
        if (!(topPressure > 0.0) || !double.IsFinite(topPressure))
        {
            throw new ArgumentOutOfRangeException(nameof(topPressure), topPressure, message: "Top pressure must be positive, [Pa].");
        }

        // No order between the two pressures is enforced; equal or inverted values pass.
        if (!(bottomPressure > 0.0) || !double.IsFinite(bottomPressure))
        {
            throw new ArgumentOutOfRangeException(nameof(bottomPressure), bottomPressure, message: "Bottom pressure must be positive, [Pa].");
        }

        this.stages = stages;
        this.topPressure = topPressure;
        this.bottomPressure = bottomPressure;
    }

    /// <summary>The number of stages.</summary>
    public int Stages => stages;

    /// <summary>The pressure at the top stage, [Pa].</summary>
    public double TopPressure => topPressure;

    /// <summary>The pressure at the bottom stage, [Pa].</summary>
    public double BottomPressure => bottomPressure;

    /// <summary>Builds a spec from pressure quantities, each checked by <see cref="SpecRules.PositivePressure"/>.</summary>
    public static AbsorberSpec Create(int stages, Quantity topPressure, Quantity bottomPressure) =>
        new(stages, SpecRules.PositivePressure(topPressure, nameof(topPressure)), SpecRules.PositivePressure(bottomPressure, nameof(bottomPressure)));
}
