namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents pseudo-reduced gas compressibility (cpr), a dimensionless
/// quantity used to adjust hydrocarbon properties for gas compressibility.
/// </summary>
public class GasPseudoReducedCompressibility : DimensionlessBase
{
    private GasPseudoReducedCompressibility(double value)
        : base(value)
    {
    }

    public static GasPseudoReducedCompressibility From(double value)
    {
        return new GasPseudoReducedCompressibility(value);
    }
}
