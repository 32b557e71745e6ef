using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

public static class PolymerBounds
{
    /// <summary>
    /// Both concentration bounds read this selector, so their limits are in kg/m3 whatever unit the
    /// value was built from.
    /// </summary>
    private static Func<PolymerConcentration, double> KgPerM3 =>
                                                      static (PolymerConcentration c) => c.KgPerM3;

    /// <summary>
    /// This must stay declared above ConcentrationPositive. Static field initializers run in text
    /// order, so moving it below would pass null to that constructor.
    /// </summary>
    public static readonly MeasureBounds<PolymerConcentration> Concentration = new(
        displayName:   "Polymer concentration",
        selector:      KgPerM3,
        unitSymbol:    "kg/m3",
        hardMin:       0,
        hardMax:       50,
        warningLow:    0.2,
        warningHigh:   3);

    /// <summary>
    /// This differs from Concentration only by the tiny hard minimum, which rejects zero while
    /// keeping the same upper and warning limits.
    /// </summary>
    public static readonly MeasureBounds<PolymerConcentration> ConcentrationPositive = new(
        displayName: "Polymer concentration",
        selector: KgPerM3,
        unitSymbol: "kg/m3",
        hardMin: 1e-15,
        hardMax: 50,
        warningLow: 0.2,
        warningHigh: 3,
        Concentration);

    public static readonly ScalarBounds ShearRate =
        new(
            displayName: "Shear rate",
            unitSymbol: "1/s",
            hardMin: 0, hardMax: 1e6,
            warningLow: 0.01, warningHigh: 1e4);

    /// <summary>
    /// Rejects zero shear rate; ShearRate must stay declared above this field so it is initialized
    /// before being passed in.
    /// </summary>
    public static readonly ScalarBounds ShearRatePositive =
        new(
            displayName: "Shear rate",
            unitSymbol: "1/s",
            hardMin: 1e-15, hardMax: 1e6,
            warningLow: 0.01, warningHigh: 1e4,
            ShearRate);

    /// <summary>
    /// This has no warning limits, so only the hard range applies, and negative values are
    /// accepted.
    /// </summary>
    public static readonly ScalarBounds FloryCoefficient =
        new(
            displayName: "Flory–Huggins coefficient",
            unitSymbol: "wt%^-n",
            hardMin: -1e4, hardMax: 1e6);

    /// <summary>
    /// Warning limits run from -2 to 0, so any positive exponent within the hard range draws a
    /// warning.
    /// </summary>
    public static readonly ScalarBounds SalinityExponent =
        new(
            displayName: "Salinity exponent Sp",
            unitSymbol: "-",
            hardMin: -10, hardMax: 5,
            warningLow: -2, warningHigh: 0);

    public static readonly ScalarBounds EffectiveSalinity =
        new(
            displayName: "Effective salinity Cse",
            unitSymbol: "meq/ml",
            hardMin: 1e-12, hardMax: 100,
            warningLow: 0.01, warningHigh: 2);

    public static readonly ScalarBounds FlowBehaviorIndex =
        new(
            displayName: "Flow behavior index",
            unitSymbol: "-",
            hardMin: 0.05, hardMax: 1.5,
            warningLow: 0.3, warningHigh: 1.0);

    public static readonly ScalarBounds CarreauTimeConstant =
        new(
            displayName: "Carreau time constant",
            unitSymbol: "s",
            hardMin: 0, hardMax: 1e4,
            warningLow: 0.01, warningHigh: 10);

    public static readonly ScalarBounds ConsistencyIndex =
        new(
            displayName: "Consistency index",
            unitSymbol: "cP·s^(n-1)",
            hardMin: 1e-3, hardMax: 1e7,
            warningLow: 1, warningHigh: 1000);

    public static readonly ScalarBounds ActivationEnergy =
        new(
            displayName: "Activation energy",
            unitSymbol: "J/mol",
            hardMin: 0, hardMax: 2e5,
            warningLow: 1e4, warningHigh: 8e4);

    public static readonly ScalarBounds LangmuirCoefficient =
        new(
            displayName: "Langmuir coefficient",
            unitSymbol: "-",
            hardMin: 0, hardMax: 1e6);

