using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents length or distance with automatic unit conversion. Base unit: meters (m).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 m = 3.28084 ft</item>
///   <item>1 m = 39.3701 in</item>
///   <item>1 m = 0.000621371 mi</item>
/// </list>
/// </remarks>
public class Length : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in meters.</summary>
    public double Metres => this.Value;

    /// <summary>Gets the value in feet.</summary>
    public double Feet => this.To("ft");

    /// <summary>Gets the value in inches.</summary>
    public double Inches => this.To("in");

    /// <summary>Gets the value in miles.</summary>
    public double Miles => this.To("mi");

    #endregion

    #region Private Constructors

    /// <summary>Initializes a new instance of the <see cref="Length"/> class (private constructor).</summary>
    /// <param name="value">The length value in meters.</param>
    private Length(double value)
        : base(value, "m")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a <see cref="Length"/> instance from a value in meters.
    /// </summary>
    /// <param name="value">The length value in meters.</param>
    /// <returns>A new <see cref="Length"/> instance.</returns>
    public static Length FromMetres(double value)
    {
        return new Length(value);
    }

    /// <summary>
    /// Creates a <see cref="Length"/> instance from a value in feet.
    /// </summary>
    /// <param name="value">The length value in feet.</param>
    /// <returns>A new <see cref="Length"/> instance.</returns>
    public static Length FromFeet(double value)
    {
        return new Length(UnitConverter.ConvertFromTo(value, "ft", "m"));
    }

    /// <summary>
    /// Creates a <see cref="Length"/> instance from a value in inches.
    /// </summary>
    /// <param name="value">The length value in inches.</param>
    /// <returns>A new <see cref="Length"/> instance.</returns>
    public static Length FromInches(double value)
    {
        return new Length(UnitConverter.ConvertFromTo(value, "in", "m"));
    }

    /// <summary>
    /// Creates a <see cref="Length"/> instance from a value in miles.
    /// </summary>
    /// <param name="value">The length value in miles.</param>
    /// <returns>A new <see cref="Length"/> instance.</returns>
    public static Length FromMiles(double value)
    {
        return new Length(UnitConverter.ConvertFromTo(value, "mi", "m"));
    }

    #endregion
}
