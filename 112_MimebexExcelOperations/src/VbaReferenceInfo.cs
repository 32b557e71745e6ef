namespace Mimebex.Excel.Operations;

/// <summary>
/// Metadata for one entry in a VBA project's references collection.
/// </summary>
public record VbaReferenceInfo(
    string? Name,
    string? Description,
    string? FullPath,
    bool IsBuiltIn,
    bool IsBroken);
