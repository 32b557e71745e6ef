using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.GasOil;

/// <summary>
/// Abstract base class for gas-oil relative permeability models.
/// </summary>
public abstract class BaseGasOilRelPerm
{
    /// <summary>
    /// Oil relative permeability as a function of gas saturation in a gas-oil system.
    /// </summary>
    public abstract double Krog(double Sg);
    
    /// <summary>
    /// Gas relative permeability as a function of gas saturation in a gas-oil system.
    /// </summary>
    public abstract double Krg(double Sg);

    protected double Sgc { get; } // Critical gas saturation
    protected double Slc { get; } // Liquid critical saturation (oil + water)

    protected BaseGasOilRelPerm(double Sgc, double Slc)
    {
        SaturationBounds.Any.Validate(Sgc, nameof(Sgc));
        SaturationBounds.Any.Validate(Slc, nameof(Slc));
        // Keeps [Sgc, 1 − Slc] non-empty. ClampSg relies on this, because Math.Clamp throws when
        // its minimum exceeds its maximum.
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
        // Inputs up to 1e-9 outside the range pass validation.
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

    /// <summary>
    /// Calculates the fractional flow of gas (fg) according to the equation:
    /// fg = (λg) / (λg + λo)
    /// where λg = kg/μg and λo = ko/μo
    /// </summary>
    public double FractionalFlowGas(double Sg, Viscosity oilViscosity, Viscosity gasViscosity)
    {
        // Sg is only validated here, because Krg and Krog clamp it themselves.
        ValidateSg(Sg);

        ViscosityBounds.Oil.Validate(oilViscosity, nameof(oilViscosity));
        ViscosityBounds.Gas.Validate(gasViscosity, nameof(gasViscosity));

        // Example: Krg 0.2 at μg 0.02 cP gives λg = 10, and Krog 0.3 at μo 1 cP gives λo = 0.3. So
        // fg = 10 / 10.3 ≈ 0.971 and fo ≈ 0.029.
        var lambdaGas = Krg(Sg) / gasViscosity.CP;
        var lambdaOil = Krog(Sg) / oilViscosity.CP;
        return FractionalFlowFromMobility(lambdaGas, lambdaOil, gasSide: true);
    }

    /// <summary>
    /// Calculates the fractional flow of oil (fo) according to the equation:
    /// fo = (λo) / (λg + λo)
    /// where λg = kg/μg and λo = ko/μo
    /// </summary>
    public double FractionalFlowOil(double Sg, Viscosity oilViscosity, Viscosity gasViscosity)
    {
        ValidateSg(Sg);

        ViscosityBounds.Oil.Validate(oilViscosity, nameof(oilViscosity));
        ViscosityBounds.Gas.Validate(gasViscosity, nameof(gasViscosity));

        var lambdaGas = Krg(Sg) / gasViscosity.CP;
        var lambdaOil = Krog(Sg) / oilViscosity.CP;
        return FractionalFlowFromMobility(lambdaGas, lambdaOil, gasSide: false);
    }

    private static double FractionalFlowFromMobility(double gasMobility, double oilMobility, bool gasSide)
    {
        var totalMobility = gasMobility + oilMobility;
        // With both phases immobile the shares are set to gas 0 and oil 1. fg + fo then still
        // equals 1, and no 0/0 NaN is returned.
        if (totalMobility <= 0.0)
        {
            return gasSide ? 0.0 : 1.0;
        }

        var gasFraction = gasMobility / totalMobility;
        // The oil share is the complement of the gas share, so the two public methods sum to 1 up
        // to rounding.
        return gasSide ? gasFraction : 1.0 - gasFraction;
    }
}
