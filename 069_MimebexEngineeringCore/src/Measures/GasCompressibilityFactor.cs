namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents gas compressibility factor (z), a dimensionless quantity used in
/// real-gas equations of state and property correlations.
/// </summary>
public class GasCompressibilityFactor : DimensionlessBase
{
    private GasCompressibilityFactor(double value)
        : base(value)
    {
    }

    public static GasCompressibilityFactor From(double value)
    {
        return new GasCompressibilityFactor(value);
    }
}
