namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>One declared spec's part of a converged solve.</summary>
public sealed class SpecReport
{
    /// <summary>
    /// The two lists are stored as given, not copied.
    /// </summary>
    internal SpecReport(
        string name, double target, double tolerance, double absoluteTolerance,
        double variable, double measured, double residual,
        IReadOnlyList<SpecPoint> history,
        IReadOnlyList<SpecPoint> rejected)
    {
        Name = name;
        Target = target;
        Tolerance = tolerance;
        AbsoluteTolerance = absoluteTolerance;
        Variable = variable;
        Measured = measured;
        Residual = residual;
        History = history;
        Rejected = rejected;
    }

    public string Name { get; }
    public double Target { get; }

    /// <summary>The relative convergence tolerance the spec used.</summary>
    public double Tolerance { get; }

    /// <summary>The absolute convergence tolerance the spec used.</summary>
    public double AbsoluteTolerance { get; }

    /// <summary>
    /// The accepted variable value; Measured and Residual belong to this same point.
    /// </summary>
    public double Variable { get; }

    /// <summary>The value the accepted <see cref="Variable"/> produced.</summary>
    public double Measured { get; }

    public double Residual { get; }

    /// <summary>Every point the iteration visited, in the order it visited them.</summary>
    public IReadOnlyList<SpecPoint> History { get; }

    /// <summary>Every candidate variable that was refused, in the order it was tried.</summary>
    public IReadOnlyList<SpecPoint> Rejected { get; }
}
