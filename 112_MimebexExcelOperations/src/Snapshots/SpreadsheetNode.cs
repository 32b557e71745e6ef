using Mimebex.Snapshots.Core;

namespace Mimebex.Excel.Operations.Snapshots;

/// <summary>
/// Renderer-neutral node in the workbook snapshot tree. Workbook → Worksheet →
/// (Table | Chart | PivotTable) hierarchy; each node carries its address string
/// and member descriptors used for semantic ref generation.
/// </summary>
public sealed record SpreadsheetNode(
	string TypeName,
	string Label,
	string Address,
	IReadOnlyList<SpreadsheetNode> Children,
	IReadOnlyList<MemberDescriptor> Members);

/// <summary>
/// Source adapter that lets <see cref="TreeSnapshotBuilder{T}"/> walk the spreadsheet tree.
/// </summary>
public sealed class SpreadsheetSnapshotSource : ISnapshotSource<SpreadsheetNode>
{
	/// <summary>
	/// Each accessor returns the node's stored field unchanged. The snapshot therefore shows
	/// children and members in exactly the order BuildTree added them, with no filtering or sorting
	/// here.
	/// </summary>
	public string GetLabel(SpreadsheetNode node) => node.Label;
	public string GetTypeName(SpreadsheetNode node) => node.TypeName;
	public IEnumerable<SpreadsheetNode> GetChildren(SpreadsheetNode node) => node.Children;
	public IEnumerable<MemberDescriptor> GetMembers(SpreadsheetNode node) => node.Members;
}
