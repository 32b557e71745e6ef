using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a dimensionless solution relation quantity used in reservoir engineering calculations.
/// </summary>
public class SolutionRelation : DimensionlessBase
{
    /// <summary>
    /// The solution relation in standard cubic feet per stock tank barrel (SCF/STB).
    /// This property converts the underlying value to SCF/STB units.
    /// </summary>
    public double ScfPerStb => To("SCF/STB");

    /// <summary>
    /// Expects the value already converted to unit "1": FromScfPerStb converts from SCF/STB before
    /// calling, and ScfPerStb converts back on read.
    /// </summary>
    private SolutionRelation(double value) : base(value)
    {
    }

    /// <summary>
    /// Creates a new <see cref="SolutionRelation"/> instance from a value in SCF/STB.
    /// </summary>
    /// <param name="value">The solution relation value in SCF/STB.</param>
    /// <returns>A new <see cref="SolutionRelation"/> instance.</returns>
    public static SolutionRelation FromScfPerStb(double value) =>
        new(UnitConverter.ConvertFromTo(value, "SCF/STB", "1"));
}
