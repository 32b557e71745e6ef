namespace Mimebex.XllExpress.Extensibility.Contracts;

/// <summary>
/// One leaf-level item supplied to a content tree source: the minimum a source
/// needs in order to place something in the tree.
/// </summary>
/// <remarks>
/// <para>
/// An entry names an opaque <see cref="Id"/> carried through unchanged, and an
/// optional <see cref="Category"/> used for grouping.
/// </para>
/// <para>
/// It is a record so that it has structural equality.
/// </para>
/// </remarks>
public sealed record ContentTreeEntry(string Id, string? Category, string? Label = null)
{
    /// <summary>
    /// The text to show for this entry: its <see cref="Label"/> when one was
    /// supplied, otherwise its <see cref="Id"/>.
    /// </summary>
    /// <remarks>
    /// A label is optional so that entries whose id already reads naturally —
    /// a function name, for instance — needn't repeat themselves.
    /// </remarks>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Label) ? Id : Label;
}
