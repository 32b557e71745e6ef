using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.SCAL.GasOil;
using Mimebex.Engineering.SCAL.WaterOil;

namespace Mimebex.Engineering.SCAL.ThreePhase;

/// <summary>
/// Stone's Model II three-phase relative permeability.
///
/// Saturations are clamped to their mobile ranges before the two-phase
/// water-oil and gas-oil models are evaluated.
/// </summary>
public class StoneIIRelPerm
{
    private BaseWaterOilRelPerm WaterOilKr { get; } // Two-phase water-oil relative permeability
    private BaseGasOilRelPerm GasOilKr { get; } // Two-phase gas-oil relative permeability

    private double Swi { get; } // Interstitial water saturation
    private double Sorw { get; } // Residual oil to water saturation
    private double Sgc { get; } // Critical gas saturation
    private double Slc { get; } // Liquid critical saturation

    private double KroSwi { get; } // Kro at Swi (cached)

    /// <summary>
    /// Initializes a new instance of the <see cref="StoneIIRelPerm"/> class
    /// with per-phase critical saturations.
    /// </summary>
    /// <param name="waterOilKr">Water-oil relative permeability model</param>
    /// <param name="gasOilKr">Gas-oil relative permeability model</param>
    /// <param name="Swi">Interstitial water saturation</param>
    /// <param name="Sorw">Residual oil to water saturation</param>
    /// <param name="Sgc">Critical gas saturation</param>
    /// <param name="Slc">Liquid critical saturation</param>
    /// <exception cref="ArgumentException">Thrown if Swi + Sgc >= 1.0</exception>
    public StoneIIRelPerm(
        BaseWaterOilRelPerm waterOilKr,
        BaseGasOilRelPerm gasOilKr,
        double Swi,
        double Sorw,
        double Sgc,
        double Slc)
    {
        ArgumentNullException.ThrowIfNull(waterOilKr);
        ArgumentNullException.ThrowIfNull(gasOilKr);

        SaturationBounds.Any.Validate(Swi, nameof(Swi));
        SaturationBounds.Any.Validate(Sorw, nameof(Sorw));
        SaturationBounds.Any.Validate(Sgc, nameof(Sgc));
        SaturationBounds.Any.Validate(Slc, nameof(Slc));

        // Only Swi + Sgc is checked here. Krw and Kro also need Swi ≤ 1 − Sorw, and Krg needs Sgc
        // ≤ 1 − Slc, because Math.Clamp throws ArgumentException when its minimum exceeds its
        // maximum.
        if (Swi + Sgc >= 1.0)
        {
            throw new ArgumentException("Swi + Sgc must be less than 1");
        }

        WaterOilKr = waterOilKr;
        GasOilKr = gasOilKr;
        this.Swi = Swi;
        this.Sorw = Sorw;
        this.Sgc = Sgc;
        this.Slc = Slc;
        // KroSwi is fixed at construction, and Kro divides by it.
        KroSwi = waterOilKr.Krow(Swi);
    }

    /// <summary>
    /// Validates saturation values are within physical bounds.
    /// </summary>
    private void ValidateSaturations(double Sw, double Sg)
    {
        SaturationRange.ValidatePhysicalRange(Sw, nameof(Sw));
        SaturationRange.ValidatePhysicalRange(Sg, nameof(Sg));

        var Sor = 1.0 - Sw - Sg; // Oil saturation

        // The 1e-10 tolerance lets Sw + Sg exceed 1 by rounding error without throwing.
        if (Sor < -1e-10)
        {
            throw new ArgumentException($"Oil saturation (1 - Sw - Sg = {Sor:F4}) cannot be negative");
        }
    }

    /// <summary>
    /// Computes water relative permeability using saturation clamping.
    /// </summary>
    /// <param name="Sw">Water saturation</param>
    /// <param name="Sg">Gas saturation</param>
    public double Krw(double Sw, double Sg)
    {
        ValidateSaturations(Sw, Sg);

        var smoothMax = 1.0 - Sorw;
        var effectiveMobileWater = Math.Clamp(Sw, Swi, smoothMax);

        return WaterOilKr.Krw(effectiveMobileWater);
    }

    /// <summary>
    /// Computes gas relative permeability using saturation clamping.
    /// </summary>
    /// <param name="Sw">Water saturation</param>
    /// <param name="Sg">Gas saturation</param>
    public double Krg(double Sw, double Sg)
    {
        ValidateSaturations(Sw, Sg);

        var smoothMax = 1.0 - Slc;
        var effectiveMobileGas = Math.Clamp(Sg, Sgc, smoothMax);

        return GasOilKr.Krg(effectiveMobileGas);
    }

    /// <summary>
    /// Computes oil relative permeability using Stone's Model II
    /// and saturation clamping.
    /// </summary>
    /// <param name="Sw">Water saturation</param>
    /// <param name="Sg">Gas saturation</param>
    public double Kro(double Sw, double Sg)
    {
        ValidateSaturations(Sw, Sg);

        var smoothMax = 1.0 - Sorw;
        var effectiveMobileWater = Math.Clamp(Sw, Swi, smoothMax);

        // Handle termination cases
        if (Sg <= 0.0)
        {
            // With no gas, the two-phase Krow at the clamped Sw is returned directly, bypassing
            // Stone's combination and the final clamp.
            return WaterOilKr.Krow(effectiveMobileWater);
        }

        // Oil saturation uses the unclamped Sw and Sg.
        var Sor = 1.0 - Sw - Sg;
        if (Sor <= 0.0)
        {
            return 0.0;
        }

        // Handle degenerate case when Kro at connate water is zero
        if (KroSwi <= 0.0)
        {
            // Guards the divisions by KroSwi below.
            return 0.0;
        }

        var kro = WaterOilKr.Krow(effectiveMobileWater);
        var krw = WaterOilKr.Krw(effectiveMobileWater);

        var smoothMaxGas = 1.0 - Slc;
        var effectiveMobileGas = Math.Clamp(Sg, Sgc, smoothMaxGas);
        var kroG = GasOilKr.Krog(effectiveMobileGas);
        var krg = GasOilKr.Krg(effectiveMobileGas);

        // Stone's Model II:
        // Kro = Kro,Swi * ((Kro/Kro,Swi + Krw) * (Kro,g/Kro,Swi + Krg) - Krw - Krg)
        var term1 = kro / KroSwi + krw;
        var term2 = kroG / KroSwi + krg;
        // Example: KroSwi 0.8, kro 0.4, krw 0.1, kroG 0.6 and krg 0.05 give term1 0.6 and term2
        // 0.8, so the result is 0.8 × (0.48 − 0.15) = 0.264.
        var KroSteiner = KroSwi * (term1 * term2 - krw - krg);

        // The combination can fall below 0 or rise above 1, so it is clamped to [0, 1].
        KroSteiner = Math.Max(0.0, KroSteiner);
        KroSteiner = Math.Min(1.0, KroSteiner);

        return KroSteiner;
    }

    /// <summary>
    /// Computes all three relative permeabilities at once.
    /// </summary>
    /// <param name="Sw">Water saturation</param>
    /// <param name="Sg">Gas saturation</param>
    public (double Kro, double Krw, double Krg) Calculate(double Sw, double Sg) 
        => (Kro(Sw, Sg), Krw(Sw, Sg), Krg(Sw, Sg));
}
