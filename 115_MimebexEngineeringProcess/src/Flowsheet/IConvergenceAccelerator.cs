namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// The device that consumes a tear's assumed and calculated streams and proposes the
/// next assumed state. <see cref="WegsteinAccelerator"/> is the default.
/// </summary>
public interface IConvergenceAccelerator
    {
    /// <summary>
    /// A fixed label; WegsteinAccelerator returns "Wegstein". Implementations keep history across
    /// calls, so Reset must follow any change of tear state.
    /// </summary>
    string Name { get; }

    /// <summary>New tear state: discard the history an acceleration keeps across sweeps.</summary>
    void Reset();

    /// <summary>
    /// The proposed next stream for every tear, given its assumed stream, the calculated
    /// one, and the tolerances in force.
    /// </summary>
    IReadOnlyList<MaterialStream> Next(
        IReadOnlyList<MaterialStream> assumed,
        IReadOnlyList<MaterialStream> calculated,
        TearTolerances tolerances);
    }
