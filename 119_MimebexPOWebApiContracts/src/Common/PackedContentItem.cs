using Mimebex.Excel.Core.Snapshots.Wire;

namespace Mimebex.PO.Web.Api.Contracts.Common;

/// <summary>
/// One portable content record as embedded in a content pack resource. The
/// Excel workbook is always present and carries parsed content tables,
/// while <see cref="TestCases"/> remains a convenience projection when a
/// non-empty TESTING table is available.
/// </summary>
public sealed record PackedContentItem
{
    /// <summary>
    /// Required like Excel and ContentHash, so a record missing any of them fails deserialisation.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Null when no non-empty TESTING table exists; Excel still carries the parsed tables.
    /// </summary>
    public IReadOnlyList<PackedTestCase>? TestCases { get; init; }

    public required ExcelStateSnapshotDto Excel { get; init; }

    /// <summary>Hash of the source content.</summary>
    public required string ContentHash { get; init; }
}

/// <summary>
/// Carries the testing-table rows that populate TESTING_N of the embedded
/// workbook.
/// </summary>
public sealed record PackedTestCase(string Case, string Set, string Expect, string Tolerance);
