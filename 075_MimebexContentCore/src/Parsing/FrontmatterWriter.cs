using System.Text;

namespace Mimebex.Content.Core.Parsing;

/// <summary>
/// Writes the YAML ` --- ` header that the parser reads back, to re-emit
/// the frontmatter block above a markdown body.
///
/// Keys are flat; nested values use the inline brace form ({ k: v }).
/// </summary>
public static class FrontmatterWriter
{
	/// <summary>
	/// Appends a complete YAML header block (leading and trailing `---`) to
	/// <paramref name="sb"/> with flat keys in a fixed order. `tags` and
	/// `facets` are omitted when null or empty.
	/// </summary>
	/// <remarks>
	/// Keys are emitted in the order:
	///   cid · hub · tags · facets · title · slug · type
	/// Values are double-quoted only when they'd otherwise break YAML
	/// (empty, colons, commas, top-level dashes).
	/// </remarks>
	public static void Write(
		StringBuilder sb,
		string cid,
		string hub,
		IReadOnlyList<string>? tags,
		IReadOnlyDictionary<string, string>? facets,
		string title,
		string slug,
		string type)
	{
		ArgumentNullException.ThrowIfNull(sb);

		// Lines always end in '\n', and the parser's \r?\n also accepts that.
		sb.Append("---\n");
		sb.Append("cid: ").Append(Scalar(cid)).Append('\n');
		sb.Append("hub: ").Append(Scalar(hub)).Append('\n');

		// Null or empty tags are left out, and the parser then reads them back as an empty list.
		if (tags is { Count: > 0 })
		{
			// Empty strings inside a YAML flow sequence are collapsed to
			// nothing, which corrupts the array; run each element through
			// Scalar so empty ones are quoted and survive untouched.
			sb.Append("tags: [")
				.Append(string.Join(", ", tags.Select(Scalar)))
				.Append("]\n");
		}

		if (facets is { Count: > 0 })
		{
			// Keys are sorted ordinally so the same facets always produce the same text.
			sb.Append("facets: { ")
				.Append(string.Join(", ", facets
					.OrderBy(kv => kv.Key, StringComparer.Ordinal)
					.Select(kv => Scalar(kv.Key) + ": " + Scalar(kv.Value))))
				.Append(" }\n");
		}

		// Title, slug and type are always written, and an empty value comes out as "".
		sb.Append("title: ").Append(Scalar(title)).Append('\n');
		sb.Append("slug: ").Append(Scalar(slug)).Append('\n');
		sb.Append("type: ").Append(Scalar(type)).Append('\n');
		sb.Append("---\n");
	}

	/// <summary>
	/// Quotes <paramref name="value"/> with double-quotes only when leaving
	/// it bare would break the YAML; plain identifiers + spaces pass through
	/// untouched so the emitted markdown reads like a human wrote it.
	/// Backslashes and embedded double-quotes are backslash-escaped.
	/// </summary>
	public static string Scalar(string? value)
	{
		value ??= "";
		// "Level-2" and "a:b" stay bare. "a: b", ":x" and "" are quoted.
		if (!NeedsQuotes(value)) return value;
		// Backslashes are escaped before quotes, so the backslashes added for quotes are not
		// doubled.
		return "\"" + value.Replace("\\", "\\\\", StringComparison.Ordinal)
			.Replace("\"", "\\\"", StringComparison.Ordinal) + "\"";
	}

	/// <summary>
	/// Prepares a callout-cell string for emission inside a markdown table
	/// cell: flattens newlines to spaces and replaces the table cell
	/// delimiter <c>|</c> with a space. Inside markdown tables, these would
	/// break the row otherwise.
	/// </summary>
	public static string TableCell(string? value)
	{
		// "\r\n" is replaced before '\n' so a CRLF becomes one space, not two. A lone '\r' is left
		// as it is.
		return (value ?? "")
			.Replace("|", " ", StringComparison.Ordinal)
			.Replace("\r\n", " ", StringComparison.Ordinal)
			.Replace('\n', ' ');
	}

	private static bool NeedsQuotes(string value)
	{
		if (value.Length == 0) return true;
		// Leading/trailing whitespace is significant in YAML, so a value
		// like " Power Index" has to be quoted to round-trip to its true
		// form. Read through char.IsWhiteSpace rather than `is ' '` so a
		// stray tab/newline on a cell or facet value is caught too.
		if (char.IsWhiteSpace(value[0]) || char.IsWhiteSpace(value[^1])) return true;
		// These characters have special meaning at the start of a plain YAML scalar.
		if ("-?:,[]{}#&*!|>'\"%@`".Contains(value[0])) return true;
		if (value.EndsWith(':')) return true;
		if (value.Contains(": ", StringComparison.Ordinal)) return true;
		// A space followed by '#' would begin a YAML comment and cut the value short.
		if (value.Contains(" #", StringComparison.Ordinal)) return true;
		// Flow indicators are quoted anywhere, because tags and facets are written inside [ ] and
		// { }.
		if (value.IndexOfAny(new[] { ',', '[', ']', '{', '}', '\n', '\r' }) >= 0) return true;
		return false;
	}
}
