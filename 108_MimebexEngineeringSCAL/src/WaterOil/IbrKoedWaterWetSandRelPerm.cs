/*
 * IBR/KOED correlation for this rock type. It stores Swc (no greater than Swi), a positive
 * porosity and a positive permeability alongside Swi and Sorw. Each curve clamps Sw through the
 * base class, normalizes it to swn in [0, 1], evaluates a fitted expression and clips it to [0,
 * 1]. Krow uses swn alone, while Krw mixes swn with Sorw, porosity, Swc and ln K.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.WaterOil;

/// <summary>
/// IBR/KOED water-oil relative permeability correlation for
/// water-wet sandstone rock; explicitly depends on porosity and permeability.
/// </summary>
public class IbrKoedWaterWetSandRelPerm : BaseWaterOilRelPerm
{
    public IbrKoedWaterWetSandRelPerm(double Swi, double Sorw, double Swc, double porosity, double k) : base(Swi, Sorw)
    {
        SaturationBounds.Swc.Validate(Swc, nameof(Swc));

        if (Swc > Swi)
            throw new ArgumentOutOfRangeException(nameof(Swc), Swc, $"{nameof(Swc)} must be between 0 and {Swi}");

        // Positive porosity is required because Krw divides by it.
        PorosityBounds.Positive.Validate(porosity, nameof(porosity));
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

        // Clamped because Krow uses swn to the 1.6 power; at swn = 1 the fit gives about 0.0071.
        double swn = Math.Clamp((Sw - Swi) / (1.0 - Swi - Sorw), 0.0, 1.0);

        double krow = 1.000000000 - 3.090996 * swn
                    + 2.8670229 * Math.Pow(swn, 1.6)
                    - 0.7689520 * Math.Pow(swn, 2);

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

        // Every term holds a power of swn, so Krw is 0 at Sw = Swi. ln K enters raised to the 10th
        // power, which is never negative, and to the 3rd, which follows its sign; both terms
        // vanish when K = 1.
        double krw = 0.22120304 * Math.Pow(swn, 1.6)
                    + 0.24933592 * Math.Pow(Sorw, 2.0) * Math.Pow(swn, 3.0) / Porosity
                    + 21.370925 * Math.Pow(swn, 2.0) * Math.Pow(Sorw, 5.0)
                    + 83.491972 * Math.Pow(Porosity, 4.0) * Math.Pow(swn, 5.0) * Math.Pow(Sorw, 1.5)
                    - 0.4562939 * Math.Pow(Swc, 3.0) * Math.Pow(swn, 4.0)
                    + 1161.07198 * Math.Pow(Math.Pow(Porosity, 2.0) * Swc * Sorw * swn, 2.0)
                    - 8.7866012 * Math.Pow(Sorw, 3.0) * Math.Pow(swn, 2.3)
                    + 0.00000578 * Math.Pow(swn, 3.0) * Math.Pow(Swc * Math.Log(K), 10.0) * Math.Pow(1.0 - Sorw, 0.4)
                    - 12.841061 * Math.Pow(swn, 2.0) * Math.Pow(Math.Log(K) * Swc, 3.0) * Math.Pow(Porosity, 6.0);

        krw = Math.Min(Math.Max(krw, 0.0), 1.0);
        return krw;
    }
}
