namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a Reynolds number, a dimensionless quantity used in fluid dynamics
/// to predict flow patterns in different fluid flow situations.
/// </summary>
/// <param name="value">The Reynolds number value.</param>
public class ReynoldsNumber(double value) : DimensionlessBase(value)
{
    /// <summary>
    /// Creates a new <see cref="ReynoldsNumber"/> instance from a raw value.
    /// </summary>
    /// <param name="value">The Reynolds number value.</param>
    /// <returns>A new <see cref="ReynoldsNumber"/> instance.</returns>
    public static ReynoldsNumber From(double value) => new(value);
}
