using MathFunctions = Mimebex.Engineering.PTA.MathFunctions;

namespace Mimebex.Engineering.PTA.Boundaries;

/// <summary>
/// Parallel sealing faults boundary: two parallel no-flow boundaries at distances
/// <c>L1</c> and <c>L2</c> from the well.
/// </summary>
public class ParallelSealingFaultsBoundary : BoundaryBase
{
    private readonly double _ld1;
    private readonly double _ld2;

    public ParallelSealingFaultsBoundary(double rw, double l1, double l2)
    {
        L1 = l1;
        L2 = l2;
        // L1 and L2 keep the caller's units. Only the dimensionless _ld1 and _ld2 are passed to
        // the boundary function.
        _ld1 = ToLd(rw, l1);
        _ld2 = ToLd(rw, l2);
    }

    public override string Name => "ParallelSealingFaults";

    /// <summary>
    /// Distances from the well to the two faults.
    /// </summary>
    public double L1 { get; }
    public double L2 { get; }

    public override double PwDb(double td)
    {
        // Both faults are evaluated together from the dimensionless distances, not as two separate
        // single-fault terms.
        return MathFunctions.OuterBoundaries.PwDbParallelSealingFaults(td, _ld1, _ld2);
    }
}
