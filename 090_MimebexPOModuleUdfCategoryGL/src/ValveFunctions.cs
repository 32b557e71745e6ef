/*
 * Publishes gas-lift valve calculations as worksheet functions, each a one-line pass-through to
 * the matching static method of Valve with arguments in declared order. The spring-aware functions
 * take an optional S_t that defaults to NoSpring, and the orifice function takes an optional k
 * that defaults to 1.28. On a sheet, several outputs feed others. Pdome gives the dome pressure at
 * depth that TRO, Pvc and Pvo take. Pvo and Pvc combine in Spread. Pd.Required and Pdome.Surface
 * run the opening and dome relations backwards.
 */
using System.Runtime.InteropServices;
using Mimebex.Engineering.AL.GL;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.GL;

/// <summary>
/// Worksheet functions for gas-lift valve design — dome charge, opening and closing pressure, test-rack
/// opening, and gas throughput.
/// </summary>
public static class ValveFunctions
{
    /// <summary>
    /// The spring tension <c>S_t</c> expressed as an equivalent pressure <c>[psi]</c> — 0 for a valve
    /// without a spring; the default of the spring-aware functions below.
    /// </summary>
    private const double NoSpring = 0.0;

    /// <summary>The natural-gas specific-heat ratio (k) the orifice function assumes when none is given.</summary>
    private const double NaturalGasHeatCapacityRatio = 1.28;

    /// <summary>The shared help line of the <c>S_t</c> parameter on the spring-aware valve functions.</summary>
    private const string SpringDescription =
        "Optional. Spring tension expressed as an equivalent pressure S_t, [psi]. Omitted: 0, a valve without a spring.";

