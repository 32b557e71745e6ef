namespace Mimebex.Excel.WorkbookEngine;

/// <summary>An interactive Excel's data-validation rules: a cell's rule, and setting or clearing one.</summary>
public interface IEngineValidation
{
    /// <summary>Reports a cell's data-validation rule.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="cell">The cell.</param>
    /// <returns>The rule, or <see langword="null"/> when the cell has none.</returns>
    EngineValidation? GetValidation(string sheet, string cell);

    /// <summary>Sets a data-validation rule on a range.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="address">The range to validate.</param>
    /// <param name="validation">The rule.</param>
    void SetValidation(string sheet, string address, EngineValidation validation);

    /// <summary>Clears a range's data-validation rule.</summary>
    /// <param name="sheet">The sheet.</param>
    /// <param name="address">The range to clear.</param>
    void ClearValidation(string sheet, string address);
}
