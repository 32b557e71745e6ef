/*
 * Produces a text and JSON snapshot of one workbook as a tree: a workbook root, one node per
 * sheet, and under each sheet one leaf per table, chart and pivot table. BuildTree gathers the
 * tree through the engine wrapper. Build then hands that tree to the shared TreeSnapshotBuilder,
 * with a ref allocator that chains each node's address onto its parent's. Nodes carry only member
 * names and type names, not their values.
 */
using Mimebex.Excel.Core;
using Mimebex.Excel.WorkbookEngine;
using Mimebex.Snapshots.Core;

namespace Mimebex.Excel.Operations.Snapshots;

/// <summary>
/// Walks an open workbook and produces a semantic-ref snapshot tree. Workbook → Worksheet →
/// (Table | Chart | PivotTable).
/// </summary>
public sealed class WorkbookSnapshotBuilder
{
	/// <summary>
	/// Created once in the constructor and reused by every Build call.
	/// </summary>
	private readonly EngineSpreadsheet _book;

	public WorkbookSnapshotBuilder(IWorkbookEngineFactory engines)
	{
		ArgumentNullException.ThrowIfNull(engines);
		_book = new EngineSpreadsheet(engines);
	}

	public (string Text, string JsonText) Build(string? workbook = null, SnapshotOptions? options = null)
	{
		var tree = BuildTree(workbook);
		// Parent and node addresses are joined with a comma, and an empty parent address yields
		// the node's own address. For example, a chart "C1" on sheet "Data" in "Book1" gets
		// workbook="Book1",sheet="Data",chart="C1".
		var refAllocator = new SemanticRefAllocator<SpreadsheetNode>(
			_ => _.Address,
			(parentAddress, node, _) =>
				string.IsNullOrEmpty(parentAddress)
					? node.Address
					: parentAddress + "," + node.Address);
		var builder = new TreeSnapshotBuilder<SpreadsheetNode>(new SpreadsheetSnapshotSource(), refAllocator);
		return builder.Build(tree, options);
	}

	private SpreadsheetNode BuildTree(string? workbook)
	{
		var workbooks = _book.ListWorkbooks();
		// Sheets are fetched with the requested workbook argument itself, not with the resolved
		// target below.
		var sheets = _book.GetSheets(workbook);
		_ = _book.ListNames(workbook);

		// With no workbook requested, the root is the active workbook, or null if none is active.
		// Otherwise ResolveBest picks the closest name match among the listed workbooks.
		var target = workbook is null
			? workbooks.FirstOrDefault(w => w.IsActive)
			: WorkbookName.ResolveBest(workbooks, w => w.Name, workbook);

		var sheetNodes = new List<SpreadsheetNode>();
		foreach (var sheet in sheets)
		{
			var children = new List<SpreadsheetNode>();
			// Children are added as tables first, then charts, then pivot tables, and that order
			// carries into the snapshot.
			foreach (var table in sheet.Tables)
				children.Add(new SpreadsheetNode(
					"Table",
					table.Name,
					"table=\"" + table.Name + "\"",
					Array.Empty<SpreadsheetNode>(),
					new[] { Property("Range", "String") }));
			foreach (var chart in sheet.Charts)
				children.Add(new SpreadsheetNode(
					"Chart",
					chart.Name,
					"chart=\"" + chart.Name + "\"",
					Array.Empty<SpreadsheetNode>(),
					new[] { Property("Type", "String") }));
			foreach (var pivot in sheet.PivotTables)
				children.Add(new SpreadsheetNode(
					"PivotTable",
					pivot.Name,
					"pivot=\"" + pivot.Name + "\"",
					Array.Empty<SpreadsheetNode>(),
					new[] { Property("SourceData", "String") }));

			sheetNodes.Add(new SpreadsheetNode(
				"Worksheet",
				sheet.Name,
				"sheet=\"" + sheet.Name + "\"",
				children,
				new[]
				{
					Property("Index", "Int32"),
					Property("RowCount", "Int32"),
					Property("ColCount", "Int32"),
					Property("UsedRange", "String"),
					Property("IsActive", "Boolean"),
				}));
		}

		// The address falls back from the resolved name, to the requested name exactly as given,
		// to workbook=default. The label follows the same chain but ends in "Workbook".
		var rootAddress = target is not null ? "workbook=\"" + target.Name + "\"" : workbook is not null ? "workbook=\"" + workbook + "\"" : "workbook=default";
		var rootLabel = target?.Name ?? workbook ?? "Workbook";

		return new SpreadsheetNode(
			"Workbook",
			rootLabel,
			rootAddress,
			sheetNodes,
			new[]
			{
				Property("SheetCount", "Int32"),
				Property("NamedRangeCount", "Int32"),
				Property("Saved", "Boolean"),
				Property("ReadOnly", "Boolean"),
			});
	}

	/// <summary>
	/// Every member descriptor is declared with kind "Property" and a type name string.
	/// </summary>
	private static MemberDescriptor Property(string name, string typeName) =>
		new MemberDescriptor(name, "Property", typeName);
}
