using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents a pressure gradient measurement with support for various unit conversions.
/// The base unit for this measure is Pascals/meter (Pa/m).
/// </summary>
public class PressureGradient : MeasureBase
{
    /// <summary>
    /// The pressure gradient in pounds per square inch per foot (psi/ft).
    /// This property converts the underlying value to psi/ft units.
    /// </summary>
    public double PsiPerFt => To("psi/ft");

    /// <summary>
    /// Initializes a new instance of the <see cref="PressureGradient"/> class.
    /// This constructor is private and can only be called from static factory methods.
    /// </summary>
    /// <param name="value">The value in the base unit (Pa/m).</param>
    private PressureGradient(double value) : base(value, "Pa/m")
    {
    }

    /// <summary>
    /// Creates a new <see cref="PressureGradient"/> instance from a value in psi/ft.
    /// </summary>
    /// <param name="value">The pressure gradient value in psi/ft.</param>
    /// <returns>A new <see cref="PressureGradient"/> instance.</returns>
    public static PressureGradient FromPsiPerFt(double value) =>
        new(UnitConverter.ConvertFromTo(value, "psi/ft", "Pa/m"));
}
