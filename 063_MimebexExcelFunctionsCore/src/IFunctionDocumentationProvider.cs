namespace Mimebex.Excel.Functions.Core
{
    /// <summary>
    /// Provides documentation for Excel functions.
    /// </summary>
    public interface IFunctionDocumentationProvider
    {
        /// <summary>
        /// Gets all available functions organized by category.
        /// </summary>
        /// <returns>A dictionary mapping categories to lists of function names.</returns>
        Dictionary<string, List<string>> GetFunctionsByCategory();

        /// <summary>
        /// Gets detailed documentation for a specific function.
        /// </summary>
        /// <param name="functionName">The name of the function.</param>
        /// <returns>Function documentation including syntax, description, and examples.</returns>
        FunctionDocumentation GetFunctionDocumentation(string functionName);

        /// <summary>
        /// Gets all available function categories.
        /// </summary>
        /// <returns>List of category names.</returns>
        IEnumerable<string> GetCategories();
    }

    /// <summary>
    /// Provides function metadata for runtime information.
    /// </summary>
    public interface IFunctionMetadataProvider
    {
        /// <summary>
        /// Gets metadata for all functions.
        /// </summary>
        /// <returns>Collection of function metadata.</returns>
        IEnumerable<FunctionMetadata> GetAllFunctions();

        /// <summary>
        /// Gets metadata for a specific function.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <returns>Function metadata or null if not found.</returns>
        FunctionMetadata? GetFunction(string functionName);

        /// <summary>
        /// Gets functions by category.
        /// </summary>
        /// <param name="category">The category name.</param>
        /// <returns>Collection of function metadata.</returns>
        IEnumerable<FunctionMetadata> GetFunctionsByCategory(string category);

        /// <summary>
        /// Gets all available categories.
        /// </summary>
        /// <returns>List of category names.</returns>
        IEnumerable<string> GetCategories();
    }
}
