using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a velocity measurement with support for various unit conversions.
/// The base unit for this measure is meters per second (m/s).
/// </summary>
public class Velocity : MeasureBase
{
    /// <summary>
    /// The velocity in meters per second (m/s). This is the base unit for velocity measures.
    /// </summary>
    public double MPerS => Value;

    /// <summary>
    /// The velocity in feet per second (ft/s).
    /// This property converts the underlying m/s value to ft/s.
    /// </summary>
    public double FtPerS => To("ft/s");

    /// <summary>
    /// Initializes a new instance of the <see cref="Velocity"/> class.
    /// This constructor is private and can only be called from static factory methods.
    /// </summary>
    /// <param name="value">The value in the base unit (m/s).</param>
    private Velocity(double value) : base(value, "m/s")
    {
    }

    /// <summary>
    /// Creates a new <see cref="Velocity"/> instance from a value in meters per second.
    /// </summary>
    /// <param name="value">The velocity value in m/s.</param>
    /// <returns>A new <see cref="Velocity"/> instance.</returns>
    public static Velocity FromMPerS(double value) => new(value);

    /// <summary>
    /// Creates a new <see cref="Velocity"/> instance from a value in feet per second.
    /// </summary>
    /// <param name="value">The velocity value in ft/s.</param>
    /// <returns>A new <see cref="Velocity"/> instance.</returns>
    public static Velocity FromFtPerS(double value) =>
        new(UnitConverter.ConvertFromTo(value, "ft/s", "m/s"));
}
