using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents compressibility with automatic unit conversion.
/// Base unit: inverse pascal  (1/Pa).
/// </summary>
public class Compressibility : MeasureBase
{
    #region Methods

    /// <summary>Compressibility in inverse psi.</summary>
    public double PerPsi()
    {
        return this.To("1/psi");
    }

    /// <summary>Compressibility in inverse pascal (shorthand for <see cref="MeasureBase.Value"/>).</summary>
    public double PerPa()
    {
        return this.Value;
    }

    #endregion

    #region Private Constructors

    private Compressibility(double value)
        : base(value, "1/Pa")
    {
    }

    #endregion

    #region Factory

    /// <summary>Creates a <see cref="Compressibility"/> from a value in 1/psi.</summary>
    public static Compressibility From1PerPsi(double value)
    {
        return new Compressibility(UnitConverter.ConvertFromTo(value, "1/psi", "1/Pa"));
    }

    /// <summary>Creates a <see cref="Compressibility"/> from a value in 1/Pa.</summary>
    public static Compressibility From1PerPa(double value)
    {
        return new Compressibility(value);
    }

    #endregion
}
