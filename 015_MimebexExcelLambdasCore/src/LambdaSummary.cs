using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>Lightweight summary of a registered LAMBDA definition for discovery responses.</summary>
/// <param name="Id">Stable non-executable identifier or slug.</param>
/// <param name="Name">Human-readable display title.</param>
/// <param name="FormulaName">Excel-facing function name to use after installing the LAMBDA helper.</param>
/// <param name="Category">Broad function category.</param>
/// <param name="Description">Description intended for assistant discovery and user display.</param>
/// <param name="Tags">Searchable tags. May be empty when a seed definition has no tags.</param>
/// <param name="LambdaCount">Number of workbook definition Lambdas contained by the helper snapshot.</param>
public record LambdaSummary(
    string Id,
    string Name,
    string FormulaName,
    string Category,
    string Description,
    IReadOnlyList<string> Tags,
    int LambdaCount)
{
    /// <summary>Compact Excel-style function signature.</summary>
    public string Signature { get; init; } = "";

    /// <summary>
    /// Creates a <see cref="LambdaSummary"/> from <paramref name="detail"/>.
    /// </summary>
    /// <param name="detail">Registered Excel Lambda detail to summarise.</param>
    /// <returns>A detail-derived summary.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="detail"/> is null.</exception>
    public static LambdaSummary Of(LambdaDetail detail)
    {
        ArgumentNullException.ThrowIfNull(detail);

        LambdaListing l = detail.Listing;
        // Parameter names are joined in declaration order, e.g. parameters "rate" and "n" on
        // FormulaName "SPLIT" give "SPLIT(rate, n)"; a definition with no parameters gives
        // "SPLIT()".
        string parameters = string.Join(", ", detail.Parameters.Select(p => p.Name));
        // LambdaCount is taken from the listing's Names count, not from detail.Entries.
        return new LambdaSummary(
            l.Slug,
            l.Title,
            l.FormulaName,
            l.Category,
            l.Summary,
            l.Tags,
            l.Names.Count)
        {
            Signature = $"{l.FormulaName}({parameters})"
        };
    }
}
