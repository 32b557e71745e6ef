using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SF.Choke.SinglePhase;

/// <summary>
/// Gas choke calculations for both subcritical and critical flow regimes.
/// </summary>
public static class GasChoke
{
    /// <summary>
    /// Default discharge coefficient for an orifice choke (thin-plate style).
    /// </summary>
    public const double DefaultOrificeDischargeCoefficient = 0.62;

    /// <summary>
    /// Commonly used discharge coefficient for a Cd-nozzle-style choke.
    /// </summary>
    public const double DefaultNozzleDischargeCoefficient = 0.90;

    /// <summary>
    /// Default specific heat ratio of natural gas (Cp/Cv).
    /// </summary>
    public const double DefaultSpecificHeatRatio = 1.28;

    // Common US oilfield imperial coefficients.
    private const double SubsonicCoefficient = 1248.0;
    /// <summary>
    /// Both coefficients assume psia, inches, °F converted to °R, and MSCF/D, so a unit change must
    /// alter them together. At the critical ratio the subsonic formula equals 1248/√2 ≈ 882.5 times
    /// the same factors that the sonic formula multiplies by 879. The two branches therefore differ
    /// by about 0.4% where the regime switches.
    /// </summary>
    private const double SonicCoefficient = 879.0;

    /// <summary>
    /// Critical (sonic) pressure ratio P_down / P_up = (2/(γ+1))^(γ/(γ-1)).
    /// For γ = 1.28 this is ≈ 0.5494.
    /// </summary>
    /// <param name="specificHeatRatio">Specific heat ratio of the gas.</param>
    /// <returns>Dimensionless pressure ratio at which flow becomes critical/sonic.</returns>
    public static double CriticalPressureRatio(double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        // γ must exceed 1: at 1 the exponent γ/(γ−1) divides by zero, and below 1 it turns
        // negative.
        Validate.That(specificHeatRatio, nameof(specificHeatRatio)).IsGreaterThan(1.0);

        double gamma = specificHeatRatio;
        // Worked example for γ = 1.28: 2/2.28 = 0.8772 and the exponent is 1.28/0.28 = 4.571,
        // giving 0.8772^4.571 ≈ 0.5494.
        return Math.Pow(2.0 / (gamma + 1.0), gamma / (gamma - 1.0));
    }

    /// <summary>
    /// Classifies the flow regime through a choke from upstream and downstream pressures.
    /// </summary>
    public static ChokeFlowRegime DetermineFlowRegime(double upstreamPressure, double downstreamPressure, double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        Validate.That(upstreamPressure, nameof(upstreamPressure)).IsPositive();
        // Zero downstream pressure is allowed here and gives ratio 0, which always classifies as
        // critical.
        Validate.That(downstreamPressure, nameof(downstreamPressure)).IsNonNegative();

        double ratio = downstreamPressure / upstreamPressure;
        double critical = CriticalPressureRatio(specificHeatRatio);

        // A ratio exactly at the critical value counts as critical. Rate and UpstreamPressure
        // break ties the same way, so keep these comparisons in step.
        return ratio <= critical
            ? ChokeFlowRegime.Critical
            : ChokeFlowRegime.Subcritical;
    }

    /// <summary>Returns <c>true</c> when the choke is operating at critical (sonic) flow.</summary>
    public static bool IsCriticalFlow(double upstreamPressure, double downstreamPressure, double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        return DetermineFlowRegime(upstreamPressure, downstreamPressure, specificHeatRatio) == ChokeFlowRegime.Critical;
    }

    /// <summary>
    /// Calculates gas flow rate, automatically choosing the correct regime.
    /// </summary>
    /// <param name="upstreamPressure">Upstream (inlet) pressure in psia.</param>
    /// <param name="downstreamPressure">Downstream (outlet) pressure in psia.</param>
    /// <param name="chokeDiameter">Choke bean diameter in inches.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <returns>Flow rate in MSCF/D (thousands of standard cubic feet per day).</returns>
    public static double Rate(
        double upstreamPressure,
        double downstreamPressure,
        double chokeDiameter,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        // Unlike DetermineFlowRegime, this rejects downstream ≥ upstream, so equal pressures throw
        // instead of giving zero flow.
        ValidateInputs(upstreamPressure, downstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);

        double ratio = downstreamPressure / upstreamPressure;
        double critical = CriticalPressureRatio(specificHeatRatio);

        return ratio <= critical
            ? SonicRate(upstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio)
            : SubsonicRate(upstreamPressure, downstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);
    }

