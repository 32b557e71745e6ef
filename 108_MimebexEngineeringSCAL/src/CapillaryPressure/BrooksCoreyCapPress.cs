using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.CapillaryPressure;

/// <summary>
/// Implements the Brooks-Corey model for capillary pressure.
/// </summary>
public class BrooksCoreyCapPress : BaseCapillaryPressure
{
    /// <summary>
    /// The threshold, minimum, or the pressure required to displace the wetting phase 
    /// completely out of the largest pore(s) of the sample.
    /// </summary>
    /// <value>In psi.</value>
    private double Pd { get; }

    /// <summary>
    /// Brooks-Corey Lambda (Pore Size Distribution Index).
    /// </summary>
    private double Lambda { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BrooksCoreyCapPress"/> class.
    /// </summary>
    /// <param name="Swi">Connate Water Saturation (Sw_initial) (fractional units 0..1).</param>
    /// <param name="Pd">Displacement Pressure (psi) at Sw = 100%.</param>
    /// <param name="Lambda">Pore Index (Lambda).</param>
    public BrooksCoreyCapPress(double Swi, double Pd, double Lambda)
        : base(Swi)
    {
        // The base is given no SwMax, so this curve spans Swi to 1.0.
        CapillaryPressureBounds.EntryPressure.Validate(Pd, nameof(Pd));
        CapillaryPressureBounds.Lambda.Validate(Lambda, nameof(Lambda));

        this.Pd = Pd;
        this.Lambda = Lambda;
    }

    /// <summary>
    /// Calculates Capillary Pressure (Pc) in psi using the Brooks-Corey equation.
    /// </summary>
    /// <param name="Sw">Wetting Phase Saturation (Fraction).</param>
    /// <returns>Capillary Pressure (psi).</returns>
    public override double Pc(double Sw)
    {
        ValidateSw(Sw);
        double SeN = NormalizeSaturation(Sw);

        // At Swi the normalised saturation is 0, so infinity is returned here rather than raising
        // 0 to a negative power.
        if (SeN <= 0)
        {
            return double.PositiveInfinity;
        }

        // Pc equals Pd at Sw = SwMax and rises as Sw falls; with Pd 2 psi, Lambda 2 and normalised
        // saturation 0.25 it is 2 × 0.25^-0.5 = 4 psi.
        double retVal = Pd * Math.Pow(SeN, -1.0 / Lambda);

        // Saturations just above Swi can overflow to infinity, which is thrown rather than
        // returned.
        if (!double.IsFinite(retVal))
            throw new ArgumentOutOfRangeException(nameof(Sw), Sw, "Capillary pressure must be a finite value");

        return retVal;
    }

    /// <summary>
    /// Calculates saturation given Pc.
    /// </summary>
    /// <param name="Pc">Capillary Pressure (psi).</param>
    /// <returns>Wetting Phase Saturation (Fraction).</returns>
    public double Sw(double Pc)
    {
        if (Pc <= 0)
            throw new ArgumentOutOfRangeException(nameof(Pc), Pc, "Capillary pressure must be positive");

        // Below the displacement pressure the non-wetting phase has not entered, so the sample
        // stays at SwMax.
        if (Pc < Pd)
            return SwMax;

        // This is the inverse of Pc: Pd 2, Pc 4 and Lambda 2 give 0.25, which with Swi 0.2 and
        // SwMax 1.0 maps to Sw 0.4.
        double normalizedSw = Math.Pow(Pd / Pc, Lambda);
        return Math.Clamp(normalizedSw, 0, 1) * (SwMax - Swi) + Swi;
    }
}
