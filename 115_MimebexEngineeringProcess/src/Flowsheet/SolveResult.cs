using Mimebex.Engineering.Process.UnitOps;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>What a steady-state solve produced.</summary>
/// <remarks>
/// Read the streams, unit results, and convergence report from the one result the call
/// returned.
/// </remarks>
public sealed class SolveResult
{
    /// <summary>
    /// The two spec names are kept only when the reason names their own gate. A name passed with
    /// any other reason is dropped, so the two can never both be set.
    /// </summary>
    internal SolveResult(
        SolveStatus status,
        NotConvergedReason? reason,
        string? failedUnit,
        Exception? failure,
        int iterations,
        string accelerator,
        IReadOnlyList<string> tears,
        IReadOnlyList<SolvedEdge> edges,
        IReadOnlyList<SolvedProduct> products,
        IReadOnlyList<SolvedUnit> units,
        IReadOnlyList<TearResidual> residuals,
        string? infeasibleSpec = null,
        string? probeSpec = null)
    {
        Status = status;
        Reason = reason;
        // A gate outcome carries its own named spec; every other outcome carries none.
        InfeasibleSpec = reason == NotConvergedReason.SpecInfeasible ? infeasibleSpec : null;
        ProbeSpec = reason == NotConvergedReason.JacobianProbeFailed ? probeSpec : null;
        FailedUnit = failedUnit;
        Failure = failure;
        Iterations = iterations;
        Accelerator = accelerator;
        Tears = tears;
        Edges = edges;
        Products = products;
        Units = units;
        Residuals = residuals;
    }

    /// <summary>The outcome of the solve.</summary>
    public SolveStatus Status { get; }

    /// <summary>Why a sweep did not converge. Null when it did.</summary>
    public NotConvergedReason? Reason { get; }

    /// <summary>The spec whose feasibility gate refused, set only when that was the outcome.</summary>
    /// <remarks>
    /// Null whenever the sweep converged or failed some other way. Null again
    /// when <see cref="ProbeSpec"/> is set, which belongs to the other gate outcome.
    /// </remarks>
    public string? InfeasibleSpec { get; }

    /// <summary>
    /// The spec whose finite-difference probe failed, set only when a declared spec's gradient
    /// could not be measured and that was the outcome.
    /// </summary>
    /// <remarks>
    /// Mutually exclusive with <see cref="InfeasibleSpec"/>. Null
    /// whenever the sweep converged or failed some other way.
    /// </remarks>
    public string? ProbeSpec { get; }

    /// <summary>
    /// Carries every sweep output over unchanged and restates only the outcome, so a spec gate can
    /// relabel a finished sweep without running it again. The constructor still drops a spec name
    /// that does not match the new reason.
    /// </summary>
    internal SolveResult WithSpecOutcome(
        SolveStatus status, NotConvergedReason? reason, string? infeasibleSpec, string? probeSpec)
        => new(status, reason, FailedUnit, Failure, Iterations, Accelerator, Tears,
            Edges, Products, Units, Residuals, infeasibleSpec, probeSpec);

    /// <summary>The unit whose failure stopped the run. Null when none stopped it.</summary>
    public string? FailedUnit { get; }

    /// <summary>The inner failure carried with the stop. Its declared type is preserved.</summary>
    public Exception? Failure { get; }

    /// <summary>The number of sweeps.</summary>
    public int Iterations { get; }

    /// <summary>The convergence extension, if any, that moved the tear streams.</summary>
    public string Accelerator { get; }

    /// <summary>The chosen tears, in graph order.</summary>
    public IReadOnlyList<string> Tears { get; }

    /// <summary>Every edge's final stream.</summary>
    public IReadOnlyList<SolvedEdge> Edges { get; }

    /// <summary>Every product's final stream, in port order.</summary>
    public IReadOnlyList<SolvedProduct> Products { get; }

    /// <summary>Every unit's result and abnormal condition, by name.</summary>
    public IReadOnlyList<SolvedUnit> Units { get; }

    /// <summary>Every tear residual, recorded iteration by iteration.</summary>
    public IReadOnlyList<TearResidual> Residuals { get; }

    /// <summary>Reads the final stream on an edge.</summary>
    /// <exception cref="FlowsheetException">No edge, or an energy stream.</exception>
    public MaterialStream Material(string edge)
        => FindEdge(edge).Material
           ?? throw new FlowsheetException($"Edge '{edge}' is not a material stream.");

    /// <summary>Reads the final stream on an edge.</summary>
    /// <exception cref="FlowsheetException">No edge, or a material stream.</exception>
    public EnergyStream Energy(string edge)
        => FindEdge(edge).Energy
           ?? throw new FlowsheetException($"Edge '{edge}' is not an energy stream.");

    /// <summary>Reads a product stream.</summary>
    /// <exception cref="FlowsheetException">Not a product, or not a material stream.</exception>
    public MaterialStream Product(string unit, string port)
        => FindProduct(unit, port).Material
           ?? throw new FlowsheetException($"Product '{unit}.{port}' is not a material stream.");

    /// <summary>
    /// Reads a product energy stream. Throws FlowsheetException when the port is not a product or
    /// carries a material stream.
    /// </summary>
    public EnergyStream ProductEnergy(string unit, string port)
        => FindProduct(unit, port).Energy
           ?? throw new FlowsheetException($"Product '{unit}.{port}' is not an energy stream.");

    /// <summary>Reads a unit's result.</summary>
    /// <exception cref="FlowsheetException">No unit by that name.</exception>
    public SolvedUnit Unit(string name)
    {
        foreach (var unit in Units)
        {
            // Names match ordinally, so a name that differs only in case has no result. The first
            // unit with the name is returned.
            if (string.Equals(unit.Name, name, StringComparison.Ordinal))
            {
                return unit;
            }
        }
        throw new FlowsheetException($"Unit '{name}' has no result.");
    }

    /// <summary>The value a calculator computed beside its targets.</summary>
    public double Calculated(string calculator)
    {
        // A unit with no result throws inside Unit. A result that is not a CalculatorReport is
        // refused here, never read as zero.
        var report = Unit(calculator).Result as CalculatorReport;
        return report == null
            ? throw new FlowsheetException($"Unit '{calculator}' is not a calculator.")
            : report.Value;
    }

    private SolvedEdge FindEdge(string edge)
    {
        foreach (var item in Edges)
        {
            // Ordinal match on the edge name; the first match in Edges wins.
            if (string.Equals(item.Edge.Name, edge, StringComparison.Ordinal))
            {
                return item;
            }
        }
        throw new FlowsheetException($"Edge '{edge}' is not on the result.");
    }

    private SolvedProduct FindProduct(string unit, string port)
    {
        foreach (var item in Products)
        {
            // A product is found only when both the unit and the port names match ordinally.
            if (string.Equals(item.Port.Unit, unit, StringComparison.Ordinal)
                && string.Equals(item.Port.Port, port, StringComparison.Ordinal))
            {
                return item;
            }
        }
        throw new FlowsheetException($"Product '{unit}.{port}' is not on the result.");
    }
}
