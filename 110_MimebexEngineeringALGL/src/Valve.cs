using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PVT.Correlations;

namespace Mimebex.Engineering.AL.GL;

/// <summary>
/// Gas-lift injection (unloading) valve sizing and capacity: dome temperature
/// compensation via nitrogen z-factors, port-to-bellows area-ratio opening and
/// closing pressures, and port gas throughput.
/// </summary>
public static class Valve
{
    /// <summary>Standard dome-charge and presetting temperature, in °F.</summary>
    public const double TestRackTemperature = 60.0;

    /// <summary>Nitrogen critical temperature, in °R (Tc = −232.5 °F).</summary>
    public const double NitrogenCriticalTemperature = 227.16;

    /// <summary>Nitrogen critical pressure, in psia (Pc = 493.1).</summary>
    public const double NitrogenCriticalPressure = 493.1;

    /// <summary>Absolute test-rack tubing pressure, psia (gauge 0).</summary>
    public const double TestRackTubingPressure = 14.696;

    /// <summary>
    /// All °F to °R conversions in this class go through this offset, including the
    /// reduced-temperature path.
    /// </summary>
    private const double RankineOffset = 459.67;

    // Maximum nitrogen reduced pressure of the Dranchuk–Abou-Kassem z correlation.
    private const double MaxReducedPressure = 30.0;

    /// <summary>
    /// Nitrogen compressibility factor at a given pressure and temperature,
    /// normalized by the fixed Pc 493.1 psia and Tc −232.5 °F critical point.
    /// </summary>
    /// <param name="domePressure">Dome pressure in psia; must be positive and produce a reduced pressure no greater than 30 (the range of the z correlation, 14793 psia).</param>
    /// <param name="domeTemperature">Dome temperature in °F; the resulting reduced temperature must lie within the nitrogen dome reduced-temperature bounds of the z correlation.</param>
    /// <returns>Nitrogen compressibility factor, dimensionless.</returns>
    public static double NitrogenZFactor(double domePressure, double domeTemperature)
    {
        // The pressure and temperature range checks run before the correlation is called, so
        // out-of-range input fails with the dome parameter's name.
        return GasZFactor
            .ByDranchukAbouKassemForNitrogenDome(
                NitrogenReducedPressure(domePressure, nameof(domePressure)),
                NitrogenReducedTemperature(domeTemperature, nameof(domeTemperature)))
            .Dmnl;
    }

    /// <summary>
    /// Dome pressure at depth, scaled on the absolute-temperature and z-factor ratio.
    /// </summary>
    /// <param name="domePressureSurface">Dome pressure at surface, in psia; must be positive and within the range of the surface temperature's z correlation.</param>
    /// <param name="temperatureSurface">Surface temperature, in °F; test-rack temperature is 60 °F.</param>
    /// <param name="temperatureDepth">Downhole temperature, in °F.</param>
    /// <returns>Dome pressure at depth, in psia.</returns>
    public static double DomePressureAtDepth(
        double domePressureSurface,
        double temperatureSurface,
        double temperatureDepth)
    {
        // Surface is the known state and depth is the target. DomePressureAtSurface passes the
        // same pair in reverse order, so swapping these arguments inverts the compensation.
        return DomePressureAtTemperature(
            domePressureSurface, nameof(domePressureSurface),
            temperatureSurface, nameof(temperatureSurface),
            temperatureDepth, nameof(temperatureDepth));
    }

    /// <summary>
    /// Surface dome pressure from the pressure at depth, using the isovolumetric
    /// (constant mass and volume) relationship P1 / (Z1·T1) = P2 / (Z2·T2).
    /// </summary>
    /// <param name="domePressureDepth">Dome pressure at depth in psia; must be positive and within the range of the depth temperature's z correlation.</param>
    /// <param name="temperatureSurface">Surface temperature in °F.</param>
    /// <param name="temperatureDepth">Downhole temperature in °F.</param>
    public static double DomePressureAtSurface(
        double domePressureDepth,
        double temperatureSurface,
        double temperatureDepth)
    {
        // Depth is the known state here. The nitrogen range limits apply to the depth pressure and
        // to both temperatures.
        return DomePressureAtTemperature(
            domePressureDepth, nameof(domePressureDepth),
            temperatureDepth, nameof(temperatureDepth),
            temperatureSurface, nameof(temperatureSurface));
    }

