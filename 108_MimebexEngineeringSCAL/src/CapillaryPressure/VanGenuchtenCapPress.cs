using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.CapillaryPressure;



/// <summary>
/// Implements the van Genuchten model for capillary pressure.
/// </summary>
public class VanGenuchtenCapPress : BaseCapillaryPressure
{
    /// <summary>
    /// van Genuchten air-entry parameter in 1/psi.
    /// </summary>
    /// <remarks>
    /// Sign convention note: Many physics textbooks define Alpha (often denoted α or λ) 
    /// as negative for drainage curves where pressure increases with decreasing saturation. 
    /// This implementation uses positive Alpha values to simplify calculations in simulation code 
    /// where pressure is conventionally treated as a magnitude or the drainage/imbibition branch 
    /// is determined externally.
    /// </remarks>
    private double Alpha { get; }

    /// <summary>
    /// van Genuchten Pore-size distribution index N.
    /// </summary>
    private double N { get; }

    /// <summary>
    /// van Genuchten Curvature parameter M.
    /// </summary>
    /// <remarks>
    /// Constraint: M is traditionally defined as m = 1 - 1/n. 
    /// Typical range is 0.0 &lt; M &lt; 1.0 depending on n.
    /// </remarks>
    private double M { get; }


    /// <summary>
    /// M is derived as 1 - 1/N, so N 2 gives M 0.5; only the four-argument constructor checks M
    /// against VgM.
    /// </summary>
    public VanGenuchtenCapPress(double Swi, double Alpha, double N)
        : base(Swi)
    {
        CapillaryPressureBounds.VgAlpha.Validate(Alpha, nameof(Alpha));
        CapillaryPressureBounds.VgN.Validate(N, nameof(N));

        this.Alpha = Alpha;
        this.N = N;
        M = 1.0 - 1.0 / N;
    }

    /// <param name="Swi">Residual Wetting Phase Saturation (Fraction 0-1)</param>
    /// <param name="Alpha">van Genuchten air-entry parameter [1/psi]</param>
    /// <param name="N">van Genuchten pore-size distribution index</param>
    /// <param name="M">van Genuchten curvature index (0 &lt; M &lt; 1)</param>
    public VanGenuchtenCapPress(double Swi, double Alpha, double N, double M)
        : base(Swi)
    {
        // Here M is taken as given, independent of N.
        CapillaryPressureBounds.VgAlpha.Validate(Alpha, nameof(Alpha));
        CapillaryPressureBounds.VgN.Validate(N, nameof(N));
        CapillaryPressureBounds.VgM.Validate(M, nameof(M));

        this.Alpha = Alpha;
        this.N = N;
        this.M = M;
    }

    /// <summary>
    /// Pc falls from infinity at Swi to 0 at SwMax, which is the shape SaturationHeight bisects.
    /// </summary>
    public override double Pc(double Sw)
    {
        ValidateSw(Sw);
       
        double SeN = NormalizeSaturation(Sw); //Returns 0-1;

        // As Sw approaches 1.0 (Full Saturation), Pc approaches 0.0.
        // Using 0 prevents mathematical infinity at saturation -> 1.0;
        if (SeN >= 1)
            return 0;

        // As Sw approaches Swi (Residual Saturation), Pc goes to infinity.
        // returning infinity at saturation -> 0.
        if(SeN <= 0 )
            return double.PositiveInfinity;

        // Denominator terms
        double denom = Math.Pow(SeN, -1 / M) - 1;
        
        // Numerically at full saturation, so no capillary pressure remains
        if(denom <= 0) 
            return 0;


        // With Alpha 0.5 1/psi, N 2, M 0.5 and normalised saturation 0.25: 0.25^-2 - 1 = 15, and
        // sqrt(15) / 0.5 gives about 7.746 psi.
        double retVal = 1/Alpha * Math.Pow(denom, 1 /N);

        // A small Alpha or a saturation just above Swi can overflow, and that is thrown rather
        // than returned.
        if (!double.IsFinite(retVal))
            throw new ArgumentOutOfRangeException(nameof(Sw), Sw, "Capillary pressure must be a finite value");

        return retVal;
    }
    
    /// <summary>
    /// Calculates effective saturation (Se) at given Pc using van Genuchten SWCC.
    /// </summary>
    /// <param name="Pc">Capillary pressure in psi.</param>
    /// <returns>Effective saturation (normalized between 0 and 1).</returns>
    public double Se(double Pc)
    {
        // A zero or negative pressure means full saturation, and this also keeps Alpha × Pc from
        // being a negative base under the fractional power N.
        if (Pc <= 0)    
            return 1;

        // This is the inverse of Pc on the normalised scale: Alpha 0.5, N 2, M 0.5 and Pc 7.746
        // give (1 + 15)^-0.5 = 0.25, which Sw maps to 0.25 × (SwMax - Swi) + Swi.
        return Math.Clamp(Math.Pow(1 + Math.Pow(Alpha * Pc, N), -M), 0, 1);
    }


    /// <summary>
    /// Returns the actual wetting phase saturation at Pc.
    /// </summary>
    public double Sw(double Pc) => Se(Pc) * (SwMax - Swi) + Swi;

}
