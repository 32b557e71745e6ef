using Mimebex.Engineering.Core.Validation;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents volumetric flow rate with automatic unit conversion. Base unit: cubic meters per second (m³/s).
/// </summary>
/// <remarks>
/// Common unit conversions:
/// <list type="bullet">
///   <item>1 m³/s ≈ 543,440 bbl/d</item>
///   <item>1 m³/s = 35.3147 ft³/s</item>
/// </list>
/// Used for oil production, gas flow, water injection rates, etc.
/// Typical values: 100 … 50,000 bbl/d (oil), 0.1 … 100 MMcf/d (gas).
/// </remarks>
public class FlowRate : MeasureBase
{
    #region Properties

    /// <summary>Gets the value in barrels per day.</summary>
    public double BblPerD { get { return this.To("bbl/d"); } }

    /// <summary>Gets the value in cubic feet per second.</summary>
    public double Ft3PerS { get { return this.To("ft3/s"); } }

    /// <summary>Gets the value in MSCF (thousand standard cubic feet) per day.</summary>
    public double MscfPerD { get { return this.To("mscf/d"); } }

    /// <summary>Gets the value in MMSCF (million standard cubic feet) per day.</summary>
    public double MmscfPerD { get { return this.To("mmscf/d"); } }

    /// <summary>Gets the value in cubic meters per second.</summary>
    public double CubicMetresPerSecond => this.Value;

    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="FlowRate"/> class (private constructor).</summary>
    /// <param name="value">The flow rate value in m³/s.</param>
    private FlowRate(double value)
        : base(value, "m3/s")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates a <see cref="FlowRate"/> instance from a value in cubic meters per second.
    /// </summary>
    /// <param name="value">The flow rate value in m³/s.</param>
    /// <returns>A new <see cref="FlowRate"/> instance.</returns>
    public static FlowRate FromCubicMetresPerSecond(double value)
    {
        return new FlowRate(value);
    }

    /// <summary>
    /// Creates a <see cref="FlowRate"/> instance from a value in barrels per day.
    /// </summary>
    /// <param name="value">The flow rate value in bbl/d.</param>
    /// <returns>A new <see cref="FlowRate"/> instance.</returns>
    public static FlowRate FromBblPerD(double value)
    {
        return new FlowRate(UnitConverter.ConvertFromTo(value, "bbl/d", "m3/s"));
    }

    /// <summary>
    /// Creates a <see cref="FlowRate"/> instance from a value in MMSCF per day.
    /// </summary>
    /// <param name="value">The flow rate value in MMSCF/d.</param>
    /// <returns>A new <see cref="FlowRate"/> instance.</returns>
    public static FlowRate FromMmscfPerD(double value)
    {
        return new FlowRate(UnitConverter.ConvertFromTo(value, "mmscf/d", "m3/s"));
    }

    /// <summary>
    /// Creates a <see cref="FlowRate"/> instance from a value in MSCF per day.
    /// </summary>
    /// <param name="value">The flow rate value in MSCF/d.</param>
    /// <returns>A new <see cref="FlowRate"/> instance.</returns>
    public static FlowRate FromMscfPerD(double value)
    {
        return new FlowRate(UnitConverter.ConvertFromTo(value, "mscf/d", "m3/s"));
    }

    #endregion
}
