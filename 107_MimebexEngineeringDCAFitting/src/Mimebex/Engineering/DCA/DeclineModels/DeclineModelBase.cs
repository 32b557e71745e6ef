using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.DCA.DeclineModels;

/// <summary>
/// A rate-time decline curve whose parameters sit in one array, so a fitter can move them all at
/// once. Subclasses read their named parameters from <see cref="Parameters"/> and supply at least
/// <see cref="Rate"/>; cumulative, decline rate and the inversions are numerical here and are
/// overridden where a closed form exists.
/// </summary>
public abstract class DeclineModelBase
{
    /// <summary>
    /// Tolerance used when comparing floating-point times and exponents for equality.
    /// </summary>
    protected const double Epsilon = 1e-10;

    /// <summary>
    /// Latest time the numerical inversions search before answering "never".
    /// </summary>
    private const double SearchHorizon = 1e12;

    protected DeclineModelBase(double[] parameters)
    {
        Parameters = parameters;
    }

    /// <summary>
    /// The model parameters in the model's own order. A fitter overwrites the array as it searches.
    /// </summary>
    public double[] Parameters { get; set; }

    /// <summary>
    /// Number of parameters a fit of this model adjusts, used by the information criteria.
    /// </summary>
    public virtual int FreeParameterCount => Parameters.Length;

    /// <summary>
    /// Rate at the given time.
    /// </summary>
    public abstract double Rate(double time);

    /// <summary>
    /// Cumulative production from time 0 to the given time, the integral of <see cref="Rate"/>.
    /// </summary>
    public virtual double Cumulative(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        return time <= 0 ? 0.0 : DeclineQuadrature.Integrate(Rate, time);
    }

    /// <summary>
    /// Instantaneous nominal decline rate D(t) = -d ln q / dt, by central difference (forward at
    /// t = 0).
    /// </summary>
    public virtual double DeclineRate(double time)
    {
        DeclineBounds.Time.Validate(time, nameof(time));
        double h = Math.Max(1e-6, 1e-5 * time);
        // Near t = 0 the step would reach negative time, so a one-sided difference is used there.
        double t0 = Math.Max(0.0, time - h);
        double t1 = time + h;
        return -(Math.Log(Rate(t1)) - Math.Log(Rate(t0))) / (t1 - t0);
    }

    /// <summary>
    /// The first time, after the rate has been above the limit, at which the rate falls to the
    /// limit. Returns 0 when the rate never exceeds the limit, and positive infinity when it never
    /// falls to it.
    /// </summary>
    public virtual double TimeToReachRate(double rateLimit, double tolerance = 1e-9, int maxIterations = 100)
    {
        rateLimit = NormalizeRateLimit(rateLimit);
        // The rate is sampled on a doubling time grid, so a curve that first rises (a build-up)
        // is followed past its peak before the crossing is bracketed.
        return FindCrossing(t => Rate(t) <= rateLimit, Rate(0.0) > rateLimit, tolerance, maxIterations);
    }

    /// <summary>
    /// The time at which the cumulative production reaches the given volume, or positive
    /// infinity when it never does.
    /// </summary>
    public virtual double TimeToCumulative(double cumulative, double tolerance = 1e-9, int maxIterations = 100)
    {
        DeclineBounds.Volume.Validate(cumulative, nameof(cumulative));
        if (cumulative <= 0)
            return 0.0;
        return FindCrossing(t => Cumulative(t) >= cumulative, true, tolerance, maxIterations);
    }

    /// <summary>
    /// Cumulative production up to the time the rate falls to the limit. Positive infinity when
    /// the rate never falls to it.
    /// </summary>
    public virtual double UltimateByRateLimit(double rateLimit)
    {
        double time = TimeToReachRate(rateLimit);
        return double.IsFinite(time) ? Cumulative(time) : double.PositiveInfinity;
    }

    /// <summary>
    /// The model's parameters as text.
    /// </summary>
    public virtual string GetParameters() => string.Join(", ", Parameters);

    /// <summary>
    /// Checks an economic rate limit, which must be a finite non-negative rate.
    /// </summary>
    protected static double NormalizeRateLimit(double rateLimit)
    {
        DeclineBounds.EconomicLimit.Validate(rateLimit, nameof(rateLimit));
        return rateLimit;
    }

    /// <summary>
    /// Brackets the first time the condition holds after it has failed, on a doubling grid from
    /// 1e-3, then bisects. <paramref name="failsAtZero"/> says whether the condition fails at t = 0.
    /// </summary>
    private static double FindCrossing(Func<double, bool> reached, bool failsAtZero, double tolerance, int maxIterations)
    {
        double lo = 0.0;
        bool seenFailure = failsAtZero;
        double hi = 1e-3;
        while (true)
        {
            if (!reached(hi))
            {
                seenFailure = true;
                lo = hi;
            }
            else if (seenFailure)
            {
                break;
            }
            else
            {
                lo = hi;
            }

            hi *= 2.0;
            if (hi > SearchHorizon)
            {
                return seenFailure ? double.PositiveInfinity : 0.0;
            }
        }

        // The condition fails at lo and holds at hi.
        for (int i = 0; i < maxIterations && hi - lo > tolerance * Math.Max(1.0, hi); i++)
        {
            double mid = 0.5 * (lo + hi);
            if (reached(mid))
                hi = mid;
            else
                lo = mid;
        }

        return hi;
    }
}