    /// <summary>Calculates sonic (critical) flow rate in MSCF/D.</summary>
    /// <param name="upstreamPressure">Upstream (inlet) pressure in psia.</param>
    /// <param name="chokeDiameter">Choke bean diameter in inches.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <returns>Flow rate in MSCF/D (thousands of standard cubic feet per day).</returns>
    public static double SonicRate(
        double upstreamPressure,
        double chokeDiameter,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        Validate.That(upstreamPressure, nameof(upstreamPressure)).IsPositive();
        Validate.That(chokeDiameter, nameof(chokeDiameter)).IsPositive();
        Validate.That(gasSpecificGravity, nameof(gasSpecificGravity)).IsPositive();
        // −459.67 °F is absolute zero. The Rankine temperature must stay positive because it sits
        // in a denominator under a square root.
        Validate.That(upstreamTemperature, nameof(upstreamTemperature)).IsGreaterThan(-459.67);
        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
        Validate.That(specificHeatRatio, nameof(specificHeatRatio)).IsGreaterThan(1.0);

        double gamma = specificHeatRatio;
        double chokeArea = ChokeArea(chokeDiameter);
        // Convert °F to °R, e.g. 100 °F → 559.67 °R.
        double tempRankine = upstreamTemperature + 459.67;

        // For γ = 1.28 this is 0.8772^8.143 ≈ 0.344. The same expression appears in SonicPressure
        // and SonicChokeDiameter and must stay identical there so those methods invert this one.
        double alpha = Math.Pow(2.0 / (gamma + 1.0), (gamma + 1.0) / (gamma - 1.0));
        double beta = Math.Sqrt(gamma / (gasSpecificGravity * tempRankine) * alpha);

        // Sonic rate is linear in upstream pressure and does not depend on downstream pressure. It
        // scales with d², so doubling the bean diameter quadruples the rate.
        return SonicCoefficient * dischargeCoefficient * chokeArea * upstreamPressure * beta;
    }

    /// <summary>Calculates subsonic flow rate in MSCF/D.</summary>
    /// <param name="upstreamPressure">Upstream (inlet) pressure in psia.</param>
    /// <param name="downstreamPressure">Downstream (outlet) pressure in psia.</param>
    /// <param name="chokeDiameter">Choke bean diameter in inches.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <returns>Flow rate in MSCF/D (thousands of standard cubic feet per day).</returns>
    public static double SubsonicRate(
        double upstreamPressure,
        double downstreamPressure,
        double chokeDiameter,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        // The ratio is not compared with the critical ratio, so this formula is applied to
        // whatever ratio it gets. Choosing the regime is left to Rate and the solvers.
        ValidateInputs(upstreamPressure, downstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);

        double gamma = specificHeatRatio;
        double chokeArea = ChokeArea(chokeDiameter);
        double tempRankine = upstreamTemperature + 459.67;

        double r = downstreamPressure / upstreamPressure;
        double term1 = Math.Pow(r, 2.0 / gamma);
        double term2 = Math.Pow(r, (gamma + 1.0) / gamma);
        // The bracket is zero at r = 0 and r = 1 and peaks at the critical ratio. Between critical
        // and 1 the rate therefore rises steadily with upstream pressure, and the bisection in
        // SubsonicPressure depends on that.
        double bracket = term1 - term2;

        double beta = Math.Sqrt(gamma / ((gamma - 1.0) * gasSpecificGravity * tempRankine) * bracket);

        return SubsonicCoefficient * dischargeCoefficient * chokeArea * upstreamPressure * beta;
    }

    /// <summary>Solves for upstream pressure given rate (sonic flow only).</summary>
    /// <param name="gasRate">Gas flow rate in MSCF/D.</param>
    /// <param name="chokeDiameter">Choke bean diameter in inches.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <returns>Upstream pressure in psia.</returns>
    public static double SonicPressure(
        double gasRate,
        double chokeDiameter,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        Validate.That(gasRate, nameof(gasRate)).IsPositive();
        Validate.That(chokeDiameter, nameof(chokeDiameter)).IsPositive();
        Validate.That(gasSpecificGravity, nameof(gasSpecificGravity)).IsPositive();
        Validate.That(upstreamTemperature, nameof(upstreamTemperature)).IsGreaterThan(-459.67);
        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
        Validate.That(specificHeatRatio, nameof(specificHeatRatio)).IsGreaterThan(1.0);

        double gamma = specificHeatRatio;
        double chokeArea = ChokeArea(chokeDiameter);
        double tempRankine = upstreamTemperature + 459.67;

        double alpha = Math.Pow(2.0 / (gamma + 1.0), (gamma + 1.0) / (gamma - 1.0));
        double beta = Math.Sqrt(gamma / (gasSpecificGravity * tempRankine) * alpha);

        // This is SonicRate solved for pressure, which is exact because the rate is linear in it.
        // No downstream pressure is taken, so the result is not checked for being critical.
        return gasRate / (SonicCoefficient * dischargeCoefficient * chokeArea * beta);
    }

