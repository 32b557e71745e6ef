namespace Mimebex.Excel.FunctionDocs.Core;

/// <summary>
/// Parses function documentation content.
/// </summary>
public interface IFunctionDocParser
{
    FunctionDoc Parse(string content, string defaultId);

    /// <summary>
    /// Try-pattern variant that reports problems through errors.
    /// </summary>
    bool TryParse(string content, string defaultId, out FunctionDoc? doc, out IReadOnlyList<string> errors);
}
