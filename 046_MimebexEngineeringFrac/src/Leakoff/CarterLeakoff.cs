using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Frac.Leakoff;

/// <summary>
/// Carter's leakoff model for fracturing fluid loss.
///
/// Formulas use oilfield units (ft, min, bbl, psi, cp).
/// </summary>
public static class CarterLeakoff
{
    /// <summary>
    /// 1 millidarcy in darcy, converting permeability from millidarcy to darcy.
    /// </summary>
    private const double DarcyPerMillidarcy = 0.001;
    /// <summary>
    /// Calculates instantaneous leakoff velocity at time t.
    /// </summary>
    /// <param name="C">Leakoff coefficient (ft/sqrt(min))</param>
    /// <param name="t">Pumping time (min)</param>
    /// <returns>Leakoff velocity (ft/min)</returns>
    public static double LeakoffVelocity(double C, double t)
    {
        // t is bounded by the pumping-time limits, which keeps sqrt(t) away from a zero divisor.
        ValidateLeakoffCoefficient(C);
        ValidateTime(t);

        return C / Math.Sqrt(t);
    }

    /// <summary>
    /// Calculates leakoff velocity at time t for a fracture face opened at time tau.
    /// </summary>
    /// <param name="C">Leakoff coefficient (ft/sqrt(min))</param>
    /// <param name="t">Current total time (min)</param>
    /// <param name="tau">Time at which the fracture face opened (min)</param>
    /// <returns>Leakoff velocity (ft/min)</returns>
    public static double LeakoffVelocityWithTau(double C, double t, double tau)
    {
        ValidateLeakoffCoefficient(C);
        // t must strictly exceed tau; equal times would divide by zero. tau itself is not
        // range-checked.
        if (t <= tau)
        {
            throw new ArgumentException("Current time must be greater than opening time", nameof(t));
        }

        return C / Math.Sqrt(t - tau);
    }

    /// <summary>
    /// Calculates cumulative leakoff volume (per unit area).
    /// </summary>
    /// <param name="C">Leakoff coefficient (ft/sqrt(min))</param>
    /// <param name="t">Pumping time (min)</param>
    /// <returns>Cumulative leakoff volume (ft^3/ft^2): q(t) = 2 * C * sqrt(t).</returns>
    public static double CumulativeLeakoff(double C, double t)
    {
        ValidateLeakoffCoefficient(C);
        ValidateTime(t);

        // For example, C = 0.002 ft/sqrt(min) at t = 100 min gives 2 * 0.002 * 10 = 0.04
        // ft^3/ft^2.
        return 2.0 * C * Math.Sqrt(t);
    }

    /// <summary>
    /// Calculates cumulative leakoff volume from leakoff coefficient and spurt loss.
    /// </summary>
    /// <param name="C">Leakoff coefficient (ft/sqrt(min))</param>
    /// <param name="Sp">Spurt loss (ft^3/ft^2)</param>
    /// <param name="t">Pumping time (min)</param>
    /// <returns>Cumulative leakoff volume (ft^3/ft^2): q(t) = S_p + 2 * C * sqrt(t).</returns>
    public static double CumulativeLeakoffWithSpurt(double C, double Sp, double t)
    {
        ValidateLeakoffCoefficient(C);
        ValidateSpurtLoss(Sp);
        ValidateTime(t);

        return Sp + 2.0 * C * Math.Sqrt(t);
    }

    /// <summary>
    /// Calculates total leakoff volume.
    /// </summary>
    /// <param name="C">Leakoff coefficient (ft/sqrt(min))</param>
    /// <param name="Sp">Spurt loss (ft^3/ft^2)</param>
    /// <param name="area">Fracture area (ft^2)</param>
    /// <param name="t">Pumping time (min)</param>
    /// <returns>Total leakoff volume (bbl)</returns>
    public static double TotalLeakoffVolume(double C, double Sp, double area, double t)
    {
        ValidateLeakoffCoefficient(C);
        ValidateSpurtLoss(Sp);
        ValidateArea(area);
        ValidateTime(t);

        // The inputs are validated again inside this call. The result is in ft^3/ft^2, so
        // multiplying by the area gives ft^3.
        var cumulativeLeakoff = CumulativeLeakoffWithSpurt(C, Sp, t);
        // For example, 0.04 ft^3/ft^2 over 100,000 ft^2 is 4,000 ft^3, or about 712 bbl.
        return area * cumulativeLeakoff / 5.6146; // Convert cubic feet to barrels
    }