    /// <summary>Solves for upstream pressure given rate (subsonic flow).</summary>
    /// <param name="gasRate">Gas flow rate in MSCF/D.</param>
    /// <param name="downstreamPressure">Downstream (outlet) pressure in psia.</param>
    /// <param name="chokeDiameter">Choke bean diameter in inches.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <param name="tolerance">Convergence tolerance in psi.</param>
    /// <param name="maxIterations">Maximum number of bisection iterations.</param>
    /// <returns>Upstream pressure in psia.</returns>
    public static double SubsonicPressure(
        double gasRate,
        double downstreamPressure,
        double chokeDiameter,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio,
        double tolerance = 0.01,
        int maxIterations = 50)
    {
        Validate.That(gasRate, nameof(gasRate)).IsPositive();
        // Must be strictly positive here, unlike in Rate: both bisection bounds are multiples of
        // it and would collapse to zero.
        Validate.That(downstreamPressure, nameof(downstreamPressure)).IsPositive();
        Validate.That(chokeDiameter, nameof(chokeDiameter)).IsPositive();
        Validate.That(gasSpecificGravity, nameof(gasSpecificGravity)).IsPositive();
        Validate.That(upstreamTemperature, nameof(upstreamTemperature)).IsGreaterThan(-459.67);
        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
        Validate.That(specificHeatRatio, nameof(specificHeatRatio)).IsGreaterThan(1.0);

        double critical = CriticalPressureRatio(specificHeatRatio);
        // The lower bound sets the ratio to 0.999, e.g. 100 psia downstream → 100.1001 psia. This
        // keeps P_up above P_down so SubsonicRate's validation passes.
        double minUpstream = downstreamPressure / 0.999;
        // The upper bound puts the ratio exactly at critical, e.g. 100 / 0.5494 ≈ 182.0 psia. A
        // target above the rate at this pressure cannot be met, and the bisection then drifts to
        // this bound.
        double maxUpstream = downstreamPressure / critical;

        // Below this rate the root lies between downstreamPressure and
        // minUpstream, outside the bisection bracket; solve that interval separately.
        double minRate = SubsonicRate(minUpstream, downstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);
        if (gasRate < minRate)
        {
            return SubsonicPressureBelowFloor(gasRate, downstreamPressure, minUpstream - downstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio, tolerance, maxIterations);
        }

        for (int i = 0; i < maxIterations; i++)
        {
            double midUpstream = (minUpstream + maxUpstream) / 2.0;
            double midRate = SubsonicRate(midUpstream, downstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);

            // The tolerance is compared with a rate difference in MSCF/D, not with pressure.
            if (Math.Abs(midRate - gasRate) < tolerance)
            {
                return midUpstream;
            }

            // Rate grows with upstream pressure on this bracket, so a rate below target raises the
            // lower bound.
            if (midRate < gasRate)
            {
                minUpstream = midUpstream;
            }
            else
            {
                maxUpstream = midUpstream;
            }
        }

        // If maxIterations pass without convergence, the bracket midpoint is returned without an
        // error.
        return (minUpstream + maxUpstream) / 2.0;
    }

