namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// Analyzes formula dependencies and calculation order for Blueprint cells.
/// </summary>
public interface IBlueprintFormulaDependencyAnalyzer
{
    /// <summary>
    /// Analyzes the structured calculation logic of a blueprint and
    /// returns a chronological calculation order using dependency analysis.
    /// </summary>
    /// <param name="result">The <see cref="IBlueprintCalcResult"/> to analyze.</param>
    /// <returns>List of calculation steps in dependency order.</returns>
    List<BlueprintCalculationStep> AnalyzeCalculationOrder(IBlueprintCalcResult result);
}
