using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// Outer validation bounds for the chemical-flooding quantities: a hard, domain-wide bound that
/// rejects out-of-range input by a thrown exception naming the measure, with an optional
/// narrower plausible band.
/// </summary>
public static class ChemicalBounds
{
    /// <summary>Solubilization ratio (oil or water volume per surfactant volume). Strictly
    /// positive: a zero ratio would make the Huh IFT expression divide by zero.</summary>
    public static readonly ScalarBounds SolubilizationRatio = new("Solubilization ratio", "dimensionless",
        Min: 1.0e-6, Max: 100.0, OperationalMin: 2.0, OperationalMax: 20.0);

    /// <summary>The empirical Huh (1979) constant (dyne/cm), typically about 0.3 dyne/cm.</summary>
    public static readonly ScalarBounds HuhConstant = new("Huh constant", "dyne/cm",
        Min: 1.0e-6, Max: 10.0, OperationalMin: 0.1, OperationalMax: 0.5);

    /// <summary>Interfacial tension at the microemulsion interface, wrapped in an
    /// <see cref="InterfacialTension"/>. The wide band covers both ultralow-IFT systems and the
    /// upper microemulsion regime.</summary>
    public static readonly MeasureBounds<InterfacialTension> MicroemulsionIft = new("Microemulsion interfacial tension",
        ift => ift.DynesPerCm, Unit: "dyne/cm",
        Min: 1.0e-8, Max: 50.0, OperationalMin: 1.0e-4, OperationalMax: 1.0);

    /// <summary>The dimensionless capillary number Nc = μ v / σ.</summary>
    public static readonly ScalarBounds CapillaryNumber = new("Capillary number", "dimensionless",
        Min: 0.0, Max: 10.0, OperationalMin: 1.0e-8, OperationalMax: 0.01);

    /// <summary>Residual oil saturation Sor, a fraction in [0, 1].</summary>
    public static readonly ScalarBounds ResidualOil = new("Residual oil saturation", "fraction",
        Min: 0.0, Max: 1.0,
        OperationalMin: 0.0, OperationalMax: 0.4);

    /// <summary>Reservoir depth in feet. The plausible band is 2 000 ft to 9 000 ft.</summary>
    public static readonly ScalarBounds ReservoirDepth = new("Reservoir depth", "ft",
        Min: 0.0, Max: 25_000.0, OperationalMin: 2_000.0, OperationalMax: 9_000.0);

    /// <summary>Formation-water chloride concentration, in ppm.</summary>
    public static readonly ScalarBounds ChloridePpm = new("Formation-water chloride", "ppm",
        Min: 0.0, Max: 300_000.0, OperationalMin: 1_000.0, OperationalMax: 20_000.0);

    /// <summary>Calcium + magnesium concentration of the brine, in ppm.</summary>
    public static readonly ScalarBounds DivalentCationPpm = new("Divalent cation concentration", "ppm",
        Min: 0.0, Max: 50_000.0, OperationalMin: 10.0, OperationalMax: 500.0);

    /// <summary>The half-width of the Winsor Type III window around the optimal salinity, in
    /// percent salinity, within [0, 20].</summary>
    public static readonly ScalarBounds TypeIiiHalfWidth = new("Type III half-width", "%",
        Min: 0.0, Max: 20.0, OperationalMin: 0.1, OperationalMax: 2.0);

    /// <summary>The divalent cation fraction φ_c of the brine, a fraction in [0, 1] (a purely
    /// monovalent brine has φ_c = 0).</summary>
    public static readonly ScalarBounds DivalentFraction = new("Divalent cation fraction", "fraction",
        Min: 0.0, Max: 1.0,
        OperationalMin: 0.0, OperationalMax: 0.3);

    /// <summary>The dimensionless divalent-weighting multiplier ψ. No universal ψ value exists;
    /// the caller supplies it. The hard bound is [0, 100].</summary>
    public static readonly ScalarBounds DivalentWeighting = new("Divalent weighting", "dimensionless",
        Min: 0.0, Max: 100.0,
        OperationalMin: 0.0, OperationalMax: 20.0);