    public static readonly ScalarBounds AdsorbedConcentration =
        new(
            displayName: "Adsorbed polymer",
            unitSymbol: "kg/kg",
            hardMin: 0, hardMax: 1.0,
            warningLow: 0, warningHigh: 0.05);

    /// <summary>
    /// The hard maximum sits just below 1, so a fully inaccessible pore volume is rejected.
    /// </summary>
    public static readonly ScalarBounds InaccessiblePoreVolume =
        new(
            displayName: "Inaccessible pore volume",
            unitSymbol: "fraction",
            hardMin: 0, hardMax: 0.999999999999,
            warningLow: 0, warningHigh: 0.3);

    public static readonly ScalarBounds MixingParameter =
        new(
            displayName: "Todd–Longstaff mixing parameter",
            unitSymbol: "-",
            hardMin: 0, hardMax: 1.0);

    public static readonly ScalarBounds ConcentrationFraction =
        new(
            displayName: "Normalized polymer concentration",
            unitSymbol: "fraction",
            hardMin: 0, hardMax: 1.0);

    /// <summary>
    /// A value of exactly 1 passes both the hard and the warning checks.
    /// </summary>
    public static readonly ScalarBounds ResidualResistanceFactor =
        new(
            displayName: "Residual resistance factor",
            unitSymbol: "-",
            hardMin: 1, hardMax: 100,
            warningLow: 1, warningHigh: 5);

    public static readonly ScalarBounds ResistanceFactor =
        new(
            displayName: "Resistance factor",
            unitSymbol: "-",
            hardMin: 1e-6, hardMax: 1e6,
            warningLow: 1, warningHigh: 50);

    public static readonly MeasureBounds<Velocity> DarcyVelocity = new(
        displayName: "Darcy velocity",
        selector: static _ => _.MPerS,
        unitSymbol: "m/s",
        hardMin: 0,
        hardMax: 0.01,
        warningLow: 1e-8,
        warningHigh: 1e-5);

    /// <summary>
    /// Rejects zero velocity; DarcyVelocity must stay declared above this field so it is not null
    /// when passed.
    /// </summary>
    public static readonly MeasureBounds<Velocity> DarcyVelocityPositive = new(
        displayName: "Darcy velocity",
        selector: static _ => _.MPerS,
        unitSymbol: "m/s",
        hardMin: 1e-15,
        hardMax: 0.01,
        warningLow: 1e-8,
        warningHigh: 1e-5,
        DarcyVelocity);

    public static readonly ScalarBounds CannellaCoefficient = new(
        displayName: "Cannella coefficient",
        unitSymbol: "-",
        hardMin: 0.1,
        hardMax: 100,
        warningLow: 1,
        warningHigh: 1e+1);

    public static readonly ScalarBounds MobilityRatio = new(
        displayName: "Mobility ratio",
        unitSymbol: "-",
        hardMin: 1e-6,
        hardMax: 1e+4,
        warningLow: 1e-1,
        warningHigh: 2e+1);

    public static readonly ScalarBounds ArealSweepAtBreakthrough = new(
        displayName: "Areal sweep at breakthrough",
        unitSymbol: "fraction",
        hardMin: 0.45,
        hardMax: 1e+0,
        warningLow: 0.5,
        warningHigh: 1E+0);

    public static readonly ScalarBounds InjectedOverBreakthrough = new(
        displayName: "Injected over breakthrough volume",
        unitSymbol: "-",
        hardMin: 0,
        hardMax: 1e+6,
        warningLow: 0,
        warningHigh: 20);

    public static readonly ScalarBounds PoreVolumes = new(
        displayName: "Pore volumes",
        unitSymbol: "PV",
        hardMin: 0,
        hardMax: 20.0,
        warningLow: 0.1,
        warningHigh: 2.0);

    /// <summary>
    /// The limits are checked in bbl/d, and the general liquid flow-rate bounds are passed along as
    /// the last argument.
    /// </summary>
    public static readonly MeasureBounds<FlowRate> InjectionRate = new(
        displayName: "Polymer injection rate",
        selector: static q => q.BblPerD,
        unitSymbol: "bbl/d",
        hardMin: 1e-6,
        hardMax: 500_000,
        warningLow: 50,
        warningHigh: 20_000,
        FlowRateBounds.Liquid);

