/*
 * Wraps the documentation provider's synchronous lookups in already-completed tasks that carry a
 * Result, so callers receive a failure message instead of an exception. Each method makes its
 * provider calls inside a try block and turns any exception into a failure whose text is a fixed
 * prefix followed by the exception's message. Listing can narrow the provider's category map to
 * one requested category, while single lookups and the category list are passed through as they
 * are.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Operations.Core;

namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Excel tool function providing function metadata and documentation
/// </summary>
public class FunctionDocService : IFunctionDocService
{
    /// <summary>
    /// Set only by the constructor; every method reads through this provider.
    /// </summary>
    IFunctionDocumentationProvider metadata;

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionDocService"/> class.
    /// </summary>
    /// <param name="metadata">The metadata service for retrieving function information.</param>
    public FunctionDocService(IFunctionDocumentationProvider metadata)
    {
        this.metadata = metadata;
    }

    /// <summary>
    /// Lists all available Excel functions, optionally filtered by category
    /// </summary>
    public Task<Result<FunctionListResult>> ListFunctions(string? category = null, CancellationToken ct = default)
    {
        try
        {
            var allFunctions = metadata.GetFunctionsByCategory();

            // Filter by category if specified
            if (!string.IsNullOrWhiteSpace(category))
            {
                // Keys are compared case-insensitively, so "date" matches a key "Date"; the
                // matches are copied into a new dictionary holding only those keys.
                var filtered = allFunctions.Where(kvp => 
                    kvp.Key.Equals(category, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                // No matching key gives a failure whose message lists every available category
                // key, so the caller can pick a valid one.
                if (filtered.Count == 0)
                {
                    return Task.FromResult<Result<FunctionListResult>>( Result<FunctionListResult>.Fail(
                        $"Category '{category}' not found. Available categories: {string.Join(", ", allFunctions.Keys)}"));
                }

                // The count sums the function lists of the matched categories, e.g. a single
                // category holding 3 functions gives 3.
                var filteredCount = filtered.Values.Sum(list => list.Count);
                return Task.FromResult<Result<FunctionListResult>>( Result<FunctionListResult>.Ok(
                    new FunctionListResult(filtered, filteredCount)) );
            }

            // Return all functions
            var totalCount = allFunctions.Values.Sum(list => list.Count);
            return Task.FromResult<Result<FunctionListResult>>( Result<FunctionListResult>.Ok(
                new FunctionListResult(allFunctions, totalCount)) );
        }
        catch (Exception ex)
        {
            return Task.FromResult<Result<FunctionListResult>>( Result<FunctionListResult>.Fail($"Failed to list functions: {ex.Message}"));
        }
    }

    /// <summary>
    /// Gets detailed information about a specific Excel function
    /// </summary>
    public Task<Result<FunctionDocumentation>> GetFunctionInfo(string functionName, CancellationToken ct = default)
    {
        // Null, empty or whitespace names fail here, before the provider is called.
        if (string.IsNullOrWhiteSpace(functionName))
            return Task.FromResult<Result<FunctionDocumentation>>( Result<FunctionDocumentation>.Fail("Function name is required"));

        try
        {
            var functionInfo = metadata.GetFunctionDocumentation(functionName);

            // A null from the provider is reported as a "not found" failure rather than as a
            // success with no value.
            if (functionInfo == null)
            {
                return Task.FromResult<Result<FunctionDocumentation>>( Result<FunctionDocumentation>.Fail(
                    $"Function '{functionName}' not found"));
            }

            return Task.FromResult<Result<FunctionDocumentation>>( Result<FunctionDocumentation>.Ok( functionInfo ));
        }
        catch (Exception ex)
        {
            return Task.FromResult<Result<FunctionDocumentation>>( Result<FunctionDocumentation>.Fail($"Failed to get function info: {ex.Message}"));
        }
    }

    /// <summary>
    /// Gets all available function categories
    /// </summary>
    public Task<Result<IReadOnlyList<string>>> GetFunctionCategories(CancellationToken ct = default)
    {
        try
        {
            // ToList runs the enumeration inside the try block, so errors raised while enumerating
            // also become a failure result.
            var categories = metadata.GetCategories().ToList();
            return Task.FromResult<Result<IReadOnlyList<string>>>( Result<IReadOnlyList<string>>.Ok( categories ));
        }
        catch (Exception ex)
        {
            return Task.FromResult<Result<IReadOnlyList<string>>>( Result<IReadOnlyList<string>>.Fail($"Failed to get categories: {ex.Message}"));
        }
    }
}
