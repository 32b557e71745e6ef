using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents porosity with automatic unit conversion.
/// Base unit: fraction (dimensionless, range 0–1).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 = 100 %</item>
/// </list>
/// </remarks>
public class Porosity : MeasureBase
{
    #region Properties

    /// <summary>Gets the value as a fraction (0–1), equivalent to <see cref="MeasureBase.Value"/>.</summary>
    public double Fraction => this.Value;

    #endregion

    #region Private Constructors

    private Porosity(double value)
        : base(value, "1")
    {
    }

    #endregion

    #region Methods

    /// <summary>Creates a <see cref="Porosity"/> from a value in fractional form (0–1).</summary>
    public static Porosity FromFraction(double value)
    {
        return new Porosity(value);
    }

    /// <summary>Creates a <see cref="Porosity"/> from a value in percent (0–100).</summary>
    public static Porosity FromPercent(double value)
    {
        return new Porosity(value / 100.0);
    }

    #endregion
}
