using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Base class for all engineering measure types with unit conversion support.
/// </summary>
/// <remarks>
/// This class provides common functionality for measure types including:
/// <list type="bullet">
///   <item>Automatic unit conversion using UnitConverter</item>
///   <item>Value equality comparison with floating-point tolerance</item>
///   <item>Base unit storage for internal consistency</item>
/// </list>
/// 
/// Example:
/// <code>
/// // Create from base units
/// var pressure = Pressure.FromPa(1000);  // Internally stored as Pa
/// 
/// // Convert to other units
/// double psi = pressure.Psi;  // 0.145038 psi
/// 
/// // Compare measures
/// if (pressure.Equals(Pressure.FromPa(1000))) { }
/// </code>
/// </remarks>
public abstract class MeasureBase : IEquatable<MeasureBase>
{
    #region Private Properties

    protected double Value { get; set; }
    protected string BaseSymbol { get; set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MeasureBase"/> class.
    /// </summary>
    /// <param name="value">The initial value to store.</param>
    /// <param name="baseSymbol">The base unit symbol for this measure type.</param>
    protected MeasureBase(double value, string baseSymbol)
    {
        Value = value;
        BaseSymbol = baseSymbol;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Determines whether the specified measure is equal to the current measure.
    /// </summary>
    /// <param name="other">The measure to compare with the current measure.</param>
    /// <returns>true if the current object is equal to the other parameter; otherwise, false.</returns>
    public bool Equals(MeasureBase? other)
    {
        return other != null
            && other.BaseSymbol == this.BaseSymbol
            && Math.Abs(other.Value - this.Value) < 1e-15;
    }

    /// <summary>
    /// Converts the stored value to the specified unit of measure.
    /// </summary>
    /// <param name="symbol">The target unit symbol.</param>
    /// <returns>The converted value.</returns>
    protected double To(string symbol)
    {
        return UnitConverter.ConvertFromTo(Value, BaseSymbol, symbol);
    }

    /// <summary>
    /// Returns the internal value in base units.
    /// </summary>
    /// <returns>The value in base units.</returns>
    private double ToBaseUnit()
    {
        return Value;
    }

    #endregion
}
