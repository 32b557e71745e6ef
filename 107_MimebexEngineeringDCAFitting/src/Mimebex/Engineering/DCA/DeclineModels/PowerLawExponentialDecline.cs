using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Power-law exponential decline (Ilk et al., 2008): q = q̂i·exp(-D∞·t - D̂i·t^n), so that
/// D(t) = D∞ + n·D̂i·t^(n-1). Parameters are [q̂i, D̂i, D∞, n]; D̂i is in 1/T^n.
/// </summary>
public class PowerLawExponentialDecline : DeclineModelBase
{
    public double Qi_intercept => Parameters[0];

    public double Di_intercept => Parameters[1];

    public double D_inf => Parameters[2];

    public double N => Parameters[3];

    public PowerLawExponentialDecline(double Qi, double Di, double D_inf, double n)
        : base([Qi, Di, D_inf, n])
    {
        DeclineBounds.Rate.Validate(Qi, nameof(Qi));
        DeclineBounds.DeclineRate.Validate(Di, nameof(Di));
        DeclineBounds.DeclineRate.Validate(D_inf, nameof(D_inf));
        DeclineBounds.Exponent.Validate(n, nameof(n));
        if (D_inf > Di)
        {
            throw new ArgumentOutOfRangeException(nameof(D_inf), D_inf, $"D_inf must not exceed Di ({Di}).");
        }
    }

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        // Example: q̂i 100, D∞ 0, D̂i 0.5, n 0.5 at t 4 gives 100·e^-1 ≈ 36.8.
        return Qi_intercept * Math.Exp(-D_inf * time - Di_intercept * Math.Pow(time, N));
    }

    public override string GetParameters() => $"Qi = {Qi_intercept}, Di = {Di_intercept}, D_inf = {D_inf}, n = {N}";
}
