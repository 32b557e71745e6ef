namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a dimensionless roughness quantity, typically used to express pipe or surface roughness.
/// </summary>
public class Roughness : DimensionlessBase
{
    /// <summary>
    /// Private so only From creates instances; the value is stored as given, unconverted and
    /// unchecked.
    /// </summary>
    private Roughness(double value) : base(value)
    {
    }

    /// <summary>
    /// Creates a new <see cref="Roughness"/> instance from a raw value.
    /// </summary>
    /// <param name="value">The dimensionless roughness value.</param>
    /// <returns>A new <see cref="Roughness"/> instance.</returns>
    public static Roughness From(double value) => new(value);
}
