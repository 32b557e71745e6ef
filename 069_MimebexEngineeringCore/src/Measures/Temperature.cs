using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a temperature measurement with support for various unit conversions.
/// The base unit for this measure is Kelvin (K).
/// </summary>
public class Temperature : MeasureBase
{
    /// <summary>
    /// The temperature in Kelvin (K). This is the base unit for temperature measures.
    /// </summary>
    public double DegK => Value;

    /// <summary>
    /// The temperature in Fahrenheit (°F).
    /// This property converts the underlying Kelvin value to °F.
    /// </summary>
    public double DegF => To("degF");

    /// <summary>
    /// The temperature in Celsius (°C).
    /// This property converts the underlying Kelvin value to °C.
    /// </summary>
    public double DegC => To("degC");

    /// <summary>
    /// The temperature in Rankine (°R).
    /// This property converts the underlying Kelvin value to °R.
    /// </summary>
    public double DegR => To("degR");

    /// <summary>
    /// Initializes a new instance of the <see cref="Temperature"/> class.
    /// This constructor is private and can only be called from static factory methods.
    /// </summary>
    /// <param name="value">The value in the base unit (Kelvin).</param>
    private Temperature(double value) : base(value, "degK")
    {
    }

    /// <summary>
    /// Creates a new <see cref="Temperature"/> instance from a value in Kelvin.
    /// </summary>
    /// <param name="value">The temperature value in Kelvin (K).</param>
    /// <returns>A new <see cref="Temperature"/> instance.</returns>
    public static Temperature FromDegK(double value) => new(value);

    /// <summary>
    /// Creates a new <see cref="Temperature"/> instance from a value in Fahrenheit.
    /// </summary>
    /// <param name="value">The temperature value in Fahrenheit (°F).</param>
    /// <returns>A new <see cref="Temperature"/> instance.</returns>
    public static Temperature FromDegF(double value) =>
        new(UnitConverter.ConvertFromTo(value, "degF", "degK"));

    /// <summary>
    /// Creates a new <see cref="Temperature"/> instance from a value in Celsius.
    /// </summary>
    /// <param name="value">The temperature value in Celsius (°C).</param>
    /// <returns>A new <see cref="Temperature"/> instance.</returns>
    public static Temperature FromDegC(double value) =>
        new(UnitConverter.ConvertFromTo(value, "degC", "degK"));

    /// <summary>
    /// Creates a new <see cref="Temperature"/> instance from a value in Rankine.
    /// </summary>
    /// <param name="value">The temperature value in Rankine (°R).</param>
    /// <returns>A new <see cref="Temperature"/> instance.</returns>
    public static Temperature FromDegR(double value) =>
        new(UnitConverter.ConvertFromTo(value, "degR", "degK"));
}
