/*
 * Reads a tag list from an embedded text resource on first use and answers case-insensitive
 * membership checks against it.
 */
namespace Mimebex.Content.Core;

/// <summary>The canonical tag set, loaded once from the embedded canonical-tags.txt.</summary>
public static class CanonicalTags
{
    /// <summary>
    /// Reading is deferred until All is first used; a missing resource throws there, and Lazy
    /// rethrows that error on later accesses.
    /// </summary>
    private static readonly Lazy<IReadOnlySet<string>> _tags = new(LoadTags);

    public static IReadOnlySet<string> All => _tags.Value;

    public static bool IsCanonical(string tag) => All.Contains(tag);

    /// <summary>Normalize a tag to the kebab-case shape canonical-tags.txt uses.</summary>
    public static string NormalizeFormat(string tag) =>
        tag.Trim().ToLowerInvariant().Replace(' ', '-');

    private static IReadOnlySet<string> LoadTags()
    {
        using Stream stream = typeof(CanonicalTags).Assembly
            .GetManifestResourceStream("Mimebex.Content.Core.canonical-tags.txt")
            ?? throw new InvalidOperationException("canonical-tags.txt embedded resource not found.");
        using StreamReader reader = new(stream);
        // Ignoring case lets IsCanonical("Foo") match "foo"; spaces still need NormalizeFormat.
        HashSet<string> tags = new(StringComparer.OrdinalIgnoreCase);
        string? line;
        while ((line = reader.ReadLine()) is not null)
        {
            string tag = line.Trim();
            // Blank and #-prefixed lines are skipped; duplicate tags collapse.
            if (tag.Length > 0 && !tag.StartsWith('#'))
                tags.Add(tag);
        }
        return tags;
    }
}
