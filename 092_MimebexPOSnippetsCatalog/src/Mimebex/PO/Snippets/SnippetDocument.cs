using System;
using System.Collections.Generic;

namespace Mimebex.PO.Snippets
{
	/// <summary>
	/// One worked example of a function: rows of cells laid out from A1, one inner list a worksheet
	/// row. Rows may differ in length, and an empty row is a blank worksheet row.
	/// </summary>
	public sealed class SnippetDocument
	{
		private const string FunctionIdPrefix = "po.fn.";

		public SnippetDocument(string id, IReadOnlyList<IReadOnlyList<string>> layout)
		{
			Id = id;
			Cells = layout;
		}

		public string Id { get; }

		public IReadOnlyList<IReadOnlyList<string>> Cells { get; }

		/// <summary>
		/// The function the snippet shows, read from its id: "po.fn.pvt.z.bydak" gives
		/// "po.pvt.z.bydak", which matches PO.PVT.Z.ByDAK ignoring case. Null for other ids.
		/// </summary>
		public string? CallableName()
			=> Id != null && Id.Length > FunctionIdPrefix.Length && Id.StartsWith(FunctionIdPrefix, StringComparison.OrdinalIgnoreCase)
				? "po." + Id.Substring(FunctionIdPrefix.Length)
				: null;
	}
}
