using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Content.V2.ExcelDna;

/// <summary>
/// The outcome of landing a composed snapshot: the sheets and names it landed, the charts it
/// recreated, the names it could not land, and the whole-content refusal reason (empty when it
/// was not refused).
/// </summary>
public sealed record ComposedContentResult(
    bool Succeeded,
    IReadOnlyList<string> Sheets,
    IReadOnlyList<string> Names,
    int Charts)
{
    public static ComposedContentResult Failed { get; } = new(false, [], [], 0);

    public IReadOnlyList<string> RefusedNames { get; init; } = [];

    public string Refusal { get; init; } = string.Empty;
}

/// <summary>The composed-content sink: lands a content item's snapshot in the open workbook.</summary>
public interface IComposedContentInserter
{
    Task<ComposedContentResult> InsertSnapshotAsync(
        ExcelStateSnapshot snapshot,
        string contentId,
        ComposedContentScope scope = ComposedContentScope.WholeWorkbook,
        CancellationToken cancellationToken = default);
}
