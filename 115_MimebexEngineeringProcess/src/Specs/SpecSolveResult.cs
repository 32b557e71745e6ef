/*
 * Pairs a flowsheet SolveResult with the report of each spec. Apart from Specs, every member
 * forwards to the wrapped result, so status, streams, units and failures read exactly as they do
 * on it. Only code in the same assembly can construct it.
 */
using Mimebex.Engineering.Process.Flowsheet;

namespace Mimebex.Engineering.Process.Specs;

/// <summary>
/// The result of solving a specified flowsheet. It retains the ordinary <see cref="SolveResult"/> and
/// adds the report of each spec.
/// </summary>
public sealed class SpecSolveResult
{
    internal SpecSolveResult(SolveResult flowsheet, IReadOnlyList<SpecReport>? specs)
    {
        Flowsheet = flowsheet;
        // A null list becomes an empty array, so Specs is never null and callers can enumerate it
        // without a check.
        Specs = specs ?? Array.Empty<SpecReport>();
    }

    /// <summary>
    /// Every forwarding member below reads through this property on each call.
    /// </summary>
    public SolveResult Flowsheet { get; }

    // The flowsheet result's members are passed through unchanged.
    public SolveStatus Status => Flowsheet.Status;

    public NotConvergedReason? Reason => Flowsheet.Reason;

    public string? InfeasibleSpec => Flowsheet.InfeasibleSpec;

    public IReadOnlyList<SpecReport> Specs { get; }

    public string? ProbeSpec => Flowsheet.ProbeSpec;

    public int Iterations => Flowsheet.Iterations;

    public string Accelerator => Flowsheet.Accelerator;

    public IReadOnlyList<string> Tears => Flowsheet.Tears;

    public IReadOnlyList<SolvedEdge> Edges => Flowsheet.Edges;

    public IReadOnlyList<SolvedProduct> Products => Flowsheet.Products;

    public IReadOnlyList<SolvedUnit> Units => Flowsheet.Units;

    public IReadOnlyList<TearResidual> Residuals => Flowsheet.Residuals;

    public string? FailedUnit => Flowsheet.FailedUnit;

    public Exception Failure => Flowsheet.Failure;

    /// <summary>
    /// The stream and unit lookups delegate directly, so an unknown edge, unit or port behaves
    /// exactly as it does on SolveResult.
    /// </summary>
    public MaterialStream Material(string edge) => Flowsheet.Material(edge);

    public EnergyStream Energy(string edge) => Flowsheet.Energy(edge);

    public MaterialStream Product(string unit, string port) => Flowsheet.Product(unit, port);

    public EnergyStream ProductEnergy(string unit, string port) => Flowsheet.ProductEnergy(unit, port);

    public SolvedUnit Unit(string name) => Flowsheet.Unit(name);
}
