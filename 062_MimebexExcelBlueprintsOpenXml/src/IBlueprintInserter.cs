using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Blueprints.OpenXml;

/// <summary>Result of an embedded-blueprint insertion.</summary>
public sealed record BlueprintInsertResult(
    bool Succeeded,
    IReadOnlyList<string> Sheets,
    IReadOnlyList<string> Names,
    int Charts)
{
    /// <summary>
    /// One shared instance serves every failure; its Refusal and RefusedNames stay empty, so a
    /// failure with a reason needs a with expression.
    /// </summary>
    public static BlueprintInsertResult Failed { get; } =
        new(Succeeded: false, Array.Empty<string>(), Array.Empty<string>(), 0);
    // Per-name structural refusals reported by the insertion.
    public IReadOnlyList<string> RefusedNames { get; init; } = Array.Empty<string>();
    // Whole-blueprint refusal reason, or empty when inserted.
    public string Refusal { get; init; } = string.Empty;
}

/// <summary>Inserts one embedded blueprint into the destination workbook.</summary>
public interface IBlueprintInserter
{
    Task<BlueprintInsertResult> InsertAsync(string idOrSlug, string? sheetName = null, CancellationToken cancellationToken = default);
}

/// <summary>
/// Validates sheets and defined names against an embedded blueprint.
/// </summary>
public interface IBlueprintValidator
{
    /// <summary>
    /// Unlike InsertAsync, this takes no cancellation token, so callers cannot cancel validation
    /// through this contract.
    /// </summary>
    Task<ValidationResult> ValidateAsync(
        IReadOnlyList<string> sheets,
        IReadOnlyDictionary<string, string> names);
}