    /// <summary>Surfactant concentration in the slug, wt %. <see cref="SurfactantAdsorption"/>
    /// takes the slug concentration as input and never fabricates it. The hard bound is [0, 20].</summary>
    public static readonly ScalarBounds SurfactantConcentration = new(
        "Surfactant concentration", "%",
        Min: 0.0, Max: 20.0,
        OperationalMin: 0.05, OperationalMax: 5.0);

    /// <summary>The dimensionless Langmuir coefficient (a, or b) of the adsorption isotherm.
    /// The hard bound is [0, 1e6]; a value above 1e6 names a fitting error.</summary>
    public static readonly ScalarBounds SurfactantLangmuirCoefficient = new(
        "Surfactant Langmuir coefficient", "dimensionless", Min: 0.0, Max: 1.0e6);

    /// <summary>Adsorbed surfactant Γ (kg of surfactant per kg of rock). The hard bound is
    /// [0, 1].</summary>
    public static readonly ScalarBounds AdsorbedSurfactant = new(
        "Adsorbed surfactant", "kg/kg", Min: 0.0, Max: 1.0,
        OperationalMin: 0.0, OperationalMax: 0.01);

    /// <summary>The Henry-slope ratio K1/K2 of the leading (more strongly adsorbing) species to the
    /// trailing species. A ratio of two or more is the separation-of-slugs warning; the hard
    /// bound is [1, 1e6].</summary>
    public static readonly ScalarBounds HenryRatio = new("Henry-slope ratio", "dimensionless",
        Min: 1.0, Max: 1.0e6, OperationalMin: 1.0, OperationalMax: 20.0);

    /// <summary>Crude acid number in mg KOH per gram of oil. A zero acid number is a valid
    /// no-in-situ-surfactant case, so the hard bound starts at zero.</summary>
    public static readonly ScalarBounds AcidNumber = new("Acid number",
        "mg/g", Min: 0.0, Max: 10.0, OperationalMin: 0.1, OperationalMax: 2.0);

    /// <summary>Alkali concentration by weight (wt%) of NaOH or Na<sub>2</sub>CO<sub>3</sub> in the
    /// injected slug.</summary>
    public static readonly ScalarBounds AlkaliConcentration = new("Alkali concentration",
        "%", Min: 0.0, Max: 20.0, OperationalMin: 0.2, OperationalMax: 2.0);

    /// <summary>The oil-to-aqueous mass ratio used in the alkali mass balance. Strictly positive:
    /// a zero ratio is degenerate (no oil to saponify).</summary>
    public static readonly ScalarBounds OilWaterMassRatio = new("Oil-to-aqueous mass ratio",
        "dimensionless", Min: 1.0e-6, Max: 20.0, OperationalMin: 0.2, OperationalMax: 2.0);

    /// <summary>Pre-flush or overflush volume in pore volumes.</summary>
    public static readonly ScalarBounds PoreVolumes = new("Pore volumes",
        "dimensionless", Min: 0.0, Max: 20.0, OperationalMin: 0.05, OperationalMax: 2.0);

    /// <summary>The Dykstra–Parsons heterogeneity coefficient V. The library refuses V = 1.</summary>
    public static readonly ScalarBounds DykstraParsons = new(
        "Dykstra–Parsons V", "dimensionless", Min: 0.0, Max: 0.999999,
        OperationalMin: 0.3, OperationalMax: 0.8);

    /// <summary>Vertical-to-horizontal permeability ratio kv/kh. The hard bound is [0, 10].</summary>
    public static readonly ScalarBounds VerticalToHorizontalPermeability = new(
        "Vertical-to-horizontal permeability", "dimensionless", Min: 0.0, Max: 10.0,
        OperationalMin: 0.01, OperationalMax: 1.0);

    /// <summary>The dimensionless mobility ratio M = λ_displacing / λ_displaced. Strictly
    /// positive.</summary>
    public static readonly ScalarBounds MobilityRatio = new("Mobility ratio",
        "dimensionless", Min: 1.0e-6, Max: 1.0e4, OperationalMin: 0.1, OperationalMax: 20.0);

    /// <summary>A dimensionless efficiency or share in the closed unit interval [0, 1].</summary>
    public static readonly ScalarBounds SweepEfficiency = new(
        "Sweep efficiency", "dimensionless", Min: 0.0, Max: 1.0);
}
