using System.Collections.Generic;

namespace Mimebex.Excel.Operations;

/// <summary>
/// The outcome of applying a snapshot: the sheets and names it recreated, the
/// number of charts it recreated, and the names that could not be recreated
/// faithfully.
/// </summary>
/// <remarks>
/// <see cref="RefusedNames"/> lists the names that were not restored, and
/// <see cref="UncommentedNames"/> the names restored without their comment.
/// </remarks>
public sealed record SnapshotApplication(
    IReadOnlyList<string> Sheets,
    IReadOnlyList<string> Names,
    int Charts)
{
    /// <summary>
    /// Empty unless set, so a caller can read either list without a null check.
    /// </summary>
    public IReadOnlyList<string> RefusedNames { get; init; } = [];
    /// <summary>
    /// Empty here means every restored name kept its comment.
    /// </summary>
    public IReadOnlyList<string> UncommentedNames { get; init; } = [];
}
