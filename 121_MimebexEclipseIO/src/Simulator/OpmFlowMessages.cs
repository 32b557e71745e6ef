using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mimebex.Eclipse.IO.Simulator
{
    /// <summary>
    /// One message opm-flow wrote, with the keyword and the place it names where it names them.
    /// </summary>
    public sealed class OpmFlowMessage
    {
        /// <summary>"Error" or "Warning" - the word opm-flow printed before its colon.</summary>
        public string Severity { get; init; } = "";

        /// <summary>What opm-flow said.</summary>
        public string Message { get; init; } = "";

        /// <summary>
        /// The keyword the message names, when it cites one; otherwise null.
        /// </summary>
        public string? Keyword { get; set; }

        /// <summary>
        /// The file opm-flow named for the offending line, as it named it - not normalised.
        /// </summary>
        public string? File { get; set; }

        /// <summary>The 1-based line, or null when opm-flow named none.</summary>
        public int? Line { get; set; }
    }

    /// <summary>What a run of opm-flow reported, classified.</summary>
    public sealed class OpmFlowReport
    {
        /// <summary>True when the output says the simulation was turned off and no errors were reported.</summary>
        public bool Loaded { get; init; }

        /// <summary>opm-flow's "Error:" messages, in the order it wrote them.</summary>
        public IReadOnlyList<OpmFlowMessage> Errors { get; init; } = Array.Empty<OpmFlowMessage>();

        /// <summary>opm-flow's "Warning:" messages, in the order it wrote them.</summary>
        public IReadOnlyList<OpmFlowMessage> Warnings { get; init; } = Array.Empty<OpmFlowMessage>();
    }

    /// <summary>
    /// Classifies what opm-flow printed into errors and warnings. One logical message may span a heading
    /// line, its continuation and an "In file …, line N" location, so those lines are folded back into the
    /// message they belong to before anything is said about it.
    /// </summary>
    public static class OpmFlowMessages
    {
        /// <summary>
        /// Reads opm-flow's output lines into a report of its errors and warnings.
        /// </summary>
        public static OpmFlowReport Parse(IEnumerable<string> output)
        {
            // Null output counts as empty. A null line reads as blank and so ends any message in
            // progress.
            List<string> lines = (output ?? Array.Empty<string>()).Select(l => l ?? string.Empty).ToList();
            List<OpmFlowMessage> flat = new List<OpmFlowMessage>();

            for (int i = 0; i < lines.Count; ++i)
            {
                // Only the end is trimmed, so a heading must start at column zero; an indented
                // "Error:" line is read as a list item or skipped.
                Match heading = Header.Match(lines[i].TrimEnd());

                if (!heading.Success)
                {
                    // An abort line is not a heading but still counts as an error, with its whole
                    // trimmed line as the message.
                    if (lines[i].TrimStart().StartsWith(AbortPrefix, StringComparison.Ordinal))
                        flat.AddRange(Items("Error", new[] { lines[i].Trim() }));

                    continue;
                }

                string severity = heading.Groups["severity"].Value;
                List<string> block = new List<string> { heading.Groups["text"].Value.Trim() };
                int j = i + 1;

                // A message runs to the next blank line or the next Reading progress line.
                while (j < lines.Count && lines[j].Trim().Length > 0 && !Progress.IsMatch(lines[j]))
                    block.Add(lines[j++].Trim());

                // A heading ending in ':' names nothing itself: the items follow it, indented, and each run
                // of indented lines is read as a block of its own.
                if (block.Count == 1 && block[0].EndsWith(':'))
                {
                    while (j < lines.Count)
                    {
                        if (lines[j].Trim().Length == 0)
                        {
                            ++j;

                            continue;
                        }

                        // An unindented line ends the list and is left for the outer loop. Blank
                        // lines between runs are skipped, so each run separated by blanks becomes
                        // a block of its own.
                        if (!char.IsWhiteSpace(lines[j][0]))
                            break;

                        List<string> sub = new List<string>();

                        while (j < lines.Count && lines[j].Trim().Length > 0 && char.IsWhiteSpace(lines[j][0]))
                            sub.Add(lines[j++].Trim());

                        flat.AddRange(Items(severity, sub));
                    }
                }
                else
                    flat.AddRange(Items(severity, block));

                // Together with the loop's own increment, this resumes at j, the first line not
                // consumed.
                i = j - 1;
            }

            List<OpmFlowMessage> items = Fold(flat);

            return new OpmFlowReport
            {
                Loaded = lines.Any(l => l.Contains("Simulation turned off", StringComparison.OrdinalIgnoreCase))
                         && !items.Any(m => m.Severity == "Error"),
                Errors = [.. items.Where(m => m.Severity == "Error")],
                Warnings = [.. items.Where(m => m.Severity == "Warning")]
            };
        }

        /// <summary>
        /// One block's messages: the message lines, with each "In file" location attached to the message it
        /// follows, or to the pending "Problem with keyword" heading when no message precedes it.
        /// </summary>
        private static IEnumerable<OpmFlowMessage> Items(string severity, IEnumerable<string> block)
        {
            OpmFlowMessage? current = null;
            OpmFlowMessage? heading = null;

            foreach (string raw in block)
            {
                string text = raw.Trim();

                // Boilerplate must match the whole trimmed line, case-insensitively.
                if (text.Length == 0 || Boilerplate.Contains(text, StringComparer.OrdinalIgnoreCase))
                    continue;

                Match location = LocationLine.Match(text);

                if (location.Success)
                {
                    // A location on its own line locates the message above it, if that has no location yet.
                    OpmFlowMessage? owner = current ?? heading;

                    if (owner is not null && owner.Line is null)
                        Place(owner, location);

                    continue;
                }

                // A message closes when the next one opens.
                if (current is not null)
                {
                    yield return current;
                    current = null;
                }

                if (text.StartsWith(HeadingPrefix, StringComparison.Ordinal))
                {
                    // The heading names the keyword; its cause is the next line, which takes the heading's
                    // keyword and location.
                    if (heading is not null)
                        yield return heading;

                    heading = new OpmFlowMessage
                    {
                        Severity = severity,
                        Message = text,
                        Keyword = KeywordOf(text)
                    };

                    continue;
                }

                // The prefix is stripped case-insensitively before the keyword is sought.
                string message = text.StartsWith("Internal error:", StringComparison.OrdinalIgnoreCase)
                    ? text.Substring("Internal error:".Length).Trim()
                    : text;

                current = new OpmFlowMessage
                {
                    Severity = severity,
                    Message = message,
                    Keyword = KeywordOf(message)
                };

                // Some messages carry their location inline ("… in file X.INC, line 3").
                Match inline = InlineLocation.Match(message);

                if (inline.Success)
                    Place(current, inline);

                // The heading folds into its cause and is not reported itself. The cause takes the
                // heading's keyword if it names none, and the heading's location if the cause has
                // none and the heading does.
                if (heading is not null)
                {
                    current.Keyword ??= heading.Keyword;

                    if (current.Line is null && heading.Line is not null)
                    {
                        current.File = heading.File;
                        current.Line = heading.Line;
                    }

                    heading = null;
                }
            }

            if (current is not null)
                yield return current;

            if (heading is not null)
                yield return heading;
        }

        /// <summary>
        /// Attaches an "In [file:] … [,] line N" location - either a location line of its own, or one inline
        /// in the message.
        /// </summary>
        private static void Place(OpmFlowMessage message, Match location)
        {
            message.File = location.Groups["file"].Value.Trim();
            message.Line = int.Parse(location.Groups["line"].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Collapses repeats of one message of one severity; an unlocated copy takes the location of a
        /// located repeat rather than becoming a second report.
        /// </summary>
        private static List<OpmFlowMessage> Fold(List<OpmFlowMessage> items)
        {
            List<OpmFlowMessage> kept = new List<OpmFlowMessage>();

            foreach (OpmFlowMessage item in items)
            {
                OpmFlowMessage? duplicate = kept.FirstOrDefault(k => k.Severity == item.Severity && Same(k, item));

                if (duplicate is null)
                    kept.Add(item);
                else if (duplicate.Line is null && item.Line is not null)
                {
                    duplicate.File = item.File;
                    duplicate.Line = item.Line;
                }
            }

            // A warning that repeats an error is dropped; the error is kept.
            kept.RemoveAll(w => w.Severity == "Warning"
                                && kept.Any(e => e.Severity == "Error" && Same(e, w)));

            return kept;
        }

        /// <summary>The same claim made twice - equal message and, where both are located, an equal place.</summary>
        private static bool Same(OpmFlowMessage a, OpmFlowMessage b)
        {
            // Message text compares ordinally and case-sensitively; an unlocated side matches any
            // place.
            return a.Message == b.Message
                   && (a.Line is null || b.Line is null || (a.Line == b.Line && a.File == b.File));
        }

        private static string? KeywordOf(string message)
        {
            // The first pattern that matches decides; the result is null when none does.
            return KeywordPatterns.Select(p => p.Match(message)).FirstOrDefault(m => m.Success)?.Groups["kw"].Value;
        }

        /// <summary>
        /// Anchored at the start and case-sensitive, so "error:" is not a heading.
        /// </summary>
        private static readonly Regex Header = new Regex(@"^(?<severity>Error|Warning):\s*(?<text>.*)$", RegexOptions.CultureInvariant);
        private static readonly Regex LocationLine = new Regex(@"^In\s+(?:file:?\s+)?(?<file>.+?),?\s+line\s+(?<line>\d+)\.?\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex InlineLocation = new Regex(@"\bin\s+(?:file:?\s+)?(?<file>[^\s,]*[/\\.][^\s,]*?),?\s+line\s+(?<line>\d+)\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// Matches a count, "Reading", one word, "in", a path and "line N". Such a line ends a
        /// message even without a blank line before it.
        /// </summary>
        private static readonly Regex Progress = new Regex(@"^\s*\d+\s+Reading\s+\S+\s+in\s+.+\s+line\s+\d+\s*$", RegexOptions.CultureInvariant);

        // The ways a message names its keyword, tried in order.
        private static readonly Regex[] KeywordPatterns =
        {
            new Regex(@"Unknown keyword:\s*(?<kw>[A-Za-z][A-Za-z0-9_+-]*)", RegexOptions.CultureInvariant),
            new Regex(@"The keyword '(?<kw>[A-Za-z][A-Za-z0-9_+-]*)'", RegexOptions.CultureInvariant),
            new Regex(@"Problem with keyword (?<kw>[A-Za-z][A-Za-z0-9_+-]*)", RegexOptions.CultureInvariant),

            // "X: keyword not supported"
            new Regex(@"^(?<kw>[A-Z][A-Z0-9_+-]*): keyword not supported", RegexOptions.CultureInvariant),

            // "keyword X …" in running text; a two-character floor keeps ordinary words clear.
            new Regex(@"\bkeyword (?<kw>[A-Z][A-Z0-9_+-]{1,7})\b", RegexOptions.CultureInvariant)
        };

        // Lines that frame messages but carry none of their own.
        private static readonly string[] Boilerplate =
        {
            "Unrecoverable errors while loading input:",
            "Failed to create valid EclipseState object.",
            "An error occurred while creating the reservoir properties",
            "Unsupported keywords or keyword items:"
        };

        /// <summary>The opening of opm-flow's heading for a message about a keyword.</summary>
        private const string HeadingPrefix = "Problem with keyword ";

        /// <summary>
        /// Matched after leading whitespace is trimmed, case-sensitively.
        /// </summary>
        private const string AbortPrefix = "Simulation aborted as program threw an unexpected exception:";
    }
}
