using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a plane angle with automatic unit conversion. Base unit: degrees (°).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 rad = 180/π degrees</item>
/// </list>
/// Useful for representing inclination, dip angle, pump crank angle, etc.
/// Typical values: 0 … 90° (well inclination), 0 … 360° (crank angle), etc.
/// </remarks>
public class Angle : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in degrees.</summary>
    public double Degrees => this.Value;

    /// <summary>Gets the value in radians.</summary>
    public double Radians => this.To("rad");

    #endregion

    #region Private Constructors

    /// <summary>Initializes a new instance of the <see cref="Angle"/> class (private constructor).</summary>
    /// <param name="value">The angle value in degrees.</param>
    private Angle(double value)
        : base(value, "dega")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates an <see cref="Angle"/> instance from a value in degrees.
    /// </summary>
    /// <param name="value">The angle value in degrees.</param>
    /// <returns>A new <see cref="Angle"/> instance.</returns>
    public static Angle FromDegrees(double value)
    {
        return new Angle(value);
    }

    #endregion
}
