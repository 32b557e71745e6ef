using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.GasOil;

/// <summary>
/// Ibrahim-Koederitz relative permeability correlation for Gas/Oil systems.
/// This version implements the "Smooth" S-shaped oil curve.
/// </summary>
public class IbrKoedGasOilSandRelPerm : BaseGasOilRelPerm
{
    /// <summary>
    /// The Porosity of the Rock (fractional)
    /// </summary>
    private double Porosity { get; }
    private double Swc { get; }
    private double Sorg { get; }

    /// <summary>
    /// The oil curve depends only on Sg and Slc; Sorg, Swc, porosity and Sgc shape the gas curve
    /// alone.
    /// </summary>
    public IbrKoedGasOilSandRelPerm(
                                double Sgc,
                                double Slc,
                                double Sorg,
                                double Swc,
                              double porosity)
    : base(Sgc, Slc)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));

        if (Swc > Slc)
            throw new ArgumentOutOfRangeException(nameof(Swc), Swc, $"Swc must be between 0 and {Slc}");

        PorosityBounds.Any.Validate(porosity, nameof(porosity));

        // Sorg and Swc are each part of the critical liquid saturation, so each of them, and their
        // sum, may be at most Slc.
        if (Sorg < 0 || Sorg > Slc)
            throw new ArgumentOutOfRangeException(nameof(Sorg), Sorg, $"Sorg must be between 0 and {Slc}");

        if (Swc + Sorg < 0 || Swc + Sorg > Slc)
            throw new ArgumentOutOfRangeException(nameof(Swc), $"{nameof(Swc)} + {nameof(Sorg)} must be between 0 and {Slc}");

        this.Swc = Swc;
        Porosity = porosity;
        this.Sorg = Sorg;
    }

    /// <summary>
    /// Calculates Oil Relative Permeability (Krog) using the Smooth S-Curve Polynomial.
    /// </summary>
    public override double Krog(double Sg)
    {
        Sg = ClampSg(Sg);
        double xk1 = 1.0 - (Sg / (1.0 - Slc));

        // Polynomial for the "Smooth" curve
        double krog =  0.1599039 * xk1
                      - 1.045545 * Math.Pow(xk1, 2)
                      + 4.0843698 * Math.Pow(xk1, 3)
                      - 5.414161 * Math.Pow(xk1, 4)
                      + 3.2103149 * Math.Pow(xk1, 5);

        // The polynomial is not bounded by itself, so the result is clamped to 0..1, the ceiling
        // applied before the floor.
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

        // xk2 runs from 0 at Sg = Sgc to 1 at Sg = 1 - Slc.
        double xk2 = (Sg - Sgc) / (1.0 - (Sgc + Slc));

        // Every term shares xk2 squared, so krg = xk2² × (0.9396949 - 0.774167 Sorg - 1.216298 Swc
        // + 1.1628119 porosity - 1.248192 Sgc), which is 0 at Sg = Sgc.
        double krg = 0.9396949 * xk2 * xk2
                     - (0.774167 * Sorg * xk2 * xk2)
                     - (1.216298* Swc * xk2 * xk2)
                     + (1.1628119 * Porosity * xk2 * xk2)
                     -(1.248192 * Sgc*xk2*xk2 );

        krg = Math.Min(1.0, krg);
        krg = Math.Max(0.0, krg);

        return krg;
    }
}