    /// <summary>
    /// Surface dome pressure from the pressure at depth using the real-gas law:
    /// P / (Z·T) held constant gives Pd1 = Pd2·Ts·Zs / (Td·Zd), with
    /// absolute temperatures.
    /// </summary>
    /// <param name="domePressureDepth">Dome pressure at depth in psia; must be positive.</param>
    /// <param name="temperatureSurface">Surface temperature in °F.</param>
    /// <param name="temperatureDepth">Downhole temperature in °F.</param>
    /// <param name="zSurface">Surface dome z-factor, dimensionless.</param>
    /// <param name="zDepth">Downhole dome z-factor, dimensionless.</param>
    public static double DomePressureAtSurface(
        double domePressureDepth,
        double temperatureSurface,
        double temperatureDepth,
        double zSurface,
        double zDepth)
    {
        // This overload takes caller-supplied z-factors, so the correlation's pressure and
        // reduced-temperature ranges are not applied. Only positivity and absolute zero are
        // checked.
        ValidatePositive(domePressureDepth, nameof(domePressureDepth), "Dome pressure");
        ValidatePositive(zSurface, nameof(zSurface), "Z factor");
        ValidatePositive(zDepth, nameof(zDepth), "Z factor");

        double surfaceRankine = ToRankine(temperatureSurface, nameof(temperatureSurface));
        double depthRankine = ToRankine(temperatureDepth, nameof(temperatureDepth));

        // For example, 1000 psia at 180 °F with Zd 1.02, brought to 60 °F with Zs 1.0, gives
        // 519.67·1.0·1000/(639.67·1.02) ≈ 796.5 psia.
        return surfaceRankine * zSurface * domePressureDepth
            / (depthRankine * zDepth);
    }

    /// <summary>
    /// Production-pressure effect factor, E = γ / (1 − γ) where γ is the
    /// port-to-bellows area ratio.
    /// </summary>
    /// <param name="portTooBellowsRatio">Port-to-bellows area ratio γ, dimensionless; must lie in (0, 1).</param>
    public static double ProductionPressureEffectFactor(double portTooBellowsRatio)
    {
        ValidateRatio(portTooBellowsRatio, nameof(portTooBellowsRatio));
        // For example, γ 0.2 gives 0.2/0.8 = 0.25.
        return portTooBellowsRatio / (1.0 - portTooBellowsRatio);
    }

    /// <summary>
    /// Opening (casing) pressure: the casing pressure at which the valve opens,
    /// Pvo = Pd / (1 − γ) + Ps − (γ / (1 − γ))·P_well. The opening pressure falls
    /// as production pressure rises.
    /// </summary>
    /// <param name="domePressure">Dome pressure at the operating temperature, in psia; must be positive.</param>
    /// <param name="portToBellowsRatio">Port-to-bellows area ratio γ, dimensionless; must lie in (0, 1).</param>
    /// <param name="productionPressure">Production (tubing) pressure in psia; must be non-negative.</param>
    /// <param name="springPressure">Opening-spring setting in psia; must be non-negative.</param>
    /// <returns>Opening (casing) pressure in psia; the result must be positive.</returns>
    public static double OpeningPressure(
        double domePressure,
        double portToBellowsRatio,
        double productionPressure,
        double springPressure = 0.0)
    {
        ValidatePositive(domePressure, nameof(domePressure), "Dome pressure");
        ValidateRatio(portToBellowsRatio, nameof(portToBellowsRatio));
        ValidateNonNegative(productionPressure, nameof(productionPressure), "Production pressure");
        ValidateNonNegative(springPressure, nameof(springPressure), "Spring pressure");

        double gamma = portToBellowsRatio;
        // For example, with Pd 800, γ 0.2, Ps 0 and production pressure 500, the result is 800/0.8
        // − 0.25·500 = 875 psia.
        double pressure = domePressure / (1.0 - gamma)
            + springPressure
            - gamma / (1.0 - gamma) * productionPressure;

        // A high production pressure combined with a large γ can drive the result to zero or
        // below. The error names productionPressure because that term is subtracted.
        if (pressure <= 0)
        {
            throw new ArgumentException(
                "Tubing pressure alone opens the valve; there is no opening casing pressure.",
                nameof(productionPressure));
        }

        return pressure;
    }

