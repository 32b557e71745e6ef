/*
 * Evaluates gas and water relative permeability in a gas-water system from polynomial correlations
 * of gas saturation. Each method first validates Sg and clamps it to [Sgc, 1 − Slc] through the
 * base class, and the water curve also uses porosity, permeability and connate water.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.GasWater;

/// <summary>
/// IBR/KoED correlation for gas-water relative permeability.
/// </summary>
public class IbrKoedGasWaterRelPerm : BaseGasWaterRelPerm
{
    private double Porosity { get; } // Porosity of the rock
    private double K { get; } // Permeability (mD)
    private double Swc { get; } // Connate water saturation

    public IbrKoedGasWaterRelPerm(
        double Sgc,
        double Slc,
        double Swc,
        double porosity,
        double k) : base(Sgc, Slc)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));
        // Swc cannot exceed Slc; the base constructor has already required Sgc + Slc < 1.
        if (Swc > Slc)
        {
            throw new ArgumentOutOfRangeException(nameof(Swc), Swc, $"Swc must be between 0 and {Slc}");
        }

        PermeabilityBounds.Matrix.Validate(k, nameof(k));
        PorosityBounds.Any.Validate(porosity, nameof(porosity));

        this.Swc = Swc;
        K = k;
        Porosity = porosity;
    }

    /// <summary>
    /// Gas relative permeability using IBR/KoED correlation.
    /// </summary>
    public override double Krgw(double Sg)
    {
        Sg = ClampSg(Sg);

        // Normalises Sg over the mobile gas range, e.g. Sgc 0.05, Slc 0.25, Sg 0.4 gives x = 0.35
        // / 0.70 = 0.5.
        var x = (Sg - Sgc) / (1 - (Sgc + Slc));
        var result = 1.3046802 * x - 8.159598 * x * x + 25.50978 * x * x * x - 31.53754 * x * x * x * x + 13.883828 * x * x * x * x * x;

        // Keeps the polynomial result within [0, 1].
        result = Math.Min(1.0, result);
        result = Math.Max(0, result);
        result = Math.Min(1, result);
        result = Math.Max(0, result);

        return result;
    }

    /// <summary>
    /// Water relative permeability using IBR/KoED correlation.
    /// </summary>
    public override double Krw(double Sg)
    {
        Sg = ClampSg(Sg);

        // x falls linearly from 1 at Sg = 0 to 0 at Sg = 1 − Slc.
        var x = Math.Clamp(1 - Sg / (1 - Slc), 0, 1);
        var result = 0.94555376 * x
                    - 1.2967293 * Math.Pow(x, 1.7)
                    + 1.69592185 * Math.Pow(x, 3)
                    - 0.0424518 * Sgc * Math.Pow(Math.Log(K), 3) * Math.Pow(x, 5)
                    - 145.83028 * Math.Pow(Swc, 1.5) * Math.Pow(Porosity * x, 2)
                    + 0.02764389 * Swc * Porosity * Math.Pow(K * Sgc, 2) * Math.Pow(x, 4);

        result = Math.Min(1.0, result);
        result = Math.Max(0, result);

        return result;
    }
}
