using System.Text.RegularExpressions;

namespace Mimebex.Content.Core.Parsing;

/// <summary>
/// Body walker that extracts unique Excel-function names (the <c>PO.*</c>
/// surface syntax in function signatures and guides) in first-encounter
/// order.
/// </summary>
public static partial class FunctionNameScanner
{
	/// <summary>
	/// Returns every <c>PO.UPPER.NAME[.SUBTYPE]</c> occurrence in the body,
	/// deduplicated ordinal-ignore-case, order of first appearance
	/// preserved.
	/// </summary>
	public static IReadOnlyList<string> Scan(string markdownBody)
	{
		if (string.IsNullOrWhiteSpace(markdownBody)) return Array.Empty<string>();

		var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		var result = new List<string>();
		foreach (Match m in FunctionNameRegex().Matches(markdownBody))
		{
			var name = m.Groups["name"].Value;
			// The first spelling seen is kept, and later variants that differ only in case are
			// dropped.
			if (seen.Add(name))
			{
				result.Add(name);
			}
		}
		return result;
	}

	/// <summary>
	/// At least two dotted parts must follow PO, so "PO.SUM" alone is not matched. Because the
	/// match ignores case, content IDs such as "po.fn.INDEXING.SEQUENCE" are picked up too.
	/// </summary>
	[GeneratedRegex(@"\b(?<name>PO\.\w+(?:\.\w+)+)", RegexOptions.IgnoreCase)]
	private static partial Regex FunctionNameRegex();
}
