namespace Mimebex.Calc.Core;

/// <summary>Verbosity of the per-cell walkthrough captured during evaluation when tracing is enabled.</summary>
public enum TraceLevel
{
    /// <summary>No step tracing captured — the cheapest level when only the final value is needed.</summary>
    None,

    /// <summary>Single-line description of each step, including the computed value.</summary>
    Values,

    /// <summary>Multi-line description of each step, including sub-steps that walk through the evaluation.</summary>
    Full
}
