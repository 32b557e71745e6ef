namespace Mimebex.XllExpress.Extensibility.Contracts;

/// <summary>
/// Kind of a node in a content tree.
/// </summary>
public enum ContentTreeNodeKind
{
    /// <summary>
    /// A node that groups other nodes.
    /// </summary>
    Branch,

    /// <summary>
    /// A leaf node representing a content item.
    /// </summary>
    Item
}
