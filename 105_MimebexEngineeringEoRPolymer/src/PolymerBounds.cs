/*
 * Holds the shared range limits for polymer-flood inputs as static fields. Each gives a name, a
 * unit, a hard Min and Max and, for most, a narrower operational band. Measured quantities use
 * MeasureBounds with a selector that reads the value in the listed unit, while plain doubles use
 * ScalarBounds. Several quantities come in pairs: a general entry starting at 0 and a Positive one
 * starting at 1e-15 that is built from the general one, so declaration order matters.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

public static class PolymerBounds
{
    /// <summary>
    /// A property rather than a field, so the Concentration initializers below can use it without
    /// depending on static field order. Each read returns a non-capturing lambda that reports the
    /// concentration in kg/m3.
    /// </summary>
    private static Func<PolymerConcentration, double> KgPerM3 =>
                                                      static (PolymerConcentration c) => c.KgPerM3;

    /// <summary>
    /// By PolymerConcentration's factor of 1000, the operational band of 0.2 to 3 kg/m3 is 200 to
    /// 3000 ppm, and the hard Max of 50 kg/m3 is 5 wt%.
    /// </summary>
    public static readonly MeasureBounds<PolymerConcentration> Concentration = new(
        Name:   "Polymer concentration",
        Measure:      KgPerM3,
        Unit:    "kg/m3",
        Min:       0,
        Max:       50,
        OperationalMin:    0.2,
        OperationalMax:   3);

    /// <summary>
    /// Static readonly fields are initialized in textual order, so this must stay below
    /// Concentration; moved above, it would receive null as its last argument. Min 1e-15 excludes
    /// zero, while the upper and operational limits match the general entry.
    /// </summary>
    public static readonly MeasureBounds<PolymerConcentration> ConcentrationPositive = new(
        Name: "Polymer concentration",
        Measure: KgPerM3,
        Unit: "kg/m3",
        Min: 1e-15,
        Max: 50,
        OperationalMin: 0.2,
        OperationalMax: 3,
        Concentration);

    /// <summary>
    /// General entry with Min 0; ShearRatePositive below is built from it.
    /// </summary>
    public static readonly ScalarBounds ShearRate =
        new(
            Name: "Shear rate",
            Unit: "1/s",
            Min: 0, Max: 1e6,
            OperationalMin: 0.01, OperationalMax: 1e4);

    /// <summary>
    /// Same ordering rule as ConcentrationPositive: ShearRate must be declared first.
    /// </summary>
    public static readonly ScalarBounds ShearRatePositive =
        new(
            Name: "Shear rate",
            Unit: "1/s",
            Min: 1e-15, Max: 1e6,
            OperationalMin: 0.01, OperationalMax: 1e4,
            ShearRate);

    /// <summary>
    /// Has only a hard range and no operational band, and its lower limit is negative, so negative
    /// coefficients pass.
    /// </summary>
    public static readonly ScalarBounds FloryCoefficient =
        new(
            Name: "Flory–Huggins coefficient",
            Unit: "wt%^-n",
            Min: -1e4, Max: 1e6);

    /// <summary>
    /// The operational band from -2 to 0 allows only non-positive exponents, even though the hard
    /// range reaches 5.
    /// </summary>
    public static readonly ScalarBounds SalinityExponent =
        new(
            Name: "Salinity exponent Sp",
            Unit: "-",
            Min: -10, Max: 5,
            OperationalMin: -2, OperationalMax: 0);

    public static readonly ScalarBounds EffectiveSalinity =
        new(
            Name: "Effective salinity Cse",
            Unit: "meq/ml",
            Min: 1e-12, Max: 100,
            OperationalMin: 0.01, OperationalMax: 2);

    public static readonly ScalarBounds FlowBehaviorIndex =
        new(
            Name: "Flow behavior index",
            Unit: "-",
            Min: 0.05, Max: 1.5,
            OperationalMin: 0.3, OperationalMax: 1.0);

    public static readonly ScalarBounds CarreauTimeConstant =
        new(
            Name: "Carreau time constant",
            Unit: "s",
            Min: 0, Max: 1e4,
            OperationalMin: 0.01, OperationalMax: 10);

    public static readonly ScalarBounds ConsistencyIndex =
        new(
            Name: "Consistency index",
            Unit: "cP·s^(n-1)",
            Min: 1e-3, Max: 1e7,
            OperationalMin: 1, OperationalMax: 1000);

    public static readonly ScalarBounds ActivationEnergy =
        new(
            Name: "Activation energy",
            Unit: "J/mol",
            Min: 0, Max: 2e5,
            OperationalMin: 1e4, OperationalMax: 8e4);

    public static readonly ScalarBounds LangmuirCoefficient =
        new(
            Name: "Langmuir coefficient",
            Unit: "-",
            Min: 0, Max: 1e6);

    public static readonly ScalarBounds AdsorbedConcentration =
        new(
            Name: "Adsorbed polymer",
            Unit: "kg/kg",
            Min: 0, Max: 1.0,
            OperationalMin: 0, OperationalMax: 0.05);

    /// <summary>
    /// Max sits just below 1, so a fraction of exactly 1 is out of range; DykstraParsons does the
    /// same with 0.999999.
    /// </summary>
    public static readonly ScalarBounds InaccessiblePoreVolume =
        new(
            Name: "Inaccessible pore volume",
            Unit: "fraction",
            Min: 0, Max: 0.999999999999,
            OperationalMin: 0, OperationalMax: 0.3);

    public static readonly ScalarBounds MixingParameter =
        new(
            Name: "Todd–Longstaff mixing parameter",
            Unit: "-",
            Min: 0, Max: 1.0);

    public static readonly ScalarBounds ConcentrationFraction =
        new(
            Name: "Normalized polymer concentration",
            Unit: "fraction",
            Min: 0, Max: 1.0);

    public static readonly ScalarBounds ResidualResistanceFactor =
        new(
            Name: "Residual resistance factor",
            Unit: "-",
            Min: 1, Max: 100,
            OperationalMin: 1, OperationalMax: 5);

    public static readonly ScalarBounds ResistanceFactor =
        new(
            Name: "Resistance factor",
            Unit: "-",
            Min: 1e-6, Max: 1e6,
            OperationalMin: 1, OperationalMax: 50);

    /// <summary>
    /// The selector reads MPerS, so a Velocity is checked in m/s however it was created. The
    /// operational band of 1e-8 to 1e-5 m/s is far narrower than the hard cap of 0.01.
    /// </summary>
    public static readonly MeasureBounds<Velocity> DarcyVelocity = new(
        Name: "Darcy velocity",
        Measure: static _ => _.MPerS,
        Unit: "m/s",
        Min: 0,
        Max: 0.01,
        OperationalMin: 1e-8,
        OperationalMax: 1e-5);

    /// <summary>
    /// Passes DarcyVelocity as its last argument, so it must stay declared after it.
    /// </summary>
    public static readonly MeasureBounds<Velocity> DarcyVelocityPositive = new(
        Name: "Darcy velocity",
        Measure: static _ => _.MPerS,
        Unit: "m/s",
        Min: 1e-15,
        Max: 0.01,
        OperationalMin: 1e-8,
        OperationalMax: 1e-5,
        DarcyVelocity);

    /// <summary>
    /// OperationalMax written as 1e+1 equals 10.
    /// </summary>
    public static readonly ScalarBounds CannellaCoefficient = new(
        Name: "Cannella coefficient",
        Unit: "-",
        Min: 0.1,
        Max: 100,
        OperationalMin: 1,
        OperationalMax: 1e+1);

    public static readonly ScalarBounds MobilityRatio = new(
        Name: "Mobility ratio",
        Unit: "-",
        Min: 1e-6,
        Max: 1e+4,
        OperationalMin: 1e-1,
        OperationalMax: 2e+1);

    /// <summary>
    /// The hard minimum is 0.45, not 0, so areal sweeps below that are outside the hard range.
    /// </summary>
    public static readonly ScalarBounds ArealSweepAtBreakthrough = new(
        Name: "Areal sweep at breakthrough",
        Unit: "fraction",
        Min: 0.45,
        Max: 1e+0,
        OperationalMin: 0.5,
        OperationalMax: 1E+0);

    public static readonly ScalarBounds InjectedOverBreakthrough = new(
        Name: "Injected over breakthrough volume",
        Unit: "-",
        Min: 0,
        Max: 1e+6,
        OperationalMin: 0,
        OperationalMax: 20);

    public static readonly ScalarBounds PoreVolumes = new(
        Name: "Pore volumes",
        Unit: "PV",
        Min: 0,
        Max: 20.0,
        OperationalMin: 0.1,
        OperationalMax: 2.0);

    /// <summary>
    /// Checked in bbl/d through BblPerD. The last argument is FlowRateBounds.Liquid rather than a
    /// field of this class, so field order here does not govern it.
    /// </summary>
    public static readonly MeasureBounds<FlowRate> InjectionRate = new(
        Name: "Polymer injection rate",
        Measure: static q => q.BblPerD,
        Unit: "bbl/d",
        Min: 1e-6,
        Max: 500_000,
        OperationalMin: 50,
        OperationalMax: 20_000,
        FlowRateBounds.Liquid);

    public static readonly ScalarBounds InjectivityRatio = new(
        Name: "Injectivity ratio",
        Unit: "-",
        Min: 1e-6,
        Max: 100,
        OperationalMin: 0.02,
        OperationalMax: 1);

    public static readonly ScalarBounds HallSlope = new(
        Name: "Hall plot slope",
        Unit: "psi/(bbl/d)",
        Min: 1e-12,
        Max: 1e6,
        OperationalMin: 0.01,
        OperationalMax: 50);

    public static readonly ScalarBounds DykstraParsons = new(
        Name: "Dykstra–Parsons V",
        Unit: "-",
        Min: 0,
        Max: 0.999999,
        OperationalMin: 0.3,
        OperationalMax: 0.8);

    public static readonly ScalarBounds ReservoirDepth = new(
        Name: "Reservoir depth",
        Unit: "ft",
        Min: 0,
        Max: 25_000,
        OperationalMin: 1_000,
        OperationalMax: 9_000);

    public static readonly ScalarBounds DegradationExponent = new(
        Name: "Mechanical degradation exponent",
        Unit: "-",
        Min: 0.05,
        Max: 10,
        OperationalMin: 0.5,
        OperationalMax: 2);

    public static readonly ScalarBounds ExposureDays = new(
        Name: "Polymer exposure",
        Unit: "d",
        Min: 0,
        Max: 36_500,
        OperationalMin: 0,
        OperationalMax: 3_650);

    /// <summary>
    /// Min of 1e-6 rather than 0 keeps a zero half-life out of range.
    /// </summary>
    public static readonly ScalarBounds HalfLifeDays = new(
        Name: "Viscosity half-life",
        Unit: "d",
        Min: 1e-6,
        Max: 36_500,
        OperationalMin: 30,
        OperationalMax: 3_650);

    public static readonly ScalarBounds RelaxationTime = new(
        Name: "Relaxation time",
        Unit: "s",
        Min: 0,
        Max: 1e4,
        OperationalMin: 1e-3,
        OperationalMax: 1);

    /// <summary>
    /// Built from RelaxationTime, so the same declaration-order rule applies.
    /// </summary>
    public static readonly ScalarBounds RelaxationTimePositive = new(
        Name: "Relaxation time",
        Unit: "s",
        Min: 1e-15,
        Max: 1e4,
        OperationalMin: 1e-3,
        OperationalMax: 1,
        RelaxationTime);

    public static readonly ScalarBounds DeborahNumber = new(
        Name: "Deborah number",
        Unit: "dimensionless",
        Min: 0,
        Max: 1e8,
        OperationalMin: 0,
        OperationalMax: 100);

    public static readonly ScalarBounds ThickeningTimeConstant = new(
        Name: "Thickening time constant",
        Unit: "dimensionless",
        Min: 1e-6,
        Max: 1e1,
        OperationalMin: 5e-3,
        OperationalMax: 5e-2);

    /// <summary>
    /// The hard minimum of 1.01 keeps the index strictly above 1.
    /// </summary>
    public static readonly ScalarBounds ThickeningIndex = new(
        Name: "Thickening index",
        Unit: "dimensionless",
        Min: 1.01,
        Max: 1e1,
        OperationalMin: 1.5,
        OperationalMax: 3);

    /// <summary>
    /// 10e6 is ten times ten to the sixth, so the hard Max is 10,000,000 cP, far above the
    /// operational top of 500 cP.
    /// </summary>
    public static readonly MeasureBounds<Viscosity> MaximumElongationalViscosity = new(
        Name: "Maximum elongational viscosity",
        Measure: static v => v.CP,
        Unit: "cP",
        Min: 0,
        Max: 10e6,
        OperationalMin: 1,
        OperationalMax: 500);
}
