namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// An instruction or attribution block shown at the top of the content pane.
/// </summary>
/// <remarks>
/// This is where, say, a third-party source licence is credited.
/// </remarks>
public sealed record PaneNotice(string Heading, string Text)
{
    /// <summary>
    /// A short name for the source's licence, such as
    /// <c>Creative Commons Attribution 4.0 (CC BY 4.0)</c>.
    /// </summary>
    public string? Licence { get; init; }

    /// <summary>
    /// Where to read the licence in full.
    /// </summary>
    public string? LicenceUrl { get; init; }

    /// <summary>
    /// Where the material was obtained from.
    /// </summary>
    public string? SourceUrl { get; init; }

    /// <summary>
    /// The file names the notice covers.
    /// </summary>
    public IReadOnlyList<string> Files { get; init; } = [];

    /// <summary>
    /// Folders whose contents the notice covers, for a source with enough
    /// material that listing each file would make the notice unreadable.
    /// </summary>
    public IReadOnlyList<string> Folders { get; init; } = [];
}
