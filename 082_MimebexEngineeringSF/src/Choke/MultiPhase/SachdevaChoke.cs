/*
 * Estimates the liquid rate through a production choke from upstream conditions with a two-phase
 * mechanistic model, and inverts that estimate for wellhead pressure or choke diameter through the
 * ChokeInverse solvers. Each rate call validates its inputs, builds an inlet state (free-gas mass
 * fraction, liquid density, upstream gas specific volume) and solves by bisection for the critical
 * pressure ratio. It then caps the pressure drop at that ratio, computes a mass flux, scales it by
 * the bore area and converts it to stock-tank barrels per day. The four settable properties are
 * read on every call, so changing them alters all later results. The short overloads assume a
 * downstream pressure of 0.7 times upstream and a default fluid.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PVT.Correlations;
using Mimebex.Engineering.SF.Abstractions;

namespace Mimebex.Engineering.SF.Choke.MultiPhase;

// Sachdeva mechanistic two-phase choke model. Four parameters: discharge coefficient, C_ps,
// C_vs, and liquid specific heat c_L.

public class SachdevaChoke : ISubcriticalChokeModel
{
    private const double GasConstant = 10.73;            // R, psia*ft3 / (lbmol*°R)
    private const double AirMolecularWeight = 28.97;     // M_air, lb/lbmol
    private const double WaterDensity = 62.4;            // ρ_w, lb/ft3
    private const double AirDensityStandard = 0.0764;    // ρ_air, lb/ft3 at base conditions
    private const double CubicFeetPerBarrel = 5.615;     // ft3 per stock-tank barrel
    private const double Gc = 32.174;                    // lbm*ft / (lbf*s^2)

    private const double DefaultCd = 0.85;
    private const double DefaultGasCp = 0.24;
    /// <summary>
    /// With the default Cp, this gives a specific heat ratio of 0.24 / 0.171429 ≈ 1.4.
    /// </summary>
    private const double DefaultGasCv = 0.171429;
    private const double DefaultLiquidC = 0.8;
    private const double DefaultApiGravity = 35.0;
    private const double DefaultGasSpecificGravity = 0.75;
    private const double DefaultWaterCut = 0.0;
    private const double DefaultTemperature = 100.0;     // °F
    private const double DefaultDownstreamRatio = 0.7;  // assumed Pd/Pu for the two-argument API

    public string Name => "Sachdeva";

    public ChokeFlowRegime FlowRegime => ChokeFlowRegime.Subcritical;

    /// <summary>
    /// Example: a wellhead pressure of 500 psia is paired with a downstream pressure of 350 psia, a
    /// 35 °API dead-oil liquid, gas gravity 0.75 and 100 °F.
    /// </summary>
    public double FlowRate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio)
        => FlowRate(wellheadPressure, wellheadPressure * DefaultDownstreamRatio, chokeDiameter,
            gasLiquidRatio, DefaultApiGravity, DefaultGasSpecificGravity, DefaultWaterCut,
            DefaultTemperature);

    public double FlowRate(double upstreamPressure, double downstreamPressure, double chokeDiameter,
        double gasLiquidRatio, double oilApiGravity, double gasSpecificGravity, double waterCut,
        double upstreamTemperature)
    {
        // Validation runs before any property evaluation, so bad pressures, diameter, gas-liquid
        // ratio, fluid data or specific heats throw ArgumentOutOfRangeException rather than
        // producing NaN.
        ValidateInputs(upstreamPressure, downstreamPressure, chokeDiameter, gasLiquidRatio);
        ChokeInverse.ValidateFluids(oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature);
        ValidateSpecificHeats();

        var inlet = Inlet(gasLiquidRatio, oilApiGravity, gasSpecificGravity, waterCut,
            upstreamPressure, upstreamTemperature);
        var k = SpecificHeatRatio;
        // If the actual ratio is below the critical ratio, the flow is choked and the critical
        // ratio is used. For example, Pd/Pu = 0.2 against a critical 0.55 computes at 0.55, so
        // lowering the downstream pressure further does not raise the rate.
        double pressureRatio = Math.Max(downstreamPressure / upstreamPressure, CriticalRatio(inlet, k));
        double massFlux = MassFlux(upstreamPressure, pressureRatio, inlet.GasQuality,
            inlet.LiquidDensity, inlet.GasSpecificVolume, k, DischargeCoefficient);

        // The diameter is taken in inches and divided by 12 to give the area in ft². A 1-inch bore
        // gives π/4 · (1/12)² ≈ 0.00545 ft².
        double area = Math.PI / 4.0 * Math.Pow(chokeDiameter / 12.0, 2.0);
        // The mass flux times the area gives the total mass rate in lbm/s, which LiquidRate
        // reduces to its liquid share.
        return LiquidRate(massFlux * area, inlet.GasQuality, inlet.LiquidDensity);
    }

    /// <summary>
    /// Each trial pressure goes through the short FlowRate, so the implied downstream pressure
    /// moves with the trial, staying at 0.7 times the trial pressure.
    /// </summary>
    public double WellheadPressure(double liquidRate, double chokeDiameter, double gasLiquidRatio)
    {
        ChokeInverse.ValidateLiquidRate(liquidRate);

        return ChokeInverse.SolveWellheadPressure(
            pressure => FlowRate(pressure, chokeDiameter, gasLiquidRatio),
            liquidRate,
            PressureBounds.Wellhead.Min);
    }

    public double WellheadPressure(double liquidRate, double downstreamPressure, double chokeDiameter,
        double gasLiquidRatio, double oilApiGravity, double gasSpecificGravity, double waterCut,
        double upstreamTemperature)
    {
        // The wellhead maximum is passed as the upstream pressure, so the downstream pressure,
        // diameter and gas-liquid ratio are checked before the unknown wellhead pressure exists.
        ValidateInputs(PressureBounds.Wellhead.Max, downstreamPressure, chokeDiameter, gasLiquidRatio);
        ChokeInverse.ValidateLiquidRate(liquidRate);
        ChokeInverse.ValidateFluids(oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature);

        // The search starts from the lowest upstream pressure ChokeInverse allows for this
        // downstream pressure, because FlowRate rejects any trial not above the downstream
        // pressure.
        return ChokeInverse.SolveWellheadPressure(
            pressure => FlowRate(pressure, downstreamPressure, chokeDiameter, gasLiquidRatio,
                oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature),
            liquidRate,
            ChokeInverse.LowestUpstreamPressure(downstreamPressure));
    }

    /// <summary>
    /// As in the short FlowRate, the downstream pressure is fixed at 0.7 times the given wellhead
    /// pressure.
    /// </summary>
    public double ChokeDiameter(double wellheadPressure, double liquidRate, double gasLiquidRatio)
        => ChokeDiameter(wellheadPressure, wellheadPressure * DefaultDownstreamRatio, liquidRate,
            gasLiquidRatio, DefaultApiGravity, DefaultGasSpecificGravity, DefaultWaterCut, DefaultTemperature);

    public double ChokeDiameter(double upstreamPressure, double downstreamPressure,
        double liquidRate, double gasLiquidRatio, double oilApiGravity, double gasSpecificGravity,
        double waterCut, double upstreamTemperature)
    {
        // The minimum choke diameter is passed so that the diameter check passes, while the
        // pressures and gas-liquid ratio are still checked up front.
        ValidateInputs(upstreamPressure, downstreamPressure,
            LengthBounds.ChokeDiameter.Min, gasLiquidRatio);
        ChokeInverse.ValidateLiquidRate(liquidRate);
        ChokeInverse.ValidateFluids(oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature);

        // SolveDiameter searches for the bore whose FlowRate matches the requested liquid rate,
        // with every other input held fixed.
        return ChokeInverse.SolveDiameter(
            diameter => FlowRate(upstreamPressure, downstreamPressure, diameter, gasLiquidRatio,
                oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature),
            liquidRate);
    }

    // Critical if Pdn/Pus does not exceed the critical pressure ratio at Pus.

    public bool IsCriticalFlow(double upstreamPressure, double downstreamPressure,
        double gasLiquidRatio, double oilApiGravity, double gasSpecificGravity,
        double upstreamTemperature, double waterCut = 0.0)
    {
        double criticalRatio = CriticalPressureRatio(gasLiquidRatio, oilApiGravity,
            gasSpecificGravity, upstreamPressure, upstreamTemperature, waterCut);
        // A ratio exactly equal to the critical ratio counts as critical.
        return downstreamPressure / upstreamPressure <= criticalRatio;
    }

    // No closed form; solved by bisection.

    public double CriticalPressureRatio(double gasLiquidRatio, double oilApiGravity,
        double gasSpecificGravity, double upstreamPressure, double upstreamTemperature,
        double waterCut = 0.0)
    {
        // Pressures and gas-liquid ratio are not validated here. A gas-liquid ratio of zero yields
        // a gas quality of zero, which SolveCriticalPressureRatio rejects with
        // ArgumentOutOfRangeException.
        ValidateSpecificHeats();
        var inlet = Inlet(gasLiquidRatio, oilApiGravity, gasSpecificGravity, waterCut,
            upstreamPressure, upstreamTemperature);

        return CriticalRatio(inlet, SpecificHeatRatio);
    }

    /// <summary>
    /// Computes n = 1 + x(Cp − Cv) / (x·Cv + (1 − x)·cL). At x = 1 it reduces to Cp/Cv, and at x =
    /// 0 it is 1. With the defaults and x = 0.5, n ≈ 1 + 0.0343 / 0.4857 ≈ 1.071.
    /// </summary>
    public static double PolytropicExponent(double gasQuality, double gasCp, double gasCv,
        double liquidSpecificHeat)
        => 1.0 + (gasQuality * (gasCp - gasCv))
            / (gasQuality * gasCv + (1.0 - gasQuality) * liquidSpecificHeat);

    public static double SolveCriticalPressureRatio(double gasQuality, double liquidSpecificVolume,
        double upstreamGasSpecificVolume, double specificHeatRatio, double polytropicExponent)
    {
        // The negated comparisons also reject NaN, which would pass a plain "<= 0" check.
        if (!(gasQuality > 0.0) || !(gasQuality < 1.0))
        {
            throw new ArgumentOutOfRangeException(nameof(gasQuality),
                "Free-gas quality must be between 0 and 1, exclusive.");
        }
        if (!(liquidSpecificVolume > 0.0))
        {
            throw new ArgumentOutOfRangeException(nameof(liquidSpecificVolume),
                "Liquid specific volume must be positive.");
        }
        if (!(upstreamGasSpecificVolume > 0.0))
        {
            throw new ArgumentOutOfRangeException(nameof(upstreamGasSpecificVolume),
                "Gas specific volume must be positive.");
        }
        if (!(specificHeatRatio > 1.0))
        {
            throw new ArgumentOutOfRangeException(nameof(specificHeatRatio),
                "Specific heat ratio must be greater than 1.");
        }
        if (!(polytropicExponent > 0.0))
        {
            throw new ArgumentOutOfRangeException(nameof(polytropicExponent),
                "Polytropic exponent must be positive.");
        }

        // A positive residue means the root lies above the midpoint.
        double lower = 1e-12;
        double upper = 1.0;

        // The bracket starts about 1 wide, so roughly 50 halvings bring it under 1e-15; the
        // 200-iteration cap only guards against non-shrinking widths.
        for (int iteration = 0; iteration < 200 && upper - lower > 1e-15; iteration++)
        {
            double midpoint = 0.5 * (lower + upper);
            double residue = CriticalRatioResidue(midpoint, gasQuality,
                liquidSpecificVolume, upstreamGasSpecificVolume,
                specificHeatRatio, polytropicExponent);

            // This assumes the residue changes sign once inside the bracket. If it stays positive
            // the result tends to 1, and if it stays negative the result tends to 1e-12.
            if (residue > 0.0)
            {
                lower = midpoint;
            }
            else
            {
                upper = midpoint;
            }
        }

        // The midpoint of the final bracket is returned, so the error is at most half the final
        // width.
        return 0.5 * (lower + upper);
    }

    /// <summary>
    /// The root r of (N/D)^(k/(k−1)) − r = 0 is the critical ratio. Here N is k/(k−1) +
    /// (liquid-to-gas volume term)·(1 − r)/vg1, and D is k/(k−1) + n/2 + n·θ + (n/2)·θ², with θ
    /// taken at the downstream gas volume.
    /// </summary>
    internal static double CriticalRatioResidue(double pressureRatio, double gasQuality,
        double liquidSpecificVolume, double upstreamGasSpecificVolume, double specificHeatRatio,
        double polytropicExponent)
    {
        double k = specificHeatRatio;
        double n = polytropicExponent;
        double kFactor = k / (k - 1.0);

        // This is the liquid volume carried per unit mass of gas, (1 − x)·vL/x; it is why x must
        // lie strictly between 0 and 1.
        double liquidGasRatio = (1.0 - gasQuality) * liquidSpecificVolume / gasQuality;
        double theta = liquidGasRatio / DownstreamGasSpecificVolume(
            upstreamGasSpecificVolume, pressureRatio, k);

        double mixtureNumerator = kFactor + liquidGasRatio * (1.0 - pressureRatio)
            / upstreamGasSpecificVolume;
        double mixtureDenominator = kFactor + n / 2.0 + n * theta
            + n / 2.0 * theta * theta;

        return Math.Pow(mixtureNumerator / mixtureDenominator, kFactor) - pressureRatio;
    }

    // Closed forms at a trial Pdn/Pus.

    internal static double DownstreamGasSpecificVolume(double upstreamGasSpecificVolume,
        double pressureRatio, double specificHeatRatio)
        => upstreamGasSpecificVolume * Math.Pow(pressureRatio, -1.0 / specificHeatRatio);

    /// <summary>
    /// The homogeneous mixture density is one over the summed phase volumes per unit mass. The gas
    /// volume grows as r^(−1/k); at r = 0.5 and k = 1.4, it is about 1.64 times upstream.
    /// </summary>
    internal static double DownstreamMixtureDensity(double pressureRatio, double gasQuality,
        double liquidDensity, double upstreamGasSpecificVolume, double specificHeatRatio)
        => 1.0 / (gasQuality * DownstreamGasSpecificVolume(upstreamGasSpecificVolume,
            pressureRatio, specificHeatRatio) + (1.0 - gasQuality) / liquidDensity);

    /// <summary>
    /// Returns the mass flux in lbm/(ft²·s) from the expansion work of both phases between upstream
    /// and the trial ratio; the liquid is treated as incompressible.
    /// </summary>
    internal static double MassFlux(double upstreamPressure, double pressureRatio,
        double gasQuality, double liquidDensity, double upstreamGasSpecificVolume,
        double specificHeatRatio, double dischargeCoefficient)
    {
        double k = specificHeatRatio;
        double rhoMix = DownstreamMixtureDensity(pressureRatio, gasQuality, liquidDensity,
            upstreamGasSpecificVolume, k);
        double vDown = DownstreamGasSpecificVolume(upstreamGasSpecificVolume, pressureRatio, k);

        // Expansion integral over both phases.
        double integral =
            (1.0 - gasQuality) * (1.0 - pressureRatio) / liquidDensity
            + gasQuality * (k / (k - 1.0)) * (upstreamGasSpecificVolume
                - pressureRatio * vDown);

        // The factor 144 turns psia into lbf/ft², and Gc turns lbf into lbm·ft/s², so the square
        // root yields a mass flux.
        return dischargeCoefficient * Math.Sqrt(2.0 * Gc * 144.0 * upstreamPressure
            * rhoMix * rhoMix * integral);
    }

    // (lbm/s) / (lbm/ft³) · 86400 (s/day) / 5.615 (ft³/bbl) = STB/day.
    internal static double LiquidRate(double massRate, double gasQuality, double liquidDensity)
        => (1.0 - gasQuality) * massRate / liquidDensity
           * 86400.0 / CubicFeetPerBarrel;

    /// <summary>
    /// Returns the gas mass fraction of the inlet stream. Example: GLR 1000, gas gravity 0.75 and a
    /// liquid of 53.03 lb/ft³ give 57.3 / (57.3 + 297.8) ≈ 0.161.
    /// </summary>
    internal static double FreeGasQuality(double gasLiquidRatio, double gasSpecificGravity,
        double liquidDensity)
    {
        // Gas mass per barrel of liquid: GLR * ρ_air * SG.
        double gasDensity = gasLiquidRatio * AirDensityStandard * gasSpecificGravity;
        return gasDensity / (gasDensity + CubicFeetPerBarrel * liquidDensity);
    }

    internal static double UpstreamGasSpecificVolume(double upstreamPressure,
        double upstreamTemperature, double gasSpecificGravity)
    {
        // vg1 = Z R (T + 459.67) / (P M_air SG), T in °F.
        double gasZ = GasZ(upstreamPressure, upstreamTemperature, gasSpecificGravity);
        // Adding 459.67 converts °F to °R. The result is in ft³/lbm.
        return gasZ * GasConstant * (upstreamTemperature + 459.67)
            / (upstreamPressure * AirMolecularWeight * gasSpecificGravity);
    }

    /// <summary>
    /// The raw psia and °F values are wrapped in measure types for the Dranchuk–Abou-Kassem
    /// correlation, and its dimensionless Z value is returned.
    /// </summary>
    internal static double GasZ(double pressure, double upstreamTemperature, double gasSpecificGravity)
        => GasZFactor.ByDranchukAbouKassem(
            GasSpecificGravity.From(gasSpecificGravity),
            Pressure.FromPsi(pressure),
            Temperature.FromDegF(upstreamTemperature)).Dmnl;

    /// <summary>
    /// Recomputed from the settable properties on every call; with the defaults it is about 1.4.
    /// </summary>
    private double SpecificHeatRatio => GasSpecificHeatAtConstantPressure / GasSpecificHeatAtConstantVolume;

    /// <summary>
    /// The liquid specific volume is passed as the reciprocal of the inlet liquid density, in
    /// ft³/lbm.
    /// </summary>
    private double CriticalRatio(InletState inlet, double k)
    {
        double n = PolytropicExponent(inlet.GasQuality, GasSpecificHeatAtConstantPressure,
            GasSpecificHeatAtConstantVolume, LiquidSpecificHeat);
        return SolveCriticalPressureRatio(inlet.GasQuality, 1.0 / inlet.LiquidDensity,
            inlet.GasSpecificVolume, k, n);
    }

    /// <summary>
    /// The oil gravity comes from 141.5 / (API + 131.5) and is blended linearly with water (gravity
    /// 1.0) by water cut, then scaled to lb/ft³. For 35 °API and a water cut of 0.5: 0.8498·0.5 +
    /// 0.5 ≈ 0.925, which is about 57.7 lb/ft³.
    /// </summary>
    private static InletState Inlet(double gasLiquidRatio, double oilApiGravity,
        double gasSpecificGravity, double waterCut, double upstreamPressure,
        double upstreamTemperature)
    {
        double oilSpecificGravity = 141.5 / (oilApiGravity + 131.5);
        double liquidDensity = oilSpecificGravity * (1.0 - waterCut) + 1.0 * waterCut;
        return new InletState(
            FreeGasQuality(gasLiquidRatio, gasSpecificGravity, liquidDensity * WaterDensity),
            liquidDensity * WaterDensity,
            UpstreamGasSpecificVolume(upstreamPressure, upstreamTemperature, gasSpecificGravity));
    }

    /// <summary>
    /// Requiring Cp &gt; Cv keeps k above 1, which keeps k/(k−1) finite and satisfies the check in
    /// SolveCriticalPressureRatio.
    /// </summary>
    private void ValidateSpecificHeats()
    {
        if (!(LiquidSpecificHeat > 0.0))
        {
            throw new ArgumentOutOfRangeException(nameof(LiquidSpecificHeat),
                "Liquid specific heat must be positive.");
        }
        if (!(GasSpecificHeatAtConstantVolume > 0.0))
        {
            throw new ArgumentOutOfRangeException(nameof(GasSpecificHeatAtConstantVolume),
                "Gas specific heat at constant volume must be positive.");
        }
        if (!(GasSpecificHeatAtConstantPressure > GasSpecificHeatAtConstantVolume))
        {
            throw new ArgumentOutOfRangeException(nameof(GasSpecificHeatAtConstantPressure),
                "Gas specific heat at constant pressure must exceed the one at constant volume.");
        }
    }
    /// <summary>
    /// A downstream pressure of zero is accepted, but an equal or higher downstream pressure is
    /// not. A zero gas-liquid ratio is refused here because it would give zero gas quality later.
    /// </summary>
    private static void ValidateInputs(double upstreamPressure, double downstreamPressure,
        double chokeDiameter, double gasLiquidRatio)
    {
        if (upstreamPressure <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(upstreamPressure),
                "Upstream pressure must be positive.");
        }
        if (downstreamPressure < 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(downstreamPressure),
                "Downstream pressure cannot be negative.");
        }
        if (downstreamPressure >= upstreamPressure)
        {
            throw new ArgumentOutOfRangeException(nameof(downstreamPressure),
                "Downstream pressure must be less than upstream pressure.");
        }
        if (chokeDiameter <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter),
                "Choke diameter must be positive.");
        }
        if (gasLiquidRatio <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(gasLiquidRatio),
                "Gas-liquid ratio must be positive.");
        }
    }
    /// <summary>
    /// Holds the gas mass fraction, the liquid density in lb/ft³ and the upstream gas specific
    /// volume in ft³/lbm.
    /// </summary>
    private readonly record struct InletState(double GasQuality, double LiquidDensity,
        double GasSpecificVolume);

    /// <summary>
    /// Calculates the liquid flow rate through a choke.
    /// </summary>
    /// <param name="upstreamPressure">Upstream pressure in psia (upstream of choke).</param>
    /// <param name="downstreamPressure">Downstream pressure in psia (downstream of choke).</param>
    /// <param name="chokeDiameter">Choke diameter in inches.</param>
    /// <param name="gasLiquidRatio">Gas-liquid ratio in scf/bbl.</param>
    /// <param name="oilApiGravity">Oil API gravity (default 35).</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (default 0.75).</param>
    /// <param name="waterCut">Water cut as fraction (default 0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F (default 100).</param>
    /// <returns>Liquid flow rate in STB/day.</returns>
    public static double Rate(double upstreamPressure, double downstreamPressure, double chokeDiameter,
        double gasLiquidRatio, double oilApiGravity = DefaultApiGravity,
        double gasSpecificGravity = DefaultGasSpecificGravity,
        double waterCut = DefaultWaterCut, double upstreamTemperature = DefaultTemperature)
        => new SachdevaChoke().FlowRate(upstreamPressure, downstreamPressure, chokeDiameter, gasLiquidRatio,
            oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature);

    /// <summary>
    /// The mass flux scales linearly with this value, so changing it from 0.85 to 0.80 lowers every
    /// computed rate by about 5.9%.
    /// </summary>
    public double DischargeCoefficient { get; set; } = DefaultCd;
    public double GasSpecificHeatAtConstantPressure { get; set; } = DefaultGasCp;
    public double GasSpecificHeatAtConstantVolume { get; set; } = DefaultGasCv;
    /// <summary>
    /// This value enters the results only through the polytropic exponent, and so only through the
    /// critical ratio.
    /// </summary>
    public double LiquidSpecificHeat { get; set; } = DefaultLiquidC;
}
