/*
 * IBR/KOED correlation for this rock type. It keeps Swc (no greater than Swi), porosity and a
 * positive permeability beside the base endpoints. Both curves clamp Sw through the base class,
 * normalize it to swn and clip the fitted value to [0, 1]. Krow is a cubic in swn alone, while Krw
 * adds terms in Swc, Sorw, porosity and ln K.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// IBR/KOED water-oil relative permeability correlation for
/// water-wet carbonate rock; explicitly depends on porosity and permeability.
/// </summary>
public class IbrKoedWaterWetCarbRelPerm : BaseWaterOilRelPerm
{
    public IbrKoedWaterWetCarbRelPerm(double Swi, double Sorw, double Swc, double porosity, double k) : base(Swi, Sorw)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));

        if (Swc > Swi)
            throw new ArgumentOutOfRangeException(nameof(Swc), Swc, $"{nameof(Swc)} must be between 0 and {Swi}");

        // Porosity only needs the general bound here, because Krw raises it to powers but never
        // divides by it.
        PorosityBounds.Any.Validate(porosity, nameof(porosity));
        PermeabilityBounds.Positive.Validate(k, nameof(k));

        this.Swc = Swc;
        K = k;
        Porosity = porosity;
    }

    private double Porosity { get; }
    private double K { get; }
    private double Swc { get; }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);

        double swn = (Sw - Swi) / (1.0 - Swi - Sorw);

        // Krow is 1 at swn = 0, and the cubic gives about 0.0052 at swn = 1.
        double krow = 1.00000 - 2.652530 * swn
                    + 2.47209110 * Math.Pow(swn, 2)
                    - 0.8143670 * Math.Pow(swn, 3);

        krow = Math.Min(Math.Max(krow, 0.0), 1.0);
        return krow;
    }

    /// <summary>
    /// Water-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);

        double swn = Math.Clamp((Sw - Swi) / (1.0 - Swi - Sorw), 0.0, 1.0);

        // The literal 266958338E-8 is 2.66958338. Every term carries swn, so Krw is 0 at Sw = Swi;
        // the ln K terms vanish when K = 1, and the cubed term changes sign with ln K.
        double krw = 0.1163954 * Math.Pow(swn, 4)
                    + 266958338E-8 * Math.Pow(swn, 0.8) * Math.Pow(Swc * Sorw, 2.0)
                    + 0.47536676 * swn * Math.Pow(Swc * Math.Log(K), 2.0)
                    - 0.3912824 * swn * Math.Pow(Swc * Math.Log(K), 3.0)
                    + 752.014909 * Math.Pow(Swc * swn, 2.0) * Math.Pow(Porosity, 3.0)
                    - 398.40214 * Math.Pow(Porosity, 2.5) * Math.Pow(Swc, 2.0) * Math.Pow(swn, 2.2)
                    - 152.43629 * Math.Pow(Porosity * Sorw, 3.0) * Math.Pow(swn, 2.7)
                    + 0.22964285 * Math.Pow(Sorw, 0.5) * swn;

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }
}
