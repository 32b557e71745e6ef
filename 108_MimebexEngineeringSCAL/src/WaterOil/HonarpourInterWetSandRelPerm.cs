using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// Honarpour (Swi) water-oil relative permeability correlation for
/// mixed-wettable sandstone rock.
/// </summary>
public class HonarpourInterWetSandRelPerm : BaseWaterOilRelPerm
{
    public HonarpourInterWetSandRelPerm(double Swi, double Sorw, double porosity) : base(Swi, Sorw)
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
        // All three terms vanish at Swi. The porosity term is subtracted, so krw falls as porosity
        // rises.
        double krw = 1.581400 * Math.Pow((Sw - Swi) / (1.0 - Swi), 1.91)
                    - 0.586170 * (Sw - Sorw) * (Sw - Swi) / (1.0 - Swi - Sorw)
                    - 1.248400 * Porosity * (1.0 - Swi) * (Sw - Swi);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);
        // Within [Swi, 1 − Sorw], (1 − Sw) / (1 − Swi) is at least Sorw, so the base of the 1.80
        // power stays non-negative and Math.Pow cannot return NaN. Both terms are 0 at 1 − Sorw.
        double krow = 0.760670 * Math.Pow(((1.0 - Sw) / (1.0 - Swi) - Sorw) / (1.0 - Sorw), 1.80)
                    * Math.Pow((1.0 - Sw - Sorw) / (1.0 - Swi - Sorw), 2.00)
                    + 2.631800 * Porosity * (1.0 - Sorw) * (1.0 - Sw - Sorw);

        krow = Math.Min(Math.Max(krow, 0.0), 1.0);
        return krow;
    }
}
