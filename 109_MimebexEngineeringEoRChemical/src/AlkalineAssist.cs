using System;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>The alkali assist from a crude's acid number: how much of the oil's acid the
/// injected alkali can saponify into in-situ surfactant, and the implied reduction of the
/// added-surfactant dose.</summary>
public static class AlkalineAssist
{
    /// <summary>KOH equivalent weight (56.1 g/eq) — the acid-number unit is mg KOH per g
    /// crude.</summary>
    public const double KohEquivalentWeight = 56.1;

    /// <summary>NaOH equivalent weight (40 g/eq) — one OH<sup>−</sup> per equivalent.</summary>
    public const double SodiumHydroxideEquivalentWeight = 40.0;

    /// <summary>Na2CO3 equivalent weight (53 g/eq) — two equivalents per mole.</summary>
    public const double SodiumCarbonateEquivalentWeight = 53.0;

    /// <summary>The default oil-to-aqueous mass ratio (1:1). Kept as a named constant for callers
    /// who pass the default explicitly.</summary>
    public const double DefaultOilWaterMassRatio = 1.0;

    /// <summary>Equivalent weight for an alkali type — a strict map, not a lookup with a default.</summary>
    public static double EquivalentWeight(AlkaliType alkali)
        => alkali switch
        {
            AlkaliType.SodiumHydroxide => SodiumHydroxideEquivalentWeight,
            AlkaliType.SodiumCarbonate => SodiumCarbonateEquivalentWeight,
            _ => throw new ArgumentOutOfRangeException(nameof(alkali), alkali,
                "Unknown alkali type."),
        };

    /// <summary>
    /// The in-situ-assist signal for a crude <b>acid number</b> and an alkali level — a surfactant
    /// is generated from the formation oil's acid, and the share of the acid the alkali can
    /// reach is reported as the coverage.
    /// </summary>
    /// <param name="acidNumberMgKohPerG">The crude's acid number (mg KOH / g crude) — finite,
    /// non-negative, at most the library maximum [<see cref="ChemicalBounds.AcidNumber"/>].</param>
    /// <param name="alkaliConcentrationPercent">Wt % of the alkali in the injected slug. Finite,
    /// non-negative, at most the library maximum.</param>
    /// <param name="alkali">The alkali type — fixes the equivalent weight.</param>
    /// <param name="oilWaterMassRatio">Oil-to-aqueous mass ratio. Default per
    /// <see cref="DefaultOilWaterMassRatio"/>. Must be positive; the coverage depends on this.</param>
    /// <returns>An <see cref="SaponificationAssist"/> carrying the coverage and the
    /// surfactant-dose factor implied by the mass balance.</returns>
    public static SaponificationAssist FromAcidNumber(
        double acidNumberMgKohPerG,
        double alkaliConcentrationPercent,
        AlkaliType alkali = AlkaliType.SodiumHydroxide,
        double oilWaterMassRatio = 1.0)
    {
        // This rejects cast integers such as (AlkaliType)7 before any numeric validation, so the
        // error names the alkali rather than a concentration.
        if (!Enum.IsDefined(alkali))
        {
            throw new ArgumentOutOfRangeException(nameof(alkali), alkali,
                "Unknown alkali type.");
        }

        // Zero acid number and zero alkali are both accepted. The oil-to-aqueous ratio has a
        // positive minimum, so it alone can never zero the acid demand.
        ChemicalBounds.AcidNumber.Validate(acidNumberMgKohPerG, nameof(acidNumberMgKohPerG));
        ChemicalBounds.AlkaliConcentration.Validate(alkaliConcentrationPercent, nameof(alkaliConcentrationPercent));
        ChemicalBounds.OilWaterMassRatio.Validate(oilWaterMassRatio, nameof(oilWaterMassRatio));

        // The acid number is converted to milliequivalents per gram of oil by dividing by KOH's
        // equivalent weight.
        double acidMilliequivalentsPerGramOil = acidNumberMgKohPerG / KohEquivalentWeight;

        // The alkali's milliequivalents per gram of aqueous solution: wt% × 10 is mg of alkali
        // per g of solution, and ÷ equivalent weight gives milliequivalents.
        double alkaliMilliequivalentsPerGramAqueous = 10.0 * alkaliConcentrationPercent / EquivalentWeight(alkali);

        // The acid demand per gram of aqueous solution at the given oil-to-aqueous ratio, and the
        // fraction of it the available alkali can saponify — capped at 1 when the alkali
        // surpasses the acid's demand.
        double available = acidMilliequivalentsPerGramOil * oilWaterMassRatio;
        // A zero acid number gives zero demand. Coverage is then reported as 0 instead of dividing
        // by zero, so a non-acidic crude gets a dose factor of 1. For example, 1.122 mg KOH/g
        // gives 0.02 meq/g oil; 0.05 wt % NaOH gives 10 × 0.05 / 40 = 0.0125 meq/g; at a 1:1 ratio
        // the coverage is 0.0125 / 0.02 = 0.625.
        double coverage = available <= 0.0
            ? 0.0
            : Math.Min(1.0, alkaliMilliequivalentsPerGramAqueous / available);
        // Coverage already lies in [0, 1] by construction (non-negative inputs and the Min cap).
        // The sweep-efficiency bound is only a generic [0, 1] check here.
        ChemicalBounds.SweepEfficiency.Validate(coverage, nameof(coverage));

        // The dose factor: the surfactant needed scales as 1 / (1 + coverage) — at full coverage
        // the assist halves the surfactant requirement.
        double doseFactor = 1.0 / (1.0 + coverage);
        // Because coverage is in [0, 1], the factor lies in [0.5, 1]. For example, coverage 0.625
        // gives 1 / 1.625 ≈ 0.615.
        ChemicalBounds.SweepEfficiency.Validate(doseFactor, nameof(doseFactor));

        // The inputs and the two milliequivalent figures are carried into the result so callers
        // can audit the mass balance behind the coverage.
        return new SaponificationAssist(
            acidNumberMgKohPerG,
            alkaliConcentrationPercent,
            alkali,
            oilWaterMassRatio,
            acidMilliequivalentsPerGramOil,
            alkaliMilliequivalentsPerGramAqueous,
            coverage,
            doseFactor);
    }
}

