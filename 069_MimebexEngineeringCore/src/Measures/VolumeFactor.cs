namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a dimensionless volume factor used in reservoir engineering calculations.
/// </summary>
public class VolumeFactor : DimensionlessBase
{
    /// <summary>
    /// The volume factor expressed as reservoir cubic feet per standard cubic foot (Rcf/Scf).
    /// </summary>
    public double RcfPerScf => Value;

    /// <summary>
    /// The volume factor expressed as barrels per stock tank barrel (bbl/STB).
    /// This is a synonym for <see cref="RcfPerScf"/> when values are numerically equal.
    /// </summary>
    public double BblPerStb => Value;

    /// <summary>
    /// Private so instances come only from the factories. FromRcfPerScf and FromBblPerStb both
    /// store the value unchanged, and both properties return it unchanged, so a factor created in
    /// one unit reads back as the same number in the other.
    /// </summary>
    private VolumeFactor(double value) : base(value)
    {
    }

    /// <summary>
    /// Creates a new <see cref="VolumeFactor"/> instance from a value in reservoir cubic feet per standard cubic foot.
    /// </summary>
    /// <param name="value">The volume factor value in Rcf/Scf.</param>
    /// <returns>A new <see cref="VolumeFactor"/> instance.</returns>
    public static VolumeFactor FromRcfPerScf(double value) => new(value);

    /// <summary>
    /// Creates a new <see cref="VolumeFactor"/> instance from a value in barrels per stock tank barrel.
    /// </summary>
    /// <param name="value">The volume factor value in bbl/STB.</param>
    /// <returns>A new <see cref="VolumeFactor"/> instance.</returns>
    public static VolumeFactor FromBblPerStb(double value) => new(value);
}
