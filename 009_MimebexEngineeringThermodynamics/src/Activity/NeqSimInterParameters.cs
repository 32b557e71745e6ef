/*
 * Resolves pairwise activity coefficients for a list of components from the pinned INTER.csv table
 * embedded in the assembly. The table is parsed once, on first use, through a Lazy. Each Resolve
 * call canonicalizes the names, looks up every unordered pair, and reads the requested column set
 * through TryRead. A pair that is absent or unusable records a warning instead of failing. Build
 * assembles the directional NRTL-form matrices only when no warning was raised, and WongSandlerKij
 * reads the same table separately for a symmetric kij matrix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Activity
{
    /// <summary>
    /// A strict, provenance-backed resolver from NeqSim's published <c>INTER.csv</c> activity
    /// table. It is not a database of thermodynamic truth: missing pairs, absent columns, or a
    /// requested model mismatch produce explicit resolution warnings.
    /// </summary>
    public static class NeqSimInterParameters
    {
        /// <summary>
        /// Provenance of the pinned upstream copy of the table, exposed as public constants.
        /// </summary>
        public const string UpstreamRepository = "https://github.com/equinor/neqsim";
        public const string Tag = "v3.24.0";
        public const string Commit = "9b1366b6d3f3a8f1b170fbd0c623692fa5252a1a";
        public const string UpstreamPath = "src/main/resources/data/INTER.csv";
        public const string LicenseId = "Apache-2.0";
        public const string BlobSha1 = "043a8e93aa2778a7df272f5a3892dec0c026058e";
        public const string Sha256 = "27967453f8b2c5075011d00404799681d7f5a8e84aec7dd57f5a47cf1d5edbc8";

        /// <summary>
        /// Manifest name of the embedded copy; LoadEmbedded throws if no resource has exactly this
        /// name.
        /// </summary>
        internal const string ResourceName = "Mimebex.Engineering.Thermodynamics.Activity.Data.INTER.csv";

        /// <summary>
        /// Parsing waits until the first RowCount, Resolve or WongSandlerKij call. The default Lazy
        /// mode runs LoadEmbedded at most once, even under concurrent first use.
        /// </summary>
        private static readonly Lazy<NeqSimInterTable> Embedded = new(LoadEmbedded);

        /// <summary>
        /// Counts data rows only; the two header rows are excluded.
        /// </summary>
        public static int RowCount => Embedded.Value.RowCount;

        public static NeqSimActivityResolution Resolve(IReadOnlyList<string> componentNames, NeqSimActivityColumns columns) =>
            Resolve(componentNames, columns, Embedded.Value);

        /// <summary>
        /// Lets a caller supply table text directly. That text is parsed fresh on every call
        /// instead of using the cached embedded table.
        /// </summary>
        internal static NeqSimActivityResolution Resolve(IReadOnlyList<string> componentNames, NeqSimActivityColumns columns, string csv) =>
            Resolve(componentNames, columns, NeqSimInterTable.Parse(csv));

        private static NeqSimActivityResolution Resolve(IReadOnlyList<string> componentNames, NeqSimActivityColumns columns, NeqSimInterTable table)
        {
            if (componentNames is null) throw new ArgumentNullException(nameof(componentNames));
            if (componentNames.Count < 1) throw new ArgumentException("At least one component is required.", nameof(componentNames));
            // Rejects integers cast to the enum outside its three named values before ColumnLabel
            // or TryRead see them.
            if (!Enum.IsDefined(columns)) throw new ArgumentOutOfRangeException(nameof(columns), columns, "Unknown INTER.csv column set.");

            var canonical = new string[componentNames.Count];
            for (int i = 0; i < canonical.Length; i++)
            {
                // A name that neither ComponentDatabase nor the alias map resolves stops the call
                // with an exception rather than a warning.
                if (!NeqSimComponentNames.TryCanonical(componentNames[i], out canonical[i]))
                    throw new ArgumentException(
                        $"Component '{componentNames[i]}' is not in ComponentDatabase and has no NeqSim INTER.csv alias.");

                // Duplicates are compared after resolution, so two spellings that resolve to the
                // same component are rejected together.
                for (int j = 0; j < i; j++)
                {
                    if (string.Equals(canonical[j], canonical[i], StringComparison.Ordinal))
                        throw new ArgumentException($"Components [{j}] and [{i}] are both {canonical[i]}.");
                }
            }

            string label = ColumnLabel(columns);

            var warnings = new List<string>();
            var placed = new List<Placed>();
            // Visits each unordered pair once, with j greater than i, so three components give the
            // pairs 0/1, 0/2 and 1/2. A failing pair adds a warning and the loop continues, so all
            // omissions are listed at once.
            for (int i = 0; i < canonical.Length; i++)
            {
                for (int j = i + 1; j < canonical.Length; j++)
                {
                    if (!table.TryGet(canonical[i], canonical[j], out InterRow row))
                    {
                        warnings.Add(Missing(canonical[i], canonical[j], label, "the pair is absent"));
                        continue;
                    }

                    if (!TryRead(columns, row, out PairCoefficients gathered, out string reason))
                    {
                        warnings.Add(Missing(canonical[i], canonical[j], label, reason));
                        continue;
                    }

                    // Keeps the row's own name order, not the request order, so Build can orient
                    // the directional coefficients the way the table records them.
                    placed.Add(new Placed(row.Canonical1, row.Canonical2, gathered));
                }
            }

            NrtlCoefficients? coefficients = null;
            // With a single component there are no pairs, so Build receives an empty list and
            // leaves every matrix entry at zero.
            if (warnings.Count == 0)
                coefficients = Build(canonical, placed);

            return new NeqSimActivityResolution(columns, canonical, warnings, coefficients);
        }

        /// <summary>
        /// The Wong-Sandler <c>Kij</c> matrix for the given names: symmetric, with a zero
        /// diagonal. Every pair must be present in the table.
        /// </summary>
        internal static double[,] WongSandlerKij(IReadOnlyList<string> canonicalNames)
        {
            // Unlike Resolve, this throws at the first missing pair and never checks the type
            // column, so any row that is present contributes its Kij. The names must already be
            // canonical, because they are not resolved here.
            if (canonicalNames is null) throw new ArgumentNullException(nameof(canonicalNames));
            NeqSimInterTable table = Embedded.Value;
            int width = canonicalNames.Count;
            var values = new double[width, width];
            for (int i = 0; i < width; i++)
            {
                for (int j = i + 1; j < width; j++)
                {
                    if (!table.TryGet(canonicalNames[i], canonicalNames[j], out InterRow row))
                        throw new ArgumentException(canonicalNames[i] + "/" + canonicalNames[j]
                            + " has no Wong-Sandler parameters in NeqSim INTER.csv (the pair is absent).");

                    // The value found in either row direction fills both mirror cells; the
                    // diagonal keeps the zero from allocation.
                    values[i, j] = row.WsKij;
                    values[j, i] = row.WsKij;
                }
            }

            return values;
        }

        private static NrtlCoefficients Build(string[] canonical, List<Placed> placed)
        {
            int width = canonical.Length;
            var aij = new double[width, width];
            var bij = new double[width, width];
            var alpha = new double[width, width];
            // Maps each resolved name to its matrix position. Every placed pair name is found
            // here, because TryGet matched it against these same names.
            var index = new Dictionary<string, int>(width, StringComparer.Ordinal);
            for (int i = 0; i < width; i++) index[canonical[i]] = i;

            foreach (Placed pair in placed)
            {
                // Example: a request of [A, B] with the table row stored as B/A gives row 1 and
                // column 0. The row's Aij then lands in aij[1,0] and its Aji in aij[0,1].
                int row = index[pair.Canonical1];
                int column = index[pair.Canonical2];
                aij[row, column] = pair.Coefficients.Aij;
                aij[column, row] = pair.Coefficients.Aji;
                bij[row, column] = pair.Coefficients.Bij;
                bij[column, row] = pair.Coefficients.Bji;
                // Alpha is a single value per pair, so it is mirrored.
                alpha[row, column] = pair.Coefficients.Alpha;
                alpha[column, row] = pair.Coefficients.Alpha;
            }

            return NrtlCoefficients.Create(aij, bij, alpha);
        }

        /// <summary>
        /// The A slots take the columns with the T suffix and the B slots take the plain Gij and
        /// Gji columns. The NRTL set has no A columns and passes zeros. The Wong-Sandler set
        /// borrows the NRTL Gij, Gji and alpha columns for its B slots and alpha.
        /// </summary>
        private static bool TryRead(NeqSimActivityColumns columns, InterRow row, out PairCoefficients coefficients, out string reason)
        {
            coefficients = default;
            switch (columns)
            {
                case NeqSimActivityColumns.Nrtl:
                    coefficients = new PairCoefficients(0, 0, row.NrtlGij, row.NrtlGji, row.NrtlAlpha);
                    break;
                case NeqSimActivityColumns.HuronVidal:
                    // Only the exact, case-sensitive type HV is accepted. Anything else, including
                    // an empty cell, is reported as classic.
                    if (!string.Equals(row.HvType, "HV", StringComparison.Ordinal))
                    {
                        reason = "recorded as classic";
                        return false;
                    }

                    coefficients = new PairCoefficients(row.HvGijT, row.HvGjiT, row.HvGij, row.HvGji, row.HvAlpha);
                    break;
                case NeqSimActivityColumns.WongSandler:
                    // The Wong-Sandler set accepts either WS or HV in its type column.
                    if (!string.Equals(row.WsType, "WS", StringComparison.Ordinal) &&
                        !string.Equals(row.WsType, "HV", StringComparison.Ordinal))
                    {
                        reason = "recorded as classic";
                        return false;
                    }

                    coefficients = new PairCoefficients(row.WsGijT, row.WsGjiT, row.NrtlGij, row.NrtlGji, row.NrtlAlpha);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(columns), columns, "Unknown INTER.csv column set.");
            }

            // A pair whose four energy terms are all zero counts as missing, which includes blank
            // cells since they parse to zero; alpha alone is not enough. Example: NRTL with Gij =
            // Gji = 0 gives a warning.
            if (coefficients.Aij == 0 && coefficients.Aji == 0 && coefficients.Bij == 0 && coefficients.Bji == 0)
            {
                reason = "no gE energy parameters";
                return false;
            }

            reason = null!;
            return true;
        }

        private static string ColumnLabel(NeqSimActivityColumns columns) => columns switch
        {
            NeqSimActivityColumns.Nrtl => "NRTL",
            NeqSimActivityColumns.HuronVidal => "Huron-Vidal",
            NeqSimActivityColumns.WongSandler => "Wong-Sandler",
            _ => throw new ArgumentOutOfRangeException(nameof(columns), columns, "Unknown INTER.csv column set."),
        };

        private static string Missing(string left, string right, string label, string why) =>
            $"{left}/{right} has no {label} parameters in NeqSim INTER.csv ({why}).";

        private static NeqSimInterTable LoadEmbedded()
        {
            using Stream stream = typeof(NeqSimInterParameters).Assembly.GetManifestResourceStream(ResourceName)
                ?? throw new UnreachableException("Embedded resource " + ResourceName + " is missing.");
            // Honours a byte-order mark if one is present and otherwise decodes the text as UTF-8.
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true);
            return NeqSimInterTable.Parse(reader.ReadToEnd());
        }

        private readonly struct PairCoefficients
        {
            public PairCoefficients(double aij, double aji, double bij, double bji, double alpha)
            {
                Aij = aij;
                Aji = aji;
                Bij = bij;
                Bji = bji;
                Alpha = alpha;
            }

            public double Aij { get; }
            public double Aji { get; }
            public double Bij { get; }
            public double Bji { get; }
            public double Alpha { get; }
        }

        private readonly struct Placed
        {
            public Placed(string canonical1, string canonical2, PairCoefficients coefficients)
            {
                Canonical1 = canonical1;
                Canonical2 = canonical2;
                Coefficients = coefficients;
            }

            public string Canonical1 { get; }
            public string Canonical2 { get; }
            public PairCoefficients Coefficients { get; }
        }
    }
}
