using ExcelDna.Integration;
using Mimebex.Excel.Core;

namespace Mimebex.XllExpress.Services;

/// <summary>
/// Reads values from Excel ranges via the Excel COM interface, converting to a 1-based 2D array.
/// </summary>
public sealed class ExcelDnaRangeReader : ICellReader
{
	public object[,] GetRangeValues(string rangeAddress)
	{
		dynamic app = ExcelDnaUtil.Application;
		dynamic range = app.Range[rangeAddress];

		// Get the raw value — could be a single cell or an array
		object rawValue = range.Value;

		if (rawValue is object[,] arr2D)
		{
			return arr2D;
		}

		// ExcelDna returns single-cell values as a scalar, not object[,]
		int rows = (int)range.Rows.Count;
		int cols = (int)range.Columns.Count;

		// Lower bounds of 1 match the one-based arrays Excel returns for multi-cell ranges, so
		// callers index both shapes alike.
		object[,] result = (object[,])Array.CreateInstance(typeof(object), new[] { rows, cols }, new[] { 1, 1 });

		if (rawValue is object[] arr1D)
		{
			// 1D array, written into the first column
			for (int i = 0; i < arr1D.Length && i < rows; i++)
			{
				result[i + 1, 1] = arr1D[i];
			}

			return result;
		}

		// Single scalar value in a single cell
		result[1, 1] = rawValue;
		return result;
	}

	public string GetWorkbookPath()
	{
		dynamic app = ExcelDnaUtil.Application;
		// With no open workbook this yields an empty string.
		return app?.ActiveWorkbook?.Path ?? String.Empty;
	}
}
