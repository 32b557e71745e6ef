using System;
using System.Collections.Generic;

namespace Mimebex.XllExpress.Extensibility.Contracts;

/// <summary>
/// Builds a tree of nodes from a flat list of content entries.
/// </summary>
public interface IContentTreeSource
{
    /// <summary>Builds the tree for the given entries.</summary>
    /// <param name="items">The content entries to arrange.</param>
    /// <returns>The root nodes of the tree.</returns>
    IReadOnlyList<ContentTreeNode> BuildTree( IReadOnlyList<ContentTreeEntry> items );
}

/// <summary>
/// Optional capability: an object can raise <see cref="TreeChanged"/> when the tree
/// described by <see cref="IContentTreeSource"/> should be rebuilt (e.g. a new drawer was registered).
/// </summary>
public interface IContentTreeSourceChanges
{
    /// <summary>Raised when <see cref="IContentTreeSource.BuildTree(IReadOnlyList{ContentTreeEntry})"/> output may have changed.</summary>
    event EventHandler TreeChanged;
}
