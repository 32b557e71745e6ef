using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.GasOil;

/// <summary>
/// Ibrahim-Koederitz relative permeability correlation for Gas/Oil systems.
/// This version implements the "Smooth" S-shaped oil curve.
/// </summary>
public class IbrKoedGasOilCardRelPerm : BaseGasOilRelPerm
{
    /// <summary>
    /// The Porosity of the Rock (fractional)
    /// </summary>
    private double Porosity { get; }

    private double K { get; }
    private double Swc { get; }

    /// <summary>
    /// The oil curve depends only on Sg and Slc; Swc, porosity and k shape the gas curve alone.
    /// </summary>
    public IbrKoedGasOilCardRelPerm(double Sgc,  
                                    double Slc,
                                    double Swc,
                                    double porosity,
                                    double k)
    : base(Sgc, Slc)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));

        // Swc may be at most Slc, and equal values pass.
        if (Swc > Slc)
            throw new ArgumentOutOfRangeException(nameof(Swc), Swc, $"Swc must be between 0 and {Slc}");

        PermeabilityBounds.Positive.Validate(k, nameof(k));
        PorosityBounds.Any.Validate(porosity, nameof(porosity));

        this.Swc = Swc;
        K = k;
        Porosity = porosity;
    }


    /// <summary>
    /// Calculates Oil Relative Permeability (Krog) using the Smooth S-Curve Polynomial.
    /// </summary>
    public override double Krog(double Sg)
    {
        Sg = ClampSg(Sg);

        // xk1 falls from 1 at Sg = 0 to 0 at Sg = 1 - Slc; with Slc 0.3 and Sg 0.35 it is 1 - 0.35
        // / 0.7 = 0.5.
        double xk1 = 1.0 - (Sg / (1.0 - Slc));

        // Polynomial for the "Smooth" curve
        double krog = 4.465936 * Math.Pow(xk1, 2)
                  - 0.252752 * xk1
                  - 22.93637 * Math.Pow(xk1, 3)
                  + 53.000956 * Math.Pow(xk1, 4)
                  - 55.19912 * Math.Pow(xk1, 5)
                  + 21.917911 * Math.Pow(xk1, 6);

        // Nothing in the polynomial bounds it, so the result is clamped to 0..1; it is 0 at xk1 =
        // 0 and about 0.997 at xk1 = 1.
        krog = Math.Min(1.0, krog);
        krog = Math.Max(0.0, krog);

        return krog;
    }

    /// <summary>
    /// Calculates Gas Relative Permeability (Krg).
    /// </summary>
    public override double Krg(double Sg)
    {
        Sg = ClampSg(Sg);

        // xk2 is 0 at Sg = Sgc and 1 at Sg = 1 - Slc; with Sgc 0.05, Slc 0.3 and Sg 0.35 it is 0.3
        // / 0.65, about 0.46.
        double xk2 = (Sg - Sgc) / (1.0 - (Sgc + Slc));

        // Every term carries xk2, so krg is 0 at Sg = Sgc whatever the rock properties.
        double krg = 0.3296593 * xk2 * xk2
                     - (0.001723 * K * xk2 * xk2)
                     + (2.0568057 * Swc * xk2)
                     + (1.2314265 * Porosity * xk2 * xk2);

        krg = Math.Min(1.0, krg);
        krg = Math.Max(0.0, krg);

        return krg;
    }
}