    // Bisects on t where P_upstream = downstreamPressure + t*t over the interval
    // [downstreamPressure, downstreamPressure + floorDifference]. Used when the
    // demanded rate is below the rate at P_up = minUpstream. If no iterate meets
    // the tolerance, the bracket end whose rate is closer to the target is returned.
    private static double SubsonicPressureBelowFloor(
        double gasRate,
        double downstreamPressure,
        double floorDifference,
        double chokeDiameter,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient,
        double specificHeatRatio,
        double tolerance,
        int maxIterations)
    {
        // At t = 0 the pressures are equal, which SubsonicRate rejects, so zero flow is used there
        // instead.
        double RateAt(double upstreamPressure)
            => upstreamPressure > downstreamPressure
                ? SubsonicRate(upstreamPressure, downstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio)
                : 0.0;

        // For targets under 1 MSCF/D the tolerance shrinks in proportion, e.g. a 0.2 MSCF/D target
        // with tolerance 0.01 gives 0.002. This stops tiny rates being accepted at a pressure well
        // off the root.
        double effectiveTolerance = Math.Min(tolerance, tolerance * gasRate);
        double tLow = 0.0;
        // Near P_up = P_down the rate grows roughly with √(P_up − P_down), i.e. almost linearly in
        // t, so each bisection step on t halves the rate error evenly. For example, a
        // floorDifference of 0.1001 psi gives tHigh ≈ 0.3164.
        double tHigh = Math.Sqrt(floorDifference);

        for (int i = 0; i < maxIterations; i++)
        {
            double tMid = (tLow + tHigh) / 2.0;
            double upstreamPressure = downstreamPressure + tMid * tMid;
            double rate = RateAt(upstreamPressure);

            if (Math.Abs(rate - gasRate) < effectiveTolerance)
            {
                return upstreamPressure;
            }

            if (rate < gasRate)
            {
                tLow = tMid;
            }
            else
            {
                tHigh = tMid;
            }
        }

        double lowerCandidate = downstreamPressure + tLow * tLow;
        double upperCandidate = downstreamPressure + tHigh * tHigh;

        // Ties go to the lower pressure.
        return Math.Abs(RateAt(lowerCandidate) - gasRate) <= Math.Abs(RateAt(upperCandidate) - gasRate)
            ? lowerCandidate
            : upperCandidate;
    }

    /// <summary>Solves for upstream pressure given rate (automatic regime detection).</summary>
    /// <param name="gasRate">Gas flow rate in MSCF/D.</param>
    /// <param name="downstreamPressure">Downstream (outlet) pressure in psia.</param>
    /// <param name="chokeDiameter">Choke bean diameter in inches.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <returns>Upstream pressure in psia.</returns>
    public static double UpstreamPressure(
        double gasRate,
        double downstreamPressure,
        double chokeDiameter,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        Validate.That(gasRate, nameof(gasRate)).IsPositive();
        Validate.That(downstreamPressure, nameof(downstreamPressure)).IsPositive();
        Validate.That(chokeDiameter, nameof(chokeDiameter)).IsPositive();
        Validate.That(gasSpecificGravity, nameof(gasSpecificGravity)).IsPositive();
        Validate.That(upstreamTemperature, nameof(upstreamTemperature)).IsGreaterThan(-459.67);
        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
        Validate.That(specificHeatRatio, nameof(specificHeatRatio)).IsGreaterThan(1.0);

        // This is the upstream pressure at which the ratio reaches critical; SonicRate at this
        // pressure is taken as the largest subsonic rate.
        double criticalUpstream = downstreamPressure / CriticalPressureRatio(specificHeatRatio);
        double maxRate = SonicRate(criticalUpstream, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);

        // Targets at or above that rate are solved as sonic. Because sonic rate is linear in
        // pressure, the result is then never below criticalUpstream.
        if (gasRate >= maxRate)
        {
            return SonicPressure(gasRate, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);
        }

        return SubsonicPressure(gasRate, downstreamPressure, chokeDiameter, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);
    }

    /// <summary>Solves for choke diameter given rate (sonic flow only).</summary>
    /// <param name="gasRate">Gas flow rate in MSCF/D.</param>
    /// <param name="upstreamPressure">Upstream (inlet) pressure in psia.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <returns>Choke bean diameter in inches.</returns>
    public static double SonicChokeDiameter(
        double gasRate,
        double upstreamPressure,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        Validate.That(gasRate, nameof(gasRate)).IsPositive();
        Validate.That(upstreamPressure, nameof(upstreamPressure)).IsPositive();
        Validate.That(gasSpecificGravity, nameof(gasSpecificGravity)).IsPositive();
        Validate.That(upstreamTemperature, nameof(upstreamTemperature)).IsGreaterThan(-459.67);
        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
        Validate.That(specificHeatRatio, nameof(specificHeatRatio)).IsGreaterThan(1.0);

        double gamma = specificHeatRatio;
        double tempRankine = upstreamTemperature + 459.67;

        double alpha = Math.Pow(2.0 / (gamma + 1.0), (gamma + 1.0) / (gamma - 1.0));
        double beta = Math.Sqrt(gamma / (gasSpecificGravity * tempRankine) * alpha);

        // Invert SonicRate for area, then take d = √(4A/π). Diameter grows with the square root of
        // rate, so doubling the rate enlarges the bean by about 1.414×.
        double denominator = SonicCoefficient * dischargeCoefficient * upstreamPressure * beta;
        double chokeArea = gasRate / denominator;

        return Math.Sqrt(4.0 * chokeArea / Math.PI);
    }

