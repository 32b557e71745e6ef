namespace Mimebex.Engineering.FA;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

/// <summary>
/// Hydrate thermodynamics and inhibitor injection.
/// </summary>
public static class Hydrate
{
    /// <summary>
    /// Hammerschmidt constant for methanol, used with weight percent to give a depression in °F.
    /// </summary>
    public const double HammerschmidtConstantMethanol = 2335.0;

    /// <summary>
    /// Hammerschmidt constant for MEG, used with weight percent to give a depression in °F.
    /// </summary>
    public const double HammerschmidtConstantMeg = 2700.0;

    public const double MolecularWeightMethanol = 32.04;

    public const double MolecularWeightMeg = 62.07;

    /// <summary>
    /// Calculates hydrate equilibrium temperature using Katz correlation.
    /// </summary>
    /// <param name="pressure">Pressure in psia.</param>
    /// <param name="gasSpecificGravity">Gas specific gravity (air=1).</param>
    /// <returns>Hydrate equilibrium temperature in °F.</returns>
    public static double EquilibriumTemperature(double pressure, double gasSpecificGravity)
    {
        // Both natural logs below need strictly positive arguments, so the inputs are validated
        // first.
        ValidateEquilibriumInputs(pressure, gasSpecificGravity);
        var pressureLn = System.Math.Log(pressure);
        var specificGravityLn = System.Math.Log(gasSpecificGravity);

        // Worked example: at 1000 psia and a gravity of 1, ln SG = 0, so T = 13.47·ln 1000 − 20.35
        // ≈ 72.7 °F.
        return 13.47 * pressureLn + 34.27 * specificGravityLn - 1.675 * pressureLn * specificGravityLn - 20.35;
    }

    /// <summary>
    /// Calculates hydrate dissociation pressure (Katz correlation, inverse).
    /// </summary>
    public static double EquilibriumPressure(double temperature, double gasSpecificGravity)
    {
        if (double.IsNaN(temperature) || double.IsInfinity(temperature))
        {
            throw new System.ArgumentException("Temperature must be finite.", nameof(temperature));
        }

        GravityBounds.Gas.Validate(gasSpecificGravity, nameof(gasSpecificGravity));

        var lnSg = System.Math.Log(gasSpecificGravity);
        // Algebraic inverse of the Katz fit, solved for ln P. The round trip of 72.7 °F at a
        // gravity of 1 gives exp(93.05/13.47) ≈ 1000 psia.
        return System.Math.Exp((temperature - 34.27 * lnSg + 20.35) / (13.47 - 1.675 * lnSg));
    }

    /// <summary>
    /// Calculates hydrate equilibrium pressure using Ostergaard formula.
    /// </summary>
    /// <param name="temperature">Temperature in °F.</param>
    /// <param name="hydrateFormerGravity">Hydrate former gravity (air = 1).</param>
    /// <param name="nonFormerRatio">Non-former ratio Fm.</param>
    /// <returns>Equilibrium pressure in psia.</returns>
    public static double EquilibriumPressureByOstergaard(
        double temperature,
        double hydrateFormerGravity,
        double nonFormerRatio)
    {
        if (double.IsNaN(temperature) || double.IsInfinity(temperature))
        {
            throw new System.ArgumentException("Temperature must be finite.", nameof(temperature));
        }

        GravityBounds.Gas.Validate(hydrateFormerGravity, nameof(hydrateFormerGravity));
        // Fm = 0 is accepted and drops every Fm term from a and b.
        if (!double.IsFinite(nonFormerRatio) || nonFormerRatio < 0)
        {
            throw new System.ArgumentException("Non-former ratio Fm must be finite and non-negative.", nameof(nonFormerRatio));
        }

        // The exponent uses absolute temperature in Rankine.
        var t = temperature + 459.67;
        var fm = nonFormerRatio;
        var a = (0.00250744 / System.Math.Pow(hydrateFormerGravity + 0.46852, 3.0)) + (0.01214644 * fm) - (0.0004676111 * fm * fm) + 0.0720122;
        var b = (0.00036625 / System.Math.Pow(hydrateFormerGravity - 0.485054, 3.0)) - (5.44376 * fm) + (0.00389 * fm * fm) - 29.9351;

        // The exponential yields kPa, and 0.1450377 psi per kPa converts it to psia.
        return 0.1450377 * System.Math.Exp((a * t) + b);
    }

