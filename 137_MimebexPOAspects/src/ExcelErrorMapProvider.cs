using System;
using System.Collections.Generic;

namespace Mimebex.PO.Aspects
{
	/// <summary>
	/// Maps exceptions to Excel error types.
	/// Then, whenever you catch an exception of that type in UDF, it will return corresponding ExcelError instead
	/// </summary>
	public static class ExcelErrorMapProvider
    {
		static ExcelErrorMapProvider()
		{
			// Starts empty, so no exception maps to an error value until entries are added.
			Current = new Dictionary<Type, object>();
		}
		/// <summary>
		/// Keys are matched by exact exception type; values are returned to the spreadsheet as they
		/// are.
		/// </summary>
		public static Dictionary<Type, object> Current { get; set; }
	}
}
