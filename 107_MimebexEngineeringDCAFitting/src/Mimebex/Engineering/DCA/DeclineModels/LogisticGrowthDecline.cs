using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Logistic growth model (Clark et al., 2011): Np = K·t^n/(a + t^n), so
/// q = K·n·a·t^(n-1)/(a + t^n)². K is the carrying capacity (ultimate recovery) and a the value of
/// t^n at which Np = K/2. Parameters are [K, a, n].
/// </summary>
public class LogisticGrowthDecline : DeclineModelBase
{
    public double K => Parameters[0];

    public double A => Parameters[1];

    public double N => Parameters[2];

    public LogisticGrowthDecline(double K, double a, double n)
        : base([K, a, n])
    {
        DeclineBounds.Volume.Validate(K, nameof(K));
        DeclineBounds.TimePositive.Validate(a, nameof(a));
        DeclineBounds.Exponent.Validate(n, nameof(n));
    }

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        double tn = Math.Pow(time, N);
        // Example: K 1000, a 100, n 1 at t 100 gives 1000·100/200² = 2.5.
        return K * N * A * Math.Pow(time, N - 1) / ((A + tn) * (A + tn));
    }

    public override double Cumulative(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        double tn = Math.Pow(time, N);
        return K * tn / (A + tn);
    }

    /// <summary>
    /// D(t) = -d ln q/dt = (1 - n)/t + 2·n·t^(n-1)/(a + t^n).
    /// </summary>
    public override double DeclineRate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        return (1 - N) / time + 2 * N * Math.Pow(time, N - 1) / (A + Math.Pow(time, N));
    }

    /// <summary>
    /// Ultimate recovery as time grows without limit: the carrying capacity K.
    /// </summary>
    public double EUR() => K;

    public override string GetParameters() => $"K = {K}, A = {A}, N = {N}";
}
