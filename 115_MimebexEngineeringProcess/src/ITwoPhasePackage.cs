namespace Mimebex.Engineering.Process;

/// <summary>
/// A fluid package that also carries a condensed two-phase replica.
/// </summary>
internal interface ITwoPhasePackage
    {
    /// <summary>
    /// The condensed two-phase replica, or <c>null</c> when the package has none.
    /// </summary>
    IFluidPackage? TwoPhase { get; }
    }
