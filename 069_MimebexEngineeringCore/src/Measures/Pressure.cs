using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents pressure with automatic unit conversion. Base unit: pascal (Pa).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 Pa = 0.000145038 psi</item>
/// </list>
/// </remarks>
public class Pressure : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in pounds per square inch (psi).</summary>
    public double Psi => this.To("psi");

    /// <summary>Gets the value in pascals.</summary>
    public double Pa => this.To("Pa");

    #endregion

    #region Private Constructors

    /// <summary>Initializes a new instance of the <see cref="Pressure"/> class (private constructor).</summary>
    /// <param name="value">The pressure value in Pa.</param>
    private Pressure(double value)
        : base(value, "Pa")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a <see cref="Pressure"/> instance from a value in psi.
    /// </summary>
    /// <param name="value">The pressure value in psi.</param>
    /// <returns>A new <see cref="Pressure"/> instance.</returns>
    public static Pressure FromPsi(double value)
    {
        return new Pressure(UnitConverter.ConvertFromTo(value, "psi", "Pa"));
    }

    /// <summary>
    /// Creates a <see cref="Pressure"/> instance from a value in pascals.
    /// </summary>
    /// <param name="value">The pressure value in Pa.</param>
    /// <returns>A new <see cref="Pressure"/> instance.</returns>
    public static Pressure FromPa(double value)
    {
        return new Pressure(value);
    }

    #endregion
}
