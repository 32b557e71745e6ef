namespace Mimebex.Eclipse.Vectors;

/// <summary>
/// A family of ECLIPSE summary vectors, named by the first letter of their mnemonics
/// (FOPR is a field vector, WBHP a well vector).
/// </summary>
/// <param name="Name">Stable id.</param>
/// <param name="Letter">The mnemonics' first letter.</param>
/// <param name="Caption">What a list shows.</param>
/// <param name="Subject">What one vector of the family is about, for its meaning ("Well").</param>
public sealed record EclipseVectorGroup(string Name, string Letter, string Caption, string Subject);

/// <summary>The ECLIPSE summary vector families, in panel order.</summary>
public static class EclipseVectorGroups
{
    public static readonly IReadOnlyList<EclipseVectorGroup> All =
    [
        new("Field", "F", "Field", "Field"),
        new("Groups", "G", "Groups", "Group"),
        new("Wells", "W", "Wells", "Well"),
        new("Connections", "C", "Connections", "Connection"),
        new("Regions", "R", "Regions", "Region"),
        new("Blocks", "B", "Blocks", "Block"),
        new("Aquifers", "A", "Aquifers", "Aquifer"),
        new("Segments", "S", "Segments", "Segment"),
    ];

    /// <summary>The family of a mnemonic, by its first letter (ignoring case), or null.</summary>
    public static EclipseVectorGroup? Of(string? mnemonic) =>
        string.IsNullOrWhiteSpace(mnemonic)
            ? null
            : All.FirstOrDefault(g => string.Equals(g.Letter, mnemonic.Trim()[..1], StringComparison.OrdinalIgnoreCase));
}
