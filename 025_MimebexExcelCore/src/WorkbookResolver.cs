using System;
using System.Collections.Generic;

namespace Mimebex.Excel.Core
{
    /// <summary>
    /// Resolves a workbook argument against the open-workbook list.
    /// </summary>
    public static class WorkbookResolver
    {
        /// <summary>
        /// Resolves <paramref name="requested"/> within <paramref name="open"/> and returns the matched
        /// workbook's REAL name, or <c>null</c> when there is no match. Both hosts call this instead of
        /// re-deriving resolution (Excel's <c>Workbooks[name]</c> needs the exact name incl. extension).
        /// <list type="number">
        /// <item>Exact, case-insensitive match wins.</item>
        /// <item>Otherwise matches on the name WITHOUT a known workbook extension (ignore-case) — so
        /// "SalesModel" resolves against open workbook "SalesModel.xlsx".</item>
        /// <item>Returns <c>null</c> when nothing matches; the caller turns that into a clear not-found error.</item>
        /// </list>
        /// </summary>
        /// <param name="open">List of open workbooks — e.g. <c>GetWorkbookListResult.Workbooks</c>.</param>
        /// <param name="requested">The workbook the caller asked for; null/empty returns <c>null</c>.</param>
        public static string? Resolve(IEnumerable<WorkbookInfo>? open, string? requested)
        {
            // A null list yields no match rather than throwing, and the caller reports not-found.
            if (open == null) return null;
            if (string.IsNullOrEmpty(requested)) return null;

            // Pick ONE deterministic best candidate instead of first-wins, so open order can't make a
            // name-only arg drift. Tier 1 — exact case-insensitive match — wins immediately. Tier 2 — first
            // name-only (no known extension) match ("SalesModel" → "SalesModel.xlsx") — is held as the
            // candidate; later Tier-1 still wins.
            WorkbookInfo? match = null;
            foreach (var wb in open)
            {
                // Null entries and unnamed workbooks are skipped, so they can never match, not
                // even by extension.
                if (wb == null || string.IsNullOrEmpty(wb.Name)) continue;
                if (string.Equals(wb.Name, requested, StringComparison.OrdinalIgnoreCase))
                    return wb.Name;                                  // Tier 1: exact (case-insensitive) — wins.

                // ??= keeps the first name-only match, and later ones never replace it. Both sides
                // are stripped, so a request for "Book.xlsm" also matches an open "Book.xlsx".
                match ??= WorkbookName.Matches(wb.Name, requested) ? wb : null; // Tier 2: name-only — hold as candidate.
            }

            // The open workbook's stored name is returned, so the caller gets the extension that
            // Workbooks[name] needs.
            return match?.Name;          // null when no Tier-1 and no Tier-2 match.
        }
    }
}
