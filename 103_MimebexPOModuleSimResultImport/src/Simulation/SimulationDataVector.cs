using System;
using System.Linq;

namespace Mimebex.PO.Module.SimResultImport.Simulation
{
    /// <summary>One result vector. The Format says how Data is interpreted and formatted.</summary>
    public class SimulationDataVector
    {
        /// <summary>
        /// Sentinel identifier. The table writes a blank in its place, and HasEmptyIdentifier
        /// matches it exactly.
        /// </summary>
        public const string EmptyIdentifier = ":+:+:+:+";

        public string Name { get; private set; }
        public string Unit { get; private set; }
        public int Num { get; private set; }
        public string Identifier { get; private set; }

        private readonly GridPosition _cell;

        /// <summary>Vector-count group key under which the importer files this vector ("" for Other).</summary>
        public string GroupKey { get; init; } = "";

        /// <summary>Key of the axis the vector's steps belong to; steps are counted per axis.</summary>
        public string AxisKey { get; init; } = "";

        public double[] Data { get; set; }
        public GridDimension Dimension { get; private set; }

        /// <summary>How <see cref="Data"/> is encoded.</summary>
        public SimulationFormat Format { get; init; }

        /// <summary>The quantity Data holds; only <see cref="SimulationValueKind.Date"/> changes conversion.</summary>
        public SimulationValueKind ValueKind { get; init; }

        public SimulationDataVector(string name, string unit, int num, string identifier, GridDimension dimension = null)
        {
            Name = name;
            Unit = unit;
            Num = num;
            Identifier = identifier;
            Dimension = dimension;
        }

        /// <summary>Supplied by readers that know the dimension-to-grid mapping.</summary>
        public GridPosition Cell
        {
            // A Cell set at init takes priority. Otherwise it is derived from Num through
            // Dimension, but only for a positive Num; with neither, it is null.
            get { return _cell ?? ((Num > 0 && Dimension != null) ? Dimension.GetPositionByIndex(Num) : null); }
            init { _cell = value; }
        }

        public bool HasEmptyIdentifier
        {
            get { return Identifier != null && Identifier.Equals(EmptyIdentifier); }
        }

        public int Steps
        {
            // A null Data counts as zero steps, so callers can take a Max without null checks.
            get { return Data == null ? 0 : Data.Length; }
        }

        public bool IsEmpty
        {
            get
            {
                if (Data != null)
                {
                    // Each value is scaled by 1e7 and truncated, so magnitudes below 1e-7 count as
                    // zero. For example, 5e-8 becomes 0.5, which truncates to 0. An empty array
                    // also counts as empty.
                    return Data.All(d => (int)(d * 10000000) == 0);
                }
                return true;
            }
        }

        /// <summary>Spreadsheet column header: name, unit, and the identifier, else the producing cell.</summary>
        public string Header
        {
            get
            {
                // The cell replaces the identifier only when the identifier is null or empty. The
                // sentinel identifier is printed as it stands. CRLF splits the header over three
                // lines.
                if (string.IsNullOrEmpty(Identifier) && Cell != null)
                {
                    return $"{Name}\r\n{Unit}\r\n{Cell}";
                }

                return $"{Name}\r\n{Unit}\r\n{Identifier}";
            }
        }

        /// <summary>
        /// After this call, Header shows the cell instead.
        /// </summary>
        public void ClearIdentifier()
        {
            Identifier = string.Empty;
        }
    }
}
