using System;
using System.Collections.Generic;
using System.Text;

namespace Mimebex.Excel.Core;

/// <summary>
/// Lays a worked example (or a metadata-only scaffold) out as a 'cell_address | content' markdown
/// grid. Each parameter takes one row: column A holds its name, column B its value (blank for a
/// scaffold, since there are none to supply) and column C its description. The final row holds the
/// function name, the invocation formula and the authored description.
/// </summary>
public static class SnippetGridWriter
{
    // Parameter values sit in column B, starting at row 1.
    private const string ValueColumn = "B";
    private const int FirstRow = 1;

    /// <summary>
    /// Renders the snippet as one row per parameter plus an invocation row in a single markdown
    /// table. Pass resolved <paramref name="values"/> for a worked example (one per parameter, in
    /// declaration order); omit them for a scaffold, which writes the invocation formula and leaves
    /// the value column blank. The value column is always emitted so the two layouts stay
    /// structurally uniform.
    /// </summary>
    public static string Write(SnippetSubject subject, IReadOnlyList<string>? values = null)
    {
        // Callers may init Parameters to null, so null is treated as an empty parameter list,
        // giving a grid with only the invocation row.
        IReadOnlyList<SnippetParameter> parameters = subject.Parameters ?? Array.Empty<SnippetParameter>();
        // A worked example must supply exactly one value per parameter; otherwise a value would
        // land on the wrong row.
        if (values != null && values.Count != parameters.Count)
            throw new ArgumentException(
                $"Expected {parameters.Count} values for {subject.Name}, got {values.Count}.",
                nameof(values));

        var builder = new StringBuilder();
        // The first header cell is blank because that column holds row numbers, matching
        // spreadsheet layout.
        builder.Append("|    | A | B | C |\n");
        builder.Append("|----|---|---|---|\n");

        for (int i = 0; i < parameters.Count; i++)
        {
            SnippetParameter parameter = parameters[i];
            string value = values == null ? string.Empty : values[i];
            // Row numbers start at FirstRow, so the parameter at index i sits at row FirstRow + i.
            // That is the same cell BuildFormula references.
            builder.Append($"| {FirstRow + i} | {Sanitize(parameter.Name)} | {Sanitize(value)} | {Sanitize(Describe(parameter))} |\n");
        }

        // The invocation sits on the row after the last parameter. For three parameters, values
        // fill B1..B3 and the invocation goes on row 4.
        int invocationRow = FirstRow + parameters.Count;
        builder.Append($"| {invocationRow} | {Sanitize(subject.Name)} | {BuildFormula(subject.Name, parameters.Count)} | {Sanitize(subject.Description)} |");
        return builder.ToString();
    }

    /// <summary>
    /// Builds the call over the value column. For example, three parameters give "=NAME(B1,B2,B3)"
    /// and zero give "=NAME()".
    /// </summary>
    private static string BuildFormula(string name, int parameterCount)
    {
        StringBuilder formula = new StringBuilder();
        formula.Append('=').Append(name).Append('(');
        for (int i = 0; i < parameterCount; i++)
        {
            // The comma goes before every argument except the first, so there is never a trailing
            // separator.
            if (i > 0) formula.Append(',');
            formula.Append(ValueColumn).Append(FirstRow + i);
        }

        return formula.Append(')').ToString();
    }

    /// <summary>
    /// Renders an authored unit into the description, eg. "Ponding depth [ft]". Dimensionless
    /// parameters are left untagged so a bare description never grows a stray marker.
    /// </summary>
    private static string Describe(SnippetParameter parameter)
        => SnippetText.DescribeWithUnit(parameter.Description, parameter.Unit);

    private static string Sanitize(string value) => SnippetText.Sanitize(value);
}
