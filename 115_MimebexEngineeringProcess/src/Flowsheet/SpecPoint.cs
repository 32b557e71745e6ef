namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>One point an outer spec iteration visited.</summary>
public sealed class SpecPoint
{
    /// <summary>
    /// Built only inside the assembly; callers read it.
    /// </summary>
    internal SpecPoint(
        int iteration, double variable, double measured, double residual, int flowsheetIterations)
    {
        Iteration = iteration;
        Variable = variable;
        Measured = measured;
        Residual = residual;
        FlowsheetIterations = flowsheetIterations;
    }

    /// <summary>The outer pass this point belongs to.</summary>
    public int Iteration { get; }

    /// <summary>
    /// The variable value tried at this point, what it produced, and the gap to the target.
    /// </summary>
    public double Variable { get; }
    public double Measured { get; }
    public double Residual { get; }

    /// <summary>
    /// The inner flowsheet count at this point, kept apart from the outer Iteration.
    /// </summary>
    public int FlowsheetIterations { get; }
}