    /// <summary>
    /// Estimates the viscosity-controlled leakoff coefficient.
    /// </summary>
    /// <param name="k">Reservoir permeability (millidarcy)</param>
    /// <param name="phi">Porosity (fraction)</param>
    /// <param name="deltaP">Pressure difference (delta-P) across fracture face (psi)</param>
    /// <param name="muFrac">Invaded-zone filtrate viscosity (centipoise)</param>
    /// <returns>Cv (ft/sqrt(min))</returns>
    public static double ViscosityControlledCoefficient(double k, double phi, double deltaP, double muFrac)
    {
        ValidatePermeability(k);
        ValidatePorosity(phi);
        ValidatePressureDrop(deltaP);
        ValidateViscosity(muFrac);

        var denominator = muFrac;
        // Permeability enters in darcy. For example, k = 1 md, phi = 0.1, deltaP = 1,000 psi and
        // mu = 1 cp give 0.0469 * sqrt(0.1), about 0.0148.
        var numerator = k * DarcyPerMillidarcy * phi * deltaP;
        return 0.0469 * Math.Sqrt(numerator / denominator);
    }

    /// <summary>
    /// Estimates the compressibility-controlled leakoff coefficient.
    /// </summary>
    /// <param name="k">Reservoir permeability (md)</param>
    /// <param name="phi">Porosity (fraction)</param>
    /// <param name="ct">Total compressibility (psi^-1)</param>
    /// <param name="deltaP">Pressure difference (delta-P) across fracture face (psi)</param>
    /// <param name="muRes">Formation-fluid viscosity (cp)</param>
    /// <returns>Cc (ft/sqrt(min))</returns>
    public static double CompressibilityControlledCoefficient(double k, double phi, double ct, double deltaP, double muRes)
    {
        ValidatePermeability(k);
        ValidatePorosity(phi);
        ValidateCompressibility(ct);
        ValidatePressureDrop(deltaP);
        ValidateViscosity(muRes);

        var denominator = muRes;
        var numerator = k * DarcyPerMillidarcy * phi * ct;
        // Here deltaP sits outside the square root, so the coefficient scales linearly with it.
        // For example, k = 1 md, phi = 0.1, ct = 1e-5 and mu = 1 cp at 1,000 psi give about
        // 0.00118.
        return 0.0374 * deltaP * Math.Sqrt(numerator / denominator);
    }

    /// <summary>
    /// Checks the wall-building coefficient, which must be non-negative.
    /// </summary>
    /// <param name="Cw">Wall-building coefficient (ft/sqrt(min))</param>
    /// <returns>Validated wall-building coefficient</returns>
    public static double WallBuildingCoefficient(double Cw)
    {
        // Only the lower bound is enforced; any non-negative value is returned unchanged.
        if (Cw < 0)
            throw new ArgumentOutOfRangeException(nameof(Cw), Cw, "Wall-building coefficient must be non-negative");
        return Cw;
    }

    /// <summary>
    /// Harmonic combination of leakoff mechanisms: 1 / Ct = 1 / Cw + 1 / Cv + 1 / Cc.
    /// </summary>
    /// <param name="Cv">Viscosity-controlled coefficient (ft/sqrt(min))</param>
    /// <param name="Cc">Compressibility-controlled coefficient (ft/sqrt(min))</param>
    /// <param name="Cw">Wall-building coefficient (ft/sqrt(min)); zero means no wall-building term</param>
    /// <returns>Combined leakoff coefficient Ct (ft/sqrt(min))</returns>
    public static double TotalCoefficient(double Cv, double Cc, double Cw)
    {
        ValidateLeakoffCoefficient(Cv);
        ValidateLeakoffCoefficient(Cc);
        if (Cw < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(Cw), Cw, "Wall-building coefficient must be non-negative");
        }