    /// <summary>
    /// Validates pressure and gas gravity for the Katz correlation.
    /// </summary>
    private static void ValidateEquilibriumInputs(double pressure, double gasSpecificGravity)
    {
        // The IsFinite check also rejects NaN and infinities, which the <= 0 test alone would let
        // through.
        if (!double.IsFinite(pressure) || pressure <= 0)
        {
            throw new System.ArgumentException("Pressure must be positive.", nameof(pressure));
        }

        GravityBounds.Gas.Validate(gasSpecificGravity, nameof(gasSpecificGravity));
    }

    /// <summary>
    /// Calculates temperature depression from inhibitor.
    /// </summary>
    /// <param name="inhibitorConcentration">Concentration in weight % (0-100).</param>
    /// <param name="molecularWeight">Molecular weight of inhibitor.</param>
    /// <param name="hammerschmidtConstant">Hammerschmidt constant (K).</param>
    /// <returns>Temperature depression in °F.</returns>
    public static double TemperatureDepression(
        double inhibitorConcentration,
        double molecularWeight,
        double hammerschmidtConstant)
    {
        FaBounds.InhibitorConcentration.Validate(inhibitorConcentration, nameof(inhibitorConcentration));

        if (molecularWeight <= 0)
        {
            throw new System.ArgumentException("Molecular weight must be positive.", nameof(molecularWeight));
        }

        if (hammerschmidtConstant <= 0)
        {
            throw new System.ArgumentException("Hammerschmidt constant must be positive.", nameof(hammerschmidtConstant));
        }

        // Zero concentration returns 0 directly, which is the same value the formula gives.
        if (inhibitorConcentration == 0)
        {
            return 0.0;
        }

        // ΔT = K·W / (M·(100 − W)), e.g. 20 wt% methanol gives 2335·20/(32.04·80) ≈ 18.2 °F. The
        // result grows without limit as W approaches 100, so the concentration bounds set how
        // close it may get.
        return hammerschmidtConstant * inhibitorConcentration / (molecularWeight * (100.0 - inhibitorConcentration));
    }

    /// <summary>
    /// Calculates temperature depression for methanol.
    /// </summary>
    public static double TemperatureDepressionMethanol(double methanolConcentration)
    {
        return TemperatureDepression(methanolConcentration, MolecularWeightMethanol, HammerschmidtConstantMethanol);
    }

    /// <summary>
    /// Calculates temperature depression for MEG.
    /// </summary>
    public static double TemperatureDepressionMeg(double megConcentration)
    {
        return TemperatureDepression(megConcentration, MolecularWeightMeg, HammerschmidtConstantMeg);
    }

    /// <summary>
    /// Calculates required inhibitor concentration for target depression.
    /// </summary>
    public static double RequiredConcentration(
        double targetDepression,
        double molecularWeight,
        double hammerschmidtConstant)
    {
        if (targetDepression < 0)
        {
            throw new System.ArgumentException("Target depression cannot be negative.", nameof(targetDepression));
        }

        if (molecularWeight <= 0)
        {
            throw new System.ArgumentException("Molecular weight must be positive.", nameof(molecularWeight));
        }

        if (hammerschmidtConstant <= 0)
        {
            throw new System.ArgumentException("Hammerschmidt constant must be positive.", nameof(hammerschmidtConstant));
        }

        if (targetDepression == 0)
        {
            return 0.0;
        }

        // Inverse of the depression formula: W = 100·M·ΔT/(K + M·ΔT). For example, 18.2 °F with
        // methanol gives about 20 wt%. W stays below 100 for positive inputs, but a target whose W
        // falls outside the concentration bounds throws.
        var w = 100.0 * molecularWeight * targetDepression / (hammerschmidtConstant + molecularWeight * targetDepression);
        FaBounds.InhibitorConcentration.Validate(w, nameof(w));
        return w;
    }

