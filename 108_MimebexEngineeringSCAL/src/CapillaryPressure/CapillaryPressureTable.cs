namespace Mimebex.Engineering.SCAL.CapillaryPressure;

/// <summary>
/// An object for holding a tabular definition of Capillary Pressure vs. Saturation.
/// </summary>
/// <remarks>
/// Tabular curves are the usual form in which a laboratory measurement or a history
/// match arrives. They are interpolated linearly between entries and end at the
/// last value beyond the largest saturation given.
/// </remarks>
public sealed class CapillaryPressureTable : BaseCapillaryPressure
{
    /// <summary>
    /// These arrays are sorted by ascending saturation, and only Pc reads them.
    /// </summary>
    private readonly double[] _sw;
    private readonly double[] _pc;

    /// <summary>
    /// These are separate copies of the sorted data, so writes to their elements do not change the
    /// interpolation.
    /// </summary>
    public double[] Saturations { get; }
    public double[] Pressures { get; }

    /// <summary>
    /// Builds a capillary pressure curve from a saturation and a pressure sequence of equal length.
    /// </summary>
    /// <param name="sw">The wetting-phase saturations (fractional, 0..1), in any order.</param>
    /// <param name="pc">The capillary pressures at those saturations.</param>
    /// <exception cref="ArgumentException">
    /// The sequences differ in length, hold fewer than two entries, repeat a saturation,
    /// or the pressures rise as the saturation rises.
    /// </exception>
    public CapillaryPressureTable(double[] sw, double[] pc)
        : base(Minimum(sw), Maximum(sw))
    {
        ArgumentNullException.ThrowIfNull(sw);
        ArgumentNullException.ThrowIfNull(pc);

        if (sw.Length != pc.Length)
            throw new ArgumentException("The saturation and the capillary pressure arrays must have the same length.");

        if (sw.Length < 2)
            throw new ArgumentException("At least two data points are required.");

        // Values are paired by index before sorting, so each pressure stays with its saturation,
        // and the caller's arrays keep their order.
        var ordered = sw.Zip(pc, (s, p) => (Sw: s, Pc: p)).OrderBy(pair => pair.Sw).ToArray();

        for (int i = 1; i < ordered.Length; i++)
        {
            // After sorting, a repeated saturation shows up as equal neighbours; a table whose
            // saturations are all equal is already rejected by the base constructor.
            if (ordered[i].Sw <= ordered[i - 1].Sw)
                throw new ArgumentException("The saturations must be distinct.");

            // Equal pressures are allowed and give a flat segment.
            if (ordered[i].Pc > ordered[i - 1].Pc)
                throw new ArgumentException("The capillary pressure must not increase with the saturation.");
        }

        _sw = ordered.Select(pair => pair.Sw).ToArray();
        _pc = ordered.Select(pair => pair.Pc).ToArray();
        Saturations = _sw.ToArray();
        Pressures = _pc.ToArray();
    }

    /// <inheritdoc />
    public override double Pc(double Sw)
    {
        ValidateSw(Sw);

        // Clamp to the tabulated range; the ends are extrapolated flat.
        double SwC = Math.Clamp(Sw, Swi, SwMax);


        // The largest saturation returns its tabulated pressure exactly.
        if (SwC >= _sw[^1])
            return _pc[^1];

        // The segment whose upper bound is the first entry above the saturation.
        int i = 0;
        // The loop stops at the last segment, so i + 1 always indexes the array; an Sw equal to an
        // entry stays in the segment below it.
        while (i < _sw.Length - 2 && SwC > _sw[i + 1])
            i++;

        // Distinct saturations keep the divisor non-zero; with entries (0.2, 10) and (0.5, 4), Sw
        // 0.35 has weight 0.5 and gives 7 psi.
        double weight = (SwC - _sw[i]) / (_sw[i + 1] - _sw[i]);
        return _pc[i] + weight * (_pc[i + 1] - _pc[i]);
    }

    /// <summary>
    /// This runs inside the base constructor call, before the body's checks, so a null or short
    /// array fails here rather than in Min, which throws on an empty sequence.
    /// </summary>
    private static double Minimum(double[] sw)
    {
        ArgumentNullException.ThrowIfNull(sw);
        if (sw.Length < 2)
            throw new ArgumentException("At least two data points are required.", nameof(sw));

        return sw.Min();
    }

    /// <summary>
    /// This has the same guard as Minimum, for the same reason.
    /// </summary>
    private static double Maximum(double[] sw)
    {
        ArgumentNullException.ThrowIfNull(sw);
        if (sw.Length < 2)
            throw new ArgumentException("At least two data points are required.", nameof(sw));

        return sw.Max();
    }
}
