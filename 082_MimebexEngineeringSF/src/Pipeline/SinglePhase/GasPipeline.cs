/*
 * Computes steady-state single-phase gas pipeline quantities in field units (psia, inch, mile, °F,
 * MSCFD). For the general, Weymouth, Panhandle A, Panhandle B and AGA forms it gives the flow rate
 * from an inlet/outlet pressure pair, working on the difference of squared pressures. The first
 * four forms also have two solvers that invert the same expression: one subtracts the flow term
 * from the inlet pressure squared and the other adds it to the outlet pressure squared. Helpers
 * supply friction and transmission factors, Reynolds number, velocity, density, erosional velocity
 * and average pressure, and a rule-based recommender picks an equation. All members are static and
 * stateless, and they share only the constant coefficients and the private validators that most
 * methods call before any arithmetic.
 */
using System;
using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SF.Pipeline.SinglePhase;
/// <summary>
/// Gas flow equations for pipeline calculations.
/// </summary>
public static class GasPipeline
{
    // Standard conditions: 60°F (520 Rankine), 14.7 psia
    private const double StandardTempR = 520.0;
    /// <summary>
    /// Used with StandardTempR only by Velocity, to convert a standard gas volume to the actual
    /// volume at the given pressure and temperature.
    /// </summary>
    private const double StandardPressurePsia = 14.7;

    // Default flow efficiencies
    public const double OrdinaryFlowEfficiency = 1.0;
    /// <summary>
    /// Default efficiency for the Panhandle A methods; the general, Weymouth and AGA methods
    /// default to OrdinaryFlowEfficiency instead. Efficiency multiplies the rate linearly, so 0.92
    /// yields 92% of the unreduced flow.
    /// </summary>
    public const double PanhandleAEfficiency = 0.92;
    /// <summary>
    /// Default efficiency for the Panhandle B methods, applied the same linear way.
    /// </summary>
    public const double PanhandleBEfficiency = 0.95;

    // Constants
    private const double ScfPerMscf = 1000.0;
    /// <summary>
    /// Feeds only the two Panhandle coefficients below, each raising it to that equation's own
    /// exponent.
    /// </summary>
    private const double BaseRatio = 35.374149659863946;
    /// <summary>
    /// Multiplies D^2.5 in FlowRate and both of its inverses. It is exactly twice AGACoefficient,
    /// so the general and AGA forms agree when the AGA transmission factor equals 2/√f.
    /// </summary>
    private const double GeneralFlowCoefficient = 2.7429115646258504;
    /// <summary>
    /// Used with D^(16/3) in the Weymouth methods, which take no separate friction factor.
    /// </summary>
    private const double WeymouthCoefficient = 15.33469387755102;
    private const double AGACoefficient = 1.3714557823129252;
    /// <summary>
    /// Declared static readonly rather than const because a C# const cannot be computed by a method
    /// call such as Math.Pow. The power term is divided by ScfPerMscf (1000), the same factor
    /// Velocity multiplies by.
    /// </summary>
    private static readonly double PanhandleACoefficient = 435.87 * Math.Pow(BaseRatio, 1.07881) / ScfPerMscf;
    /// <summary>
    /// Built the same way as the Panhandle A coefficient, with 1.02 as the exponent.
    /// </summary>
    private static readonly double PanhandleBCoefficient = 737 * Math.Pow(BaseRatio, 1.02) / ScfPerMscf;
    private const double FeetPerMile = 5280.0;

