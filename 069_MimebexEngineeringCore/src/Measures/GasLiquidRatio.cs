using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents gas-to-liquid ratio (GLR), a dimensionless quantity describing the
/// volume of gas per unit volume of liquid.
/// </summary>
public class GasLiquidRatio : DimensionlessBase
{
    #region Methods

    /// <summary>Gets the value in standard cubic feet of gas per barrel of liquid.</summary>
    public double ScfPerBbl { get { return this.To("scf/bbl"); } }

    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="GasLiquidRatio"/> class (private constructor).</summary>
    /// <param name="value">The dimensionless ratio value.</param>
    private GasLiquidRatio(double value)
        : base(value)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a <see cref="GasLiquidRatio"/> instance from a value in standard cubic feet per barrel.
    /// </summary>
    /// <param name="value">The ratio value in scf/bbl.</param>
    /// <returns>A new <see cref="GasLiquidRatio"/> instance.</returns>
    public static GasLiquidRatio FromScfPerBbl(double value)
    {
        return new GasLiquidRatio(UnitConverter.ConvertFromTo(value, "ft3/bbl", "1"));
    }

    #endregion
}
