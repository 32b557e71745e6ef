using MathNet.Numerics.Integration;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Adaptive Gauss-Kronrod quadrature for rate curves that have no closed-form cumulative. The
/// rule never evaluates the interval ends, so an integrable singularity at t = 0 is allowed.
/// </summary>
public static class DeclineQuadrature
{
    private const double RelativeTolerance = 1e-10;
    private const int MaximumDepth = 20;

    /// <summary>
    /// Integral of <paramref name="f"/> from 0 to <paramref name="upper"/>.
    /// </summary>
    public static double Integrate(Func<double, double> f, double upper) => Integrate(f, 0.0, upper);

    /// <summary>
    /// Integral of <paramref name="f"/> from <paramref name="lower"/> to <paramref name="upper"/>.
    /// </summary>
    public static double Integrate(Func<double, double> f, double lower, double upper)
    {
        if (upper <= lower)
            return 0.0;
        return GaussKronrodRule.Integrate(f, lower, upper, out _, out _, RelativeTolerance, MaximumDepth, 15);
    }
}