    /// <summary>
    /// Dome pressures here are absolute and temperatures are in degF, while the orifice function
    /// takes degR. Mixing these up raises no error and only produces a wrong number.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.Pdome",
        Description = "Calculates absolute dome pressure at depth from surface dome pressure, real-gas nitrogen charge, [psi].")]
    public static double DomePressure(
        [ExcelUDFParameter(UnicodeName = "Pd_s", Description = "Dome pressure at surface conditions, absolute, [psi].")]
        double domePressureSurface,
        [ExcelUDFParameter(UnicodeName = "Ts", Description = "Surface temperature, [degF].")]
        double temperatureSurface,
        [ExcelUDFParameter(UnicodeName = "Td", Description = "Temperature at valve depth, [degF].")]
        double temperatureDepth)
    {
        // Surface temperature is passed before depth temperature, and swapping them applies the
        // correction in the opposite direction.
        return Valve.DomePressureAtDepth(domePressureSurface, temperatureSurface, temperatureDepth);
    }

    /// <summary>
    /// Pd is the dome pressure at depth, so it can come straight from PO.GL.Valve.Pdome or
    /// PO.GL.Valve.Pd.Required.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.TRO",
        Description = "Calculates test rack opening pressure at 60°F, absolute, with atmospheric pressure on the tubing side, [psi]. A spring adds its tension S_t.")]
    public static double TestRackOpening(
        [ExcelUDFParameter(UnicodeName = "Pd", Description = "Dome pressure at valve depth, absolute, [psi].")]
        double domePressureDepth,
        [ExcelUDFParameter(UnicodeName = "Td", Description = "Temperature at valve depth, [degF].")]
        double temperatureDepth,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Port to bellows area ratio (Ap/Ab), [dimensionless].")]
        double portToBellowsRatio,
        [ExcelUDFParameter(UnicodeName = "St", Description = SpringDescription)]
        double springPressure = NoSpring)
    {
        // When St is omitted it arrives as NoSpring, which gives the springless value the help
        // text promises.
        return Valve.TestRackOpeningPressure(domePressureDepth, temperatureDepth, portToBellowsRatio, springPressure);
    }

    /// <summary>
    /// By the description formula Pd + S_t·(1 − R), Pd = 800, St = 100 and R = 0.2 give 800 +
    /// 100·0.8 = 880 psi. With St omitted, the result is 800 psi whatever R is.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.Pvc",
        Description = "Calculates valve closing pressure, Pd + S_t·(1 − R) (Guo Eq. 13.43); the dome pressure for a valve without a spring, [psi].")]
    public static double ClosingPressure(
        [ExcelUDFParameter(UnicodeName = "Pd", Description = "Dome pressure at operating temperature, absolute, [psi].")]
        double domePressure,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Port to bellows area ratio (Ap/Ab); no effect without a spring, [dimensionless].")]
        double portToBellowsRatio,
        [ExcelUDFParameter(UnicodeName = "St", Description = SpringDescription)]
        double springPressure = NoSpring)
    {
        // The argument order is Pd, R, St with no tubing pressure, whereas OpeningPressure places
        // Pt before St.
        return Valve.ClosingPressure(domePressure, portToBellowsRatio, springPressure);
    }

    /// <summary>
    /// Opening pressure comes first and closing second, and swapping them flips the sign. The
    /// springless traces on OpeningPressure (875 psi) and ClosingPressure (800 psi) give 875 − 800
    /// = 75 psi.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.Spread",
        Description = "Calculates valve spread (opening minus closing pressure), [psi].")]
    public static double Spread(
        [ExcelUDFParameter(UnicodeName = "Pvo", Description = "Valve opening pressure, [psi].")]
        double openingPressure,
        [ExcelUDFParameter(UnicodeName = "Pvc", Description = "Valve closing pressure, [psi].")]
        double closingPressure)
    {
        return Valve.Spread(openingPressure, closingPressure);
    }

    /// <summary>
    /// Spreadsheet name <c>PO.GL.Valve.ThornhillCraver</c> — Thornhill-Craver orifice gas throughput.
    /// Without a given specific-heat ratio, natural gas at k = 1.28 is assumed; <paramref name="upstreamPressure"/>
    /// is casing pressure and <paramref name="downstreamPressure"/> tubing pressure.
    /// Units: Ap in [in2], P1 and P2 in [psi], T in [degR]; returns the rate in [mscf/d].
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.ThornhillCraver",
        Description = "Calculates gas throughput using Thornhill-Craver equation, [mscf/d].")]
    public static double ThornhillCraver(
        [ExcelUDFParameter(UnicodeName = "Cd", Description = "Discharge coefficient (0.6-0.9), [dimensionless].")]
        double dischargeCoefficient,
        [ExcelUDFParameter(UnicodeName = "Ap", Description = "Port area, [in2].")]
        double portArea,
        [ExcelUDFParameter(UnicodeName = "P1", Description = "Upstream (casing) pressure, [psi].")]
        double upstreamPressure,
        [ExcelUDFParameter(UnicodeName = "P2", Description = "Downstream (tubing) pressure, [psi].")]
        double downstreamPressure,
        [ExcelUDFParameter(UnicodeName = "SG", Description = "Gas specific gravity (air = 1.0), [dimensionless].")]
        double gasSpecificGravity,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Gas temperature, [degR].")]
        double temperature,
        [ExcelUDFParameter(UnicodeName = "k", Description = "Optional. Gas specific heat ratio Cp/Cv, above 1, [dimensionless]. Omitted: 1.28, natural gas.")]
        double heatCapacityRatio = NaturalGasHeatCapacityRatio)
    {
        // Arguments reach Throughput in declared order, with P1 as casing and P2 as tubing. The
        // default k applies only when the k argument is omitted, and the help text asks for values
        // above 1.
        return Valve.Throughput(dischargeCoefficient, portArea, upstreamPressure, downstreamPressure,
            gasSpecificGravity, temperature, heatCapacityRatio);
    }

    /// <summary>
    /// The factor depends on R alone, so one value serves a given valve port and bellows at every
    /// depth.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.PPE",
        Description = "Calculates production pressure effect factor (PPEF), [dimensionless].")]
    public static double ProductionEffect(
        [ExcelUDFParameter(UnicodeName = "R", Description = "Port to bellows area ratio (Ap/Ab), [dimensionless].")]
        double portToBellowsRatio)
    {
        return Valve.ProductionPressureEffectFactor(portToBellowsRatio);
    }

    /// <summary>
    /// By the description formula, Pd = 800, R = 0.2, Pt = 500 and no spring give 800/0.8 −
    /// (0.2/0.8)·500 = 1000 − 125 = 875 psi, and a spring adds St directly. R must stay below 1,
    /// because the formula divides by 1 − R.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.Pvo",
        Description = "Calculates the opening (casing) pressure of an injection-pressure-operated valve, Pvo = Pd/(1 − R) + S_t − R/(1 − R)·Pt (Guo Eq. 13.42), [psi].")]
    public static double OpeningPressure(
        [ExcelUDFParameter(UnicodeName = "Pd", Description = "Dome pressure at valve temperature, absolute, [psi].")]
        double domePressure,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Port to bellows area ratio (Ap/Ab), [dimensionless].")]
        double portToBellowsRatio,
        [ExcelUDFParameter(UnicodeName = "Pt", Description = "Production (tubing) pressure at valve depth when the valve opens, [psi].")]
        double productionPressure,
        [ExcelUDFParameter(UnicodeName = "St", Description = SpringDescription)]
        double springPressure = NoSpring)
    {
        // The argument order is Pd, R, Pt, St, which matches RequiredDomePressure with Pvo in
        // place of Pd, so the two can be chained cell for cell.
        return Valve.OpeningPressure(domePressure, portToBellowsRatio, productionPressure, springPressure);
    }

    /// <summary>
    /// With Pvo = 875, R = 0.2, Pt = 500 and no spring, the description formula gives 0.8·875 +
    /// 0.2·500 = 700 + 100 = 800 psi, the dome pressure the OpeningPressure trace started from.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.Pd.Required",
        Description = "Calculates the dome pressure at depth a valve needs to open at a given casing pressure, Pd = (1 − R)·(Pvo − S_t) + R·Pt (Guo Eq. 13.42 solved for Pd), [psi].")]
    public static double RequiredDomePressure(
        [ExcelUDFParameter(UnicodeName = "Pvo", Description = "Desired opening (casing) pressure at valve depth, [psi].")]
        double openingPressure,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Port to bellows area ratio (Ap/Ab), [dimensionless].")]
        double portToBellowsRatio,
        [ExcelUDFParameter(UnicodeName = "Pt", Description = "Design production (tubing) pressure at valve depth, [psi].")]
        double productionPressure,
        [ExcelUDFParameter(UnicodeName = "St", Description = SpringDescription)]
        double springPressure = NoSpring)
    {
        // St is subtracted from Pvo before scaling by (1 − R), so omitting it leaves the whole
        // opening pressure to the dome charge.
        return Valve.RequiredDomePressure(openingPressure, portToBellowsRatio, productionPressure, springPressure);
    }

    /// <summary>
    /// The result is the charge pressure at surface temperature. The description calls this the
    /// inverse of PO.GL.Valve.Pdome, so using the same Ts and Td in both maps the pressures back
    /// and forth.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.GL.Valve.Pdome.Surface",
        Description = "Calculates the nitrogen dome pressure at surface temperature from the dome pressure at depth, real-gas nitrogen charge; the inverse of PO.GL.Valve.Pdome (Guo Eq. 13.58), [psi].")]
    public static double DomePressureSurface(
        [ExcelUDFParameter(UnicodeName = "Pd", Description = "Dome pressure at valve depth, absolute, [psi].")]
        double domePressureDepth,
        [ExcelUDFParameter(UnicodeName = "Ts", Description = "Surface temperature, [degF].")]
        double temperatureSurface,
        [ExcelUDFParameter(UnicodeName = "Td", Description = "Temperature at valve depth, [degF].")]
        double temperatureDepth)
    {
        // The temperatures follow in surface-then-depth order, matching DomePressure, so both
        // functions can read the same temperature cells.
        return Valve.DomePressureAtSurface(domePressureDepth, temperatureSurface, temperatureDepth);
    }
}
