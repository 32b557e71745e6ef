using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents acceleration with automatic unit conversion. Base unit: meters per second squared (m/s²).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 m/s² = 3.28084 ft/s²</item>
/// </list>
/// </remarks>
public class Acceleration : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in meters per second squared.</summary>
    public double MPerS2 => this.Value;

    /// <summary>Gets the value in feet per second squared.</summary>
    public double FtPerS2 => this.To("ft/s2");

    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="Acceleration"/> class (private constructor).</summary>
    /// <param name="value">The acceleration value in m/s².</param>
    private Acceleration(double value)
        : base(value, "m/s2")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates an <see cref="Acceleration"/> instance from a value in meters per second squared.
    /// </summary>
    /// <param name="value">The acceleration value in m/s².</param>
    /// <returns>A new <see cref="Acceleration"/> instance.</returns>
    public static Acceleration FromMPerS2(double value)
    {
        return new Acceleration(value);
    }

    /// <summary>
    /// Creates an <see cref="Acceleration"/> instance from a value in feet per second squared.
    /// </summary>
    /// <param name="value">The acceleration value in ft/s².</param>
    /// <returns>A new <see cref="Acceleration"/> instance.</returns>
    public static Acceleration FromFtPerS2(double value)
    {
        return new Acceleration(UnitConverter.ConvertFromTo(value, "ft/s2", "m/s2"));
    }

    #endregion

    #region Standard Values

    /// <summary>Standard Earth gravity: 32.174 ft/s² (9.80665 m/s²). Uses ft/s² for Oil & Gas priority.</summary>
    public static Acceleration Gravity => Acceleration.FromFtPerS2(32.174);

    #endregion
}
