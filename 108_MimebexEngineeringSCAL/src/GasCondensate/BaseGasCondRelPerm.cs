using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.GasCondensate;

/// <summary>
/// Defines the contract for gas/condensate relative permeability.
/// </summary>
/// <remarks>
/// Allows for different regression models (IbrKoed, Corey, etc.).
/// </remarks>
public abstract class BaseGasCondRelPerm
{
    /// <param name="Sg">Gas Saturation (Fraction 0-1)</param>
    /// <returns>Condensate Relative Permeability (Krcg)</returns>
    public abstract double Krcg(double Sg);

    /// <param name="Sg">Gas Saturation (Fraction 0-1)</param>
    /// <returns>Gas Relative Permeability (Krg)</returns>
    public abstract double Krg(double Sg);


    protected double Sgc {get;}
    protected double Slc { get; }

    /// <summary>
    /// Protected constructor for use by derived regression models.
    /// </summary>
    /// <param name="Sgc">Critical Gas Saturation.</param>
    /// <param name="Slc">Critical Liquid Saturation.</param>
    protected BaseGasCondRelPerm(double Sgc, double Slc)
    {
        SaturationBounds.Any.Validate(Sgc, nameof(Sgc));
        SaturationBounds.Any.Validate(Slc, nameof(Slc));

        // Keeping the sum strictly below 1 leaves the mobile gas range Sgc..1 - Slc non-empty and
        // keeps the divisor 1 - (Sgc + Slc) in derived classes above zero.
        if (Sgc + Slc >= 1.0)
            throw new ArgumentException("Sgc + Slc must be less than 1.0");

        this.Sgc = Sgc;
        this.Slc = Slc;
    }

    /// <summary>
    /// Validates that the requested Gas Saturation is physically possible given Sgc and Slc limits.
    /// </summary>
    protected void ValidateSg(double Sg)
    {
        double oneMinusSlc = 1.0 - Slc;
        // The 1e-9 margin lets round-off just past either end through; anything further throws.
        if (Sg < Sgc - 1e-9 || Sg > oneMinusSlc + 1e-9)
        {
            throw new ArgumentOutOfRangeException(nameof(Sg), Sg, 
                $"{nameof(Sg)} must be between {Sgc} and {oneMinusSlc}");
        }
    }

    /// <summary>
    /// Validation runs before clamping, so only overshoots within the 1e-9 margin are pulled back,
    /// and the result lies exactly in Sgc..1 - Slc.
    /// </summary>
    protected double ClampSg(double Sg)
    {
        ValidateSg(Sg);
        return Math.Clamp(Sg, Sgc, 1.0 - Slc);
    }
}
