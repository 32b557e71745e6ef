namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a viscosity measurement with support for various unit conversions.
/// The base unit for this measure is centipoise (cP).
/// </summary>
public class Viscosity : MeasureBase
{
    /// <summary>
    /// The viscosity in centipoise (cP). This is the base unit for viscosity measures.
    /// </summary>
    public double CP => Value;

    /// <summary>
    /// Initializes a new instance of the <see cref="Viscosity"/> class.
    /// This constructor is private and can only be called from static factory methods.
    /// </summary>
    /// <param name="value">The value in the base unit (cP).</param>
    private Viscosity(double value) : base(value, "cP")
    {
    }

    /// <summary>
    /// Creates a new <see cref="Viscosity"/> instance from a value in centipoise (cP).
    /// </summary>
    /// <param name="value">The viscosity value in cP.</param>
    /// <returns>A new <see cref="Viscosity"/> instance.</returns>
    public static Viscosity FromCP(double value) => new(value);
}
