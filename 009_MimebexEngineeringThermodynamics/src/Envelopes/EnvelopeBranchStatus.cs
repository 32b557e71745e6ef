namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>How one branch (bubble or dew curve) of a phase envelope came out.</summary>
public enum EnvelopeBranchStatus
{
    /// <summary>The calculator did not report a status for the branch.</summary>
    NotReported,

    /// <summary>The branch was traced through to its end.</summary>
    Traced,

    /// <summary>The branch was sampled point by point and every sample converged.</summary>
    Sampled,

    /// <summary>The branch was sampled point by point and some samples failed.</summary>
    SampledWithGaps,

    /// <summary>The first point of the branch did not converge, so the branch holds no points.</summary>
    StartDidNotConverge,

    /// <summary>Tracing stopped because the tangent of the continuation could not be found.</summary>
    TangentFailed,

    /// <summary>Tracing stopped before the branch reached the critical point.</summary>
    StoppedBeforeCritical,
}
