/*
 * Turns one lambda snapshot response into a LambdaItem that pairs a detail record with its Excel
 * snapshot after SnapshotEpplusPrefixes.Strip. ToItem fills blank prose fields with fallbacks,
 * uses Entries to pick which named ranges to show, and uses Summary to shorten the description for
 * the listing. Entries and Summary are public because LambdaPackProjection reuses them, so
 * changing either changes both outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Content.Core;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Core.Snapshots.Wire;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.PO.Web.Module.Lambdas.Contracts.V2;

namespace Mimebex.Content.V2.Packs;

public static class LambdaPackMapping
{
    public static LambdaItem ToItem(GetLambdaSnapshotResponse item, string markdown = "")
    {
        ArgumentNullException.ThrowIfNull(item);
        var prose = item.Prose;
        // Fallback chain: a blank slug becomes the prose Id, and a blank title then becomes that
        // slug.
        var slug = string.IsNullOrWhiteSpace(prose.Slug) ? prose.Id : prose.Slug;
        var title = string.IsNullOrWhiteSpace(prose.Title) ? slug : prose.Title;
        var description = prose.Description ?? "";
        // A missing Excel part yields ExcelStateSnapshot.Empty, so Entries and Names come out
        // empty rather than failing.
        var snapshot = item.Excel is null ? ExcelStateSnapshot.Empty : SnapshotEpplusPrefixes.Strip(ExcelStateSnapshotMapping.ToSnapshot(item.Excel));
        var entries = Entries(snapshot);
        // Facets are copied into a case-insensitive dictionary; an empty or null map uses the
        // shared ContentMeta.EmptyFacets instance instead.
        var listing = new LambdaListing
        {
            Id = prose.Id,
            Slug = slug,
            Title = title,
            Hub = prose.Hub ?? "",
            Tags = prose.Tags ?? [],
            Facets = prose.Facets is { Count: > 0 }
                ? new Dictionary<string, string>(prose.Facets, StringComparer.OrdinalIgnoreCase)
                : ContentMeta.EmptyFacets,
            Summary = Summary(description),
            Names = entries.Select(e => e.Name).ToList(),
        };
        return new LambdaItem(new LambdaDetail
        {
            Listing = listing,
            Description = description,
            Workflow = prose.Workflow ?? "",
            Notes = prose.Notes ?? "",
            Parameters = (prose.Parameters ?? []).Select(p => new LambdaParameterDoc(p.Name, p.Unit ?? "", p.Description ?? "")).ToList(),
            Examples = (prose.Examples ?? []).Select(e => new LambdaExample(e.Invocation ?? "", e.Expected ?? "", e.Tolerance ?? "")).ToList(),
            Entries = entries,
            Markdown = markdown ?? "",
        }, snapshot);
    }

    /// <summary>
    /// Keeps named ranges that are lambdas or end in ".SI" in any case. Ordering by a descending
    /// bool puts the ".SI" names first, and the stable sort keeps source order within each group. A
    /// null snapshot or Names list gives an empty result.
    /// </summary>
    public static IReadOnlyList<NamedRange> Entries(ExcelStateSnapshot snapshot)
        => (snapshot?.Names ?? [])
            .Where(n => !string.IsNullOrWhiteSpace(n.Name) && (n.IsLambda || n.Name.EndsWith(".SI", StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(n => n.Name.EndsWith(".SI", StringComparison.OrdinalIgnoreCase))
            .ToList();

    /// <summary>
    /// Joins the leading lines with spaces, stopping at a "#" heading or a bold label such as
    /// "**Inputs:**". For "Adds tax.\n\nRounds up.\n**Inputs:**\nx", the result is "Adds tax.
    /// Rounds up.".
    /// </summary>
    public static string Summary(string description)
    {
        if (string.IsNullOrWhiteSpace(description))
        {
            // Null becomes ""; a whitespace-only text is returned unchanged.
            return description ?? "";
        }

        var lines = new List<string>();
        foreach (var raw in description.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            var line = raw.Trim();
            if (line.StartsWith('#') || (line.StartsWith("**") && line.EndsWith(":**")))
            {
                break;
            }

            if (!string.IsNullOrWhiteSpace(line))
            {
                lines.Add(line);
            }
        }

        // When the first line is already a heading, no lines are collected and the full
        // description is returned unchanged.
        return lines.Count > 0 ? string.Join(" ", lines) : description;
    }
}
