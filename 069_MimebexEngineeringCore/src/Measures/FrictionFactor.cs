namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents friction factor (f), a dimensionless quantity describing
/// resistance to flow in ducts/pipes.
/// </summary>
public class FrictionFactor : DimensionlessBase
{
    private FrictionFactor(double value)
        : base(value)
    {
    }

    public static FrictionFactor From(double value)
    {
        return new FrictionFactor(value);
    }
}