/// <summary>The <see cref="AlkalineAssist.FromAcidNumber"/> result — the in-situ-assist
/// signal.</summary>
public sealed class SaponificationAssist
{
    /// <summary>Construct the assist result.</summary>
    public SaponificationAssist(
        double acidNumberMgKohPerG,
        double alkaliConcentrationPercent,
        AlkaliType alkali,
        double oilWaterMassRatio,
        double acidMilliequivalentsPerGramOil,
        double alkaliMilliequivalentsPerGramAqueous,
        double coverage,
        double surfactantDoseFactor)
    {
        // The constructor stores its arguments as given and validates nothing. Only results built
        // by FromAcidNumber have passed the bounds checks.
        AcidNumberMgKohPerG = acidNumberMgKohPerG;
        AlkaliConcentrationPercent = alkaliConcentrationPercent;
        Alkali = alkali;
        OilWaterMassRatio = oilWaterMassRatio;
        AcidMilliequivalentsPerGramOil = acidMilliequivalentsPerGramOil;
        AlkaliMilliequivalentsPerGramAqueous = alkaliMilliequivalentsPerGramAqueous;
        Coverage = coverage;
        SurfactantDoseFactor = surfactantDoseFactor;
    }

    /// <summary>The crude's acid number (mg KOH / g crude) — formation-oil characterisation.</summary>
    public double AcidNumberMgKohPerG { get; }

    /// <summary>Alkali concentration (wt%) in the injected slug.</summary>
    public double AlkaliConcentrationPercent { get; }

    /// <summary>The alkali type — fixes the equivalent weight.</summary>
    public AlkaliType Alkali { get; }

    /// <summary>Oil-to-aqueous mass ratio assumed in the mass balance.</summary>
    public double OilWaterMassRatio { get; }

    /// <summary>Acid content in mEq per gram of crude.</summary>
    public double AcidMilliequivalentsPerGramOil { get; }

    /// <summary>Alkali content in mEq per gram of aqueous slug.</summary>
    public double AlkaliMilliequivalentsPerGramAqueous { get; }

    /// <summary>Fraction of the crude's acid that the alkali can saponify, in [0, 1].</summary>
    public double Coverage { get; }

    /// <summary>Multiplier on the added-surfactant dose to account for the assist: at full
    /// coverage the assist halves the surfactant requirement (= 1 / (1 + Coverage)).</summary>
    public double SurfactantDoseFactor { get; }

    /// <summary>The assisted interfacial tension — the Huh IFT at the <i>enhanced</i>
    /// solubilization ratio N·(1 + Coverage).</summary>
    public Core.Measures.InterfacialTension AssistedIft(double solubilizationRatio, double huhConstantDynesPerCm = MicroemulsionIft.TypicalHuhConstantDynesPerCm)
    {
        // Coverage can at most double N. ByHuh1979 re-validates the enhanced ratio against the 100
        // maximum, so N above 50 at full coverage throws. For example, N = 10 at coverage 1 gives
        // 20 and 0.3 / 400 = 7.5e-4 dyne/cm.
        double enhanced = solubilizationRatio * (1.0 + Coverage);
        return MicroemulsionIft.ByHuh1979(enhanced, huhConstantDynesPerCm);
    }
}
