/*
 * Projects the same snapshot response as LambdaPackMapping into an ExcelLambdaPack with metadata,
 * docs, lambda formulas, parameters and test cases. It reuses LambdaPackMapping.Entries and
 * Summary so both outputs list the same names and summary. The pack is built twice: first without
 * SourceContent, then copied with the markdown that ExcelLambdaPackMarkdown renders from that
 * first build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Content.Core;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots.Wire;
using Mimebex.Excel.Lambdas.Core.Canonical;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

public static class LambdaPackProjection
{
    public static ExcelLambdaPack ToPack(GetLambdaSnapshotResponse item)
    {
        ArgumentNullException.ThrowIfNull(item);
        var prose = item.Prose;
        var slug = string.IsNullOrWhiteSpace(prose.Slug) ? prose.Id : prose.Slug;
        var hub = prose.Hub ?? "";
        // Unlike ToItem, only a null title falls back to the slug; an empty or whitespace title is
        // kept as it is.
        var title = prose.Title ?? slug;
        var description = prose.Description ?? "";
        // Each kept named range becomes one lambda: a null RefersTo becomes an empty formula, and
        // a blank comment becomes a null description.
        var lambdas = item.Excel is null
            ? new List<ExcelLambda>()
            : LambdaPackMapping.Entries(SnapshotEpplusPrefixes.Strip(ExcelStateSnapshotMapping.ToSnapshot(item.Excel)))
                .Select(n => new ExcelLambda { Name = n.Name, Formula = n.RefersTo ?? "", Description = string.IsNullOrWhiteSpace(n.Comment) ? null : n.Comment })
                .ToList();

        // Category is the upper-cased hub, so "fin" gives "FIN"; a blank hub gives
        // "Uncategorized". Workflow and Notes become null when blank, whereas ToItem uses "".
        var body = new ExcelLambdaPack
        {
            Id = slug,
            SourceContent = "",
            Metadata = new ExcelLambdaMetadata
            {
                Id = slug,
                Cid = prose.Id,
                Hub = hub,
                Title = title,
                Description = LambdaPackMapping.Summary(description),
                Slug = slug,
                Category = string.IsNullOrWhiteSpace(hub) ? "Uncategorized" : hub.ToUpperInvariant(),
                Tags = prose.Tags ?? [],
                Facets = prose.Facets is { Count: > 0 }
                    ? new Dictionary<string, string>(prose.Facets, StringComparer.OrdinalIgnoreCase)
                    : ContentMeta.EmptyFacets,
            },
            Docs = new ExcelLambdaDocs
            {
                Title = title,
                Description = description,
                Workflow = string.IsNullOrWhiteSpace(prose.Workflow) ? null : prose.Workflow,
                Notes = string.IsNullOrWhiteSpace(prose.Notes) ? null : prose.Notes,
            },
            Lambdas = lambdas,
            Parameters = (prose.Parameters ?? []).Select(p => new ExcelLambdaParameter { Name = p.Name, Unit = p.Unit ?? "", Description = p.Description ?? "" }).ToList(),
            TestCases = TestCases(prose.Examples),
        };

        // Render receives the finished body, so every field it reads must already be set there;
        // the copy only adds the rendered text.
        return new ExcelLambdaPack
        {
            Id = body.Id,
            Metadata = body.Metadata,
            Docs = body.Docs,
            Lambdas = body.Lambdas,
            Parameters = body.Parameters,
            TestCases = body.TestCases,
            SourceContent = ExcelLambdaPackMarkdown.Render(body),
        };
    }

    /// <summary>
    /// A null or empty examples list gives an empty list, and an example is dropped whenever
    /// ExcelLambdaTestCase.ParseExpected returns null for its Expected text.
    /// </summary>
    private static IReadOnlyList<ExcelLambdaTestCase> TestCases(IReadOnlyList<LambdaSnapshotExampleDto>? examples)
    {
        if (examples is null || examples.Count == 0)
        {
            return [];
        }

        var cases = new List<ExcelLambdaTestCase>();
        foreach (var example in examples)
        {
            var expected = ExcelLambdaTestCase.ParseExpected(example.Expected);
            if (expected is null)
            {
                continue;
            }

            // The default tolerance is 0.01 when no tolerance text is given.
            var tolerance = 0.01;
            if (!string.IsNullOrWhiteSpace(example.Tolerance))
            {
                // Parsing uses the invariant culture, so "0.5" gives 0.5. A value that TryParse
                // rejects leaves tolerance at 0, because the out argument is reset when parsing
                // fails.
                _ = double.TryParse(example.Tolerance, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out tolerance);
            }

            cases.Add(new ExcelLambdaTestCase { Invocation = example.Invocation, Expected = expected, Tolerance = tolerance });
        }

        return cases;
    }
}
