namespace Mimebex.Content.Core.Parsing;

/// <summary>
/// Parses markdown pipe-tables out of extracted sections such as
/// <c>Parameters</c> and <c>Examples in Practice</c>: pipe splitting,
/// header-row discard, and separator-row detection live here.
/// </summary>
public static class MarkdownTable
{
	/// <summary>
	/// Returns data rows of the pipe lines in <paramref name="section"/>:
	/// the first pipe row is taken as the header and skipped, separator
	/// rows are excluded. Cells are trimmed. Non-pipe lines are ignored
	/// silently.
	/// </summary>
	public static IEnumerable<string[]> Rows(string section)
	{
		// This is a lazy iterator, so nothing is read until the rows are enumerated.
		if (string.IsNullOrWhiteSpace(section)) yield break;

		var seenHeader = false;
		// Normalise CRLF to LF first. Markdown files authored on Windows
		// keep \r\n; splitting on \n alone leaves a trailing \r on every
		// cell — which silently breaks string comparisons on the cells.
		var normalised = section.Replace("\r\n", "\n", StringComparison.Ordinal);
		foreach (var rawLine in normalised.Split('\n'))
		{
			var line = rawLine.Trim();
			if (!line.StartsWith('|')) continue;

			// Trim('|') removes every outer pipe, and a "\|" inside a cell still splits it.
			var cells = line.Trim('|').Split('|').Select(c => c.Trim()).ToArray();

			// First pipe-row is the header — discard it unconditionally.
			// Authors lead-in tables with a `--- | --- ` row sometimes but
			// not always, so a separator-row check alone is not enough to
			// know where the real data starts.
			if (!seenHeader)
			{
				seenHeader = true;
				continue;
			}

			// Any subsequent all-dash/colon row is a separator between the
			// header and data (or mid-table) and not real content. Skip it
			// and carry on consuming data.
			if (cells.All(IsSeparatorCell)) continue;

			// Rows are not padded or cut to the header's width.
			yield return cells;
		}
	}

	/// <summary>
	/// Header row cells, trimmed, or <c>null</c> when the section has no
	/// pipe row.
	/// </summary>
	public static string[]? Header(string section)
	{
		if (string.IsNullOrWhiteSpace(section)) return null;
		var normalised = section.Replace("\r\n", "\n", StringComparison.Ordinal);
		foreach (var rawLine in normalised.Split('\n'))
		{
			var line = rawLine.Trim();
			if (!line.StartsWith('|')) continue;
			// This returns the first pipe row even if it is a separator row, which is the same row
			// Rows skips.
			return line.Trim('|').Split('|').Select(c => c.Trim()).ToArray();
		}
		return null;
	}

	private static bool IsSeparatorCell(string cell) =>
		cell.Length > 0 && cell.All(ch => ch == '-' || ch == ' ' || ch == ':');
}
