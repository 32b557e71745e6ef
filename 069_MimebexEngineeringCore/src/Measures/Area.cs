using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents area with automatic unit conversion. Base unit: square meters (m²).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 m² = 10.7639 ft²</item>
/// </list>
/// </remarks>
public class Area : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in square meters.</summary>
    public double M2 => this.Value;

    /// <summary>Gets the value in square feet.</summary>
    public double Ft2 => this.To("ft2");

    #endregion

    #region Private Constructors

    /// <summary>Initializes a new instance of the <see cref="Area"/> class (private constructor).</summary>
    /// <param name="value">The area value in square meters.</param>
    private Area(double value)
        : base(value, "m2")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates an <see cref="Area"/> instance from a value in square meters.
    /// </summary>
    /// <param name="value">The area value in m².</param>
    /// <returns>A new <see cref="Area"/> instance.</returns>
    public static Area FromM2(double value)
    {
        return new Area(value);
    }

    /// <summary>
    /// Creates an <see cref="Area"/> instance from a value in square feet.
    /// </summary>
    /// <param name="value">The area value in ft².</param>
    /// <returns>A new <see cref="Area"/> instance.</returns>
    public static Area FromFt2(double value)
    {
        return new Area(UnitConverter.ConvertFromTo(value, "ft2", "m2"));
    }

    #endregion
}
