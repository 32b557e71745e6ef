namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Operating bounds for equation-of-state inputs, outputs, and pseudo-fraction
/// components.
/// </summary>
public static class EosBounds
{
    /// <summary>
    /// Acentric factor for a pseudo-fraction; Pedersen Cmax admits 0.001 to 2.0
    /// outside the operational inner band.
    /// </summary>
    public static readonly ScalarBounds AcentricFactor = new(
        Name: "Acentric Factor",
        Unit: "-",
        Min: 0.001,
        Max: 2.0,
        OperationalMin: 0.1,
        OperationalMax: 0.5);

    /// <summary>
    /// Pseudo-fraction molecular weight. Pedersen Cmax covers 85 g/mol up to roughly
    /// 500, Watson past that; the inner sweet spot is 100 to 300.
    /// </summary>
    public static readonly ScalarBounds PseudoMolecularWeight = new(
        Name: "Pseudo Molecular Weight",
        Unit: "g/mol",
        Min: 80.0,
        Max: 800.0,
        OperationalMin: 100.0,
        OperationalMax: 300.0);

    /// <summary>
    /// Binary interaction parameter between component pairs. Default tables land
    /// between -0.15 and +0.30 for the typical hydrocarbon and CO2 pairs.
    /// </summary>
    public static readonly ScalarBounds BinaryInteraction = new(
        Name: "Binary Interaction Parameter",
        Unit: "-",
        Min: -2.0,
        Max: 2.0,
        OperationalMin: -0.15,
        OperationalMax: 0.30);

    /// <summary>
    /// Whitson gamma shape parameter (alpha). Heavy-oil fits often land between 1 and
    /// 1.5; light-oil fits between 1.5 and 2.5; 1 collapses to a Schulz-Zimm
    /// distribution and stays finite.
    /// </summary>
    public static readonly ScalarBounds GammaShape = new(
        Name: "Whitson Gamma Shape",
        Unit: "-",
        Min: 0.3,
        Max: 3.0,
        OperationalMin: 0.7,
        OperationalMax: 2.0);

    /// <summary>
    /// Whitson gamma origin (eta). Operational sweet spot tracks the C7 plus molecular
    /// weight; outside it the mixing-parameter fit rarely converges.
    /// </summary>
    public static readonly ScalarBounds GammaOrigin = new(
        Name: "Whitson Gamma Origin",
        Unit: "g/mol",
        Min: 50.0,
        Max: 120.0,
        OperationalMin: 80.0,
        OperationalMax: 90.0);

    /// <summary>
    /// Plus-fraction molecular weight. The operational sweet spot matches the studied
    /// heavy-plus-fraction range.
    /// </summary>
    public static readonly ScalarBounds PlusFractionMw = new(
        Name: "Plus-Fraction Molecular Weight",
        Unit: "g/mol",
        Min: 85.0,
        Max: 400.0,
        OperationalMin: 120.0,
        OperationalMax: 250.0);

    /// <summary>
    /// EoS operating temperature. Operational band is 200-600 K.
    /// </summary>
    public static readonly ScalarBounds Temperature = new(
        Name: "EoS Temperature",
        Unit: "K",
        Min: 3.0,
        Max: 3000.0,
        OperationalMin: 200.0,
        OperationalMax: 600.0);

    /// <summary>
    /// EoS operating pressure. Operational band is 1-500 bar.
    /// </summary>
    public static readonly ScalarBounds Pressure = new(
        Name: "EoS Pressure",
        Unit: "Pa",
        Min: 1.0e-3,
        Max: 1.0e9,
        OperationalMin: 1.0e5,
        OperationalMax: 5.0e7);

    /// <summary>
    /// Molar density from the cubic-root volume. The operational band spans
    /// 200-20000 mol/m^3.
    /// </summary>
    public static readonly ScalarBounds MolarDensity = new(
        Name: "Molar Density",
        Unit: "mol/m3",
        Min: 1.0,
        Max: 100000.0,
        OperationalMin: 200.0,
        OperationalMax: 20000.0);