    /// <summary>
    /// Calculates gas flow rate using the general equation in original units: psia, inch, mile, °F, MSCFD.
    /// </summary>
    /// <param name="inletPressure">psia</param>
    /// <param name="outletPressure">psia</param>
    /// <param name="pipeDiameter">inch</param>
    /// <param name="pipeLength">mile</param>
    /// <param name="gasSpecificGravity">dimensionless</param>
    /// <param name="averageTemperature">°F</param>
    /// <param name="zFactor">dimensionless</param>
    /// <param name="frictionFactor">dimensionless</param>
    /// <param name="efficiency">flow efficiency 0-1 (1.0 default)</param>
    /// <returns>Gas flow rate in MSCFD</returns>
    public static double FlowRate(
        double inletPressure,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double frictionFactor,
        double efficiency = OrdinaryFlowEfficiency)
    {
        // ValidateInputs rejects an outlet pressure at or above a nonzero inlet pressure, so the
        // flow direction is fixed before the friction factor and efficiency are range-checked.
        ValidateInputs(inletPressure, outletPressure, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        ValidateFrictionFactor(frictionFactor);
        ValidateEfficiency(efficiency);

        // The equations use absolute temperature, so °F is shifted to Rankine: 60°F becomes 519.67
        // R.
        double averageTemperatureR = averageTemperature + 459.67;
        // Compressible flow depends on the difference of squared pressures, not the linear drop.
        // For example, 1000 and 800 psia give 1,000,000 − 640,000 = 360,000 psia².
        double pressureDiff = inletPressure * inletPressure - outletPressure * outletPressure;

        if (pressureDiff <= 0)
            return 0;

        // Every property that resists flow sits under the square root, so doubling the pipe length
        // cuts the rate by a factor of √2 (about 0.707).
        double divisor = gasSpecificGravity * averageTemperatureR * pipeLength * zFactor * frictionFactor;
        // Rate grows as D^2.5: going from a 10 to a 20 inch pipe multiplies it by 2^2.5, about
        // 5.66, with all else equal.
        return efficiency * GeneralFlowCoefficient * Math.Pow(pipeDiameter, 2.5) * Math.Sqrt(pressureDiff / divisor);
    }

    /// <summary>
    /// Calculates outlet pressure given flow rate, inlet pressure, and pipeline parameters.
    /// </summary>
    /// <param name="gasRate">MSCFD</param>
    /// <param name="inletPressure">psia</param>
    /// <param name="pipeDiameter">inch</param>
    /// <param name="pipeLength">mile</param>
    /// <param name="gasSpecificGravity">dimensionless</param>
    /// <param name="averageTemperature">°F</param>
    /// <param name="zFactor">dimensionless</param>
    /// <param name="frictionFactor">dimensionless</param>
    /// <param name="efficiency">flow efficiency 0-1</param>
    /// <returns>Outlet pressure in psia</returns>
    public static double OutletPressure(
        double gasRate,
        double inletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double frictionFactor,
        double efficiency = OrdinaryFlowEfficiency)
    {
        // Passing 0 as the outlet pressure satisfies the non-negative check and skips the
        // outlet-below-inlet test, which cannot be applied while the outlet is still unknown.
        ValidateInputs(inletPressure, 0, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        Validate.That(gasRate, "gasRate").IsNonNegative();
        ValidateFrictionFactor(frictionFactor);
        ValidateEfficiency(efficiency);

        // Zero flow has no friction loss, so the inlet pressure is returned before any division by
        // the coefficient.
        if (gasRate == 0)
            return inletPressure;

        double averageTemperatureR = averageTemperature + 459.67;
        double effectiveCoeff = efficiency * GeneralFlowCoefficient;

        // Solves FlowRate for the squared-pressure drop. Squaring q = E·C·D^2.5·√(Δ/(G·T·L·Z·f))
        // gives Δ = (q/(E·C))²·G·T·L·Z·f / D^5, which is why the diameter appears here to the
        // fifth power.
        double term = Math.Pow(gasRate / effectiveCoeff, 2) * gasSpecificGravity * averageTemperatureR * pipeLength * zFactor * frictionFactor / Math.Pow(pipeDiameter, 5);
        double pressureSquared = inletPressure * inletPressure - term;

        // A drop larger than the inlet pressure squared has no real outlet pressure, so the method
        // throws instead of returning the NaN that Math.Sqrt gives for a negative argument.
        if (pressureSquared < 0)
            throw new PhysicsConstraintException("Calculated outlet pressure is negative. Flow rate too high for given conditions.");

        return Math.Sqrt(pressureSquared);
    }

    /// <summary>
    /// Calculates inlet pressure given flow rate, outlet pressure, and pipeline parameters.
    /// </summary>
    public static double InletPressure(
        double gasRate,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double frictionFactor,
        double efficiency = OrdinaryFlowEfficiency)
    {
        // Each input is checked individually instead of through ValidateInputs, because the inlet
        // pressure is the unknown and the direction test in ValidateInputs needs it.
        Validate.That(outletPressure, "outletPressure").IsPositive();
        Validate.That(gasRate, "gasRate").IsNonNegative();
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        Validate.That(pipeLength, "pipeLength").IsPositive();
        Validate.That(gasSpecificGravity, "gasSpecificGravity").IsPositive();
        Validate.That(zFactor, "zFactor").IsPositive();
        ValidateFrictionFactor(frictionFactor);
        ValidateEfficiency(efficiency);

        if (gasRate == 0)
            return outletPressure;

        double averageTemperatureR = averageTemperature + 459.67;
        double effectiveCoeff = efficiency * GeneralFlowCoefficient;

        double term = Math.Pow(gasRate / effectiveCoeff, 2) * gasSpecificGravity * averageTemperatureR * pipeLength * zFactor * frictionFactor / Math.Pow(pipeDiameter, 5);
        // The friction term is added to the outlet pressure squared. For any absolute temperature
        // above zero the result exceeds the outlet pressure, so no negativity check is needed.
        return Math.Sqrt(outletPressure * outletPressure + term);
    }

    /// <summary>
    /// Calculates gas flow rate using Weymouth equation.
    /// </summary>
    public static double FlowRateWeymouth(
        double inletPressure,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = OrdinaryFlowEfficiency)
    {
        // Weymouth folds friction into its coefficient and diameter exponent, so unlike FlowRate
        // there is no friction factor to validate.
        ValidateInputs(inletPressure, outletPressure, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        ValidateEfficiency(efficiency);

        double averageTemperatureR = averageTemperature + 459.67;
        double pressureDiff = inletPressure * inletPressure - outletPressure * outletPressure;

        if (pressureDiff <= 0)
            return 0;

        // D^(16/3) under the root means the rate scales as D^(8/3): doubling the diameter gives
        // 2^(8/3), about 6.35 times the flow.
        double numerator = pressureDiff * Math.Pow(pipeDiameter, 16.0 / 3.0);
        double denominator = gasSpecificGravity * averageTemperatureR * pipeLength * zFactor;
        return efficiency * WeymouthCoefficient * Math.Sqrt(numerator / denominator);
    }

    /// <summary>
    /// Calculates outlet pressure given flow rate using Weymouth equation.
    /// </summary>
    public static double OutletPressureWeymouth(
        double gasRate,
        double inletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = OrdinaryFlowEfficiency)
    {
        ValidateInputs(inletPressure, 0, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        Validate.That(gasRate, "gasRate").IsNonNegative();
        ValidateEfficiency(efficiency);

        if (gasRate == 0)
            return inletPressure;

        double averageTemperatureR = averageTemperature + 459.67;
        double effectiveCoeff = efficiency * WeymouthCoefficient;

        // Inverse of FlowRateWeymouth: Δ = (q/(E·C))²·G·T·L·Z / D^(16/3). As in OutletPressure, a
        // placeholder outlet of 0 was passed to ValidateInputs.
        double term = Math.Pow(gasRate / effectiveCoeff, 2) * gasSpecificGravity * averageTemperatureR * pipeLength * zFactor / Math.Pow(pipeDiameter, 16.0 / 3.0);
        double pressureSquared = inletPressure * inletPressure - term;

        if (pressureSquared < 0)
            throw new PhysicsConstraintException("Calculated outlet pressure is negative. Flow rate too high for given conditions.");

        return Math.Sqrt(pressureSquared);
    }

    /// <summary>
    /// Calculates inlet pressure given flow rate using Weymouth equation.
    /// </summary>
    public static double InletPressureWeymouth(
        double gasRate,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = OrdinaryFlowEfficiency)
    {
        Validate.That(outletPressure, "outletPressure").IsPositive();
        Validate.That(gasRate, "gasRate").IsNonNegative();
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        Validate.That(pipeLength, "pipeLength").IsPositive();
        Validate.That(gasSpecificGravity, "gasSpecificGravity").IsPositive();
        Validate.That(zFactor, "zFactor").IsPositive();
        ValidateEfficiency(efficiency);

        if (gasRate == 0)
            return outletPressure;

        double averageTemperatureR = averageTemperature + 459.67;
        double effectiveCoeff = efficiency * WeymouthCoefficient;

        // This is the same term as in OutletPressureWeymouth, but here it is added to the known
        // outlet pressure squared instead of subtracted.
        double term = Math.Pow(gasRate / effectiveCoeff, 2) * gasSpecificGravity * averageTemperatureR * pipeLength * zFactor / Math.Pow(pipeDiameter, 16.0 / 3.0);
        return Math.Sqrt(outletPressure * outletPressure + term);
    }

    /// <summary>
    /// Weymouth friction factor based on pipe diameter.
    /// </summary>
    public static double WeymouthFrictionFactor(double pipeDiameter)
    {
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        // Falls with the cube root of the diameter: an 8 inch pipe gives 0.032 / 2 = 0.016.
        return 0.032 / Math.Pow(pipeDiameter, 1.0 / 3.0);
    }

    /// <summary>
    /// Calculates gas flow rate using Panhandle A equation.
    /// </summary>
    public static double FlowRatePanhandleA(
        double inletPressure,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = PanhandleAEfficiency)
    {
        ValidateInputs(inletPressure, outletPressure, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        ValidateEfficiency(efficiency);

        double averageTemperatureR = averageTemperature + 459.67;
        double pressureDiff = inletPressure * inletPressure - outletPressure * outletPressure;

        if (pressureDiff <= 0)
            return 0;

        // Panhandle A raises specific gravity to 0.8539 rather than 1. It also applies the 0.5394
        // power to the whole ratio, so the rate responds less than a square root would to the
        // pressure drop.
        double divisor = Math.Pow(gasSpecificGravity, 0.8539) * averageTemperatureR * pipeLength * zFactor;
        // Diameter sits outside the power as D^2.6182, and efficiency defaults to 0.92 through
        // PanhandleAEfficiency.
        double flowRate = efficiency * PanhandleACoefficient * Math.Pow(pressureDiff / divisor, 0.5394) * Math.Pow(pipeDiameter, 2.6182);

        return flowRate;
    }

    /// <summary>
    /// Calculates outlet pressure given flow rate using Panhandle A equation.
    /// </summary>
    public static double OutletPressurePanhandleA(
        double gasRate,
        double inletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = PanhandleAEfficiency)
    {
        ValidateInputs(inletPressure, 0, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        Validate.That(gasRate, "gasRate").IsNonNegative();
        ValidateEfficiency(efficiency);

        if (gasRate == 0)
            return inletPressure;

        double averageTemperatureR = averageTemperature + 459.67;
        double effectiveCoeff = efficiency * PanhandleACoefficient;

        // Inverts q = E·C·(Δ/divisor)^0.5394·D^2.6182. It divides out E·C·D^2.6182, raises the
        // result to 1/0.5394 (about 1.854), and then multiplies back by the same divisor that
        // FlowRatePanhandleA uses.
        double term = Math.Pow(gasRate / (effectiveCoeff * Math.Pow(pipeDiameter, 2.6182)), 1.0 / 0.5394) * Math.Pow(gasSpecificGravity, 0.8539) * averageTemperatureR * pipeLength * zFactor;
        double pressureSquared = inletPressure * inletPressure - term;

        if (pressureSquared < 0)
            throw new PhysicsConstraintException("Calculated outlet pressure is negative. Flow rate too high for given conditions.");

        return Math.Sqrt(pressureSquared);
    }

    /// <summary>
    /// Calculates inlet pressure given flow rate using Panhandle A equation.
    /// </summary>
    public static double InletPressurePanhandleA(
        double gasRate,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = PanhandleAEfficiency)
    {
        Validate.That(outletPressure, "outletPressure").IsPositive();
        Validate.That(gasRate, "gasRate").IsNonNegative();
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        Validate.That(pipeLength, "pipeLength").IsPositive();
        Validate.That(gasSpecificGravity, "gasSpecificGravity").IsPositive();
        Validate.That(zFactor, "zFactor").IsPositive();
        ValidateEfficiency(efficiency);

        if (gasRate == 0)
            return outletPressure;

        double averageTemperatureR = averageTemperature + 459.67;
        double effectiveCoeff = efficiency * PanhandleACoefficient;

        // Same term as OutletPressurePanhandleA, added to the outlet pressure squared.
        double term = Math.Pow(gasRate / (effectiveCoeff * Math.Pow(pipeDiameter, 2.6182)), 1.0 / 0.5394) * Math.Pow(gasSpecificGravity, 0.8539) * averageTemperatureR * pipeLength * zFactor;
        return Math.Sqrt(outletPressure * outletPressure + term);
    }

    /// <summary>
    /// Calculates gas flow rate using Panhandle B equation.
    /// </summary>
    public static double FlowRatePanhandleB(
        double inletPressure,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = PanhandleBEfficiency)
    {
        ValidateInputs(inletPressure, outletPressure, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        ValidateEfficiency(efficiency);

        double averageTemperatureR = averageTemperature + 459.67;
        double pressureDiff = inletPressure * inletPressure - outletPressure * outletPressure;

        if (pressureDiff <= 0)
            return 0;

        // Panhandle B uses 0.961 on specific gravity, 0.51 on the ratio and 2.53 on diameter, with
        // PanhandleBEfficiency (0.95) as the default multiplier.
        double divisor = Math.Pow(gasSpecificGravity, 0.961) * averageTemperatureR * pipeLength * zFactor;
        double flowRate = efficiency * PanhandleBCoefficient * Math.Pow(pressureDiff / divisor, 0.51) * Math.Pow(pipeDiameter, 2.53);

        return flowRate;
    }

    /// <summary>
    /// Calculates outlet pressure given flow rate using Panhandle B equation.
    /// </summary>
    public static double OutletPressurePanhandleB(
        double gasRate,
        double inletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = PanhandleBEfficiency)
    {
        ValidateInputs(inletPressure, 0, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        Validate.That(gasRate, "gasRate").IsNonNegative();
        ValidateEfficiency(efficiency);

        if (gasRate == 0)
            return inletPressure;

        double averageTemperatureR = averageTemperature + 459.67;
        double effectiveCoeff = efficiency * PanhandleBCoefficient;

        // Inverse of FlowRatePanhandleB, using the exponent 1/0.51 (about 1.961) on the rate
        // ratio.
        double term = Math.Pow(gasRate / (effectiveCoeff * Math.Pow(pipeDiameter, 2.53)), 1.0 / 0.51) * Math.Pow(gasSpecificGravity, 0.961) * averageTemperatureR * pipeLength * zFactor;
        double pressureSquared = inletPressure * inletPressure - term;

        if (pressureSquared < 0)
            throw new PhysicsConstraintException("Calculated outlet pressure is negative. Flow rate too high for given conditions.");

        return Math.Sqrt(pressureSquared);
    }

    /// <summary>
    /// Calculates inlet pressure given flow rate using Panhandle B equation.
    /// </summary>
    public static double InletPressurePanhandleB(
        double gasRate,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double efficiency = PanhandleBEfficiency)
    {
        Validate.That(outletPressure, "outletPressure").IsPositive();
        Validate.That(gasRate, "gasRate").IsNonNegative();
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        Validate.That(pipeLength, "pipeLength").IsPositive();
        Validate.That(gasSpecificGravity, "gasSpecificGravity").IsPositive();
        Validate.That(zFactor, "zFactor").IsPositive();
        ValidateEfficiency(efficiency);

        if (gasRate == 0)
            return outletPressure;

        double averageTemperatureR = averageTemperature + 459.67;
        double effectiveCoeff = efficiency * PanhandleBCoefficient;

        // Same term as OutletPressurePanhandleB, added rather than subtracted, so no negativity
        // check follows.
        double term = Math.Pow(gasRate / (effectiveCoeff * Math.Pow(pipeDiameter, 2.53)), 1.0 / 0.51) * Math.Pow(gasSpecificGravity, 0.961) * averageTemperatureR * pipeLength * zFactor;
        return Math.Sqrt(outletPressure * outletPressure + term);
    }

    /// <summary>
    /// Calculates gas flow rate using AGA equation.
    /// </summary>
    public static double FlowRateAGA(
        double inletPressure,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor,
        double transmissionFactor,
        double efficiency = OrdinaryFlowEfficiency)
    {
        ValidateInputs(inletPressure, outletPressure, pipeDiameter, pipeLength, gasSpecificGravity, averageTemperature, zFactor);
        // The transmission factor takes the place of a friction factor; AGATransmissionFactor or
        // AGATransmissionFactorRoughPipe can supply it.
        Validate.That(transmissionFactor, "transmissionFactor").IsPositive();
        ValidateEfficiency(efficiency);

        double averageTemperatureR = averageTemperature + 459.67;
        double pressureDiff = inletPressure * inletPressure - outletPressure * outletPressure;

        if (pressureDiff <= 0)
            return 0;

        double numerator = pressureDiff * Math.Pow(pipeDiameter, 5);
        double denominator = gasSpecificGravity * averageTemperatureR * pipeLength * zFactor;
        // With F = 2/√f, AGACoefficient·F equals GeneralFlowCoefficient/√f. The result therefore
        // matches FlowRate called with that same friction factor.
        return efficiency * AGACoefficient * transmissionFactor * Math.Sqrt(numerator / denominator);
    }

    /// <summary>
    /// Calculates AGA transmission factor from Moody friction factor.
    /// </summary>
    public static double AGATransmissionFactor(double frictionFactor)
    {
        ValidateFrictionFactor(frictionFactor);
        // Example: f = 0.01 gives 2 / 0.1 = 20.
        return 2.0 / Math.Sqrt(frictionFactor);
    }

    /// <summary>
    /// Calculates AGA transmission factor for rough pipe using absolute roughness.
    /// </summary>
    public static double AGATransmissionFactorRoughPipe(double pipeDiameter, double absoluteRoughness)
    {
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        // The roughness, given in inches, is checked against the absolute-roughness bounds first
        // and then for positivity, which guards the division inside the logarithm.
        LengthBounds.AbsoluteRoughness.Validate(Length.FromInches(absoluteRoughness), "Length.FromInches(absoluteRoughness)");
        Validate.That(absoluteRoughness, "absoluteRoughness").IsPositive();
        // Depends only on the diameter-to-roughness ratio, not on Reynolds number. For example, a
        // 10 inch pipe with 0.0037 inch roughness gives 3.7·10/0.0037 = 10,000, log10 of 4, and a
        // factor of 16.
        return 4.0 * Math.Log10(3.7 * pipeDiameter / absoluteRoughness);
    }

    /// <summary>
    /// Calculates Reynolds number for gas flow.
    /// </summary>
    public static double ReynoldsNumber(double gasRate, double pipeDiameter, double gasSpecificGravity, double gasViscosity)
    {
        Validate.That(gasRate, "gasRate").IsNonNegative();
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        Validate.That(gasSpecificGravity, "gasSpecificGravity").IsPositive();
        Validate.That(gasViscosity, "gasViscosity").IsPositive();

        if (gasRate == 0)
            return 0;

        // Linear in rate and gravity, inverse in diameter and viscosity: 1000 MSCFD, gravity 0.6,
        // 10 inch and viscosity 0.012 give 20.09·1000·0.6/(10·0.012) = 100,450.
        return 20.09 * gasRate * gasSpecificGravity / (pipeDiameter * gasViscosity);
    }

    /// <summary>
    /// Calculates Moody friction factor using Chen correlation.
    /// </summary>
    public static double FrictionFactor(double reynoldsNumber, double relativeRoughness)
    {
        // Fixes the Chen correlation on the shared liquid-line routine. Pair it with
        // ReynoldsNumber to produce the f used by FlowRate or AGATransmissionFactor.
        return LiquidPipeline.FrictionFactor(reynoldsNumber, relativeRoughness, FrictionCorrelation.Chen);
    }

    /// <summary>
    /// Calculates gas velocity in pipe.
    /// </summary>
    public static double Velocity(double gasRate, double pipeDiameter, double pressure, double temperature, double zFactor)
    {
        Validate.That(gasRate, "gasRate").IsNonNegative();
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        Validate.That(pressure, "pressure").IsPositive();
        Validate.That(zFactor, "zFactor").IsPositive();

        if (gasRate == 0)
            return 0;

        double temperatureR = temperature + 459.67;
        // The diameter is converted from inches to feet before squaring, so a 12 inch pipe gives
        // π/4, about 0.785 ft².
        double areaSqFt = (Math.PI / 4.0) * Math.Pow(pipeDiameter / 12, 2);
        // MSCFD × 1000 gives scf per day. Scaling by standard-over-actual pressure,
        // actual-over-standard temperature and Z gives actual ft³ per day, and dividing by 86,400
        // s and the area yields ft/s. At 14.7 psia, 520 R and Z = 1, all three factors are 1.
        return gasRate * ScfPerMscf * (StandardPressurePsia / pressure) * (temperatureR / StandardTempR) * zFactor / 86400 / areaSqFt;
    }

    /// <summary>
    /// Calculates erosional velocity for gas.
    /// </summary>
    public static double ErosionalVelocity(double gasDensity, double cFactor = 100)
    {
        Validate.That(gasDensity, "gasDensity").IsPositive();
        // Example: a cFactor of 100 and a density of 4 give 100 / 2 = 50; raising cFactor raises
        // the allowed velocity proportionally.
        return cFactor / Math.Sqrt(gasDensity);
    }

    /// <summary>
    /// Calculates gas density.
    /// </summary>
    public static double GasDensity(double pressure, double temperature, double gasSpecificGravity, double zFactor)
    {
        Validate.That(pressure, "pressure").IsPositive();
        Validate.That(gasSpecificGravity, "gasSpecificGravity").IsPositive();
        Validate.That(zFactor, "zFactor").IsPositive();

        double temperatureR = temperature + 459.67;
        // Molecular weight scales with specific gravity: a gravity of 0.6 gives 28.97·0.6 = 17.38.
        double molecularWeight = 28.97 * gasSpecificGravity;
        // Example: 1000 psia, gravity 0.6, Z = 0.9 and 60°F give 1000·17.38 / (0.9·10.73·519.67) ≈
        // 3.46.
        return pressure * molecularWeight / (zFactor * 10.73 * temperatureR);
    }

    /// <summary>
    /// Recommends appropriate gas flow equation based on pipeline conditions.
    /// </summary>
    public static GasFlowEquation RecommendEquation(double pipeDiameter, double averagePressure, double reynoldsNumber)
    {
        // Rules are tested in order and the first match wins, and none of the inputs are
        // validated. A 30 inch line at 1200 psia gives PanhandleB when Re is 5e6, but Weymouth
        // when Re is 3e6.
        if (pipeDiameter > 24 && averagePressure > 1000 && reynoldsNumber > 4e6)
            return GasFlowEquation.PanhandleB;

        if (pipeDiameter > 12 && averagePressure > 500)
            return GasFlowEquation.Weymouth;

        // Reached only when both earlier rules fail. A 10 inch line at 800 psia with Re 6e6 gives
        // PanhandleA, whereas the same case at 16 inch has already returned Weymouth.
        if (averagePressure >= 100 && averagePressure <= 1000 && reynoldsNumber >= 5e6 && reynoldsNumber <= 11e6)
            return GasFlowEquation.PanhandleA;

        // Anything matching no rule, including small low-pressure lines, falls back to the general
        // equation, which needs an explicit friction factor.
        return GasFlowEquation.General;
    }

    /// <summary>
    /// Calculates average pressure for compressible flow.
    /// </summary>
    public static double AveragePressure(double inletPressure, double outletPressure)
    {
        Validate.That(inletPressure, "inletPressure").IsPositive();
        Validate.That(outletPressure, "outletPressure").IsNonNegative();

        // With a zero outlet the result is two thirds of the inlet pressure, so 1000 psia gives
        // about 666.7.
        if (outletPressure == 0)
            return inletPressure * 2.0 / 3.0;

        // Example: 1000 and 500 psia give 2/3·(1500 − 500,000/1500) = 2/3·1166.67 ≈ 777.8, which
        // is above the arithmetic mean of 750.
        return 2.0 / 3.0 * (inletPressure + outletPressure - (inletPressure * outletPressure) / (inletPressure + outletPressure));
    }

    // Validation Methods

    /// <summary>
    /// Validates standard gas flow inputs.
    /// </summary>
    private static void ValidateInputs(
        double inletPressure,
        double outletPressure,
        double pipeDiameter,
        double pipeLength,
        double gasSpecificGravity,
        double averageTemperature,
        double zFactor)
    {
        // Callers solving for the outlet pressure pass 0 here, which satisfies the non-negative
        // check and makes the direction test below do nothing.
        Validate.That(inletPressure, "inletPressure").IsPositive();
        Validate.That(outletPressure, "outletPressure").IsNonNegative();
        Validate.That(pipeDiameter, "pipeDiameter").IsPositive();
        Validate.That(pipeLength, "pipeLength").IsPositive();
        Validate.That(gasSpecificGravity, "gasSpecificGravity").IsPositive();
        Validate.That(zFactor, "zFactor").IsPositive();

        // For directional flow equations, require outlet < inlet
        if (outletPressure > 0 && outletPressure >= inletPressure)
            throw new ArgumentException("Outlet pressure must be less than inlet pressure for forward flow.");
    }

    /// <summary>
    /// Validates efficiency range.
    /// </summary>
    private static void ValidateEfficiency(double efficiency)
    {
        // The allowed range comes from EfficiencyBounds.Pipeline, and every equation multiplies
        // its rate by this value.
        EfficiencyBounds.Pipeline.Validate(efficiency, "efficiency");
    }

    /// <summary>
    /// Validates Moody friction factor range (must be positive).
    /// </summary>
    private static void ValidateFrictionFactor(double frictionFactor)
    {
        // The bounds check runs first. The explicit check below still rejects zero or negative
        // values, which would divide by zero or take a root of a negative number in FlowRate and
        // AGATransmissionFactor.
        FrictionFactorBounds.Moody.Validate(frictionFactor, "frictionFactor");

        if (frictionFactor <= 0)
            throw new ArgumentOutOfRangeException(
                nameof(frictionFactor),
                frictionFactor,
                "Moody Friction Factor must be positive (q ∝ 1/√f). Got: " + frictionFactor);
    }
}
