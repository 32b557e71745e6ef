/*
 * Summarizes pack contents: a pack hash computed by ContentPackItemHash, and a cleaned list of
 * distinct strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Content.V2.Packs;

public static class ContentPackSummary
{
    public static string Hash(IEnumerable<(string Key, string SourceContent)> items)
        => ContentPackItemHash.OfPack(items);

    /// <summary>
    /// Blank entries drop out and case variants keep the first seen, so ["b","A"," ","a"] gives
    /// ["A","b"].
    /// </summary>
    public static IReadOnlyList<string> Distinct(IEnumerable<string> values)
        => values.Where(v => !string.IsNullOrWhiteSpace(v))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
            .ToList();
}
