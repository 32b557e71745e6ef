/*
 * Corey power-law water-oil relative permeability. Krw and Krow first clamp Sw through the base
 * class, then normalize it to swn in [0, 1] over the movable band from Swi to 1 - Sorw. Each then
 * scales a power of swn, or of 1 - swn, by its phase endpoint and clips the result to [0, 1].
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// Corey (1954) water-oil relative permeability correlation, using a
/// user-supplied normalization endpoint and power-law exponent for each phase.
/// </summary>
public class CoreyWaterOilRelPerm : BaseWaterOilRelPerm
{
    public CoreyWaterOilRelPerm(double Swi, double Sorw, double KrowSwi, double No, double KrwSorw, double Nw) : base(Swi, Sorw)
    {
        RelPermBounds.Endpoint.Validate(KrowSwi, nameof(KrowSwi));
        RelPermBounds.Endpoint.Validate(KrwSorw, nameof(KrwSorw));
        ExponentBounds.Corey.Validate(No, nameof(No));
        ExponentBounds.Corey.Validate(Nw, nameof(Nw));

        this.KrowSwi = KrowSwi;
        this.No = No;
        this.KrwSorw = KrwSorw;
        this.Nw = Nw;
    }

    private double KrowSwi { get; }
    private double No { get; }
    private double KrwSorw { get; }
    private double Nw { get; }

    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);

        // Example: Swi = 0.2, Sorw = 0.2 and Sw = 0.5 give swn = 0.3 / 0.6 = 0.5; with KrwSorw =
        // 0.3 and Nw = 2, Krw = 0.3 × 0.25 = 0.075.
        double swn = (Sw - Swi) / (1 - Swi - Sorw);
        swn = Math.Clamp(swn, 0.0, 1.0);

        double krw = KrwSorw * Math.Pow(swn, Nw);
        krw = Math.Max(0.0, krw);
        krw = Math.Min(1.0, krw);
        return krw;
    }

    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);

        double swn = (Sw - Swi) / (1 - Swi - Sorw);
        swn = Math.Clamp(swn, 0.0, 1.0);

        double krow = KrowSwi * Math.Pow(1.0 - swn, No);
        krow = Math.Max(0.0, krow);
        krow = Math.Min(1.0, krow);
        return krow;
    }
}
