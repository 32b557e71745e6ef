using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Core.Measures;

/// <summary>
/// Represents the interfacial tension (surface tension) between two phases.
/// Base unit: dynes per centimetre (dyne/cm).
/// Conversion: 1 dyne/cm equals approximately 0.001 N/m or 0.00220462 lbm/s² or 6.8522e-5 lbf/ft.
/// </summary>
public class InterfacialTension : MeasureBase
{
    #region Constants

    private const double LbmPerS2PerDynePerCm = 0.00220462;   // 1 dyne/cm = 0.00220462 lbm/s²
    private const double LbfPerFtPerDynePerCm = 0.000068522;   // 1 dyne/cm = 0.000068522 lbf/ft
    private const double NewtonPerMetrePerDynePerCm = 0.001;    // 1 dyne/cm = 0.001 N/m

    #endregion

    #region Properties

    /// <summary>Gets the value in dynes per centimetre.</summary>
    public double DynesPerCm => this.Value;

    /// <summary>Gets the value in newtons per metre.</summary>
    public double NewtonPerMetre => this.Value * NewtonPerMetrePerDynePerCm;

    /// <summary>Gets the value in pound-mass per square second.</summary>
    public double LbmPerS2 => this.Value * LbmPerS2PerDynePerCm;

    /// <summary>Gets the value in pound-force per foot.</summary>
    public double LbfPerFt => this.Value * LbfPerFtPerDynePerCm;

    #endregion

    #region Private Constructors

    /// <summary>Initializes a new instance of the <see cref="InterfacialTension"/> class (private constructor).</summary>
    /// <param name="value">The interfacial tension value in dynes per centimetre.</param>
    private InterfacialTension(double value)
        : base(value, "dyne/cm")
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates an <see cref="InterfacialTension"/> instance from a value in dynes per centimetre.
    /// </summary>
    /// <param name="value">The interfacial tension value in dyn/cm.</param>
    /// <returns>A new <see cref="InterfacialTension"/> instance.</returns>
    public static InterfacialTension FromDynesPerCm(double value)
    {
        return new InterfacialTension(value);
    }

    /// <summary>
    /// Creates an <see cref="InterfacialTension"/> instance from a value in newtons per metre.
    /// </summary>
    /// <param name="value">The interfacial tension value in N/m.</param>
    /// <returns>A new <see cref="InterfacialTension"/> instance.</returns>
    public static InterfacialTension FromNewtonPerMetre(double value)
    {
        return new InterfacialTension(value / NewtonPerMetrePerDynePerCm);
    }

    #endregion
}
