namespace Mimebex.Engineering.SCAL.GasCondensate;

/// <summary>
/// Implements the Ibrahim-Koederitz relative permeability correlation.
/// </summary>
public class IbrKoedGasCondRelPerm : BaseGasCondRelPerm
{
    /// <summary>
    /// Initializes a new instance of the <see cref="IbrKoedGasCondRelPerm"/> class.
    /// </summary>
    /// <param name="Sgc">Irreducible/Critical Gas Saturation.</param>
    /// <param name="Slc">Irreducible/Critical Liquid Saturation.</param>
    public IbrKoedGasCondRelPerm(double Sgc, double Slc)
        : base(Sgc, Slc) 
    {
    }

    /// <summary>
    /// Calculates Condensate Relative Permeability (Krcg) using the condensate polynomial.
    /// </summary>
    public override double Krcg(double Sg)
    {
        Sg = ClampSg(Sg);

        // xk1 is 1 at Sg = 0 and 0 at Sg = 1 - Slc; with Slc 0.2 and Sg 0.4 it is 0.5.
        double xk1 = 1.0 - (Sg / (1.0 - Slc));

        // There is no constant term, so krcg is 0 at xk1 = 0 and about 0.991 at xk1 = 1.
        double krcg = 0.1194373 * xk1 - 0.089246 * xk1 * xk1 + 0.9606793 * xk1 * xk1 * xk1;
        krcg = Math.Min(1, krcg);
        krcg = Math.Max(0, krcg);


        return krcg;
    }

    /// <summary>
    /// Calculates Gas Relative Permeability (Krg) using the gas polynomial.
    /// </summary>
    public override double Krg(double Sg)
    {
        Sg = ClampSg(Sg);

        // The clamp keeps round-off from giving a negative base, for which the fractional powers
        // below return NaN.
        double xk2 = Math.Clamp((Sg - Sgc) / (1.0 - (Sgc + Slc)), 0, 1);
        // Each term carries xk2, so krg is 0 at Sg = Sgc.
        double krg =
              3.33929676 * Math.Pow(xk2, 1.2)
            + 6.75670631 * Math.Pow(xk2, 0.9) * Math.Pow(Slc, 1.2)
            - 20.926791 * xk2 * Slc * Slc * Sgc
            + 101.654474 * xk2 * Math.Pow(Sgc, 4)
            - 7.3835856 * Math.Pow(Slc, 0.5) * xk2;

        krg = Math.Min(1, krg);
        krg = Math.Max(0, krg);

        return krg;
    }
}
