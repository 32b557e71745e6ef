using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Eclipse.IO.Summary.Services
{
    /// <summary>
    /// Reads an operator's identifier for a summary vector and finds the vectors it names.
    /// </summary>
    public static class SummaryVectorSelector
    {
        /// <summary>The identifier that field-level vectors carry.</summary>
        private const string FieldIdentifier = "FIELD";

        /// <summary>An identifier that, like a blank one, identifies nothing.</summary>
        private const string PlaceholderIdentifier = ":+:+:+:+";

        /// <summary>
        /// Parses a command line's arguments into specs, in the order written. Arguments that cannot be
        /// parsed are skipped; nothing is resolved here - <see cref="Resolve"/> finds what each matches.
        /// </summary>
        public static List<SummaryVectorSpec> ParseSpecs(IReadOnlyList<string>? specs)
        {
            List<SummaryVectorSpec> parsed = new(specs?.Count ?? 0);

            if (specs is null)
                return parsed;

            foreach (string spec in specs)
                if (TryParse(spec, out SummaryVectorSpec item))
                    parsed.Add(item);

            return parsed;
        }

        /// <summary>
        /// Parses one operator's identifier: a block address as <c>SummaryBlockAddress</c> reads it, or
        /// <c>NAME</c>, <c>NAME:IDENTIFIER</c>, <c>NAME:IDENTIFIER:NUMBER</c> or <c>NAME::NUMBER</c>.
        /// The string is split on its first two colons.
        /// </summary>
        public static bool TryParse(string spec, out SummaryVectorSpec parsed)
        {
            parsed = default;

            if (string.IsNullOrWhiteSpace(spec))
                return false;

            // Block addresses are read before the colon forms.
            if (SummaryBlockAddress.TryRead(spec, out string name, out int i, out int j, out int k))
            {
                parsed = new SummaryVectorSpec(name, null, null, i, j, k);
                return true;
            }

            // Split on two colons at most, so any further colons stay in the third field.
            // "WOPR:OP1:2:3" leaves "2:3", which does not parse as an integer, so the spec is kept
            // with no number rather than refused.
            string[] fields = spec.Split(':', 3);
            string item = fields[0].Trim();

            if (item.Length == 0)
                return false;

            string? identifier = fields.Length > 1 ? fields[1].Trim() : null;

            // A blank identifier counts as none, so NAME::NUMBER reads as a name plus a number.
            if (identifier is { Length: 0 })
                identifier = null;

            int? given = null;

            // A third field that is not an integer is dropped silently, and the spec still parses.
            if (fields.Length > 2 && int.TryParse(fields[2].Trim(), out int value))
                given = value;

            parsed = new SummaryVectorSpec(item, identifier, given, null, null, null);
            return true;
        }

        /// <summary>
        /// The vectors a spec names. A cell address is matched by its number in the grid; with no identifier,
        /// a number selects by number alone, otherwise field vectors are preferred when there are any. An empty
        /// result means nothing matched; the callers say what to do about it.
        /// </summary>
        public static List<SummaryVector> Resolve(IReadOnlyList<SummaryVector>? vectors, SummaryVectorSpec spec)
        {
            if (vectors is null || vectors.Count == 0)
                return new List<SummaryVector>();

            // Names are compared trimmed and case-insensitively; identifiers are matched the same
            // way.
            List<SummaryVector> reachable = vectors.Where(v => NameMatches(v, spec.Name)).ToList();

            if (reachable.Count == 0)
                return new List<SummaryVector>();

            // A cell is named only through its number, so the coordinates are turned into that number.
            if (spec.IsCell)
            {
                // The grid comes from all vectors, not just those carrying the spec's name, so any
                // vector with dimensions supplies it.
                Grid? grid = GridOf(vectors);

                // A cell outside the grid, or a summary without dimensions, matches nothing even
                // when vectors with that name exist.
                if (grid is not Grid g || !SummaryBlockAddress.InGrid(spec.CellI!.Value, spec.CellJ!.Value, spec.CellK!.Value, g.Nx, g.Ny, g.Nz))
                    return new List<SummaryVector>();

                // By the formula the miss hint prints, I + (J-1)·NX + (K-1)·NX·NY, cell 3,2,1 of a
                // 10×10×5 grid is number 13.
                int num = SummaryBlockAddress.Number(spec.CellI.Value, spec.CellJ.Value, spec.CellK.Value, g.Nx, g.Ny);

                // Vectors without metadata never match a number.
                return reachable.Where(v => v.Meta is { } m && m.Num == num).ToList();
            }

            if (spec.Identifier is null)
            {
                // NAME::NUMBER ignores identifiers and selects on the number alone.
                if (spec.Num is { } pinned)
                    return reachable.Where(v => v.Meta is { } m && m.Num == pinned).ToList();

                // With neither identifier nor number, field vectors win. A bare name gives its
                // FIELD vector if there is one, otherwise every vector with that name.
                List<SummaryVector> field = reachable.Where(v => IdentifierMatches(v, FieldIdentifier)).ToList();

                return field.Count > 0 ? field : reachable;
            }

            List<SummaryVector> matches = reachable.Where(v => IdentifierMatches(v, spec.Identifier)).ToList();

            // An identifier without a number keeps every number that identifier carries.
            if (spec.Num is not { } number)
                return matches;

            return matches.Where(v => v.Meta is { Num: var vn } && vn == number).ToList();
        }

        /// <summary>
        /// The numbers the given vectors carry, distinct and in ascending order; a vector without metadata
        /// counts as zero.
        /// </summary>
        public static IReadOnlyList<int> QualifiersOf(IReadOnlyList<SummaryVector>? matches)
        {
            // Null gives an empty list. A vector without metadata reports zero, so it merges with
            // any vector actually numbered zero.
            return matches?.Select(m => m.Meta?.Num ?? 0).Distinct().OrderBy(n => n).ToList() ?? new List<int>();
        }

        /// <summary>
        /// Why a spec that resolves to nothing was turned away. For a block vector the message also gives the
        /// forms that name one and, for a cell, whether it lies in the grid and which number it has.
        /// </summary>
        public static string ExplainMiss(IReadOnlyList<SummaryVector>? vectors, string written)
        {
            // Null reads as empty, which fails to parse and gives the bare message.
            string spec = written?.Trim() ?? string.Empty;

            if (!TryParse(spec, out SummaryVectorSpec parsed))
                return $"No vector matches '{spec}'.";

            // Names that do not name a block vector get the bare message, without the block forms.
            if (!IsBlock(vectors, parsed))
                return $"No vector matches '{spec}'.";

            string forms = $"A block vector is named by its cell, {parsed.Name}:I,J,K, or by its number, {parsed.Name}::NUM, " +
                           "where NUM is I + (J-1)·NX + (K-1)·NX·NY.";

            if (!parsed.IsCell)
                return $"No vector matches '{spec}'. {forms}";

            if (GridOf(vectors) is not Grid grid)
                return $"No vector matches '{spec}'. The summary has no grid dimensions, so the cell cannot be " +
                       $"turned into a number. {forms}";

            if (!SummaryBlockAddress.InGrid(parsed.CellI!.Value, parsed.CellJ!.Value, parsed.CellK!.Value, grid.Nx, grid.Ny, grid.Nz))
                return $"'{spec}' is outside the {grid.Nx}×{grid.Ny}×{grid.Nz} grid. {forms}";

            int number = SummaryBlockAddress.Number(parsed.CellI.Value, parsed.CellJ.Value, parsed.CellK.Value, grid.Nx, grid.Ny);

            return $"No vector matches '{spec}' (number {number}). {forms}";
        }

        /// <summary>
        /// The grid of the first vector that carries all three dimensions, if any.
        /// </summary>
        private static Grid? GridOf(IReadOnlyList<SummaryVector>? vectors)
        {
            if (vectors is null)
                return null;

            // The first vector with all three dimensions positive wins. A vector with any
            // dimension zero or less is passed over, and later vectors are never compared against
            // it.
            foreach (SummaryVector vector in vectors)
                if (vector?.Meta is { DivX: > 0, DivY: > 0, DivZ: > 0 } meta)
                    return new Grid(meta.DivX, meta.DivY, meta.DivZ);

            return null;
        }

        /// <summary>
        /// Whether the spec names a block vector: a cell address always does; otherwise a name beginning with
        /// 'B' that some numbered vector carries with a blank or placeholder identifier. Shared by the miss
        /// hint, so the message never promises a form the resolution rejects.
        /// </summary>
        private static bool IsBlock(IReadOnlyList<SummaryVector>? vectors, SummaryVectorSpec spec)
        {
            if (spec.IsCell)
                return true;

            // The first letter is compared case-insensitively. An empty name or a null vector list
            // means not a block.
            if (string.IsNullOrEmpty(spec.Name) || char.ToUpperInvariant(spec.Name[0]) != 'B' || vectors is null)
                return false;

            // Only numbered vectors count, and only when the identifier is blank or the
            // placeholder. The placeholder is compared exactly, after trimming.
            foreach (SummaryVector vector in vectors)
                if (vector?.Meta is { Num: not 0 } meta
                    && string.Equals(meta.Name?.Trim(), spec.Name, StringComparison.OrdinalIgnoreCase))
                {
                    string identifier = meta.Identifier?.Trim() ?? string.Empty;

                    if (identifier.Length == 0 || identifier == PlaceholderIdentifier)
                        return true;
                }

            return false;
        }

        private static bool NameMatches(SummaryVector vector, string name)
        {
            return string.Equals(vector?.Meta?.Name?.Trim(), name, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IdentifierMatches(SummaryVector vector, string identifier)
        {
            return string.Equals(vector?.Meta?.Identifier?.Trim(), identifier, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A grid's extent.</summary>
        private readonly record struct Grid(int Nx, int Ny, int Nz);
    }
}
