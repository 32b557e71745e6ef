/*
 * Parses snippet markdown into positioned cells and writes them into the sheet starting at the
 * active cell, running on Excel's macro context through QueueAsMacro. Formulas have their
 * references moved from the authored origin row to the anchor cell, numbers are parsed with the
 * invariant culture, and any other text is written as is.
 */
using ExcelDna.Integration;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Services;

#pragma warning disable CA1416 // Platform-specific APIs, because this project is Windows-only
public sealed class ExcelSnippetInserter(
	IExcelApplicationProvider appProvider,
	ILogger<ExcelSnippetInserter> logger) : ISnippetInserter
{
	public void InsertSnippet(string snippetMarkdown)
	{
		var grid = SnippetGrid.Parse(snippetMarkdown);
		var cells = grid.PositionedCells();
		if (cells.Count == 0)
			return;

		// The first row's authored row number is the reference point handed to OffsetA1Formula
		// together with the anchor position.
		var originRow = grid.Rows[0].AuthoredRow;

		// The work runs later, so InsertSnippet returns before any cell is written, and failures
		// only reach the log.
		ExcelAsyncUtil.QueueAsMacro(() =>
		{
			try
			{
				dynamic? app = appProvider.GetApplication();
				if (app is null)
					return;

				var startCell = app.ActiveCell;
				if (startCell is null)
					return;

				try
				{
					WriteCells(startCell, cells, originRow);
					app.Calculate();
				}
				finally
				{
					Marshal.ReleaseComObject(startCell);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error inserting snippet");
			}
		});
	}

	private static void WriteCells(dynamic startCell, IReadOnlyList<ProposedCell> cells, int originRow)
	{
		int anchorRow = (int)startCell.Row;
		int anchorColumn = (int)startCell.Column;
		foreach (var cell in cells)
		{
			dynamic target = startCell.Offset[cell.RowOffset, cell.ColumnOffset];
			try
			{
				// The formula check comes first so that "=1" stays a formula; with the invariant
				// culture, "1,000" still parses as 1000.
				if (cell.Value.StartsWith('='))
					target.Formula2 = CellAddressHelper.OffsetA1Formula(cell.Value, originRow, 1, anchorRow, anchorColumn, false);
				else if (double.TryParse(cell.Value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var numeric))
					target.Value = numeric;
				else
					target.Value = cell.Value;
			}
			finally
			{
				Marshal.ReleaseComObject(target);
			}
		}
	}
}
