using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// IBR/KOED water-oil relative permeability correlation for
/// mixed-wettable sandstone rock.
/// </summary>
public class IbrKoedInterWetSandRelPerm : BaseWaterOilRelPerm
{
    public IbrKoedInterWetSandRelPerm(double Swi, double Sorw) : base(Swi, Sorw)
    {
    }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);

        // There is no inner clamp here. ClampSw keeps swn within [0, 1] up to rounding, and only
        // integer powers follow, so a tiny negative swn cannot produce NaN.
        double swn = (Sw - Swi) / (1.0 - Swi - Sorw);

        // This gives 1 at swn = 0 and about −0.0024 at swn = 1, which the clamp raises to 0.
        double krow = 1.000000 - 2.985766 * swn
                    + 3.15480840 * Math.Pow(swn, 2)
                    - 1.171486 * Math.Pow(swn, 3);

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

        // This gives 0 at swn = 0 and about 0.401 at swn = 1.
        double krw = 0.2441795 * swn
                    - 0.355058 * Math.Pow(swn, 2)
                    + 0.5117625 * Math.Pow(swn, 3);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }
}
