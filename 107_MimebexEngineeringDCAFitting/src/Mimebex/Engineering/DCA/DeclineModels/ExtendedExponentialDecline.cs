using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Extended exponential decline (Zhang et al., 2016): q = q0·exp(-β(t)·t) with a decline
/// constant β(t) = βL + βE·exp(-t^n) that moves from βL + βE at early time to the terminal βL.
/// Parameters are [q0, βL, βE, n].
/// </summary>
public class ExtendedExponentialDecline : DeclineModelBase
{
    public double Q0 => Parameters[0];

    public double BetaL => Parameters[1];

    public double BetaE => Parameters[2];

    public double N => Parameters[3];

    public ExtendedExponentialDecline(double q0, double betaL, double betaE, double n)
        : base([q0, betaL, betaE, n])
    {
        DeclineBounds.Rate.Validate(q0, nameof(q0));
        DeclineBounds.DeclineRate.Validate(betaL, nameof(betaL));
        DeclineBounds.DeclineRate.Validate(betaE, nameof(betaE));
        DeclineBounds.Exponent.Validate(n, nameof(n));
    }

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        return Q0 * Math.Exp(-(BetaL + BetaE * Math.Exp(-Math.Pow(time, N))) * time);
    }

    /// <summary>
    /// D(t) = -d ln q/dt = βL + βE·exp(-t^n)·(1 - n·t^n).
    /// </summary>
    public override double DeclineRate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        double tn = Math.Pow(time, N);
        return BetaL + BetaE * Math.Exp(-tn) * (1 - N * tn);
    }

    /// <summary>
    /// Terminal-decline estimate of the ultimate recovery, q0/βL: the cumulative of an exponential
    /// at the late-time constant from q0. Example: q0 100 per day, βL 0.01 per day gives 10,000.
    /// </summary>
    public double EUR() => Q0 / BetaL;

    public override string GetParameters() => $"Q0 = {Q0}, BetaL = {BetaL}, BetaE = {BetaE}, N = {N}";
}
