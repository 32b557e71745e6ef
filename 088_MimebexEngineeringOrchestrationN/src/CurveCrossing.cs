namespace Mimebex.Engineering.Orchestration.Nodal;

using Mimebex.Engineering.Core.Measures;

/// <summary>
/// A rate where the two curves agree, to within the residual the search returned.
///
/// <para>
/// Bounded to the interval between two sampled rates where the two curves' difference changed sign;
/// the caller sees <see cref="RateLowerBound"/> and <see cref="RateUpperBound"/> rather than an
/// assumption about where in it the crossing lies.
/// </para>
///
/// <para>
/// Every crossing names a rate and the flowing pressure there, rather than collapsing to the rate
/// alone: the pressure where the two meet — the bottomhole pressure on an unchoked system — is the answer
/// besides the rate.
/// </para>
///
/// <para>
/// <see cref="IsStable"/> says whether a rate moved off the crossing is pushed back towards it.
/// </para>
/// </summary>
public sealed record CurveCrossing
{
    /// <summary>
    /// Values are stored as given. The bounds are the two sampled rates on either side of the sign
    /// change the search found.
    /// </summary>
    public CurveCrossing(
        FlowRate rate,
        Pressure flowingPressure,
        double relativeResidual,
        FlowRate rateLowerBound,
        FlowRate rateUpperBound,
        bool isStable)
    {
        this.Rate = rate;
        this.FlowingPressure = flowingPressure;
        this.RelativeResidual = relativeResidual;
        this.RateLowerBound = rateLowerBound;
        this.RateUpperBound = rateUpperBound;
        this.IsStable = isStable;
    }

    public FlowRate Rate { get; }

    public Pressure FlowingPressure { get; }

    /// <summary>
    /// Unitless: how far apart the two curves still were at Rate when the search stopped.
    /// </summary>
    public double RelativeResidual { get; }

    public FlowRate RateLowerBound { get; }

    public FlowRate RateUpperBound { get; }

    /// <summary>
    /// The operating point is chosen only from crossings where this is true.
    /// </summary>
    public bool IsStable { get; }
}
