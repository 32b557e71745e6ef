using MathNet.Numerics;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Stretched exponential production decline (Valko, 2009): q = qi·exp(-(t/τ)^n). Its cumulative
/// is (qi·τ/n)·γ(1/n, (t/τ)^n) with γ the lower incomplete gamma function. Parameters are
/// [qi, τ, n].
/// </summary>
public class StretchedExponentialDecline : DeclineModelBase
{
    public double Qi => Parameters[0];

    public double Tau => Parameters[1];

    public double N => Parameters[2];

    public StretchedExponentialDecline(double qi, double tau, double n)
        : base([qi, tau, n])
    {
        DeclineBounds.Rate.Validate(qi, nameof(qi));
        DeclineBounds.TimePositive.Validate(tau, nameof(tau));
        DeclineBounds.Exponent.Validate(n, nameof(n));
    }

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        return Qi * Math.Exp(-Math.Pow(time / Tau, N));
    }

    public override double Cumulative(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        // With n = 0 the rate is the constant qi/e and 1/n is undefined; the quadrature handles it.
        if (N < Epsilon)
            return base.Cumulative(time);
        // Example: n = 1 reduces to the exponential, qi·τ·(1 - exp(-t/τ)).
        return Qi * Tau / N * SpecialFunctions.GammaLowerIncomplete(1 / N, Math.Pow(time / Tau, N));
    }

    public override string GetParameters() => $"Qi = {Qi}, Tau = {Tau}, N = {N}";
}
