/*
 * Parses the pair table into a dictionary keyed by the two resolved component names joined with a
 * slash, and answers lookups in either direction. Parse skips the first two rows as headers and
 * checks each data row's width and names. It then converts the needed cells by fixed column
 * position, and Add rejects repeated pairs. Names are resolved through NeqSimComponentNames at
 * load time, so rows written with an alias match requests that use the database name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Mimebex.Engineering.Thermodynamics.Activity
{
    /// <summary>
    /// The pinned NeqSim INTER.csv table: one row per component pair, holding every activity
    /// coefficient set the source carries for that pair.
    /// </summary>
    internal sealed class NeqSimInterTable
    {
        /// <summary>
        /// Zero-based column positions in each data row. Only these cells are read; the rest of the
        /// row is ignored.
        /// </summary>
        private const int Comp1 = 0;
        private const int Comp2 = 1;
        private const int HvGij = 3;
        private const int HvGji = 4;
        private const int HvAlpha = 7;
        private const int HvType = 9;
        private const int HvGijT = 16;
        private const int HvGjiT = 17;
        private const int NrtlGij = 28;
        private const int NrtlGji = 29;
        private const int NrtlAlpha = 32;
        private const int WsType = 37;
        private const int WsKij = 42;
        private const int WsGijT = 43;
        private const int WsGjiT = 44;
        /// <summary>
        /// The last column read is 44, so each row needs at least 45 fields.
        /// </summary>
        private const int MinimumWidth = WsGjiT + 1;

        private readonly Dictionary<string, InterRow> _pairs = new(StringComparer.Ordinal);

        public int RowCount { get; }

        /// <summary>
        /// Parses a copy of the pinned table. The caller must have verified its checksum.
        /// </summary>
        public static NeqSimInterTable Parse(string csv)
        {
            if (csv is null) throw new ArgumentNullException(nameof(csv));

            // Reject non-finite decoded numbers rather than storing infinity.
            List<string[]> rows = Csv.Parse(csv);
            // The first two parsed rows are the header and subheader. Because Csv drops blank
            // lines, r in error messages counts parsed rows rather than file lines, and the first
            // data row is 2.
            if (rows.Count < 3)
                throw new FormatException("INTER.csv has no subheader or pair rows.");

            var table = new NeqSimInterTable(rows.Count - 2);
            for (int r = 2; r < rows.Count; r++)
            {
                string[] cells = rows[r];
                Check(cells, MinimumWidth, "row " + r);
                if (cells[Comp1].Length == 0 || cells[Comp2].Length == 0)
                    throw new FormatException("INTER.csv row " + r + " has an empty component name.");

                table.Add(new InterRow(
                    cells[Comp1], cells[Comp2], Canonical(cells[Comp1]), Canonical(cells[Comp2]),
                    cells[HvType], Number(cells[HvAlpha]), Number(cells[HvGij]),
                    Number(cells[HvGji]), Number(cells[HvGijT]), Number(cells[HvGjiT]), cells[WsType],
                    Number(cells[NrtlAlpha]), Number(cells[NrtlGij]), Number(cells[NrtlGji]),
                    Number(cells[WsGijT]), Number(cells[WsGjiT]), Number(cells[WsKij])));
            }

            return table;
        }

        /// <summary>
        /// Finds a pair regardless of a source row's direction. This is a source-table
        /// query, not coefficient resolution: the result may still be incomplete for a model.
        /// </summary>
        public bool TryGet(string left, string right, out InterRow row)
        {
            // Tries the given order first and then the reverse, so A/B and B/A both find a row
            // stored in either order.
            if (_pairs.TryGetValue(Key(left, right), out row))
                return true;
            return _pairs.TryGetValue(Key(right, left), out row);
        }

        private void Add(InterRow row)
        {
            // Resolved names form the key, so two rows whose names resolve to the same ordered
            // pair count as duplicates even when one is written with an alias.
            string key = Key(row.Canonical1, row.Canonical2);
            if (_pairs.ContainsKey(key))
                throw new FormatException($"INTER.csv has more than one row for {row.Comp1}/{row.Comp2}.");

            _pairs.Add(key, row);
        }

        /// <summary>
        /// A name that does not resolve is kept as written, so its row still loads but only matches
        /// a lookup that uses that exact text.
        /// </summary>
        private static string Canonical(string name) =>
            NeqSimComponentNames.TryCanonical(name, out string canonical) ? canonical : name;

        private static double Number(string value)
        {
            // An empty cell reads as zero.
            if (value.Length == 0) return 0;
            // The invariant culture fixes '.' as the decimal point on any machine locale. Float
            // allows a sign, an exponent and surrounding whitespace but no thousands separators.
            double parsed = double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
            // Catches literal NaN or Infinity text and exponents large enough to parse to
            // infinity.
            if (double.IsNaN(parsed) || double.IsInfinity(parsed))
                throw new FormatException("INTER.csv contains a non-finite coefficient.");
            return parsed;
        }

        private static string Key(string left, string right)
        {
            if (left is null) throw new ArgumentNullException(nameof(left));
            if (right is null) throw new ArgumentNullException(nameof(right));
            return left + "/" + right;
        }

        private static void Check(string[] row, int minimumWidth, string label)
        {
            if (row.Length < minimumWidth)
                throw new FormatException($"INTER.csv {label} has {row.Length} fields, expected at least {minimumWidth}.");
        }

        private NeqSimInterTable(int capacity) => RowCount = capacity;
    }
}
