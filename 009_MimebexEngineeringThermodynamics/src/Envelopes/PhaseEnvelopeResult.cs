using System.Runtime.CompilerServices;

using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>
/// Immutable result of phase-envelope computation.
/// </summary>
public readonly record struct PhaseEnvelopeResult(
    double[] BubbleT,
    double[] BubbleP,
    double[] DewT,
    double[] DewP,
    double CricondenbarT,
    double CricondenbarP,
    double CricondenthermT,
    double CricondenthermP,
    double CriticalT,
    double CriticalP)
{
    /// <summary>
    /// Status of each branch of the envelope (bubble / dew curve).
    /// </summary>
    public EnvelopeBranchStatus BubbleStatus { get; init; } = EnvelopeBranchStatus.NotReported;
    public EnvelopeBranchStatus DewStatus   { get; init; } = EnvelopeBranchStatus.NotReported;

    /// <summary>
    /// Human‑readable explanation of why the result is incomplete / invalid.
    /// Empty string => completely successful envelope.
    /// </summary>
    public string Reason { get; init; } = string.Empty;

    /// <summary>
    /// A default-constructed struct has null arrays, so these counts throw on it. Use Empty
    /// instead.
    /// </summary>
    public int BubblePointCount => BubbleT.Length;
    public int DewPointCount    => DewT.Length;
    public int TotalPoints      => BubblePointCount + DewPointCount;

    /// <summary>
    /// Checks quick geometric criterion for a closed envelope.
    /// A minimal sanity filter before reporting.
    /// </summary>
    public bool IsEnvelopeClosed 
    {
        get
        {
            // Both branches must exist
            if (BubblePointCount == 0 || DewPointCount == 0) return false;

            double cricondenbarTToCricondenthermT = Math.Abs(CricondenbarT - CricondenthermT);
            double cricondenbarPToCricondenthermP = Math.Abs(CricondenbarP - CricondenthermP);

            const double deltaTCriterionAbs = 1;
            // The pressure threshold is 1% of the larger key pressure. For example, 5e6 and 4.8e6
            // give a threshold of 5e4, and their difference of 2e5 passes.
            double deltaPriterionAbs = Math.Max(CricondenbarP, CricondenthermP) * 0.01;

            // The cricondenbar and cricondentherm must be apart by more than 1 in temperature or
            // by more than 1% in pressure. An envelope whose key points coincide fails this check.
            bool distanceOk = (cricondenbarTToCricondenthermT > deltaTCriterionAbs) ||
                              (cricondenbarPToCricondenthermP > deltaPriterionAbs);
            return distanceOk && TracesMeet() && !HasHole(BubbleT, BubbleP) && !HasHole(DewT, DewP);
        }
    }
    
    /// <summary>
    /// Computes the span (range) of temperature and pressure across all points in both bubble and dew curves.
    /// </summary>
    /// <returns>A tuple containing the span of temperature (maxT - minT) and the span of pressure (maxP - minP).</returns>
    private (double Tspan, double Pspan) Span()
    {
        // Max and Min throw on an empty sequence. Every caller reaches this only after checking
        // that both branches have points.
        double[] allT = [.. BubbleT, .. DewT];
        double[] allP = [.. BubbleP, .. DewP];
        return (allT.Max() - allT.Min(), allP.Max() - allP.Min());
    }

    /// <summary>
    /// Detects whether there is a "hole" in a curve represented by temperatures and pressures.
    /// A hole is detected if the difference between consecutive points exceeds 25% of the total span.
    /// </summary>
    /// <param name="t">Array of temperatures along the curve.</param>
    /// <param name="p">Array of pressures along the curve.</param>
    /// <returns>True if a hole is detected; otherwise, false.</returns>
    private bool HasHole(double[] t, double[] p)
    {
        // The span covers both curves, so a step is measured against the whole envelope rather
        // than against this branch alone.
        var (Tspan, Pspan) = Span();

        for (int i = 1; i < t.Length; ++i)
        {
            // With a temperature span of 200, any step larger than 50 counts as a hole.
            if (Math.Abs(t[i] - t[i - 1]) > 0.25 * Tspan ||
                Math.Abs(p[i] - p[i - 1]) > 0.25 * Pspan)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Checks if bubble and dew traces intersect (within tolerance).
    /// </summary>
    /// <returns>True if traces intersect; otherwise, false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal bool TracesMeet()
    {
        if (BubblePointCount == 0 || DewPointCount == 0) return false; // No points to compare

        var (Tspan, Pspan) = Span();

        // When all points share one temperature or one pressure, the traces are treated as
        // meeting.
        if (Tspan <= 0 || Pspan <= 0) return true; // No span to compare

        // This compares every bubble/dew pair and stops at the first pair within 10% of both
        // spans.
        for (int i = 0; i < BubblePointCount; ++i)
        {
            for (int j = 0; j < DewPointCount; ++j)
            {
                if (Math.Abs(BubbleT[i] - DewT[j]) <= 0.1 * Tspan &&
                    Math.Abs(BubbleP[i] - DewP[j]) <= 0.1 * Pspan)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Default empty instance useful for pattern-matching, etc.
    /// </summary>
    public static PhaseEnvelopeResult Empty { get; } =
        new(Array.Empty<double>(), Array.Empty<double>(),
            Array.Empty<double>(),  Array.Empty<double>(),
            0, 0, 0, 0, 0, 0);

    public double EnvelopeQuality              
    {
        get
        {
            if (TotalPoints == 0) return 0;

            double q = 0;

            // 3: both branches exist
            if (BubblePointCount > 0 && DewPointCount > 0) q += 0.3;

            // 4: closed loop (most important)
            if (IsEnvelopeClosed) q += 0.4;

            // 5: decent resolution
            double res = Math.Min(TotalPoints / 50.0, 1.0) * 0.3;
            // Resolution scales linearly up to 50 points; 25 points add 0.15.
            q += res;

            return Math.Min(q, 1.0);
        }
    }
}