    /// <summary>Solves for choke diameter given rate (subsonic flow).</summary>
    /// <param name="gasRate">Gas flow rate in MSCF/D.</param>
    /// <param name="upstreamPressure">Upstream (inlet) pressure in psia.</param>
    /// <param name="downstreamPressure">Downstream (outlet) pressure in psia.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <returns>Choke bean diameter in inches.</returns>
    public static double SubsonicChokeDiameter(
        double gasRate,
        double upstreamPressure,
        double downstreamPressure,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        // Diameter is the unknown here, so any positive value passes that check. The call still
        // enforces downstream < upstream and the other bounds.
        ValidateInputs(upstreamPressure, downstreamPressure, 1.0, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);

        // ValidateInputs takes no rate, so the rate is checked separately.
        Validate.That(gasRate, nameof(gasRate)).IsPositive();

        double gamma = specificHeatRatio;
        double tempRankine = upstreamTemperature + 459.67;

        // There is no regime check here; the subsonic formula is applied whatever the ratio.
        double r = downstreamPressure / upstreamPressure;
        double term1 = Math.Pow(r, 2.0 / gamma);
        double term2 = Math.Pow(r, (gamma + 1.0) / gamma);
        double bracket = term1 - term2;

        double beta = Math.Sqrt(gamma / ((gamma - 1.0) * gasSpecificGravity * tempRankine) * bracket);

        double denominator = SubsonicCoefficient * dischargeCoefficient * upstreamPressure * beta;
        double chokeArea = gasRate / denominator;

        return Math.Sqrt(4.0 * chokeArea / Math.PI);
    }

    /// <summary>Rounds up the sonic choke size to the next 1/64 inch.</summary>
    /// <param name="gasRate">Gas flow rate in MSCF/D.</param>
    /// <param name="upstreamPressure">Upstream (inlet) pressure in psia.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air = 1.0).</param>
    /// <param name="upstreamTemperature">Upstream temperature in °F.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to an orifice value of 0.62.</param>
    /// <param name="specificHeatRatio">Specific heat ratio (γ). Defaults to 1.28.</param>
    /// <returns>Choke size in 1/64 inch (integer).</returns>
    public static int SonicChokeSizeIn64ths(
        double gasRate,
        double upstreamPressure,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient = DefaultOrificeDischargeCoefficient,
        double specificHeatRatio = DefaultSpecificHeatRatio)
    {
        double diameter = SonicChokeDiameter(gasRate, upstreamPressure, gasSpecificGravity, upstreamTemperature, dischargeCoefficient, specificHeatRatio);
        // Ceiling rounds up so the chosen bean passes at least the target rate: 0.51 in × 64 =
        // 32.64 → 33/64 in, while exactly 0.5 in stays 32.
        return (int)Math.Ceiling(diameter * 64.0);
    }

    private static double ChokeArea(double diameter)
    {
        // Area is in square inches, e.g. 0.5 in → 0.1963 in².
        return Math.PI / 4.0 * diameter * diameter;
    }

    private static void ValidateInputs(
        double upstreamPressure,
        double downstreamPressure,
        double chokeDiameter,
        double gasSpecificGravity,
        double upstreamTemperature,
        double dischargeCoefficient,
        double specificHeatRatio)
    {
        Validate.That(upstreamPressure, nameof(upstreamPressure)).IsPositive();
        Validate.That(downstreamPressure, nameof(downstreamPressure)).IsNonNegative();
        Validate.That(chokeDiameter, nameof(chokeDiameter)).IsPositive();
        Validate.That(gasSpecificGravity, nameof(gasSpecificGravity)).IsPositive();
        Validate.That(upstreamTemperature, nameof(upstreamTemperature)).IsGreaterThan(-459.67);
        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
        Validate.That(specificHeatRatio, nameof(specificHeatRatio)).IsGreaterThan(1.0);

        // Equal pressures are rejected, so every ratio reaching the subsonic formula lies in [0,
        // 1) and the bracket is never negative.
        if (downstreamPressure >= upstreamPressure)
        {
            throw new ArgumentOutOfRangeException(nameof(downstreamPressure), "Downstream pressure must be less than upstream pressure.");
        }
    }
}
