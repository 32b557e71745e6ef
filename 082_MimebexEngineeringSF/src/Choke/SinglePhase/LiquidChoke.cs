using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SF.Choke.SinglePhase;

/// <summary>
/// Liquid orifice/choke calculations.
/// </summary>
public static class LiquidChoke
{
    /// <summary>
    /// This coefficient pairs with BPD, inches, psi and lb/ft³. Rate ∝ Cd·d²·√(ΔP/ρ), and
    /// PressureDrop and ChokeDiameter invert this same expression.
    /// </summary>
    private const double FlowCoefficient = 8074.0;

    /// <summary>
    /// Conventional discharge coefficient for an orifice choke (thin-plate style).
    /// </summary>
    public const double DefaultCdOrifice = 0.62;

    /// <summary>
    /// Commonly quoted discharge coefficient for a Cd-nozzle choke.
    /// </summary>
    public const double DefaultCdNozzle = 0.95;

    /// <summary>Calculates liquid flow rate through a choke.</summary>
    /// <param name="chokeDiameter">Choke (orifice) diameter in inches.</param>
    /// <param name="pressureDrop">Pressure drop across the choke in psi.</param>
    /// <param name="fluidDensity">Fluid density in lb/ft³.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to 0.62.</param>
    /// <returns>Flow rate in BPD.</returns>
    public static double Rate(
        double chokeDiameter,
        double pressureDrop,
        double fluidDensity,
        double dischargeCoefficient = DefaultCdOrifice)
    {
        ValidateRateInputs(chokeDiameter, pressureDrop, fluidDensity, dischargeCoefficient);
        // Example: d = 0.5 in, ΔP = 100 psi, ρ = 62.4 lb/ft³ and Cd = 0.62 give
        // 8074·0.62·0.25·1.266 ≈ 1584 BPD.
        return FlowCoefficient * dischargeCoefficient * chokeDiameter * chokeDiameter * Math.Sqrt(pressureDrop / fluidDensity);
    }

    /// <summary>Calculates liquid flow rate with Reynolds-based discharge coefficient iteration.</summary>
    /// <param name="chokeDiameter">Choke (orifice) diameter in inches.</param>
    /// <param name="pipeDiameter">Pipe diameter in inches.</param>
    /// <param name="pressureDrop">Pressure drop across the choke in psi.</param>
    /// <param name="fluidDensity">Fluid density in lb/ft³.</param>
    /// <param name="viscosity">Dynamic viscosity in cP.</param>
    /// <returns>Flow rate in BPD.</returns>
    public static double RateNozzle(
        double chokeDiameter,
        double pipeDiameter,
        double pressureDrop,
        double fluidDensity,
        double viscosity)
    {
        ValidateNozzleInputs(chokeDiameter, pipeDiameter, pressureDrop, fluidDensity, viscosity);

        // The nozzle default is used only to get a first rate for the Reynolds number.
        double cd = DefaultCdNozzle;
        double initialRate = Rate(chokeDiameter, pressureDrop, fluidDensity, cd);

        // Fixed-point loop, because Re depends on rate and Cd depends on Re. It stops once the
        // rate changes by under 0.1%, and after 20 passes the last rate is returned without error.
        for (int i = 0; i < 20; i++)
        {
            double reynoldsNumber = CalculateReynoldsNumber(initialRate, chokeDiameter, fluidDensity, viscosity);
            // The correlation's Cd is not range-checked here, but Rate validates it against
            // DischargeCoefficientBounds.Any. A value outside those bounds therefore fails inside
            // Rate.
            double newCd = DischargeCoefficient(chokeDiameter, pipeDiameter, reynoldsNumber);
            double newRate = Rate(chokeDiameter, pressureDrop, fluidDensity, newCd);

            // initialRate is always positive here because every input was validated positive, so
            // the relative change is defined.
            if (Math.Abs(newRate - initialRate) / initialRate < 0.001)
            {
                return newRate;
            }

            initialRate = newRate;
            cd = newCd;
        }

        return initialRate;
    }

