using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// Honarpour (Swi) water-oil relative permeability correlation for
/// water-wet carbonate rock; explicitly depends on porosity and
/// permeability.
/// </summary>
public class HonarpourWaterWetCarbRelPerm : BaseWaterOilRelPerm
{
    public HonarpourWaterWetCarbRelPerm(double Swi, double Sorw, double porosity, double k) : base(Swi, Sorw)
    {
        // Both values must be positive because Krw divides by Porosity^2.15 and raises 1 / K to a
        // power.
        PorosityBounds.Positive.Validate(porosity, nameof(porosity));
        PermeabilityBounds.Positive.Validate(k, nameof(k));

        Porosity = porosity;
        K = k;
    }

    private double Porosity { get; }
    private double K { get; }

    /// <summary>
    /// Water-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krw(double Sw)
    {
        Sw = ClampSw(Sw);

        // Both terms are linear in (Sw − Swi), so krw is a straight line from 0 at Swi. Its slope
        // is 0.0020525 / φ^2.15 − 0.051371 K^−0.43. When that slope is negative, the clamp gives 0
        // everywhere.
        double krw = 0.00205250 * (Sw - Swi) / Math.Pow(Porosity, 2.15)
                    - 0.051371 * (Sw - Swi) * Math.Pow(1.0 / K, 0.43);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }

    /// <summary>
    /// Oil-phase relative permeability (polynomial fit), clamped to [0, 1].
    /// </summary>
    public override double Krow(double Sw)
    {
        Sw = ClampSw(Sw);
        // This is the same oil curve as the mixed-wet carbonate correlation: 0 at 1 − Sorw, and
        // capped at 1.
        double krow = 1.262400 * (1.0 - Sw - Sorw) / (1.0 - Sorw)
                    * Math.Pow((1.0 - Sw - Sorw) / (1.0 - Swi - Sorw), 2.0);

        krow = Math.Min(Math.Max(krow, 0.0), 1.0);
        return krow;
    }
}
