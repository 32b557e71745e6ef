namespace Mimebex.Engineering.Process.Specs;

using Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Solves <see cref="AdjustSpec"/>s by driving a manipulated variable.
/// </summary>
public interface ISpecSolver
    {
    /// <summary>
    /// A label for the solver. The options argument may be omitted and then defaults to null.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Drives each spec to its target by adjusting the variable it names.
    /// </summary>
    SpecSolveResult SolveSpecs(
        Flowsheet flowsheet,
        IReadOnlyList<AdjustSpec> specs,
        SolveOptions? options = null);
    }
