/*
 * Holds a cyclic component's unit ids with the flowsheet edges and design-set links whose ends
 * both lie inside it.
 */
namespace Mimebex.Engineering.Process.Flowsheet;

internal sealed class CyclicComponent
{
	public CyclicComponent(
		int[] nodes,
		FlowsheetEdge[] internalEdges,
		SetLink[] internalLinks)
	{
		Nodes = nodes;
		InternalEdges = internalEdges;
		InternalLinks = internalLinks;
	}

	public int[] Nodes { get; }

	public FlowsheetEdge[] InternalEdges { get; }

	public SetLink[] InternalLinks { get; }
}
