namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for hydraulic fracturing design primitives: fluid rheology and
/// mechanical rock properties for Carter leakoff and KCombined, crack width and
/// fracture height for KCombined, and proppant diameter and packing for Kozeny-Carman
/// permeability.
/// </summary>
public static class FracBounds
{
    /// <summary>
    /// Pump injection rate (field unit, bbl/min). Stage rates across pad to
    /// horizontal-with-fluid wellsites run 5-200 bpm; high-rate CO2 stages can reach 300 bpm.
    /// </summary>
    public static readonly ScalarBounds InjectionRate = new(
        Name: "Frac Injection Rate",
        Unit: "bbl/min",
        Min: 0.5,
        Max: 400.0,
        OperationalMin: 5.0,
        OperationalMax: 120.0);

    /// <summary>
    /// Fracturing fluid dynamic viscosity (cP = mPa.s). Water 1; slickwater 1-2;
    /// linear gels 50-200; XL gels 500-2000.
    /// </summary>
    public static readonly ScalarBounds FluidViscosity = new(
        Name: "Frac Fluid Viscosity",
        Unit: "cP",
        Min: 0.3,
        Max: 5000.0,
        OperationalMin: 1.0,
        OperationalMax: 200.0);

    /// <summary>
    /// Young's modulus (psi). Shale 0.5-3 MMpsi; carbonate 3-6 MMpsi; sandstone
    /// 2.5-5 MMpsi; consolidated framework 5-10 MMpsi.
    /// </summary>
    public static readonly ScalarBounds YoungsModulus = new(
        Name: "Young's Modulus",
        Unit: "psi",
        Min: 10000.0,
        Max: 1.0e8,
        OperationalMin: 500000.0,
        OperationalMax: 1.0e7);

    /// <summary>
    /// Shear modulus (psi); E = 2G(1+nu) for isotropic rock.
    /// </summary>
    public static readonly ScalarBounds ShearModulus = new(
        Name: "Shear Modulus",
        Unit: "psi",
        Min: 3000.0,
        Max: 5.0e7,
        OperationalMin: 200000.0,
        OperationalMax: 4000000.0);

    /// <summary>
    /// Poisson's ratio nu. Shale 0.20-0.35; sandstone 0.12-0.25; carbonate
    /// 0.20-0.32; nu up to 0.45 tolerated for unconsolidated/plastic bodies.
    /// </summary>
    public static readonly ScalarBounds PoissonsRatio = new(
        Name: "Poisson's Ratio",
        Unit: "-",
        Min: 0.05,
        Max: 0.45,
        OperationalMin: 0.15,
        OperationalMax: 0.35);

    /// <summary>
    /// Carter leakoff coefficient (ft/sqrt(min)). Ceiling 0.2 ft/sqrt(min) covers
    /// heavy-loss natural-fracture corners.
    /// </summary>
    public static readonly ScalarBounds LeakoffCoefficient = new(
        Name: "Carter Leakoff Coefficient",
        Unit: "ft/√min",
        Min: 1.0e-5,
        Max: 0.2,
        OperationalMin: 5.0e-4,
        OperationalMax: 5.0e-2);

    /// <summary>
    /// Spurt loss (ft). Operational band up to 0.05 ft.
    /// </summary>
    public static readonly ScalarBounds SpurtLoss = new(
        Name: "Spurt Loss",
        Unit: "ft",
        Min: 0.0,
        Max: 0.2,
        OperationalMin: 0.0,
        OperationalMax: 0.05);

    /// <summary>
    /// Fracture height (ft). 100-200 ft typical layered reservoir.
    /// </summary>
    public static readonly ScalarBounds Height = new(
        Name: "Fracture Height",
        Unit: "ft",
        Min: 1.0,
        Max: 2000.0,
        OperationalMin: 20.0,
        OperationalMax: 300.0);

    /// <summary>
    /// Fracture half-length L (ft).
    /// </summary>
    public static readonly ScalarBounds HalfLength = new(
        Name: "Fracture Half-Length",
        Unit: "ft",
        Min: 10.0,
        Max: 20000.0,
        OperationalMin: 100.0,
        OperationalMax: 5000.0);

    /// <summary>
    /// Crack width w_c (in). Operational band 0.03-1 in.
    /// </summary>
    public static readonly ScalarBounds Width = new(
        Name: "Fracture Width",
        Unit: "in",
        Min: 0.001,
        Max: 5.0,
        OperationalMin: 0.03,
        OperationalMax: 1.0);

    /// <summary>
    /// Proppant diameter d_p (in). 100 mesh finest 150 µm (0.0059 in).
    /// </summary>
    public static readonly ScalarBounds ProppantDiameter = new(
        Name: "Proppant Diameter",
        Unit: "in",
        Min: 0.002,
        Max: 0.25,
        OperationalMin: 0.006,
        OperationalMax: 0.07);

    /// <summary>
    /// Volume of proppant per fracture volume phi_p. Operational up to 32%;
    /// fracture pack tolerates up to 64%.
    /// </summary>
    public static readonly ScalarBounds Packing = new(
        Name: "Proppant Volume Fraction",
        Unit: "fraction",
        Min: 0.0,
        Max: 0.64,
        OperationalMin: 0.0,
        OperationalMax: 0.32);

    /// <summary>
    /// Power-law consistency index K (lbf.s^n / ft2).
    /// </summary>
    public static readonly ScalarBounds ConsistencyIndex = new(
        Name: "Power-Law Consistency Index",
        Unit: "lbf·s^n/ft²",
        Min: 1.0e-5,
        Max: 10.0,
        OperationalMin: 1.0e-3,
        OperationalMax: 0.1);

    /// <summary>
    /// Power-law flow behaviour index n. Newtonian 1; shear-thinning fluids below 1.
    /// </summary>
    public static readonly ScalarBounds FlowIndex = new(
        Name: "Power-Law Flow Index",
        Unit: "-",
        Min: 0.2,
        Max: 1.5,
        OperationalMin: 0.3,
        OperationalMax: 1.0);
}
