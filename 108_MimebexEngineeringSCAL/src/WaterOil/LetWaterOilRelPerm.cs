/*
 * LET water-oil relative permeability. Each curve clamps Sw through the base class and normalizes
 * it to swn in [0, 1]. It then evaluates the L power of its own saturation over that same power
 * plus E times the T power of the complement. The result is scaled by the phase endpoint and
 * clipped to [0, 1].
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// Lomeland-Ebeltoft-Thomas (LET) (2005) water-oil relative permeability
/// correlation, using a user-supplied normalization endpoint plus three
/// shape exponents (L, E, T) per phase.
/// </summary>
public class LetWaterOilRelPerm : BaseWaterOilRelPerm
{
    public LetWaterOilRelPerm(double Swi, double Sorw, double KrowSwi, double Lo, double Eo, double To, double KrwSorw, double Lw, double Ew, double Tw) : base(Swi, Sorw)
    {
        RelPermBounds.Endpoint.Validate(KrowSwi, nameof(KrowSwi));
        ExponentBounds.LET.Validate(Lo, nameof(Lo));
        ExponentBounds.LET.Validate(Eo, nameof(Eo));
        ExponentBounds.LET.Validate(To, nameof(To));

        RelPermBounds.Endpoint.Validate(KrwSorw, nameof(KrwSorw));
        ExponentBounds.LET.Validate(Lw, nameof(Lw));
        ExponentBounds.LET.Validate(Ew, nameof(Ew));
        ExponentBounds.LET.Validate(Tw, nameof(Tw));

        this.KrowSwi = KrowSwi;
        this.Lo = Lo;
        this.Eo = Eo;
        this.To = To;
        this.KrwSorw = KrwSorw;
        this.Lw = Lw;
        this.Ew = Ew;
        this.Tw = Tw;
    }

    private double KrowSwi { get; }
    private double Lo { get; }
    private double Eo { get; }
    private double To { get; }
    private double KrwSorw { get; }
    private double Lw { get; }
    private double Ew { get; }
    private double Tw { get; }

    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);

        double swn = (Sw - Swi) / (1 - Swi - Sorw);
        swn = Math.Clamp(swn, 0.0, 1.0);

        // When Tw is positive, the E term drops out at swn = 1, so Krw equals KrwSorw. Example:
        // swn = 0.5, Lw = 2, Ew = 1 and Tw = 2 give 0.25 / (0.25 + 0.25) = 0.5, times KrwSorw.
        double krw = KrwSorw * Math.Pow(swn, Lw) / (Math.Pow(swn, Lw) + Ew * Math.Pow(1.0 - swn, Tw));
        krw = Math.Max(0.0, krw);
        krw = Math.Min(1.0, krw);
        return krw;
    }

    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);

        double swn = (Sw - Swi) / (1 - Swi - Sorw);
        swn = Math.Clamp(swn, 0.0, 1.0);

        // Mirror of Krw with swn and 1 - swn swapped, so when To is positive Krow equals KrowSwi
        // at Sw = Swi.
        double krow = KrowSwi * Math.Pow(1.0 - swn, Lo) / (Math.Pow(1.0 - swn, Lo) + Eo * Math.Pow(swn, To));
        krow = Math.Max(0.0, krow);
        krow = Math.Min(1.0, krow);
        return krow;
    }
}
