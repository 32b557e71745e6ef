namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// How much of a <see cref="Splitter"/>'s feed leaves each outlet, by position.
/// </summary>
/// <remarks>
/// <para>
/// A fraction is of every component's flow, so an outlet keeps the feed's
/// composition and the molar and mass flows are split alike.
/// </para>
/// <para>
/// There is one outlet per fraction, at least two, and the fractions sum to one
/// within <see cref="SumTolerance"/>. The outlet at the highest fraction is the
/// one the rounding error falls to, so the outlets always sum exactly to the
/// feed. When several are tied, the one at the highest position takes it.
/// </para>
/// </remarks>
public sealed record SplitterSpec : IEquatable<SplitterSpec>
{
    /// <summary>How far the finite fractions may stray from summing to one.</summary>
    public const double SumTolerance = 1e-9;

    /// <summary>
    /// A private copy, so changing the caller's list later leaves the spec unchanged.
    /// </summary>
    private readonly double[] _fractions;

    /// <summary>
    /// The outlets' fractions, by position.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// Fewer than two outlets, or the fractions do not sum to one.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// A fraction is not finite or lies outside [0, 1].
    /// </exception>
    public SplitterSpec(IReadOnlyList<double> fractions)
    {
        ArgumentNullException.ThrowIfNull(fractions);
        if (fractions.Count < 2)
        {
            throw new ArgumentException(
                "A splitter needs at least two outlet fractions.", nameof(fractions));
        }

        var checkedFractions = new double[fractions.Count];
        var sum = 0.0;
        for (var i = 0; i < checkedFractions.Length; i++)
        {
            var fraction = fractions[i];
            // IsFinite rejects NaN and infinity. Zero is allowed and gives an outlet with no flow.
            if (!double.IsFinite(fraction) || fraction < 0 || fraction > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(fractions), fraction,
                    $"Splitter fraction {i + 1} must be finite and between 0 and 1.");
            }

            checkedFractions[i] = fraction;
            sum += fraction;
        }

        // Thirds written to ten digits sum to one within this tolerance. The residual is absorbed
        // later by the outlet with the largest fraction.
        if (Math.Abs(sum - 1) > SumTolerance)
        {
            throw new ArgumentException(
                $"Splitter fractions must sum to 1. The sum is {sum:G10}.",
                nameof(fractions));
        }

        _fractions = checkedFractions;
        // Fractions is a read-only view over the same array, so callers cannot write through it.
        Fractions = Array.AsReadOnly(checkedFractions);
    }

    /// <summary>
    /// The fraction each outlet receives of every component's flow, by
    /// position. The outlet with the largest fraction absorbs the
    /// floating-point residual so the split is exact.
    /// </summary>
    public IReadOnlyList<double> Fractions { get; }

    /// <summary>The declared outlet count.</summary>
    public int OutletCount => _fractions.Length;

    /// <summary>
    /// An index outside 0 to OutletCount - 1 throws from the array access.
    /// </summary>
    internal double FractionAt(int index) => _fractions[index];
}