    /// <summary>
    /// Calculates required methanol concentration.
    /// </summary>
    public static double RequiredMethanolConcentration(double targetDepression)
    {
        return RequiredConcentration(targetDepression, MolecularWeightMethanol, HammerschmidtConstantMethanol);
    }

    /// <summary>
    /// Calculates required MEG concentration.
    /// </summary>
    public static double RequiredMegConcentration(double targetDepression)
    {
        return RequiredConcentration(targetDepression, MolecularWeightMeg, HammerschmidtConstantMeg);
    }

    /// <summary>
    /// Calculates subcooling below the hydrate equilibrium temperature.
    /// </summary>
    public static double Subcooling(double hydrateEquilibriumTemp, double operatingTemp)
    {
        TemperatureBounds.Any.Validate(Temperature.FromDegF(hydrateEquilibriumTemp), nameof(hydrateEquilibriumTemp));
        TemperatureBounds.Any.Validate(Temperature.FromDegF(operatingTemp), nameof(operatingTemp));
        // A positive result means the operating temperature is below hydrate equilibrium.
        return hydrateEquilibriumTemp - operatingTemp;
    }

    /// <summary>
    /// Calculates required depression with safety margin.
    /// </summary>
    public static double RequiredDepression(double subcooling, double safetyMargin)
    {
        FaBounds.SafetyMargin.Validate(safetyMargin, nameof(safetyMargin));

        // With no subcooling no inhibitor is needed, and the margin is not added. Otherwise, e.g.,
        // 10 °F plus a 5 °F margin gives 15 °F.
        if (subcooling <= 0)
        {
            return 0.0;
        }

        return subcooling + safetyMargin;
    }

    /// <summary>
    /// Calculates methanol injection rate.
    /// </summary>
    /// <param name="waterRate">Water production rate in bbl/d.</param>
    /// <param name="targetConcentration">Target methanol concentration in weight %.</param>
    /// <returns>Methanol injection rate in gal/d.</returns>
    public static double MethanolInjectionRate(double waterRate, double targetConcentration)
    {
        FlowRateBounds.Liquid.Validate(FlowRate.FromBblPerD(waterRate), nameof(waterRate));
        FaBounds.InhibitorConcentration.Validate(targetConcentration, nameof(targetConcentration));

        // Either input being zero returns 0 before the ratio is formed.
        if (waterRate == 0 || targetConcentration == 0)
        {
            return 0.0;
        }

        // W/(100 − W) is the inhibitor-to-water weight ratio, e.g. 20 wt% gives 0.25.
        var molesWater = targetConcentration / (100.0 - targetConcentration);
        // 42 gal per bbl gives gal/d, and the total is divided by 0.79. For example, 100 bbl/d at
        // 20 wt% gives 100·42·0.25/0.79 ≈ 1329 gal/d.
        return waterRate * 42.0 * 1.0 * molesWater / 0.79;
    }

    /// <summary>
    /// Calculates MEG injection rate.
    /// </summary>
    public static double MegInjectionRate(double waterRate, double targetConcentration)
    {
        FlowRateBounds.Liquid.Validate(FlowRate.FromBblPerD(waterRate), nameof(waterRate));
        FaBounds.InhibitorConcentration.Validate(targetConcentration, nameof(targetConcentration));

        if (waterRate == 0 || targetConcentration == 0)
        {
            return 0.0;
        }

        var molesWater = targetConcentration / (100.0 - targetConcentration);
        // Same ratio as the methanol rate but divided by 1.11, so 100 bbl/d at 20 wt% gives about
        // 946.
        return waterRate * 42.0 * 1.0 * molesWater / 1.11;
    }
}
