using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents density with automatic unit conversion. Base unit: kilograms per cubic meter (kg/m³).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 kg/m³ = 0.062428 lb/ft³</item>
///   <item>1 kg/m³ = 0.001 g/cm³</item>
/// </list>
/// </remarks>
public class Density : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in kilograms per cubic meter.</summary>
    public double KgPerM3 => this.Value;

    /// <summary>Gets the value in pounds per cubic foot.</summary>
    public double LbPerFt3 => this.To("lb/ft3");

    /// <summary>Gets the value in grams per cubic centimeter.</summary>
    public double GPerCm3 => this.To("g/cm3");

    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="Density"/> class (private constructor).</summary>
    /// <param name="value">The density value in kg/m³.</param>
    private Density(double value)
        : base(value, "kg/m3")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a <see cref="Density"/> instance from a value in kilograms per cubic meter.
    /// </summary>
    /// <param name="value">The density value in kg/m³.</param>
    /// <returns>A new <see cref="Density"/> instance.</returns>
    public static Density FromKgPerM3(double value)
    {
        return new Density(value);
    }

    /// <summary>
    /// Creates a <see cref="Density"/> instance from a value in pounds per cubic foot.
    /// </summary>
    /// <param name="value">The density value in lb/ft³.</param>
    /// <returns>A new <see cref="Density"/> instance.</returns>
    public static Density FromLbPerFt3(double value)
    {
        return new Density(UnitConverter.ConvertFromTo(value, "lb/ft3", "kg/m3"));
    }

    /// <summary>
    /// Creates a <see cref="Density"/> instance from a value in grams per cubic centimeter.
    /// </summary>
    /// <param name="value">The density value in g/cm³.</param>
    /// <returns>A new <see cref="Density"/> instance.</returns>
    public static Density FromGPerCm3(double value)
    {
        return new Density(UnitConverter.ConvertFromTo(value, "g/cm3", "kg/m3"));
    }

    #endregion

    #region Standard Values

    /// <summary>Standard water density at 60°F: 62.42796 lb/ft³.</summary>
    public static Density WaterDensitySc => Density.FromLbPerFt3(62.42796);

    #endregion
}
