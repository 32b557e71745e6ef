using Mimebex.Engineering.Core.Exceptions;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.AL.GL;

public static class Injection
{
    // Column gradient constant C = 0.01875, dp/dz = C·γg·p / (T·Z); p in psia,
    // z in feet, T in °R, yields gradient in psi/ft.
    public const double GasColumnConstant = 0.01875;

    /// <summary>
    /// Gas column gradient (psi/ft) at a given pressure, temperature, and z-factor.
    /// </summary>
    /// <param name="gasSpecificGravity">Gas specific gravity relative to air (γg).</param>
    /// <param name="averagePressure">Average pressure in psia.</param>
    /// <param name="averageTemperature">Average temperature in °R.</param>
    /// <param name="zFactor">Gas z-factor (compressibility, dimensionless).</param>
    public static double GasGradient(
        double gasSpecificGravity,
        double averagePressure,
        double averageTemperature,
        double zFactor)
    {
        // With γg 0.65, p 1000 psia, T 540 °R and Z 0.9 the gradient is
        // 0.01875·0.65·1000/(540·0.9) ≈ 0.0251 psi/ft.
        if (gasSpecificGravity <= 0)
        {
            throw new ArgumentException("Gas specific gravity must be positive.", nameof(gasSpecificGravity));
        }

        if (averagePressure <= 0)
        {
            throw new ArgumentException("Average pressure must be positive.", nameof(averagePressure));
        }

        if (averageTemperature <= 0)
        {
            throw new ArgumentException("Average temperature must be positive (°R).", nameof(averageTemperature));
        }

        if (zFactor <= 0)
        {
            throw new ArgumentException("Z factor must be positive.", nameof(zFactor));
        }

        double gradient = GasColumnConstant * gasSpecificGravity * averagePressure
            / (averageTemperature * zFactor);
        // Inputs that pass the positivity checks can still give a gradient outside
        // ValveBounds.GasColumnGradient, and that result is checked here.
        ValveBounds.GasColumnGradient.Validate(gradient, nameof(gradient));
        return gradient;
    }

    /// <summary>
    /// Injection pressure at a point down the gas column: surface pressure plus the
    /// gas-column pressure gain over depth.
    /// </summary>
    public static double PressureAtDepth(double surfacePressure, double depth, double gasGradient)
    {
        if (surfacePressure <= 0)
        {
            throw new ArgumentException("Surface pressure must be positive.", nameof(surfacePressure));
        }

        if (depth < 0)
        {
            throw new ArgumentException("Depth cannot be negative.", nameof(depth));
        }

        if (gasGradient < 0)
        {
            throw new ArgumentException("Gas gradient cannot be negative.", nameof(gasGradient));
        }

        // Zero depth returns the surface pressure unchanged. For example, 800 psia + 0.0226·6000
        // ft ≈ 935.6 psia.
        return surfacePressure + gasGradient * depth;
    }

    /// <summary>
    /// Surface injection pressure needed to reach a target pressure at depth, given
    /// the gas column gradient.
    /// </summary>
    public static double SurfacePressure(double depthPressure, double depth, double gasGradient)
    {
        if (depthPressure <= 0)
        {
            throw new ArgumentException("Depth pressure must be positive.", nameof(depthPressure));
        }

        if (depth < 0)
        {
            throw new ArgumentException("Depth cannot be negative.", nameof(depth));
        }

        if (gasGradient < 0)
        {
            throw new ArgumentException("Gas gradient cannot be negative.", nameof(gasGradient));
        }

        double surfacePressure = depthPressure - gasGradient * depth;
        // Bad inputs fail as ArgumentException, while a surface pressure that comes out
        // non-positive fails as PhysicsConstraintException.
        if (surfacePressure <= 0)
        {
            throw new PhysicsConstraintException("Calculated surface pressure is non-positive. Check input values.");
        }

        return surfacePressure;
    }

    /// <summary>
    /// Total gas-liquid ratio (scf/STB) given a formation GLR and injected gas rate.
    /// </summary>
    /// <param name="injectionRate">Injected gas rate (Mscf/d).</param>
    /// <param name="liquidRate">Produced liquid rate (STB/d); must be positive.</param>
    public static double TotalGlr(double formationGlr, double injectionRate, double liquidRate)
    {
        if (formationGlr < 0)
        {
            throw new ArgumentException("Formation GLR cannot be negative.", nameof(formationGlr));
        }

        if (injectionRate < 0)
        {
            throw new ArgumentException("Injection rate cannot be negative.", nameof(injectionRate));
        }

        if (liquidRate <= 0)
        {
            throw new ArgumentException("Liquid rate must be positive.", nameof(liquidRate));
        }

        // The factor 1000 turns Mscf/d into scf/d. For example, 300 + 500·1000/1000 = 800 scf/STB.
        return formationGlr + injectionRate * 1000.0 / liquidRate;
    }

    /// <summary>
    /// Injected gas rate (Mscf/d) required to lift a target total GLR.
    /// </summary>
    /// <param name="liquidRate">Produced liquid rate (STB/d); must be positive.</param>
    public static double RequiredInjectionRate(double targetGlr, double formationGlr, double liquidRate)
    {
        if (targetGlr < 0)
        {
            throw new ArgumentException("Target GLR cannot be negative.", nameof(targetGlr));
        }

        if (formationGlr < 0)
        {
            throw new ArgumentException("Formation GLR cannot be negative.", nameof(formationGlr));
        }

        if (targetGlr < formationGlr)
        {
            throw new ArgumentException("Target GLR must be >= formation GLR.", nameof(targetGlr));
        }

        if (liquidRate <= 0)
        {
            throw new ArgumentException("Liquid rate must be positive.", nameof(liquidRate));
        }

        // This is the inverse of TotalGlr, so (800 − 300)·1000/1000 = 500 Mscf/d. A target equal
        // to the formation GLR gives zero.
        return (targetGlr - formationGlr) * liquidRate / 1000.0;
    }
}