    /// <summary>
    /// Required dome (set) pressure for a target opening pressure:
    /// Pd = (1 − γ)(Pvo − Ps) + γ·P_well.
    /// </summary>
    /// <param name="openingPressure">Target opening pressure in psia; must be positive.</param>
    /// <param name="portToBellowsRatio">Port-to-bellows area ratio γ, dimensionless; must lie in (0, 1).</param>
    /// <param name="productionPressure">Production (tubing) pressure in psia; must be non-negative.</param>
    /// <param name="springPressure">Opening-spring setting in psia; must be non-negative.</param>
    /// <returns>Required dome (set) pressure in psia; the result must be positive.</returns>
    public static double RequiredDomePressure(
        double openingPressure,
        double portToBellowsRatio,
        double productionPressure,
        double springPressure = 0.0)
    {
        ValidatePositive(openingPressure, nameof(openingPressure), "Opening pressure");
        ValidateRatio(portToBellowsRatio, nameof(portToBellowsRatio));
        ValidateNonNegative(productionPressure, nameof(productionPressure), "Production pressure");
        ValidateNonNegative(springPressure, nameof(springPressure), "Spring pressure");

        double gamma = portToBellowsRatio;
        // This is the algebraic inverse of OpeningPressure. For example, 0.8·875 + 0.2·500 = 800
        // psia, which reproduces the dome pressure used there.
        double dome = (1.0 - gamma) * (openingPressure - springPressure)
            + gamma * productionPressure;

        // This can only go non-positive when the spring setting exceeds the opening pressure,
        // because γ·production pressure is never negative.
        if (dome <= 0)
        {
            throw new ArgumentException(
                "The spring alone exceeds the opening pressure; no dome charge opens the valve there.",
                nameof(springPressure));
        }

        return dome;
    }

    /// <summary>
    /// Closing pressure: Pvc = Pd + Ps·(1 − γ). Production pressure does not
    /// enter; Pvc is set by the dome pressure and spring alone.
    /// </summary>
    /// <param name="domePressure">Dome pressure at the operating temperature, in psia; must be positive.</param>
    /// <param name="portToBellowsRatio">Port-to-bellows area ratio γ, dimensionless; must lie in (0, 1).</param>
    /// <param name="springPressure">Opening-spring setting in psia; must be non-negative.</param>
    /// <returns>Closing pressure in psia.</returns>
    public static double ClosingPressure(
        double domePressure,
        double portToBellowsRatio,
        double springPressure = 0.0)
    {
        ValidatePositive(domePressure, nameof(domePressure), "Dome pressure");
        ValidateRatio(portToBellowsRatio, nameof(portToBellowsRatio));
        ValidateNonNegative(springPressure, nameof(springPressure), "Spring pressure");

        // For example, Pd 800, Ps 100 and γ 0.2 give 800 + 80 = 880 psia. With no spring the
        // closing pressure equals the dome pressure.
        return domePressure + springPressure * (1.0 - portToBellowsRatio);
    }

    /// <summary>Spread between opening and closing pressure: Pvo − Pvc.</summary>
    /// <param name="openingPressure">Opening pressure in psia; must be >= closing pressure.</param>
    /// <param name="closingPressure">Closing pressure in psia.</param>
    public static double Spread(double openingPressure, double closingPressure)
    {
        // Equal pressures are accepted and give a spread of zero. For example, 875 − 800 = 75 psi.
        if (openingPressure < closingPressure)
        {
            throw new ArgumentException("Opening pressure must be >= closing pressure.", nameof(openingPressure));
        }

        return openingPressure - closingPressure;
    }

