namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Why a flowsheet did not reach convergence. Lets a caller tell a structural or feed
/// problem apart from a run that simply needs more iterations or a relaxed tear.
/// </summary>
public enum NotConvergedReason
    {
    /// <summary>The outer iteration reached its limit without the tears settling below tolerance.</summary>
    MaxIterations,

    /// <summary>The residual stopped improving before reaching tolerance.</summary>
    Stalled,

    /// <summary>A specification has no achievable value over its range.</summary>
    SpecInfeasible,

    /// <summary>The iteration diverged.</summary>
    Diverging,

    /// <summary>A Jacobian probe failed.</summary>
    JacobianProbeFailed,

    /// <summary>No initial feed reached the loop.</summary>
    NoInitialFeed,

    /// <summary>A closed energy route could not be resolved.</summary>
    EnergyTear,

    /// <summary>The requested tears did not open the loops.</summary>
    TearsDidNotOpen,

    /// <summary>No complete tear set exists for the feedback loops the flowsheet declares.</summary>
    NoTearSet,

    /// <summary>A calculated tear could not be realised as a stream by a PH flash.</summary>
    TearNotRealised,

    /// <summary>The flowsheet could not be solved as wired.</summary>
    NotSolved,
    }
