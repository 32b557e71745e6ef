namespace Mimebex.Calc.Core;

/// <summary>Machine-readable codes for the spreadsheet error values a calculation can yield.</summary>
public static class CalcErrorCodes
{
    /// <summary>
    /// The code for an error value, matched exactly as <see cref="CalcResult.DescribeError"/> matches
    /// it; anything else is "unknown".
    /// </summary>
    public static string OfError(string error) => error switch
    {
        "#VALUE!" => "invalid_value",
        "#DIV/0!" => "division_by_zero",
        "#NAME?" => "unknown_name",
        "#REF!" => "invalid_reference",
        "#NUM!" => "invalid_number",
        "#N/A" => "not_available",
        "#NULL!" => "null_intersection",
        "#CALC!" => "calculation_error",
        "#ERROR" => "error",
        _ => "unknown"
    };
}
