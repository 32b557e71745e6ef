namespace Mimebex.Excel.Core;

/// <summary>The kind of conflict a <see cref="ValidationError"/> reports.</summary>
public enum ValidationErrorType
{
    CellNotEmpty,
    NameExists,
    SheetExists
}
