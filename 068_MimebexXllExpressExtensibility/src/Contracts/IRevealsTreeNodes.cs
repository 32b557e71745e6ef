using System.Collections.Generic;

namespace Mimebex.XllExpress.Extensibility.Contracts;

/// <summary>
/// Declares that a host-provided tree source can raise
/// <see cref="NodeRevealRequested"/> when revealing a tree node requires
/// ancestor nodes to become visible first.
/// </summary>
/// <remarks>
/// <para>
/// Use this on tree sources that implement filtering or hierarchy expansion, where the
/// matched node may be hidden until one or more ancestor branches are expanded.
/// </para>
/// <para>
/// The event allows the consumer to respond with a narrower intent: reveal one matched
/// node, or reveal the matched node together with one or more immediate ancestor branches.
/// </para>
/// </remarks>
public interface IRevealsTreeNodes
{
    /// <summary>
    /// Raised when a specific tree node must be revealed and some ancestor nodes may
    /// require expansion before the selection can be applied.
    /// </summary>
    event System.Action<System.Collections.Generic.IReadOnlyList<ContentTreeNode>> NodeRevealRequested;
}
