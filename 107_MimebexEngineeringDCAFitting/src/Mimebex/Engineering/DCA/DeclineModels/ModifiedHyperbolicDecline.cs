using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// Modified hyperbolic decline (Robertson, 1988): Arps hyperbolic from qi until the instantaneous
/// decline Di/(1 + b·Di·t) falls to Dlim, then exponential at Dlim. Parameters are
/// [qi, Di, Dlim, b].
/// </summary>
public class ModifiedHyperbolicDecline : DeclineModelBase
{
    public double Qi => Parameters[0];

    public double Di => Parameters[1];

    public double Dlim => Parameters[2];

    public double B => Parameters[3];

    public ModifiedHyperbolicDecline(double qi, double di, double dlim, double b)
        : base([qi, di, dlim, b])
    {
        DeclineBounds.Rate.Validate(qi, nameof(qi));
        DeclineBounds.DeclineRate.Validate(di, nameof(di));
        DeclineBounds.DeclineRate.Validate(dlim, nameof(dlim));
        DeclineBounds.Exponent.Validate(b, nameof(b));
        if (dlim > di)
        {
            throw new ArgumentOutOfRangeException(nameof(dlim), dlim, $"Dlim must not exceed Di ({di}).");
        }
    }

    /// <summary>
    /// Time at which the hyperbolic decline reaches Dlim: (Di/Dlim - 1)/(b·Di). Example: Di 0.2,
    /// Dlim 0.1, b 1 gives 5. Infinite when the switch never happens (b = 0 or Dlim = 0).
    /// </summary>
    private double SwitchTime()
    {
        if (B < Epsilon || Dlim < Epsilon || Di < Epsilon)
            return double.PositiveInfinity;
        return Math.Max(0.0, (Di / Dlim - 1) / (B * Di));
    }

    private ArpsHyperbolicDecline Hyperbolic() => new(Qi, Di, B);

    public override double Rate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        double tlim = SwitchTime();
        if (time <= tlim)
            return Hyperbolic().Rate(time);
        // The exponential tail starts from the hyperbolic rate at tlim, so the rate is continuous.
        return Hyperbolic().Rate(tlim) * Math.Exp(-Dlim * (time - tlim));
    }

    public override double Cumulative(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        double tlim = SwitchTime();
        if (time <= tlim)
            return Hyperbolic().Cumulative(time);
        double qlim = Hyperbolic().Rate(tlim);
        return Hyperbolic().Cumulative(tlim) + qlim / Dlim * (1 - Math.Exp(-Dlim * (time - tlim)));
    }

    public override double TimeToReachRate(double rateLimit, double tolerance = 1e-9, int maxIterations = 100)
    {
        rateLimit = NormalizeRateLimit(rateLimit);
        double tlim = SwitchTime();
        if (!double.IsFinite(tlim))
            return Hyperbolic().TimeToReachRate(rateLimit, tolerance, maxIterations);
        double qlim = Hyperbolic().Rate(tlim);
        if (rateLimit >= qlim)
            return Hyperbolic().TimeToReachRate(rateLimit, tolerance, maxIterations);
        if (rateLimit <= 0)
            return double.PositiveInfinity;
        return tlim + Math.Log(qlim / rateLimit) / Dlim;
    }

    public override string GetParameters() => $"Qi = {Qi}, Di = {Di}, Dlim = {Dlim}, B = {B}";
}
