using Mimebex.Excel.Blueprints.Core.Formatting;

namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// Extracts features from a <see cref="IBlueprintCalcResult"/> and formats them
/// into human-readable representations suitable for agent consumption.
/// </summary>
public interface IBlueprintResultFormatter
{
    /// <summary>
    /// Format the calculation result as structured JSON.
    /// Includes cells with values, formulas, calculated values, and errors.
    /// </summary>
    string FormatAsJson(IBlueprintCalcResult result);

    /// <summary>
    /// Format the calculation result as a Markdown table grouped by sheet.
    /// Each cell shows its value and any errors.
    /// </summary>
    string FormatAsMarkdown(IBlueprintCalcResult result);

    /// <summary>
    /// Format using the specified output format.
    /// </summary>
    /// <param name="result">The calculation result to format.</param>
    /// <param name="format">The requested output format.</param>
    string Format(IBlueprintCalcResult result, BlueprintOutputFormat format);

    /// <summary>
    /// Format using the specified output format, optionally excluding step-by-step calculation data.
    /// </summary>
    /// <param name="result">The calculation result to format.</param>
    /// <param name="format">The requested output format.</param>
    /// <param name="showSteps">When <c>false</c>, strips <c>CalculationSteps</c> from the output.</param>
    string Format(IBlueprintCalcResult result, BlueprintOutputFormat format, bool showSteps);
}
