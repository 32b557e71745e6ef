using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SCAL.GasOil;

/// <summary>
/// Honarpour model for carbonate reservoirs (gas-oil relative permeability).
/// </summary>
public class HonarpourGasOilCarbRelPerm : BaseGasOilRelPerm
{
    private double Swi { get; } // Irreducible water saturation
    private double Sorg { get; } // Residual oil saturation to gas
    private double KrgAtSorg { get; } // Gas relative permeability at Sorg
    private double Ka { get; } // Matrix absolute permeability in mD
    private double Porosity { get; } // Matrix porosity

    /// <summary>
    /// Slc is passed as Swi + Sorg. The base check therefore enforces Sgc + Swi + Sorg &lt; 1 and
    /// caps Sg at 1 − Swi − Sorg.
    /// </summary>
    public HonarpourGasOilCarbRelPerm(
        double Sgc,
        double Swi,
        double Sorg,
        double krgAtSorg,
        double ka,
        double porosity) : base(Sgc, Swi + Sorg)
    {
        SaturationBounds.Any.Validate(Swi, nameof(Swi));
        SaturationBounds.Any.Validate(Sorg, nameof(Sorg));
        RelPermBounds.Any.Validate(krgAtSorg, nameof(krgAtSorg));
        PermeabilityBounds.Positive.Validate(ka, nameof(ka));
        PorosityBounds.Any.Validate(porosity, nameof(porosity));

        this.Swi = Swi;
        this.Sorg = Sorg;
        KrgAtSorg = krgAtSorg;
        Ka = ka;
        Porosity = porosity;
    }

    /// <summary>
    /// Oil relative permeability using Honarpour carbonate model.
    /// </summary>
    public override double Krog(double Sg)
    {
        Sg = ClampSg(Sg);

        // Sw here holds 1 − Swi − Sg. Since clamped Sg ≤ 1 − Swi − Sorg, Sw never drops below
        // Sorg, so the branch fires only at the upper Sg limit.
        var Sw = 1 - Swi - Sg;
        if (Sw <= Sorg)
        {
            return 0.0;
        }

        var term1 = Sw / (1 - Swi);
        var term2 = (Sw - Sorg) / (1 - Swi - Sorg);
        // Example: Swi 0.2, Sorg 0.1 and Sg 0.3 give Sw 0.5, term1 0.625 and term2 0.571, so Krog
        // = 0.93752 × 0.1526 × 0.3265 ≈ 0.0467.
        return Math.Clamp(0.93752 * Math.Pow(term1, 4) * Math.Pow(term2, 2), 0.0, 1.0);
    }

    /// <summary>
    /// Gas relative permeability using Honarpour carbonate model.
    /// </summary>
    public override double Krg(double Sg)
    {
        Sg = ClampSg(Sg);

        // Clamped Sg never lies below Sgc, so this returns 0 only at Sgc itself.
        if (Sg <= Sgc)
        {
            return 0.0;
        }

        var deltaSg = Sg - Sgc;
        var waterAvailable = 1 - Swi;

        var term1 = 1.8655 * (deltaSg * Sg / waterAvailable) * KrgAtSorg;
        var term2 = 8.0053 * (deltaSg * Sorg * Sorg / waterAvailable);
        // This sw does not depend on Sg, so term3 is linear in deltaSg. It is the only term that
        // uses Ka and Porosity.
        var sw = (1 - Swi - Sorg - Sgc) / waterAvailable;
        var term3 = -0.02589 * deltaSg * Math.Pow(sw, 2) * Math.Pow(1 - sw, 2) * Math.Sqrt(Ka / Porosity);

        return Math.Clamp(term1 + term2 + term3, 0.0, 1.0);
    }
}
