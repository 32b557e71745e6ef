using System.Reflection;

namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Repository implementation that loads function documentation from embedded markdown resources.
/// </summary>
public sealed class EmbeddedMarkdownFunctionDocRepository : IFunctionDocRepository
{
    private readonly IFunctionDocParser _parser;
    private readonly Assembly _assembly;
    private readonly string _resourcePrefix;
    /// <summary>
    /// Stays null until the first successful GetAllAsync; after that, every caller gets this same
    /// list instance.
    /// </summary>
    private List<FunctionDoc>? _cachedDocs;

    /// <summary>
    /// Initializes a new instance of the <see cref="EmbeddedMarkdownFunctionDocRepository"/> class
    /// and configures it with the default assembly and resource prefix.
    /// </summary>
    /// <param name="parser">The function documentation parser used to parse markdown documents.</param>
    public EmbeddedMarkdownFunctionDocRepository(IFunctionDocParser parser)
        : this(parser, typeof(EmbeddedMarkdownFunctionDocRepository).Assembly, "Mimebex.Excel.FunctionDocs.Core.FunctionDocs")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EmbeddedMarkdownFunctionDocRepository"/> class
    /// using the specified assembly and resource prefix for discovering embedded documentation.
    /// </summary>
    /// <param name="parser">The function documentation parser used to parse markdown documents.</param>
    /// <param name="assembly">The assembly that contains embedded markdown resources.</param>
    /// <param name="resourcePrefix">The resource prefix used to filter which embedded resources are treated as function documentation.</param>
    public EmbeddedMarkdownFunctionDocRepository(IFunctionDocParser parser, Assembly assembly, string resourcePrefix)
    {
        _parser = parser;
        _assembly = assembly;
        _resourcePrefix = resourcePrefix;
    }

    public async Task<IReadOnlyList<FunctionDoc>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Once a load succeeds, resources are never re-read. A load that throws or is cancelled
        // leaves the field null, so the next call tries again.
        if (_cachedDocs != null)
        {
            return _cachedDocs;
        }

        _cachedDocs = await LoadAllDocsAsync(cancellationToken).ConfigureAwait(false);
        return _cachedDocs;
    }

    public async Task<FunctionDoc?> GetByIdAsync(string id, CancellationToken cancellationToken = default)
    {
        var docs = await GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Linear scan of the cached list. If two ids differ only by case, the first one loaded is
        // returned.
        return docs.FirstOrDefault(d => d.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
    }

    private async Task<List<FunctionDoc>> LoadAllDocsAsync(CancellationToken cancellationToken)
    {
        var docs = new List<FunctionDoc>();
        // Both the prefix and the ".md" suffix are matched ignoring case.
        var resourceNames = _assembly.GetManifestResourceNames()
            .Where(n => n.StartsWith(_resourcePrefix, StringComparison.OrdinalIgnoreCase) && n.EndsWith(".md", StringComparison.OrdinalIgnoreCase));

        foreach (var resourceName in resourceNames)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var markdown = await ReadResourceAsync(resourceName, cancellationToken).ConfigureAwait(false);
            // A resource with no stream, or one the parser rejects with null, is skipped rather
            // than failing the whole load.
            if (markdown != null)
            {
                var id = ExtractIdFromResourceName(resourceName);
                var doc = _parser.Parse(markdown, id);
                if (doc != null)
                {
                    docs.Add(doc);
                }
            }
        }

        return docs;
    }

    private async Task<string?> ReadResourceAsync(string resourceName, CancellationToken cancellationToken)
    {
        await using var stream = _assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            return null;
        }

        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
    }

    private string ExtractIdFromResourceName(string resourceName)
    {
        // Resource name format: Namespace.FolderPath.FileName.md
        // Example: Mimebex.Excel.FunctionDocs.Core.FunctionDocs.Excel.Functions.Date.DAY.md
        // Extract: Excel.Functions.Date.DAY (everything after FunctionDocs.)

        // Remove .md extension
        if (!resourceName.EndsWith(".md", StringComparison.OrdinalIgnoreCase))
        {
            // LoadAllDocsAsync never reaches this branch, because it only passes names ending in
            // ".md".
            return resourceName;
        }

        var nameWithoutExt = resourceName[..^3]; // Remove .md

        // Find the last FunctionDocs. marker and take everything after it
        const string marker = ".FunctionDocs.";
        // LastIndexOf matters here because the default prefix
        // "Mimebex.Excel.FunctionDocs.Core.FunctionDocs" contains the marker twice. With the
        // first match, "…Core.FunctionDocs.Excel.Functions.Date.DAY" would become
        // "Core.FunctionDocs.Excel.Functions.Date.DAY" instead of "Excel.Functions.Date.DAY".
        var markerIndex = nameWithoutExt.LastIndexOf(marker, StringComparison.OrdinalIgnoreCase);

        if (markerIndex >= 0)
        {
            return nameWithoutExt[(markerIndex + marker.Length)..];
        }

        // Fallback: just get the filename without extension
        var lastDotIndex = nameWithoutExt.LastIndexOf('.');
        if (lastDotIndex < 0)
        {
            return nameWithoutExt;
        }

        // With no marker, only the last segment is kept: "Other.Path.DAY" gives "DAY".
        return nameWithoutExt[(lastDotIndex + 1)..];
    }
}
