/*
 * IBR/KOED correlation for this rock type. The constructor stores Swc (no greater than Swi), a
 * positive porosity and a positive permeability. Each curve clamps Sw through the base class,
 * normalizes it to swn and clips a fitted expression to [0, 1]. Krow depends on swn only, while
 * Krw combines swn with porosity, Sorw, Swc, K and ln K.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// IBR/KOED water-oil relative permeability correlation for strongly
/// water-wet sandstone rock; explicitly depends on porosity and permeability.
/// </summary>
public class IbrKoedStrongWaterWetSandRelPerm : BaseWaterOilRelPerm
{
    public IbrKoedStrongWaterWetSandRelPerm(double Swi, double Sorw, double Swc, double porosity, double k) : base(Swi, Sorw)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));

        if (Swc > Swi)
            throw new ArgumentOutOfRangeException(nameof(Swc), Swc, $"{nameof(Swc)} must be between 0 and {Swi}");

        // Porosity must pass the positive bound because Krw divides by it.
        PorosityBounds.Positive.Validate(porosity, nameof(porosity));
        PermeabilityBounds.Positive.Validate(k, nameof(k));

        this.Swc = Swc;
        K = k;
        Porosity = porosity;
    }

    private double Porosity { get; }
    private double K { get; }
    private double Swc { get; }

    /// <summary>
    /// Water-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);

        double swn = Math.Clamp((Sw - Swi) / (1.0 - Swi - Sorw), 0.0, 1.0);

        // Each term has a power of swn, so Krw starts at 0. The Sorw^5 term is divided by
        // porosity, and ln K is negative for K below 1, which lowers the last term.
        double krw = 0.09101641 * Math.Pow(swn, 1.5)
                    - 0.1841405 * Math.Pow(Porosity, 0.5) * Math.Pow(swn, 1.4)
                    - 0.0001629 * swn * K * Math.Pow(Swc, 2.6)
                    - 1.1810931 * Math.Pow(Sorw, 3.0) * Math.Pow(swn, 1.5)
                    + 0.64933067 * Math.Pow(Sorw, 5.0) * Math.Pow(swn, 2.5) / Porosity
                    + 2.12270704 * Math.Pow(Porosity, 6.0) * swn
                    + 0.01375097 * swn * Math.Log(K);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);

        double swn = (Sw - Swi) / (1.0 - Swi - Sorw);

        // Integer powers of an unclamped swn: Krow is 1 at swn = 0, and the coefficients sum to
        // about 0.00084 at swn = 1.
        double krow = 1.000000 - 2.1529 * swn
                    + 0.6389135 * Math.Pow(swn, 2)
                    + 1.4345325 * Math.Pow(swn, 3)
                    - 0.9197040 * Math.Pow(swn, 4);

        krow = Math.Min(Math.Max(krow, 0.0), 1.0);
        return krow;
    }
}
