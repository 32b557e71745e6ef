/*
 * Fixed-coefficient IBR/KOED correlation for this rock type. The constructor checks Swc against
 * Swi, applies the porosity and permeability bounds and stores all three values. Each curve clamps
 * Sw through the base class, normalizes it to swn in [0, 1], evaluates a fitted expression and
 * clips the result to [0, 1]. Krow depends on swn alone, while Krw also mixes in Swc, Sorw,
 * porosity and ln K.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// IBR/KOED water-oil relative permeability correlation for
/// mixed-wettable carbonate rock.
/// </summary>
public class IbrKoedInterWetCarbRelPerm : BaseWaterOilRelPerm
{
    public IbrKoedInterWetCarbRelPerm(double Swi, double Sorw, double Swc, double porosity, double k) : base(Swi, Sorw)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));

        // Swc equal to Swi is accepted; only a Swc above Swi is rejected.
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

        double swn = Math.Clamp((Sw - Swi) / (1.0 - Swi - Sorw), 0.0, 1.0);

        // Krow is 1 at swn = 0; at swn = 1 the coefficients sum to about 0.0139, so the curve ends
        // just above zero rather than at it.
        double krow = 1.000000000 - 4.985409 * swn
                    + 21.3221920 * Math.Pow(swn, 2)
                    - 29.0464400 * Math.Pow(swn, 2.5)
                    + 11.7235260 * Math.Pow(swn, 3);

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

        // Every term carries a power of swn, so Krw is 0 at Sw = Swi; K = 1 makes ln K zero and
        // drops the three ln K terms.
        double krw = 0.46689293 * Math.Log(K) * Swc * swn
                    - 0.0589939 * swn
                    - 0.1938748 * swn * Math.Pow(Porosity, 1.5) * Math.Pow(Sorw * Math.Log(K), 2.0)
                    + 0.24253563 * Math.Pow(swn, 3.0)
                    - 0.195414 * Math.Pow(swn, 0.9) * Math.Pow(Swc * Math.Log(K), 2.0)
                    + 66.6228413 * Porosity * Sorw * swn * Math.Pow(Swc, 2.0)
                    - 111.26159 * Math.Pow(Porosity, 1.5) * Math.Pow(Swc * swn, 2.5)
                    + 125.291504 * swn * Math.Pow(Sorw, 2.5) * Math.Pow(Porosity, 3.0);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }
}
