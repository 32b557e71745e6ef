/*
 * Holds one column operating specification as a kind and a non-negative value. The constructor
 * checks both. The factories cover reflux ratio, boilup ratio and product rates, and convert rates
 * to mol/s first.
 */
namespace Mimebex.Engineering.Process.UnitOps;

using System.Runtime.CompilerServices;

public sealed record ColumnOperatingSpec
{
    public ColumnOperatingSpec(ColumnSpecificationKind kind, double value)
    {
        SpecRules.Defined(kind, nameof(kind));
        // NaN and infinity are rejected for every kind; zero is allowed only for a reflux ratio.
        if (!double.IsFinite(value) || value < 0.0 || (kind != ColumnSpecificationKind.RefluxRatio && value == 0.0))
            throw new ArgumentOutOfRangeException(nameof(value), value, kind == ColumnSpecificationKind.RefluxRatio
                ? "A reflux ratio must be zero or positive."
                : "A boilup ratio or a product rate must be positive.");
        Kind = kind;
        Value = value;
    }

    public ColumnSpecificationKind Kind { get; }

    public double Value { get; }

    public static ColumnOperatingSpec RefluxRatio(double ratio) => new(ColumnSpecificationKind.RefluxRatio, ratio);

    public static ColumnOperatingSpec BoilupRatio(double ratio) => new(ColumnSpecificationKind.BoilupRatio, ratio);

    /// <summary>
    /// The rate is stored as mol/s.
    /// </summary>
    public static ColumnOperatingSpec DistillateRate(Quantity rate) =>
        new(ColumnSpecificationKind.DistillateRate, PositiveMolar(rate, nameof(rate)));

    public static ColumnOperatingSpec BottomsRate(Quantity rate) =>
        new(ColumnSpecificationKind.BottomsRate, PositiveMolar(rate, nameof(rate)));

    /// <summary>
    /// Converts the rate to mol/s and rejects zero, negatives and NaN, since NaN fails the negated
    /// comparison.
    /// </summary>
    private static double PositiveMolar(Quantity rate, string name)
    {
        double value = Si.MolePerSecond(rate);
        if (!(value > 0.0)) throw new ArgumentOutOfRangeException(name, value, name + " must be positive, [mol/s].");
        return value;
    }
}
