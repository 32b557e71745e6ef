using Mimebex.Excel.Core;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

/// <summary>Searches a workbook through the engine's own reads: each sheet's used range, its values and its formulas.</summary>
internal static class EngineSearch
{
    /// <summary>
    /// The cells whose value text or formula contains <paramref name="query"/>, ignoring case — on
    /// <paramref name="sheet"/>, or on every sheet when it is <see langword="null"/> — row by row, at most
    /// <paramref name="maxResults"/> of them.
    /// </summary>
    public static IReadOnlyList<EngineSearchHit> Run(IWorkbookEngine engine, string query, string? sheet, EngineSearchIn searchIn, int maxResults)
    {
        List<EngineSearchHit> hits = [];
        if (string.IsNullOrEmpty(query) || maxResults <= 0)
            return hits;

        IEnumerable<string> sheets = sheet is null ? engine.GetSheets().Select(s => s.Name) : [sheet];
        foreach (string name in sheets)
        {
            string used = engine.GetUsedRange(name);
            CellAddress start = CellRange.Parse(used.Replace("$", "", StringComparison.Ordinal)).Normalized().Start;
            object?[,] values = engine.GetValues(name, used);
            string[,] formulas = engine.GetFormulas(name, used);
            for (int row = 0; row < values.GetLength(0); row++)
            {
                for (int column = 0; column < values.GetLength(1); column++)
                {
                    // A constant's formula text is its value, so only a text starting with = is a formula.
                    string? formula = formulas[row, column] is { } f && f.StartsWith('=') ? f : null;
                    string? value = values[row, column] is CellError error ? error.Text : CellValueFormatter.Format(values[row, column]);
                    bool found = searchIn switch
                    {
                        EngineSearchIn.Formulas => Contains(formula, query),
                        EngineSearchIn.Both => Contains(value, query) || Contains(formula, query),
                        _ => Contains(value, query),
                    };
                    if (!found)
                        continue;

                    hits.Add(new EngineSearchHit(name, start.Offset(row, column).ToA1(), value, formula));
                    if (hits.Count == maxResults)
                        return hits;
                }
            }
        }

        return hits;
    }

    private static bool Contains(string? text, string query) =>
        text is not null && text.Contains(query, StringComparison.OrdinalIgnoreCase);
}
