using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.GasWater;

/// <summary>
/// Abstract base class for gas-water relative permeability models.
/// </summary>
public abstract class BaseGasWaterRelPerm
{
    /// <summary>
    /// Gas relative permeability as a function of gas saturation in a gas-water system.
    /// </summary>
    public abstract double Krgw(double Sg);

    /// <summary>
    /// Water relative permeability as a function of gas saturation in a gas-water system.
    /// </summary>
    public abstract double Krw(double Sg);

    protected double Sgc { get; } // Critical gas saturation
    protected double Slc { get; } // Liquid critical saturation (water)

    protected BaseGasWaterRelPerm(double Sgc, double Slc)
    {
        SaturationBounds.Any.Validate(Sgc, nameof(Sgc));
        SaturationBounds.Any.Validate(Slc, nameof(Slc));
        // Keeps [Sgc, 1 − Slc] non-empty. Math.Clamp in ClampSg needs this, and it keeps the
        // derived denominator 1 − (Sgc + Slc) positive.
        if (Sgc + Slc >= 1.0)
        {
            throw new ArgumentException("Sgc + Slc must be less than 1.0");
        }

        this.Sgc = Sgc;
        this.Slc = Slc;
    }

    protected void ValidateSg(double Sg)
    {
        var upperBound = 1.0 - Slc;
        // Inputs up to 1e-9 outside the range pass, and ClampSg then snaps them to the exact
        // bound; for example, Sgc − 5e-10 becomes Sgc.
        if (Sg < Sgc - 1e-9 || Sg > upperBound + 1e-9)
        {
            throw new ArgumentOutOfRangeException(nameof(Sg), Sg, 
                $"{nameof(Sg)} must be between {Sgc} and {upperBound}");
        }
    }

    protected double ClampSg(double Sg)
    {
        ValidateSg(Sg);
        return Math.Clamp(Sg, Sgc, 1.0 - Slc);
    }
}