    /// <summary>Calculates required pressure drop for a given flow rate.</summary>
    /// <param name="chokeDiameter">Choke (orifice) diameter in inches.</param>
    /// <param name="flowRate">Liquid flow rate in BPD.</param>
    /// <param name="fluidDensity">Fluid density in lb/ft³.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to 0.62.</param>
    /// <returns>Pressure drop in psi.</returns>
    public static double PressureDrop(
        double chokeDiameter,
        double flowRate,
        double fluidDensity,
        double dischargeCoefficient = DefaultCdOrifice)
    {
        ValidatePressureDropInputs(chokeDiameter, flowRate, fluidDensity, dischargeCoefficient);

        double term = flowRate / (FlowCoefficient * dischargeCoefficient * chokeDiameter * chokeDiameter);
        // This is the inverse of Rate: 1584 BPD at d = 0.5 in, Cd = 0.62 and ρ = 62.4 gives back ≈
        // 100 psi.
        return fluidDensity * term * term;
    }

    /// <summary>Calculates pressure drop with Reynolds-based discharge coefficient.</summary>
    /// <param name="chokeDiameter">Choke (orifice) diameter in inches.</param>
    /// <param name="pipeDiameter">Pipe diameter in inches.</param>
    /// <param name="flowRate">Liquid flow rate in BPD.</param>
    /// <param name="fluidDensity">Fluid density in lb/ft³.</param>
    /// <param name="viscosity">Dynamic viscosity in cP.</param>
    /// <returns>Pressure drop in psi.</returns>
    public static double PressureDropNozzle(
        double chokeDiameter,
        double pipeDiameter,
        double flowRate,
        double fluidDensity,
        double viscosity)
    {
        // Here the shared positive check applies to the flow rate.
        ValidateNozzleInputs(chokeDiameter, pipeDiameter, flowRate, fluidDensity, viscosity);

        // With the rate given, Re and Cd follow directly, so no iteration is needed.
        double reynoldsNumber = CalculateReynoldsNumber(flowRate, chokeDiameter, fluidDensity, viscosity);
        double cd = DischargeCoefficient(chokeDiameter, pipeDiameter, reynoldsNumber);

        return PressureDrop(chokeDiameter, flowRate, fluidDensity, cd);
    }

    /// <summary>Calculates choke diameter for a given flow rate and pressure drop.</summary>
    /// <param name="flowRate">Liquid flow rate in BPD.</param>
    /// <param name="pressureDrop">Pressure drop across the choke in psi.</param>
    /// <param name="fluidDensity">Fluid density in lb/ft³.</param>
    /// <param name="dischargeCoefficient">Discharge coefficient (Cd). Defaults to 0.62.</param>
    /// <returns>Choke diameter in inches.</returns>
    public static double ChokeDiameter(
        double flowRate,
        double pressureDrop,
        double fluidDensity,
        double dischargeCoefficient = DefaultCdOrifice)
    {
        ValidateChokeDiameterInputs(flowRate, pressureDrop, fluidDensity, dischargeCoefficient);
        // This is Rate solved for d: d = √(q / (8074·Cd·√(ΔP/ρ))).
        return Math.Sqrt(flowRate / (FlowCoefficient * dischargeCoefficient * Math.Sqrt(pressureDrop / fluidDensity)));
    }

