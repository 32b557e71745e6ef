using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents mass flow rate with automatic unit conversion. Base unit: kilograms per second (kg/s).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 kg/s = 2.20462 lb/s</item>
/// </list>
/// </remarks>
public class MassFlowRate : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in pounds per day.</summary>
    public double LbPerD => this.To("lb/d");

    #endregion

    #region Private Constructors

    /// <summary>Initializes a new instance of the <see cref="MassFlowRate"/> class (private constructor).</summary>
    /// <param name="value">The mass flow rate value in kg/s.</param>
    private MassFlowRate(double value)
        : base(value, "kg/s")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a <see cref="MassFlowRate"/> instance from a value in pounds per day.
    /// </summary>
    /// <param name="value">The mass flow rate value in lb/d.</param>
    /// <returns>A new <see cref="MassFlowRate"/> instance.</returns>
    public static MassFlowRate FromLbPerD(double value)
    {
        return new MassFlowRate(UnitConverter.ConvertFromTo(value, "lb/d", "kg/s"));
    }

    #endregion
}
