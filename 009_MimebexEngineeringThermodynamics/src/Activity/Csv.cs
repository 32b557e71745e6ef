/*
 * Splits CSV text into rows of string fields with a single-pass character scanner that follows RFC
 * 4180 quoting. Parse keeps a field buffer and a list for the current row. Finish moves them into
 * the result at each line break and once more at the end of input. Blank lines are dropped rather
 * than returned as rows.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Mimebex.Engineering.Thermodynamics.Activity
{
    /// <summary>
    /// Minimal RFC 4180 reader for the pinned NeqSim activity table.
    /// </summary>
    internal static class Csv
    {
        /// <summary>
        /// Doubled quotes inside a quoted field become one quote, so "a""b",c gives the fields a"b
        /// and c. Commas and line breaks inside quotes are kept as field text.
        /// </summary>
        public static List<string[]> Parse(string text)
        {
            var rows = new List<string[]>();
            var field = new StringBuilder();
            var fields = new List<string>();
            bool inQuotes = false;

            // An embedded RFC 4180 newline may appear only inside a quoted field.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            // Skips the second quote of the doubled pair so it is not read as a
                            // new opening quote.
                            i++;
                            continue;
                        }
                        inQuotes = false;
                        continue;
                    }
                    field.Append(c);
                    continue;
                }

                if (c == '"')
                {
                    inQuotes = true;
                }
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n' || c == '\r')
                {
                    // A CRLF pair is consumed as one break so it does not yield an extra empty
                    // row; a lone CR or LF also ends the row.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    Finish(rows, fields, field);
                }
                else
                {
                    field.Append(c);
                }
            }

            if (inQuotes)
                throw new UnreachableException("INTER.csv has an unclosed quote.");
            // Flushes a last row that has no trailing line break. Text ending in a newline leaves
            // both buffers empty, so nothing more is added.
            if (field.Length > 0 || fields.Count > 0)
                Finish(rows, fields, field);
            return rows;
        }

        private static void Finish(List<string[]> rows, List<string> fields, StringBuilder field)
        {
            fields.Add(field.ToString());
            field.Clear();
            // A line with no characters, or only "", yields one empty field and is discarded. A
            // line holding only a comma still gives two empty fields and is kept.
            if (fields.Count == 1 && fields[0].Length == 0)
            {
                fields.Clear();
                return;
            }
            rows.Add(fields.ToArray());
            fields.Clear();
        }
    }
}