    public static readonly ScalarBounds InjectivityRatio = new(
        displayName: "Injectivity ratio",
        unitSymbol: "-",
        hardMin: 1e-6,
        hardMax: 100,
        warningLow: 0.02,
        warningHigh: 1);

    public static readonly ScalarBounds HallSlope = new(
        displayName: "Hall plot slope",
        unitSymbol: "psi/(bbl/d)",
        hardMin: 1e-12,
        hardMax: 1e6,
        warningLow: 0.01,
        warningHigh: 50);

    /// <summary>
    /// The hard maximum stops just short of 1, so V = 1 is rejected.
    /// </summary>
    public static readonly ScalarBounds DykstraParsons = new(
        displayName: "Dykstra–Parsons V",
        unitSymbol: "-",
        hardMin: 0,
        hardMax: 0.999999,
        warningLow: 0.3,
        warningHigh: 0.8);

    public static readonly ScalarBounds ReservoirDepth = new(
        displayName: "Reservoir depth",
        unitSymbol: "ft",
        hardMin: 0,
        hardMax: 25_000,
        warningLow: 1_000,
        warningHigh: 9_000);

    public static readonly ScalarBounds DegradationExponent = new(
        displayName: "Mechanical degradation exponent",
        unitSymbol: "-",
        hardMin: 0.05,
        hardMax: 10,
        warningLow: 0.5,
        warningHigh: 2);

    public static readonly ScalarBounds ExposureDays = new(
        displayName: "Polymer exposure",
        unitSymbol: "d",
        hardMin: 0,
        hardMax: 36_500,
        warningLow: 0,
        warningHigh: 3_650);

    public static readonly ScalarBounds HalfLifeDays = new(
        displayName: "Viscosity half-life",
        unitSymbol: "d",
        hardMin: 1e-6,
        hardMax: 36_500,
        warningLow: 30,
        warningHigh: 3_650);

    public static readonly ScalarBounds RelaxationTime = new(
        displayName: "Relaxation time",
        unitSymbol: "s",
        hardMin: 0,
        hardMax: 1e4,
        warningLow: 1e-3,
        warningHigh: 1);

    /// <summary>
    /// Rejects zero relaxation time; RelaxationTime must be declared above this field for the same
    /// initialization-order reason.
    /// </summary>
    public static readonly ScalarBounds RelaxationTimePositive = new(
        displayName: "Relaxation time",
        unitSymbol: "s",
        hardMin: 1e-15,
        hardMax: 1e4,
        warningLow: 1e-3,
        warningHigh: 1,
        RelaxationTime);

    public static readonly ScalarBounds DeborahNumber = new(
        displayName: "Deborah number",
        unitSymbol: "dimensionless",
        hardMin: 0,
        hardMax: 1e8,
        warningLow: 0,
        warningHigh: 100);

    public static readonly ScalarBounds ThickeningTimeConstant = new(
        displayName: "Thickening time constant",
        unitSymbol: "dimensionless",
        hardMin: 1e-6,
        hardMax: 1e1,
        warningLow: 5e-3,
        warningHigh: 5e-2);

    /// <summary>
    /// The hard minimum of 1.01 rejects an index of exactly 1.
    /// </summary>
    public static readonly ScalarBounds ThickeningIndex = new(
        displayName: "Thickening index",
        unitSymbol: "dimensionless",
        hardMin: 1.01,
        hardMax: 1e1,
        warningLow: 1.5,
        warningHigh: 3);

    /// <summary>
    /// 10e6 is 1e7 cP, not 1e6.
    /// </summary>
    public static readonly MeasureBounds<Viscosity> MaximumElongationalViscosity = new(
        displayName: "Maximum elongational viscosity",
        selector: static v => v.CP,
        unitSymbol: "cP",
        hardMin: 0,
        hardMax: 10e6,
        warningLow: 1,
        warningHigh: 500);
}
