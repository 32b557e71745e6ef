using System;

namespace Mimebex.Excel.Core;

/// <summary>
/// Name-only (no-extension) workbook-name matching, shared by <see cref="WorkbookResolver"/> and
/// <see cref="ResolveBest{T}"/>, so "SalesModel" resolves against an open workbook "SalesModel.xlsx"
/// the same way in both.
/// </summary>
public static class WorkbookName
{
    // Known Excel workbook extensions, so a bare "SalesModel" still matches an open "SalesModel.xlsx".
    private static readonly string[] Extensions = { ".xlsx", ".xlsm", ".xlsb", ".xls" };

    /// <summary>
    /// True when <paramref name="openName"/> and <c>requested</c> refer to the same workbook differing ONLY
    /// by its extension (case-insensitive) — e.g. "SalesModel.xlsx" vs "SalesModel".
    /// </summary>
    public static bool Matches(string openName, string requested)
    {
        // Empty on either side never matches, so two empty names are not treated as the same
        // workbook.
        if (string.IsNullOrEmpty(openName) || string.IsNullOrEmpty(requested)) return false;
        // Only one extension is removed per side, so "Q1.xlsx.xlsx" compares as "Q1.xlsx".
        return StripExtension(openName).Equals(StripExtension(requested), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One deterministic "best match" pick over a host's open-workbook collection. An exact
    /// (case-insensitive) name match wins immediately; otherwise the first name-only (extension-less)
    /// match — so "SalesModel" resolves against a workbook literally named "SalesModel.xlsx" — held as the
    /// candidate; null when nothing matches.
    /// </summary>
    public static T? ResolveBest<T>(System.Collections.Generic.IEnumerable<T> items, System.Func<T, string> nameOf,
        string requested) where T : class
    {
        // items must not be null, because it is enumerated without a null check.
        if (string.IsNullOrEmpty(requested)) return null;

        T? match = null;
        foreach (var it in items)
        {
            // nameOf may return null. Equals and Matches both return false for it, so such items
            // are passed over.
            string name = nameOf(it);
            if (string.Equals(name, requested, StringComparison.OrdinalIgnoreCase))
                return it;                                   // Tier 1: exact (case-insensitive) name — wins.
            match ??= Matches(name, requested) ? it : null;  // Tier 2: name-only — hold as candidate.
        }
        return match;
    }

    /// <summary>Strips a known workbook extension, if present; otherwise returns the name unchanged.</summary>
    public static string StripExtension(string name)
    {
        foreach (var ext in Extensions)
        {
            if (name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                return name.Substring(0, name.Length - ext.Length);
        }
        // Unknown extensions stay, so "data" never matches "data.csv".
        return name;
    }


}
