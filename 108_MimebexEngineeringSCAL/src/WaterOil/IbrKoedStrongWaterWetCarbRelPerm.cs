/*
 * IBR/KOED correlation for this rock type that needs Swc, no greater than Swi, besides the base
 * endpoints. Each curve clamps Sw, normalizes it to swn, evaluates a fitted polynomial and clips
 * the result to [0, 1].
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// IBR/KOED water-oil relative permeability correlation for strongly
/// water-wet carbonate rock.
/// </summary>
public class IbrKoedStrongWaterWetCarbRelPerm : BaseWaterOilRelPerm
{
    public IbrKoedStrongWaterWetCarbRelPerm(double Swi, double Sorw, double Swc) : base(Swi, Sorw)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));

        if (Swc > Swi)
            throw new ArgumentOutOfRangeException(nameof(Swc), Swc, $"{nameof(Swc)} must be between 0 and {Swi}");

        this.Swc = Swc;
    }

    private double Swc { get; }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);

        // swn is used unclamped here because the integer powers accept either sign; at swn = 1 the
        // fit gives about 0.0087.
        double swn = (Sw - Swi) / (1.0 - Swi - Sorw);

        double krow = 1.000000 - 0.7233267 * swn
                    - 1.7720584 * Math.Pow(swn, 2)
                    + 1.50407908 * Math.Pow(swn, 3);

        krow = Math.Min(Math.Max(krow, 0.0), 1.0);
        return krow;
    }

    /// <summary>
    /// Water-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);

        // Clamped because of the 1.5 power. Krw is 0 at Sw = Swi, since each term has a factor of
        // swn.
        double swn = Math.Clamp((Sw - Swi) / (1.0 - Swi - Sorw), 0.0, 1.0);

        double krw = 0.28483482 * Sorw * swn
                    - 0.0324527 * swn
                    + 0.07113168 * Math.Pow(swn, 1.5)
                    - 2.2461759 * Swc * Math.Pow(Sorw, 1.7) * Math.Pow(swn, 2);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }
}
