namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Recalculation and the workbook's calculation settings.</summary>
public interface IEngineCalculation
{
    /// <summary>Recalculates under the host — its <paramref name="type"/> says how much of it.</summary>
    void Calculate(EngineCalculationType type);

    /// <summary>Recalculates one sheet — <paramref name="markAllDirty"/> marks every cell on it as needing calculation first.</summary>
    void CalculateSheet(string sheet, bool markAllDirty);

    /// <summary>Recalculates just one range's cells — a dependent cell <i>outside</i> the range still needs a wider calc.</summary>
    void CalculateRange(string sheet, string address);

    /// <summary>Reads the workbook's calculation settings — the host's recalculation mode, the iterative-calculation switch for circular references, and how many iterations/how small a change counts as settled when iterating.</summary>
    EngineCalculationSettings GetCalculationSettings();

    /// <summary>Writes any of the workbook's calculation settings — <see langword="null"/> leaves a setting untouched.</summary>
    void SetCalculationSettings(EngineCalculationMode? mode, bool? iterate, int? maxIterations, double? maxChange);

    /// <summary>Reads the calculation engine's version number.</summary>
    int GetCalculationEngineVersion();

    /// <summary>Reads whether the workbook has calculations in flight.</summary>
    EngineCalculationState GetCalculationState();
}
