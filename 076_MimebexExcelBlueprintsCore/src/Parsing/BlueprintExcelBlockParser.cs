/*
 * Turns tab-separated text into a flat list of cells, one per field, with rows and columns counted
 * from 1. A cell counts as a formula when its text starts with '=' after any leading whitespace,
 * and empty fields still yield cells.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Mimebex.Excel.Blueprints.Core.Parsing
{
    public class BlueprintExcelBlockParser : IBlueprintExcelBlockParser
    {

        public List<Calculation.BlueprintCellData> Parse(string tsvContent)
        {
            var results = new List<Calculation.BlueprintCellData>();
            if (string.IsNullOrWhiteSpace(tsvContent)) return results;

            var lines = tsvContent.Replace("\r\n", "\n").Split('\n');

            for (int row = 0; row < lines.Length; row++)
            {
                var line = lines[row];
                // Dropping only the final empty line keeps a trailing newline from adding a row,
                // but a blank line in the middle still yields one empty cell in column 1.
                if (string.IsNullOrEmpty(line) && row == lines.Length - 1) continue; // Skip last empty line

                var cells = line.Split('\t');
                for (int col = 0; col < cells.Length; col++)
                {
                    var cellText = cells[col];
                    var isFormula = !string.IsNullOrEmpty(cellText) && cellText.TrimStart().StartsWith('=');

                    results.Add(new Calculation.BlueprintCellData
                    {
                        Row = row + 1,
                        Column = col + 1,
                        Address = GetColumnLetter(col + 1) + (row + 1).ToString(),
                        Value = cellText,
                        IsFormula = isFormula
                    });
                }
            }

            return results;
        }

        private static string GetColumnLetter(int column)
        {
            var result = new StringBuilder();
            while (column > 0)
            {
                // Decrementing first gives letters with no zero digit. For 27, the value drops to
                // 26 and writes 'A', then 26/26=1 drops to 0 and writes 'A' again, giving "AA".
                column--;
                result.Insert(0, (char)('A' + column % 26));
                column /= 26;
            }
            return result.ToString();
        }
    }
}
