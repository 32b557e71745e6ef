using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// IBR/KOED water-oil relative permeability correlation for
/// oil-wettable sandstone rock.
/// </summary>
public class IbrKoedOilWetSandRelPerm : BaseWaterOilRelPerm
{
    public IbrKoedOilWetSandRelPerm(double Swi, double Sorw) : base(Swi, Sorw)
    {
    }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);

        // Only integer powers follow, so swn needs no inner clamp.
        double swn = (Sw - Swi) / (1.0 - Swi - Sorw);

        // This gives 1 at swn = 0 and about −0.0003 at swn = 1, which the clamp raises to 0.
        double krow = 1.0000000000 - 3.254725 * swn
                    + 3.8176666 * Math.Pow(swn, 2)
                    - 1.5632160 * Math.Pow(swn, 3);

        krow = Math.Min(Math.Max(krow, 0.0), 1.0);
        return krow;
    }

    /// <summary>
    /// Water-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);

        double swn = (Sw - Swi) / (1.0 - Swi - Sorw);

        // This gives 0 at swn = 0 and about 0.679 at swn = 1.
        double krw = 0.3643225 * swn
                    - 0.7458182 * Math.Pow(swn, 2)
                    + 1.06090802 * Math.Pow(swn, 3);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }
}
