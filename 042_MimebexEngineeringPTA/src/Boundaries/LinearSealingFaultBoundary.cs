/*
 * Models a single sealing fault at distance L as one image well: PwDb returns −½·Ei(−Ld²/td), with
 * the dimensionless distance computed once in the constructor. A static helper converts an
 * observed intersection time back to a fault distance.
 */
using System;
using MathFunctions = Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Boundaries;

public class LinearSealingFaultBoundary : BoundaryBase
{
    private readonly double _ld;

    public LinearSealingFaultBoundary(double rw, double l)
    {
        L = l;
        _ld = ToLd(rw, l);
    }

    public override string Name => "LinearSealingFault";

    public double L { get; }

    public static double DistanceFromIntersectionTime(
        double permeability,
        double intersectionTime,
        double porosity,
        double viscosity,
        double totalCompressibility)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(permeability);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(intersectionTime);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(porosity);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(viscosity);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(totalCompressibility);

        // Example: k = 100, t = 10 and φ·μ·ct = 2e-6 give √(0.148 / 2e-6) = √74000 ≈ 272.
        return Math.Sqrt(0.000148 * permeability * intersectionTime / (porosity * viscosity * totalCompressibility));
    }

    public override double PwDb(double td)
    {
        // Ei of a negative argument is negative, so this term is positive and adds to the pressure
        // drop.
        return -0.5 * MathFunctions.ExponentialIntegral.Evaluate(-_ld * _ld / td);
    }
}
