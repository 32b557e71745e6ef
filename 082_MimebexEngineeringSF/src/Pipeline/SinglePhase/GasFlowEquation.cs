namespace Mimebex.Engineering.SF.Pipeline.SinglePhase;

/// <summary>
/// Gas flow correlation equations for single-phase gas flow through pipelines.
/// </summary>
public enum GasFlowEquation
{
    /// <summary>
    /// General gas flow equation with flow-dependent friction factor.
    /// </summary>
    General,
    /// <summary>
    /// Weymouth flow equation for gas pipelines.
    /// </summary>
    Weymouth,
    /// <summary>
    /// Panhandle A equation.
    /// </summary>
    PanhandleA,
    /// <summary>
    /// Panhandle B equation.
    /// </summary>
    PanhandleB,
    /// <summary>
    /// AGA (American Gas Association) single-phase flow equation.
    /// </summary>
    AGA
}
