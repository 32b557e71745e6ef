/*
 * Builds one conflict record per kind of clash: each factory method sets Type and a readable
 * Message and fills only the fields for its kind, which are the address and both values for a
 * cell, the name and both formulas for a name, and just the name for a sheet.
 */
namespace Mimebex.Excel.Core;

/// <summary>
/// One conflict found while checking a blueprint against the workbook: a non-empty target cell, an
/// existing defined name or an existing sheet.
/// </summary>
public sealed class ValidationError
{
    public required ValidationErrorType Type { get; init; }
    public required string Message { get; init; }
    public string? CellAddress { get; init; }
    public string? CurrentValue { get; init; }
    public string? BlueprintValue { get; init; }
    public string? ConflictingName { get; init; }
    public string? ExistingFormula { get; init; }
    public string? BlueprintFormula { get; init; }

    /// <summary>
    /// Only the current value goes through FormatValue into the message; the blueprint value is
    /// kept on the record but left out of the text.
    /// </summary>
    public static ValidationError CellConflict(string address, string currentValue, string blueprintValue) => new ValidationError
    {
        Type = ValidationErrorType.CellNotEmpty,
        Message = $"Cell {address} is not empty (contains: {FormatValue(currentValue)})",
        CellAddress = address,
        CurrentValue = currentValue,
        BlueprintValue = blueprintValue
    };

    public static ValidationError NameConflict(string name, string existingFormula, string blueprintFormula) => new ValidationError
    {
        Type = ValidationErrorType.NameExists,
        Message = "Name '" + name + "' already exists in Name Manager",
        ConflictingName = name,
        ExistingFormula = existingFormula,
        BlueprintFormula = blueprintFormula
    };

    public static ValidationError SheetConflict(string sheetName) => new ValidationError
    {
        Type = ValidationErrorType.SheetExists,
        Message = "Sheet '" + sheetName + "' already exists",
        ConflictingName = sheetName
    };

    // Quoted, truncated to 50 chars for the message.
    private static string FormatValue(string value)
    {
        if (string.IsNullOrEmpty(value)) return "<empty>";
        // A value over 50 chars keeps its first 47 plus "...", so a 60-char value shows as exactly
        // 50 chars inside the quotes.
        if (value.Length > 50) return "'" + value.Substring(0, 47) + "...'";
        return "'" + value + "'";
    }
}
