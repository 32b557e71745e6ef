namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// Walks and replays Excel Blueprint embedded in markdown.
/// </summary>
public interface IBlueprintParser
{
    /// <summary>
    /// Try to parse a Blueprint -> <see cref="BlueprintItem"/>.
    /// </summary>
    /// <param name="item">resulting object</param>
    /// <param name="result">Summary of result</param>
    /// <returns>true if successful</returns>
    bool TryParseItem(
        string markdownContent,
        out BlueprintItem? item,
        out BlueprintParseResult result);
}
