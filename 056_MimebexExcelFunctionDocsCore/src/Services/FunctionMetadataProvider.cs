/*
 * Answers documentation queries from two sources: the category-to-functions map comes from the
 * function host, while single-function docs and the category list come from the core metadata
 * provider. Documentation is rebuilt from metadata on each call and is not cached. An unknown
 * function name yields null rather than an exception.
 */
using Mimebex.Excel.Functions.Core;

namespace Mimebex.Excel.FunctionDocs.Core.Services;

/// <summary>
/// Provides function metadata by delegating to the function host and core provider.
/// </summary>
public class FunctionMetadataProvider : Mimebex.Excel.Functions.Core.IFunctionDocumentationProvider
{
    private readonly Mimebex.Excel.Functions.Core.IFunctionMetadataProvider _coreProvider;
    private readonly ModularFunctionHost _functionHost;

    public FunctionMetadataProvider(ModularFunctionHost functionHost, Mimebex.Excel.Functions.Core.IFunctionMetadataProvider coreProvider)
    {
        _functionHost = functionHost ?? throw new ArgumentNullException(nameof(functionHost));
        _coreProvider = coreProvider ?? throw new ArgumentNullException(nameof(coreProvider));
    }

    public Dictionary<string, List<string>> GetFunctionsByCategory()
    {
        // The new dictionary means callers can add or remove keys without changing the host's map,
        // but the List values are the same instances.
        return new Dictionary<string, List<string>>(_functionHost.GetFunctionsByCategory());
    }

    public Mimebex.Excel.Functions.Core.FunctionDocumentation? GetFunctionDocumentation(string functionName)
    {
        var metadata = _coreProvider.GetFunction(functionName);
        if (metadata == null)
        {
            return null;
        }

        return MapToDocumentation(metadata);
    }

    public IEnumerable<string> GetCategories()
    {
        return _coreProvider.GetCategories();
    }

    /// <summary>
    /// Null descriptions become empty strings and a null parameter type becomes "Object", while
    /// Returns, ReturnsArray and Unit are passed through unchanged.
    /// </summary>
    private static Mimebex.Excel.Functions.Core.FunctionDocumentation MapToDocumentation(Mimebex.Excel.Functions.Core.FunctionMetadata metadata)
    {
        var documentation = new Mimebex.Excel.Functions.Core.FunctionDocumentation
        {
            FunctionName = metadata.Name,
            Summary = metadata.Description ?? string.Empty,
            Category = metadata.Category,
            Returns = metadata.Returns,
            ReturnsArray = metadata.ReturnsArray
        };

        foreach (var parameter in metadata.Parameters)
        {
            documentation.Parameters[parameter.Name] = new Mimebex.Excel.Functions.Core.ParameterDocumentation
            {
                Name = parameter.Name,
                Description = parameter.Description ?? string.Empty,
                Type = parameter.Type ?? "Object",
                Unit = parameter.Unit
            };
        }

        return documentation;
    }
}