        // Zero is read as "no wall-building term" rather than as a zero coefficient. A literal 1/0
        // would become infinity and drive Ct to 0.
        if (Cw == 0.0)
        {
            // When Cw = 0 (no filter cake), use the harmonic combination: 1 / Ct = 1 / Cv + 1 / Cc.
            return 1.0 / (1.0 / Cv + 1.0 / Cc);
        }

        return 1.0 / (1.0 / Cw + 1.0 / Cv + 1.0 / Cc);
    }

    /// <summary>
    /// Harmonic leakoff law with no wall-building term.
    /// </summary>
    public static double TotalCoefficientNoWall(double Cv, double Cc)
    {
        ValidateLeakoffCoefficient(Cv);
        ValidateLeakoffCoefficient(Cc);
        return 1.0 / (1.0 / Cv + 1.0 / Cc);
    }

    /// <summary>
    /// Computes fluid efficiency from total volume and fracture volume.
    /// </summary>
    /// <param name="Vfrac">Volume in the opened fracture (cubic feet)</param>
    /// <param name="Vtotal">Total pumped volume (cubic feet)</param>
    /// <returns>Fluid efficiency eta = Vfrac / Vtotal (dimensionless)</returns>
    public static double FluidEfficiency(double Vfrac, double Vtotal)
    {
        // The fracture volume must be strictly positive, so the efficiency lies in (0, 1].
        if (Vfrac <= 0)
            throw new ArgumentOutOfRangeException(nameof(Vfrac), Vfrac, "Fracture volume must be positive");
        if (Vtotal <= 0)
            throw new ArgumentOutOfRangeException(nameof(Vtotal), Vtotal, "Total volume must be positive");
        if (Vfrac > Vtotal)
            throw new ArgumentException("Fracture volume cannot exceed total volume", nameof(Vfrac));

        return Vfrac / Vtotal;
    }

    /// <summary>
    /// Computes leakoff volume from volume balance: Vleak = Vtotal - Vfrac.
    /// </summary>
    /// <param name="Vtotal">Total pumped volume (cubic feet)</param>
    /// <param name="Vfrac">Volume in the opened fracture (cubic feet)</param>
    /// <returns>Leakoff volume (cubic feet)</returns>
    public static double LeakoffVolumeFromBalance(double Vtotal, double Vfrac)
    {
        if (Vtotal <= 0)
            throw new ArgumentOutOfRangeException(nameof(Vtotal), Vtotal, "Total volume must be positive");
        // Unlike FluidEfficiency, a zero fracture volume is accepted and returns all of Vtotal as
        // leakoff.
        if (Vfrac < 0)
            throw new ArgumentOutOfRangeException(nameof(Vfrac), Vfrac, "Fracture volume must be non-negative");
        if (Vfrac > Vtotal)
            throw new ArgumentException("Fracture volume cannot exceed total volume", nameof(Vfrac));

        return Vtotal - Vfrac;
    }

    private static void ValidateLeakoffCoefficient(double C)
    {
        FracBounds.LeakoffCoefficient.Validate(C, nameof(C));
    }

    private static void ValidateSpurtLoss(double Sp)
    {
        FracBounds.SpurtLoss.Validate(Sp, nameof(Sp));
    }

    private static void ValidateTime(double t)
    {
        TimeBounds.PumpingMinutes.Validate(t, nameof(t));
    }

    private static void ValidateArea(double area)
    {
        if (area <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(area), area, "Area must be positive");
        }
    }

    private static void ValidatePermeability(double k)
    {
        PermeabilityBounds.Positive.Validate(k, nameof(k));
    }

    private static void ValidatePorosity(double phi)
    {
        PorosityBounds.Positive.Validate(phi, nameof(phi));
    }

    private static void ValidateCompressibility(double ct)
    {
        CompressibilityBounds.Any.Validate(ct, nameof(ct));
    }

    private static void ValidatePressureDrop(double deltaP)
    {
        if (deltaP <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(deltaP), deltaP, "Pressure difference must be positive");
        }
    }

    private static void ValidateViscosity(double mu)
    {
        FracBounds.FluidViscosity.Validate(mu, nameof(mu));
    }
}
