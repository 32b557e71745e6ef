namespace Mimebex.Engineering.PTA.Boundaries;

/// <summary>
/// No boundary: the infinite-acting radial solution applies, so <c>P_wD = 0</c>.
/// </summary>
public class NoBoundary : BoundaryBase
{
    public override string Name => "None";

    /// <summary>
    /// Zero at every td, so the infinite-acting solution is returned unchanged.
    /// </summary>
    public override double PwDb(double td) => 0.0;
}