    /// <summary>
    /// Molar volume returned by a cubic EoS solve. Inverse of
    /// <see cref="MolarDensity"/>.
    /// </summary>
    public static readonly ScalarBounds MolarVolume = new(
        Name: "EoS Molar Volume",
        Unit: "m3/mol",
        Min: 1.0e-6,
        Max: 100.0,
        OperationalMin: 5.0e-5,
        OperationalMax: 5.0e-2);

    /// <summary>Molar enthalpy (departure + IG, J/mol).</summary>
    public static readonly ScalarBounds Enthalpy = new(
        Name: "EoS Enthalpy",
        Unit: "J/mol",
        Min: -2.0e6,
        Max: 2.0e6,
        OperationalMin: -80000.0,
        OperationalMax: 80000.0);

    /// <summary>Molar internal energy (departure + IG, J/mol).</summary>
    public static readonly ScalarBounds InternalEnergy = new(
        Name: "EoS Internal Energy",
        Unit: "J/mol",
        Min: -2.0e6,
        Max: 2.0e6,
        OperationalMin: -80000.0,
        OperationalMax: 80000.0);

    /// <summary>Molar entropy (departure + IG, J / (mol K)).</summary>
    public static readonly ScalarBounds Entropy = new(
        Name: "EoS Entropy",
        Unit: "J/(mol.deltaK)",
        Min: -20000.0,
        Max: 20000.0,
        OperationalMin: -200.0,
        OperationalMax: 200.0);

    /// <summary>Joule-Thomson coefficient (sign indicates throttling direction).</summary>
    public static readonly ScalarBounds JouleThomson = new(
        Name: "Joule-Thomson Coefficient",
        Unit: "deltaK/Pa",
        Min: -0.01,
        Max: 0.01,
        OperationalMin: -5.0e-6,
        OperationalMax: 2.0e-5);

    /// <summary>
    /// Speed of sound from the homogeneous-fluid form of the sound-speed relation.
    /// Single-phase reservoir fluids sit at or below about 1600 m/s; ceiling 20000 m/s.
    /// </summary>
    public static readonly ScalarBounds SpeedOfSound = new(
        Name: "Speed of Sound",
        Unit: "m/s",
        Min: 0.0,
        Max: 20000.0,
        OperationalMin: 100.0,
        OperationalMax: 1600.0);

    /// <summary>
    /// Isothermal compressibility k_T = -(1/v) (dv/dP)_T. Floor 1e-20 1/Pa,
    /// ceiling 1e4 1/Pa (well above operational).
    /// </summary>
    public static readonly ScalarBounds IsothermalCompressibility = new(
        Name: "Isothermal Compressibility",
        Unit: "1/Pa",
        Min: 1.0e-20,
        Max: 1.0e4,
        OperationalMin: 1.0e-10,
        OperationalMax: 1.0e-5);

    /// <summary>
    /// Thermal expansivity v^{-1} (dv/dT)_P. Liquid 0.0005-0.002 K-1, vapor
    /// 0.002-0.01 K-1, supercritical 0.005-0.05 K-1. Signed because mixtures
    /// can land negative at cold pressurised corners.
    /// </summary>
    public static readonly ScalarBounds ThermalExpansivity = new(
        Name: "Thermal Expansivity",
        Unit: "1/deltaK",
        Min: -1000.0,
        Max: 1.0e6,
        OperationalMin: 0.0001,
        OperationalMax: 0.05);

    /// <summary>
    /// Molar heat capacity at constant pressure (departure + IG, J / (mol K)).
    /// </summary>
    public static readonly ScalarBounds Cp = new(
        Name: "Heat Capacity Cp",
        Unit: "J/(mol.deltaK)",
        Min: 0.0,
        Max: 1.0e7,
        OperationalMin: 30.0,
        OperationalMax: 300.0);

    /// <summary>
    /// Molar heat capacity at constant volume. Cp >= Cv in physical
    /// single-phase regimes, so the ceiling tracks Cp.
    /// </summary>
    public static readonly ScalarBounds Cv = new(
        Name: "Heat Capacity Cv",
        Unit: "J/(mol.deltaK)",
        Min: 0.0,
        Max: 1.0e7,
        OperationalMin: 20.0,
        OperationalMax: 250.0);
}
