using System;

namespace Mimebex.Taxonomy;

/// <summary>
/// The kind of a reusable asset that can be categorised.
/// </summary>
public enum TaxonomyItemKind
{
    Function,
    Blueprint,
    Lambda
}

/// <summary>
/// Derives an identifier from a display label: letters and digits are
/// lower-cased and kept; any run of other characters collapses to a single dash;
/// leading/trailing dashes are dropped. The label itself is never altered.
/// </summary>
public static class TaxonomySlug
{
    public static string From(string label)
    {
        // Null or whitespace-only labels give an empty slug.
        if (string.IsNullOrWhiteSpace(label))
            return string.Empty;

        var sb = new System.Text.StringBuilder(label.Length);
        var pendingSeparator = false;
        foreach (var c in label)
        {
            if (char.IsLetterOrDigit(c))
            {
                // A dash is written only before a kept character, and only once one is already
                // kept, so leading and trailing runs vanish: " Tax & Rules! " gives "tax-rules".
                if (pendingSeparator && sb.Length > 0)
                    sb.Append('-');
                sb.Append(char.ToLowerInvariant(c));
                pendingSeparator = false;
            }
            else
            {
                pendingSeparator = true;
            }
        }

        return sb.ToString();
    }
}