    /// <summary>
    /// Gas-lift valve port throughput from discharge coefficient, port area,
    /// upstream and downstream pressures, gas specific gravity, temperature,
    /// and the gas specific heat ratio k. Flow chokes at the critical pressure
    /// ratio b = (2/(k+1))^(k/(k−1)) (≈0.549 for k = 1.28): pressure ratios below
    /// b are raised to b, so the rate stays constant once the flow is critical.
    /// </summary>
    /// <param name="dischargeCoefficient">Throat discharge coefficient, dimensionless; must be between 0 (exclusive) and 1 (inclusive).</param>
    /// <param name="portArea">Port (throat) area in square inches; must be positive.</param>
    /// <param name="upstreamPressure">Upstream pressure in psia; must be positive.</param>
    /// <param name="downstreamPressure">Downstream pressure in psia; must be positive and less than the upstream pressure.</param>
    /// <param name="gasSpecificGravity">Gas density relative to air, dimensionless; must be positive.</param>
    /// <param name="temperature">Gas temperature in °R; must be positive.</param>
    /// <param name="heatCapacityRatio">Specific heat ratio k, dimensionless; when omitted, natural gas is assumed (1.28).</param>
    public static double Throughput(
        double dischargeCoefficient,
        double portArea,
        double upstreamPressure,
        double downstreamPressure,
        double gasSpecificGravity,
        double temperature,
        double heatCapacityRatio = 1.28)
    {
        if (dischargeCoefficient <= 0 || dischargeCoefficient > 1)
        {
            throw new ArgumentException("Discharge coefficient must be between 0 (exclusive) and 1 (inclusive).", nameof(dischargeCoefficient));
        }

        if (portArea <= 0)
        {
            throw new ArgumentException("Port area must be positive.", nameof(portArea));
        }

        if (upstreamPressure <= 0)
        {
            throw new ArgumentException("Upstream pressure must be positive.", nameof(upstreamPressure));
        }

        if (downstreamPressure <= 0)
        {
            throw new ArgumentException("Downstream pressure must be positive.", nameof(downstreamPressure));
        }

        if (downstreamPressure >= upstreamPressure)
        {
            throw new ArgumentException("Downstream pressure must be less than upstream pressure.", nameof(downstreamPressure));
        }

        if (gasSpecificGravity <= 0)
        {
            throw new ArgumentException("Gas specific gravity must be positive.", nameof(gasSpecificGravity));
        }

        if (temperature <= 0)
        {
            throw new ArgumentException("Temperature must be positive (°R).", nameof(temperature));
        }

        // k must exceed 1 because k − 1 is the divisor in the critical-ratio exponent and inside
        // the square root.
        if (heatCapacityRatio <= 1)
        {
            throw new ArgumentException("Specific heat ratio must be greater than 1.", nameof(heatCapacityRatio));
        }

        double k = heatCapacityRatio;
        double pressureRatio = downstreamPressure / upstreamPressure;

        // Critical pressure ratio: below it the flow is choked and the rate
        // no longer rises as the downstream pressure falls.
        double criticalPressureRatio = Math.Pow(2.0 / (k + 1.0), k / (k - 1.0));
        // For k 1.28, b = (2/2.28)^(1.28/0.28) ≈ 0.549. A ratio of 0.3 is therefore evaluated as
        // 0.549, and the rate does not grow as the downstream pressure falls further.
        if (pressureRatio < criticalPressureRatio)
        {
            pressureRatio = criticalPressureRatio;
        }

        // The ratio lies in [b, 1) here, and 2/k < (k+1)/k, so in exact arithmetic this difference
        // is positive.
        double flowCharacteristic = Math.Pow(pressureRatio, 2.0 / k)
            - Math.Pow(pressureRatio, (k + 1.0) / k);

        // Returning zero keeps Math.Sqrt from receiving a non-positive argument.
        if (flowCharacteristic <= 0)
        {
            return 0.0;
        }

        double qMax = 1248.0 * dischargeCoefficient * portArea * upstreamPressure
            * Math.Sqrt(k / ((k - 1.0) * gasSpecificGravity * temperature) * flowCharacteristic);

        return qMax;
    }

    /// <summary>
    /// Opening (casing) pressure on an opening-spring test rack: the dome pressure
    /// is first temperature-corrected from the depth temperature to the test-rack
    /// temperature, then substituted into <see cref="OpeningPressure(double,double,double,double)"/>
    /// with atmospheric tubing pressure.
    /// </summary>
    /// <param name="domePressureDepth">Dome pressure at depth in psia; must be positive and within the range of the depth temperature's z correlation.</param>
    /// <param name="temperatureDepth">Downhole temperature in °F.</param>
    /// <param name="portToBellowsRatio">Port-to-bellows area ratio γ, dimensionless; must lie in (0, 1).</param>
    /// <param name="springPressure">Opening-spring setting in psia; must be non-negative.</param>
    /// <returns>Opening (casing) pressure in psia; the result must be positive.</returns>
    public static double TestRackOpeningPressure(
        double domePressureDepth,
        double temperatureDepth,
        double portToBellowsRatio,
        double springPressure = 0.0)
    {
        // The dome pressure must be moved to 60 °F before it goes into OpeningPressure, because
        // that method expects the dome pressure at the temperature where the valve is set.
        double surface = DomePressureAtSurface(
            domePressureDepth, TestRackTemperature, temperatureDepth);

        // On the rack the tubing side is at atmospheric pressure, 14.696 psia, instead of the
        // well's production pressure.
        return OpeningPressure(
            surface, portToBellowsRatio, TestRackTubingPressure, springPressure);
    }

