using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// Honarpour (Swi) water-oil relative permeability correlation for
/// water-wet sandstone rock.
/// </summary>
public class HonarpourWaterWetSandRelPerm : BaseWaterOilRelPerm
{
    public HonarpourWaterWetSandRelPerm(double Swi, double Sorw, double porosity) : base(Swi, Sorw)
    {
        PorosityBounds.Any.Validate(porosity, nameof(porosity));

        Porosity = porosity;
    }

    private double Porosity { get; }

    /// <summary>
    /// Water-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);

        // Sw − Sorw is negative when Sw < Sorw. The inner clamp keeps the base of the 2.9 power
        // non-negative. At Swi only the middle term remains, which is at most 0, so the final
        // clamp returns 0.
        double krw = 0.035388 * (Sw - Swi) / (1.0 - Swi - Sorw)
                    - 0.010874 * Math.Pow(Math.Clamp((Sw - Sorw) / (1.0 - Swi - Sorw), 0.0, 1.0), 2.9)
                    + 0.56556 * Math.Pow(Sw, 3.6) * (Sw - Swi);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);
        // Within the band, (1 − Sw) / (1 − Swi) is at least Sorw, so the 1.80 power has a
        // non-negative base. Krow reaches 0 at 1 − Sorw.
        double krow = 0.760670 * Math.Pow(((1.0 - Sw) / (1.0 - Swi) - Sorw) / (1.0 - Sorw), 1.80)
                    * Math.Pow((1.0 - Sw - Sorw) / (1.0 - Swi - Sorw), 2.00)
                    + 2.631800 * Porosity * (1.0 - Sorw) * (1.0 - Sw - Sorw);

        krow = Math.Min(Math.Max(krow, 0.0), 1.0);
        return krow;
    }
}
