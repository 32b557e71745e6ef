using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// Honarpour (Swi) water-oil relative permeability correlation for
/// mixed-wettable carbonate rock.
/// </summary>
public class HonarpourInterWetCarbRelPerm : BaseWaterOilRelPerm
{
    public HonarpourInterWetCarbRelPerm(double Swi, double Sorw) : base(Swi, Sorw)
    {
    }

    /// <summary>
    /// Water-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);
        // Every term carries a factor of (Sw − Swi), so krw is 0 at Swi before clamping.
        double krw = 0.299860 * (Sw - Swi) / (1.0 - Swi)
                    - 0.327970 * Math.Pow((Sw - Sorw) / (1.0 - Swi - Sorw), 2.0) * (Sw - Swi)
                    + 0.413259 * Math.Pow((Sw - Swi) / (1.0 - Swi - Sorw), 4.0);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);
        // This is 0 at 1 − Sorw. At Swi it equals 1.2624 (1 − Swi − Sorw) / (1 − Sorw). For
        // example, Swi = Sorw = 0.2 gives 0.9468, and results above 1 are capped.
        double krow = 1.262400 * (1.0 - Sw - Sorw) / (1.0 - Sorw)
                    * Math.Pow((1.0 - Sw - Sorw) / (1.0 - Swi - Sorw), 2.0);

        krow = Math.Min(Math.Max(krow, 0.0), 1.0);
        return krow;
    }
}
