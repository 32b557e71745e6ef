namespace Mimebex.Engineering.SF.Pipeline.FlowRegime;

/// <summary>
/// Two-phase flow regimes in a pipeline.
/// </summary>
public enum FlowRegime
{
    /// <summary>
    /// No explicit values are given, so the underlying integers follow declaration order.
    /// </summary>
    Bubble,
    Plug,
    Stratified,
    Wavy,
    Slug,
    Annular,
    Dispersed
}
