using System;

namespace Mimebex.Excel.Core;

/// <summary>
/// Shared rendering helpers for the generated snippets. Kept separate from
/// <see cref="SnippetGridWriter"/> so every snippet writer produces identically escaped text.
/// </summary>
public static class SnippetText
{
    /// <summary>
    /// Makes free text safe to drop into a single markdown table cell: a literal pipe would
    /// otherwise split the cell, and a newline would end the table row.
    /// </summary>
    public static string Sanitize(string? value)
    {
        // Null and empty input both yield an empty cell.
        if (string.IsNullOrEmpty(value)) return string.Empty;

        return value
            .Replace('|', '/')
            .Replace('\r', ' ')
            .Replace('\n', ' ')
            .Trim();
    }

    /// <summary>
    /// Appends the unit as "[unit]" to the description ONLY when the description does not already
    /// mention it, so a unit is never repeated. Dimensionless units ("-" or blank) render nothing.
    /// </summary>
    public static string DescribeWithUnit(string? description, string? unit)
    {
        description ??= string.Empty;
        // For example, ("Ponding depth", "ft") gives "Ponding depth [ft]". ("Depth in ft", "FT")
        // is unchanged because the match ignores case. (null, "ft") gives "[ft]".
        if (string.IsNullOrWhiteSpace(unit) || unit.Trim() == "-") return description;

        return description.Contains(unit, StringComparison.OrdinalIgnoreCase)
            ? description
            : (description + " [" + unit + "]").TrimStart();
    }
}