    // Shared core for (de)compensation between two temperatures: the known
    // pressure scales on the reduced-temperature and z-factor ratio,
    // Pt = Pk · (Zt·Trt) / (Zk·Trk), with each z-factor at its own
    // nitrogen-normalized point.
    private static double DomePressureAtTemperature(
        double knownPressure, string knownPressureName,
        double knownTemperature, string knownTemperatureName,
        double targetTemperature, string targetTemperatureName)
    {
        // Both temperatures are divided by the same 227.16 °R, so the reduced-temperature ratio
        // equals the Rankine ratio. For example, 60 °F and 180 °F give 2.2877 and 2.8159.
        GasReducedPressure knownReduced = NitrogenReducedPressure(knownPressure, knownPressureName);
        GasReducedTemperature knownTemperatureReduced =
            NitrogenReducedTemperature(knownTemperature, knownTemperatureName);
        GasReducedTemperature targetTemperatureReduced =
            NitrogenReducedTemperature(targetTemperature, targetTemperatureName);

        GasCompressibilityFactor knownZ = GasZFactor.ByDranchukAbouKassemForNitrogenDome(
            knownReduced, knownTemperatureReduced);

        // The known state fixes the reduced density (constant volume), then the
        // z-factor at the target temperature is read at that density.
        double reducedDensity = GasZFactor.DranchukAbouKassemReducedDensity(
            knownReduced, knownTemperatureReduced, knownZ);
        // Mass and volume are fixed, so the reduced density stays constant. Reading z at that
        // density avoids needing the target pressure, which is the unknown being solved for.
        GasCompressibilityFactor targetZ = GasZFactor
            .ByDranchukAbouKassemAtReducedDensityForNitrogenDome(
                reducedDensity, targetTemperatureReduced);

        return knownPressure * (targetZ.Dmnl * targetTemperatureReduced.Dmnl)
            / (knownZ.Dmnl * knownTemperatureReduced.Dmnl);
    }

    // Dome pressure reduced by the fixed nitrogen critical pressure, gated on the
    // Dranchuk–Abou-Kassem z correlation's maximum reduced pressure of 30
    // (14793 psia).
    private static GasReducedPressure NitrogenReducedPressure(double pressure, string paramName)
    {
        ValidatePositive(pressure, paramName, "Dome pressure");

        // For example, 1000 psia reduces to 1000/493.1 ≈ 2.03. A reduced pressure of exactly 30 is
        // still accepted.
        double reduced = pressure / NitrogenCriticalPressure;
        if (reduced > MaxReducedPressure)
        {
            throw new ArgumentOutOfRangeException(
                paramName,
                pressure,
                "Dome pressure must not exceed 14793 psia (nitrogen reduced pressure 30, the range of the z correlation).");
        }

        return GasReducedPressure.From(reduced);
    }

    // Dome temperature reduced by the fixed nitrogen critical temperature through
    // the absolute (Rankine) temperature, validated against the correlation's
    // nitrogen dome reduced-temperature bounds.
    private static GasReducedTemperature NitrogenReducedTemperature(double temperature, string paramName)
    {
        // For example, −232.5 °F gives 227.17/227.16 ≈ 1.0. The bound checks are strict
        // comparisons, so both endpoints are accepted.
        double reduced = (temperature + RankineOffset) / NitrogenCriticalTemperature;

        MeasureBounds<GasReducedTemperature> bounds = GasZFactor.NitrogenDomeReducedTemperature;
        if (reduced < bounds.Min || reduced > bounds.Max)
        {
            throw new ArgumentOutOfRangeException(
                paramName,
                temperature,
                "Dome temperature must lie between −232.5 °F and 700 °F (nitrogen reduced temperature from 1.0 through the reduced temperature of 700 °F; above Tr 3.5 this is an explicit extrapolation of the Standing–Katz / DAK fit).");
        }

        return GasReducedTemperature.From(reduced);
    }

    // Port-to-bellows area ratio γ must be strictly in (0, 1).
    private static void ValidateRatio(double portToBellowsRatio, string paramName)
    {
        // γ at or above 1 makes 1 − γ zero or negative, which divides by zero or flips the sign in
        // the opening and effect-factor formulas.
        if (portToBellowsRatio <= 0)
        {
            throw new ArgumentException("Port to bellows ratio must be positive.", paramName);
        }

        if (portToBellowsRatio >= 1)
        {
            throw new ArgumentException("Port to bellows ratio must be less than 1.", paramName);
        }
    }

    private static void ValidatePositive(double value, string paramName, string what)
    {
        if (value <= 0)
        {
            throw new ArgumentException($"{what} must be positive.", paramName);
        }
    }

    private static void ValidateNonNegative(double value, string paramName, string what)
    {
        if (value < 0)
        {
            throw new ArgumentException($"{what} cannot be negative.", paramName);
        }
    }

    // °F to °R conversion (°F + 459.67) guarded against absolute zero.
    private static double ToRankine(double temperature, string paramName)
    {
        // The result must stay positive because it is a divisor in the real-gas ratio of
        // DomePressureAtSurface.
        double rankine = temperature + RankineOffset;
        if (rankine <= 0)
        {
            throw new ArgumentException("Temperature must be above absolute zero.", paramName);
        }

        return rankine;
    }
}
