namespace Mimebex.Excel.Operations;

/// <summary>
/// Snapshot of the facts read from a VBA project: name, code
/// page, conditional constants, and system kind.
/// </summary>
public sealed record VbaProjectInfo
{
    public string? Name { get; init; }
    public int? CodePage { get; init; }
    public string? ConditionalConstants { get; init; }
    public string? SystemKind { get; init; }

    /// <summary>
    /// Single shared all-null instance; by record equality, any empty instance equals it.
    /// </summary>
    public static VbaProjectInfo Unknown { get; } = new();
}
