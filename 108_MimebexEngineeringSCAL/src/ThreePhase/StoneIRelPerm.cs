using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.SCAL.GasOil;
using Mimebex.Engineering.SCAL.WaterOil;

namespace Mimebex.Engineering.SCAL.ThreePhase;

/// <summary>
/// Stone's Model I three-phase relative permeability with admissibility guards.
///
/// Kro collapses to zero once the oil saturation drops to or below the minimum oil saturation.
/// </summary>
public class StoneIRelPerm
{
    private BaseWaterOilRelPerm WaterOilKr { get; } // Water–oil two-phase relative permeability
    private BaseGasOilRelPerm GasOilKr { get; } // Gas–oil two-phase relative permeability

    private double Som { get; } // Minimum oil saturation
    private double Swi { get; } // Irreducible (interstitial) water saturation
    private double Sorw { get; } // Residual oil to water saturation
    private double Sgc { get; } // Critical gas saturation
    private double Slc { get; } // Critical liquid (oil) saturation

    private double KroSwi { get; } // Kro at connate water (cached endpoint)

    /// <summary>
    /// Initializes a new Stone I model with per-phase critical saturations.
    ///
    /// Som must be less than the mobile saturation range, i.e. Som &lt; 1 − Swi − Sgc.
    /// </summary>
    public StoneIRelPerm(
        BaseWaterOilRelPerm waterOilKr,
        BaseGasOilRelPerm gasOilKr,
        double Som,
        double Swi,
        double Sorw,
        double Sgc,
        double Slc)
    {
        ArgumentNullException.ThrowIfNull(waterOilKr);
        ArgumentNullException.ThrowIfNull(gasOilKr);

        SaturationBounds.Any.Validate(Som, nameof(Som));
        SaturationBounds.Any.Validate(Swi, nameof(Swi));
        SaturationBounds.Any.Validate(Sorw, nameof(Sorw));
        SaturationBounds.Any.Validate(Sgc, nameof(Sgc));
        SaturationBounds.Any.Validate(Slc, nameof(Slc));

        // Keeps 1 − Swi − Som above Sgc. Kro uses that quantity as its normalising denominator.
        if (Som >= 1.0 - Swi - Sgc)
        {
            throw new ArgumentException("Som must be less than 1 - Swi - Sgc");
        }

        WaterOilKr = waterOilKr;
        GasOilKr = gasOilKr;
        this.Som = Som;
        this.Swi = Swi;
        this.Sorw = Sorw;
        this.Sgc = Sgc;
        this.Slc = Slc;
        KroSwi = waterOilKr.Krow(Swi);
    }

    private void ValidateSaturations(double Sw, double Sg)
    {
        SaturationRange.ValidatePhysicalRange(Sw, nameof(Sw));
        SaturationRange.ValidatePhysicalRange(Sg, nameof(Sg));

        var Sor = 1.0 - Sw - Sg; // Oil saturation balance
        if (Sor < -1e-10)
        {
            throw new ArgumentException($"Oil saturation (1 - Sw - Sg = {Sor:F4}) cannot be negative");
        }
    }

    /// <summary>
    /// Computes water relative permeability (Krw) for the given saturations.
    /// Krw is a function of water saturation only: Krw = f(Sw).
    /// </summary>
    public double Krw(double Sw, double Sg)
    {
        ValidateSaturations(Sw, Sg);
        var smoothMax = 1.0 - Sorw;
        var effectiveMobileWater = Math.Clamp(Sw, Swi, smoothMax);
        return WaterOilKr.Krw(effectiveMobileWater);
    }

    /// <summary>
    /// Computes gas relative permeability (Krg) for the given saturations.
    /// Krg is a function of gas saturation only: Krg = f(Sg).
    /// </summary>
    public double Krg(double Sw, double Sg)
    {
        ValidateSaturations(Sw, Sg);
        var smoothMax = 1.0 - Slc;
        var effectiveMobileGas = Math.Clamp(Sg, Sgc, smoothMax);
        return GasOilKr.Krg(effectiveMobileGas);
    }

    /// <summary>
    /// Computes oil relative permeability (Kro) for the given saturations.
    /// Applies the saturation normalisation, admissibility guard,
    /// and three-phase scaling by Krog normalised at the critical gas saturation.
    /// </summary>
    public double Kro(double Sw, double Sg)
    {
        ValidateSaturations(Sw, Sg);

        var smoothMax = 1.0 - Sorw;
        var effectiveMobileWater = Math.Clamp(Sw, Swi, smoothMax);

        // So comes from the raw inputs, while the water term uses the clamped Sw.
        var So = 1.0 - Sw - Sg;

        // Stone I admissibility: Kro is zero below Som
        if (So <= Som)
        {
            return 0.0;
        }

        var denom = 1.0 - Swi - Som;
        if (denom <= 0.0)
        {
            return 0.0; // No admissible oil-mobile range
        }

        // Only soE is clamped. swE and sgE can exceed 1 and make KroILocal zero or negative, which
        // returns 0 below.
        var soE = Math.Clamp((So - Som) / denom, 0.0, 1.0);
        var swE = Math.Max(effectiveMobileWater - Swi, 0.0) / denom;
        // Example: Swi 0.2 and Som 0.1 give denom 0.7. With Sw 0.3 and Sg 0.2: So 0.5, soE 0.571,
        // swE 0.143, sgE 0.286, KroILocal 0.612, so soE / KroILocal ≈ 0.933.
        var sgE = Math.Max(Sg, 0.0) / denom;

        // Normalisation: (1 - Sw_eff) * (1 - Sg_eff)
        var KroILocal = (1.0 - swE) * (1.0 - sgE);
        if (KroILocal <= 0.0 || KroSwi <= 0.0)
        {
            return 0.0;
        }

        var krow = WaterOilKr.Krow(effectiveMobileWater);

        var smoothMaxGas = 1.0 - Slc;
        var effectiveMobileGas = Math.Clamp(Sg, Sgc, smoothMaxGas);
        var krog = GasOilKr.Krog(effectiveMobileGas);

        // Krog(Sgc) is the normalising reference. A non-positive value would divide by zero or
        // flip the sign, so 0 is returned instead.
        var krogAtSgc = GasOilKr.Krog(Sgc);
        if (krogAtSgc <= 0.0)
        {
            return 0.0;
        }

        // Three-phase rule with Krog normalised by Krog(Sgc).
        var KroValue = (soE / KroILocal) * krow * (krog / krogAtSgc);

        KroValue = Math.Max(0.0, KroValue);
        KroValue = Math.Min(1.0, KroValue);

        return KroValue;
    }

    /// <summary>
    /// Computes all three relative permeabilities at once for the given saturations.
    /// </summary>
    public (double Kro, double Krw, double Krg) Calculate(double Sw, double Sg) 
        => (Kro(Sw, Sg), Krw(Sw, Sg), Krg(Sw, Sg));
}