    /// <summary>Calculates discharge coefficient using a Reynolds-based correlation.</summary>
    /// <param name="chokeDiameter">Choke diameter in inches.</param>
    /// <param name="pipeDiameter">Pipe diameter in inches.</param>
    /// <param name="reynoldsNumber">Reynolds number (dimensionless).</param>
    /// <returns>Discharge coefficient Cd (unitless).</returns>
    public static double DischargeCoefficient(
        double chokeDiameter,
        double pipeDiameter,
        double reynoldsNumber)
    {
        if (chokeDiameter <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        }

        if (pipeDiameter <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pipeDiameter), "Pipe diameter must be positive.");
        }

        // The diameter ratio β must stay below 1 for the correlation.
        if (chokeDiameter >= pipeDiameter)
        {
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be less than pipe diameter.");
        }

        if (reynoldsNumber <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(reynoldsNumber), "Reynolds number must be positive.");
        }

        double beta = chokeDiameter / pipeDiameter;
        // Clamping at Re = 10,000 keeps the log term from going negative. Above that, Cd rises by
        // 0.025 per decade, e.g. Re = 10⁶ adds 0.05. For β = 0.5 the first two terms give 0.5 +
        // 0.3167/0.6598 ≈ 0.980.
        double clampedRe = Math.Max(reynoldsNumber, 10000);

        return beta
             + 0.3167 / Math.Pow(beta, 0.6)
             + 0.025 * (Math.Log10(clampedRe) - 4.0);
    }

    /// <summary>Calculates Reynolds number in a choke.</summary>
    /// <param name="flowRate">Liquid flow rate in BPD.</param>
    /// <param name="chokeDiameter">Choke diameter in inches.</param>
    /// <param name="fluidDensity">Fluid density in lb/ft³.</param>
    /// <param name="viscosity">Dynamic viscosity in cP.</param>
    /// <returns>Reynolds number (dimensionless).</returns>
    public static double CalculateReynoldsNumber(
        double flowRate,
        double chokeDiameter,
        double fluidDensity,
        double viscosity)
    {
        if (flowRate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(flowRate), "Flow rate must be positive.");
        }

        if (chokeDiameter <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        }

        if (fluidDensity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(fluidDensity), "Fluid density must be positive.");
        }

        if (viscosity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(viscosity), "Viscosity must be positive.");
        }

        // 5.615 ft³ per barrel over 86,400 s per day converts BPD to ft³/s.
        const double barrelsPerDayToFtPerSec = 5.615 / 86400.0;
        const double inchesToFeet = 1.0 / 12.0;
        // This factor converts a viscosity given in cP to lb/(ft·s).
        const double poiseToLbFtSec = 0.00067197;

        double flowRateFtPerSec = flowRate * barrelsPerDayToFtPerSec;
        double diameterFeet = chokeDiameter * inchesToFeet;
        double area = Math.PI / 4.0 * diameterFeet * diameterFeet;
        double velocity = flowRateFtPerSec / area;
        double viscosityLbFtSec = viscosity * poiseToLbFtSec;

        // All quantities are in lb, ft and s, so Re is dimensionless. Example: 1584 BPD of 62.4
        // lb/ft³ fluid through 0.5 in at 1 cP gives v ≈ 75.5 ft/s and Re ≈ 2.9×10⁵.
        return fluidDensity * velocity * diameterFeet / viscosityLbFtSec;
    }

    /// <summary>Converts API gravity to fluid density.</summary>
    /// <param name="apiGravity">API gravity in degrees.</param>
    /// <returns>Fluid density in lb/ft³.</returns>
    public static double ApiToDensity(double apiGravity)
    {
        // At −131.5 the denominator below is zero, and below −131.5 the density would turn
        // negative.
        if (apiGravity <= -131.5)
        {
            throw new ArgumentOutOfRangeException(nameof(apiGravity), "API gravity must be greater than -131.5.");
        }

        // Specific gravity 141.5/(API + 131.5) times 62.4 lb/ft³ for water. For example, 10 °API →
        // 62.4 lb/ft³ and 35 °API → 0.850·62.4 ≈ 53.0 lb/ft³.
        return (141.5 / (apiGravity + 131.5)) * 62.4;
    }

    private static void ValidateRateInputs(double chokeDiameter, double pressureDrop, double fluidDensity, double dischargeCoefficient)
    {
        if (chokeDiameter <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        }

        if (pressureDrop <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pressureDrop), "Pressure drop must be positive.");
        }

        if (fluidDensity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(fluidDensity), "Fluid density must be positive.");
        }

        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
    }

    private static void ValidatePressureDropInputs(double chokeDiameter, double flowRate, double fluidDensity, double dischargeCoefficient)
    {
        if (chokeDiameter <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        }

        if (flowRate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(flowRate), "Flow rate must be positive.");
        }

        if (fluidDensity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(fluidDensity), "Fluid density must be positive.");
        }

        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
    }

    private static void ValidateChokeDiameterInputs(double flowRate, double pressureDrop, double fluidDensity, double dischargeCoefficient)
    {
        if (flowRate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(flowRate), "Flow rate must be positive.");
        }

        if (pressureDrop <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pressureDrop), "Pressure drop must be positive.");
        }

        if (fluidDensity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(fluidDensity), "Fluid density must be positive.");
        }

        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient, nameof(dischargeCoefficient));
    }

    private static void ValidateNozzleInputs(
        double chokeDiameter,
        double pipeDiameter,
        double pressureOrRate,
        double fluidDensity,
        double viscosity)
    {
        if (chokeDiameter <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        }

        if (pipeDiameter <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pipeDiameter), "Pipe diameter must be positive.");
        }

        if (chokeDiameter >= pipeDiameter)
        {
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be less than pipe diameter.");
        }

        // This check is shared by RateNozzle (pressure drop) and PressureDropNozzle (flow rate).
        if (pressureOrRate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(pressureOrRate), "Pressure drop or flow rate must be positive.");
        }

        if (fluidDensity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(fluidDensity), "Fluid density must be positive.");
        }

        if (viscosity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(viscosity), "Viscosity must be positive.");
        }
    }
}
