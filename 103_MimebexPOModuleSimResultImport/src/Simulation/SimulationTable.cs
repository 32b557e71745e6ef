/*
 * Lays out vectors as a two-dimensional cell array for a worksheet: one column per vector, header
 * rows on top, then one row per time step. Date-valued vectors become DateTime cells, and values
 * that cannot be dates become blank cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.PO.Module.SimResultImport.Simulation
{
    public static class SimulationTable
    {
        public const int HeaderRowCount = 5;

        // Valid OLE automation dates (Jan 1 100 – Dec 31 9999). Values outside that range
        // would make DateTime.FromOADate throw for the whole sheet.
        private const double MinOaDate = -657434;
        private const double MaxOaDate = 2958465;

        /// <summary>
        /// The vector list must not be empty, since Max over no elements throws. Rows cover the
        /// longest vector, so shorter columns keep null cells at the bottom: with file names and
        /// vectors of 3 and 5 steps the table is 11 by 2, and the first column's last two rows stay
        /// null.
        /// </summary>
        public static object[,] GetTable(IReadOnlyList<SimulationDataVector> vectors, IReadOnlyList<string> fileNames = null)
        {
            int columnCount = vectors.Count;
            bool includeFileNames = fileNames != null && fileNames.Count > 0;
            int headerRowCount = includeFileNames ? HeaderRowCount + 1 : HeaderRowCount;
            int stepCount = vectors.Max(v => v.Data?.Length ?? 0);
            object[,] table = new object[headerRowCount + stepCount, columnCount];

            for (int col = 0; col < columnCount; col++)
            {
                SimulationDataVector vector = vectors[col];
                int row = 0;

                if (includeFileNames)
                {
                    // A column past the end of fileNames gets a blank name.
                    table[row++, col] = col < fileNames.Count ? fileNames[col] : "";
                }

                table[row++, col] = vector.Name;
                table[row++, col] = vector.Unit;
                table[row++, col] = vector.Identifier == SimulationDataVector.EmptyIdentifier
                    ? "" : vector.Identifier;
                table[row++, col] = vector.Cell?.ToString() ?? "";
                // The last header row is written without advancing row, because data placement
                // starts from headerRowCount directly.
                table[row, col] = vector.Num == 0 ? "" : vector.Num.ToString();

                if (vector.Data is not null)
                {
                    bool dateValues = vector.ValueKind == SimulationValueKind.Date;
                    for (int step = 0; step < vector.Data.Length; step++)
                    {
                        table[step + headerRowCount, col] = dateValues
                            ? ToDate(vector.Data[step])
                            : vector.Data[step];
                    }
                }
            }

            return table;
        }

        private static object ToDate(double value) =>
            double.IsNaN(value) || value < MinOaDate || value > MaxOaDate ? "" : DateTime.FromOADate(value);
    }
}
