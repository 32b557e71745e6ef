using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.GasOil;

/// <summary>
/// Honarpour model for sandstone reservoirs (gas-oil relative permeability).
///
/// Kro = 0.98372 * ((1 - Swi - Sg)/(1 - Swi))^4 * ((1 - Swi - Sg - Sorg)/(1 - Swi - Sorg))^2
/// Krg = 1.1072 * ((Sg - Sgc)/(1 - Swi))^2 * KrgAtSorg + 2.7794 * (Sorg * (Sg - Sgc)/(1 - Swi)) * KrgAtSorg
/// </summary>
public class HonarpourGasOilSandRelPerm : BaseGasOilRelPerm
{
    private double Swi { get; } // Irreducible water saturation
    private double Sorg { get; } // Residual oil saturation to gas
    private double KrgAtSorg { get; } // Gas relative permeability at Sorg

    /// <summary>
    /// Slc is passed as Swi + Sorg, so the base enforces Sgc + Swi + Sorg &lt; 1 and caps Sg at 1 −
    /// Swi − Sorg.
    /// </summary>
    public HonarpourGasOilSandRelPerm(
        double Sgc,
        double Swi,
        double Sorg,
        double krgAtSorg) : base(Sgc, Swi + Sorg)
    {
        SaturationBounds.Any.Validate(Swi, nameof(Swi));
        SaturationBounds.Any.Validate(Sorg, nameof(Sorg));
        RelPermBounds.Any.Validate(krgAtSorg, nameof(krgAtSorg));

        this.Swi = Swi;
        this.Sorg = Sorg;
        KrgAtSorg = krgAtSorg;
    }

    /// <summary>
    /// Oil relative permeability using Honarpour sandstone model.
    /// </summary>
    public override double Krog(double Sg)
    {
        Sg = ClampSg(Sg);

        var Sw = 1 - Swi - Sg;
        // Sw here holds 1 − Swi − Sg. After clamping it never drops below Sorg, so the branch
        // fires only at the upper Sg limit.
        if (Sw <= Sorg)
        {
            return 0.0;
        }

        var term1 = Sw / (1 - Swi);
        var term2 = (Sw - Sorg) / (1 - Swi - Sorg);
        return Math.Clamp(0.98372 * Math.Pow(term1, 4) * Math.Pow(term2, 2), 0.0, 1.0);
    }

    /// <summary>
    /// Gas relative permeability using Honarpour sandstone model.
    /// </summary>
    public override double Krg(double Sg)
    {
        Sg = ClampSg(Sg);

        // Both terms scale with deltaSg, so Krg rises continuously from 0 at Sgc.
        if (Sg <= Sgc)
        {
            return 0.0;
        }

        var deltaSg = Sg - Sgc;
        var waterAvailable = 1 - Swi;

        var term1 = 1.1072 * Math.Pow(deltaSg / waterAvailable, 2) * KrgAtSorg;
        var term2 = 2.7794 * (Sorg * deltaSg / waterAvailable) * KrgAtSorg;

        // Example: Sgc 0.05, Swi 0.2, Sorg 0.1, KrgAtSorg 0.8 and Sg 0.45 give deltaSg / (1 − Swi)
        // = 0.5, term1 0.2214 and term2 0.1112, so Krg ≈ 0.333.
        return Math.Clamp(term1 + term2, 0.0, 1.0);
    }
}
