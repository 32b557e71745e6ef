namespace Mimebex.Eclipse.Common;

/// <summary>
/// The role of a file belonging to a case — <see cref="EclipseCaseFamily"/> says which
/// result family, this says which part of that family a given file is.
/// </summary>
public enum EclipseCaseRole
{
    /// <summary>
    /// SMSPEC — the summary specification.
    /// </summary>
    SummarySpec,

    /// <summary>
    /// The summary family's remaining result files.
    /// </summary>
    SummaryResults,

    /// <summary>
    /// Grid geometry, such as EGRID.
    /// </summary>
    GridGeometry,

    /// <summary>
    /// Static cell properties keyed to the grid geometry, such as INIT.
    /// </summary>
    GridStatic,

    /// <summary>
    /// Dynamic per-timestep results, such as UNRST.
    /// </summary>
    GridDynamic,
}
