namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Generates CIDs for function documentation nodes
/// </summary>
public static class FunctionDocCid
{
    /// <summary>
    /// Extracts the hub from a category
    /// </summary>
    /// <param name="category">The category (e.g., "Excel.Date")</param>
    /// <returns>The hub name: the second segment of the category, lower-cased (e.g., "date")</returns>
    public static string ExtractHub(string category)
    {
        var parts = category.Split('.');
        // A category without a dot, such as "Date", becomes the whole category lower-cased:
        // "date".
        if (parts.Length < 2)
        {
            return category.ToLowerInvariant();
        }

        var second = parts[1];
        return second.ToLowerInvariant();
    }

    /// <summary>
    /// Generates a CID for a function
    /// </summary>
    /// <param name="functionName">The function name (e.g., "DAY")</param>
    /// <param name="hub">The hub name (e.g., "date")</param>
    /// <returns>A CID string (e.g., "po.fn.date.day")</returns>
    public static string Generate(string functionName, string hub)
    {
        var parts = functionName.Split('.');
        // Three or more segments drop the first two: "Excel.Functions.DAY" with hub "date" gives
        // "po.fn.date.day". Shorter names are lower-cased whole. The hub is used as passed, not
        // lower-cased.
        if ( parts.Length >= 3 )
        {
            var path = string.Join( ".", parts[2..] ).ToLowerInvariant();
            return $"po.fn.{hub}.{path}";
        }
        else
            return $"po.fn.{hub}.{functionName.ToLowerInvariant()}";
    }
}
