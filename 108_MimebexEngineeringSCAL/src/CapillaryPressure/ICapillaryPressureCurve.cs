namespace Mimebex.Engineering.SCAL.CapillaryPressure;

/// <summary>
/// Defines a saturation-capillary pressure curve, Pc = f(Sw).
/// </summary>
/// <remarks>
/// It lets callers that only need a capillary pressure value accept either
/// the analytical curves or a tabular laboratory measurement.
/// </remarks>
public interface ICapillaryPressureCurve
{
    /// <summary>
    /// Calculates capillary pressure for a given wetting phase saturation.
    /// </summary>
    /// <param name="Sw">Wetting Phase Saturation (Fraction 0-1).</param>
    /// <returns>Capillary Pressure.</returns>
    double Pc(double Sw);

    /// <summary>
    /// The irreducible (minimum) wetting phase saturation of the curve.
    /// </summary>
    double Swi { get; }

    /// <summary>
    /// The maximum fraction of wetting phase the known measurements hold. 
    /// </summary>
    double SwMax { get; }
}
