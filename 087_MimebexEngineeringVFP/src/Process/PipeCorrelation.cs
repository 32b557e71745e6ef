namespace Mimebex.Engineering.VFP.Process;

/// <summary>
/// Leaf-level pipe selector.
/// </summary>
public enum PipeCorrelation
{
    /// <summary>
    /// There are no explicit values, so the integers depend on declaration order; keep new members
    /// at the end.
    /// </summary>
    Gas,
    BeggsBrill
}
