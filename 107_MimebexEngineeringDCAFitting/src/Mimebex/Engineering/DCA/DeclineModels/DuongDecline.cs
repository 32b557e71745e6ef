using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Duong (2011) decline for fracture-dominated flow, with an asymptotic rate:
/// q = q1·t^-m·exp(a/(1 - m)·(t^(1-m) - 1)) + q∞. q1 is the rate at t = 1 (less q∞). Parameters
/// are [a, m, q1, q∞].
/// </summary>
public class DuongDecline : DeclineModelBase
{
    public double A => Parameters[0];

    public double M => Parameters[1];

    public double Q1 => Parameters[2];

    public double QInf => Parameters[3];

    public DuongDecline(double A, double M, double Q1, double QInf)
        : base([A, M, Q1, QInf])
    {
        DeclineBounds.Exponent.Validate(A, nameof(A));
        DeclineBounds.Exponent.Validate(M, nameof(M));
        DeclineBounds.Rate.Validate(Q1, nameof(Q1));
        DeclineBounds.Rate.Validate(QInf, nameof(QInf));
    }

    /// <summary>
    /// exp(a/(1 - m)·(t^(1-m) - 1)), which is t^a at m = 1.
    /// </summary>
    private double Growth(double time) => Math.Abs(1 - M) < Epsilon
        ? Math.Pow(time, A)
        : Math.Exp(A / (1 - M) * (Math.Pow(time, 1 - M) - 1));

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        // Example: at t = 1 the growth factor is 1, so q = q1 + q∞.
        return Q1 * Math.Pow(time, -M) * Growth(time) + QInf;
    }

    /// <summary>
    /// Np = (q1/a)·(G(t) - G(0)) + q∞·t, since d/dt G = a·t^-m·G. G(0) is exp(-a/(1 - m)) for
    /// m &lt; 1 and 0 for m ≥ 1.
    /// </summary>
    public override double Cumulative(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        if (A < Epsilon)
            return base.Cumulative(time);
        double g0 = M < 1 - Epsilon ? Math.Exp(-A / (1 - M)) : 0.0;
        double gt = time > 0 ? Growth(time) : g0;
        return Q1 / A * (gt - g0) + QInf * time;
    }

    public override string GetParameters() => $"A = {A}, M = {M}, Q1 = {Q1}, QInf = {QInf}";
}
