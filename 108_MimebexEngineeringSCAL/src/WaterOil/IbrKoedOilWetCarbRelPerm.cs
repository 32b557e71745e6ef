/*
 * Fixed-coefficient IBR/KOED correlation for this rock type, built from Swi and Sorw plus Swc (no
 * greater than Swi), porosity and permeability. Each curve clamps Sw through the base class, maps
 * it to swn in [0, 1], evaluates a fit in fractional powers of swn and clips the result to [0, 1].
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// IBR/KOED water-oil relative permeability correlation for
/// oil-wettable carbonate rock.
/// </summary>
public class IbrKoedOilWetCarbRelPerm : BaseWaterOilRelPerm
{
    public IbrKoedOilWetCarbRelPerm(double Swi, double Sorw, double Swc, double porosity, double k) : base(Swi, Sorw)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));

        if (Swc > Swi)
            throw new ArgumentOutOfRangeException(nameof(Swc), Swc, $"{nameof(Swc)} must be between 0 and {Swi}");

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

        // The clamp keeps swn non-negative, so the 2.5 and 3.5 powers below never get a negative
        // base, which would make Math.Pow return NaN.
        double swn = Math.Clamp((Sw - Swi) / (1.0 - Swi - Sorw), 0.0, 1.0);

        // Krow is 1 at swn = 0, and at swn = 1 the coefficients sum to about 0.0054.
        double krow = 1.0000 - 8.6102768 * swn
                    + 87.9417721 * Math.Pow(swn, 2)
                    - 207.036560 * Math.Pow(swn, 2.5)
                    + 187.0991630 * Math.Pow(swn, 3)
                    - 60.38866100 * Math.Pow(swn, 3.5);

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

        // Every term vanishes at swn = 0. The squared ln K term is never negative, so it raises
        // Krw whether K is above or below 1.
        double krw = 0.2178721 * Math.Pow(swn, 0.4)
                    + 0.00536612 * Math.Pow(Math.Log(K), 2.0) * Math.Pow(swn, 0.5)
                    - 9.74942660 * Math.Pow(swn, 0.7) * Math.Pow(Sorw * Swc, 2.0)
                    - 5.12953640 * swn * Porosity * Math.Pow(Sorw, 2.0)
                    - 4.5717726 * Porosity * Math.Pow(swn, 0.5) * Math.Pow(Swc, 2.0)
                    + 0.57604803 * Math.Pow(swn, 1.5);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }
}
