using System;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;
using MathNet.Numerics.RootFinding;

namespace Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;

/// <summary>
/// Mechanical critical point of the mixture treated as a pseudo one-component fluid: the
/// temperature at which <c>a_m(T) = (Ωa/Ωb)·R·T·b_m(T)</c>. The pressure follows as
/// <c>Ωb·R·T/b_m</c> and the molar volume from the equation's U parameter.
/// </summary>
public sealed class MechanicalCriticalPointSolver : ICriticalPointSolver
{
    private const double R = 8.314462618;

    private readonly int _maxIterations;

    /// <inheritdoc />
    public string Name => "Mechanical (pseudo one-component)";

    /// <inheritdoc />
    public CriticalPointKind Kind => CriticalPointKind.MechanicalCritical;

    /// <summary>Uses an iteration budget of 100.</summary>
    public MechanicalCriticalPointSolver() : this(maxIterations: 100)
    {
    }

    /// <summary>
    /// Configures the iteration budget of the temperature root search.
    /// </summary>
    public MechanicalCriticalPointSolver(int maxIterations)
    {
        _maxIterations = maxIterations;
    }

    /// <inheritdoc />
    public CriticalPointResult Calculate(CubicEoS eos, Mixture mixture)
    {
        eos.ValidateConsistentWith(mixture);

        var evaluations = 0;
        var omegaRatio = eos.Equation.OmegaA / eos.Equation.OmegaB;

        // Ωa/Ωb is fixed by the equation, not by the composition.
        double Residual(double t)
        {
            // Counts every residual, including the two endpoint probes.
            evaluations++;
            var bm = eos.Bm(t, mixture);
            return eos.Am(t, mixture) - omegaRatio * R * t * bm;
        }

        // The bracket spans 0.25 times the lowest Tc to 3 times the highest, then is clipped to
        // the EOS bounds; Tc of 190 K and 370 K give 47.5 K to 1110 K.
        var tMin = double.MaxValue;
        var tMax = 0.0;
        foreach (var component in mixture.Components)
        {
            tMin = Math.Min(tMin, 0.25 * component.Tc);
            tMax = Math.Max(tMax, 3 * component.Tc);
        }
        tMin = Math.Max(tMin, EosBounds.Temperature.Min);
        tMax = Math.Min(tMax, EosBounds.Temperature.Max);

        // Require a sign change across the bracket: the residual must be positive at the
        // low endpoint and negative at the high endpoint.
        var residualLow = Residual(tMin);
        var residualHigh = Residual(tMax);
        // Brent runs only on a positive-to-negative bracket; a reversed sign pattern is reported
        // as not converged.
        if (residualLow <= 0 || residualHigh >= 0
            || !Brent.TryFindRoot(Residual, tMin, tMax, accuracy: 1e-9, maxIterations: _maxIterations, out var temperature))
        {
            return CriticalPointResult.NotConverged(Kind, evaluations,
                $"{Name} (no root of am(T) = (Ωa/Ωb)·R·T·bm in the bracket)");
        }

        // b_m depends on temperature, so it is re-evaluated at the root.
        var bm = eos.Bm(temperature, mixture);
        var pressure = eos.Equation.OmegaB * R * temperature / bm;
        // Since RT/P = b_m/Ωb, this is v_c = b_m·(1/Ωb − U + 1)/3.
        var vc = (R * temperature / pressure - (eos.Equation.U - 1) * bm) / 3;

        return new CriticalPointResult(
            Tc: temperature,
            Pc: pressure,
            Kind: Kind,
            Vc: vc,
            Converged: true,
            Iterations: evaluations,
            Method: Name);
    }
}
