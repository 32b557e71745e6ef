namespace Mimebex.Calc.Core;

/// <summary>
/// A human-readable representation of a calculation workbook, separated into distinct execution stages.
/// </summary>
/// <param name="Steps">A list of all individual operations executed during the evaluation.</param>
/// <param name="Comments">Additional contextual comments generated during the calculation process.</param>
/// <param name="ArrayMode">The array evaluation mode used during calculation.</param>
public record StepByStepModel(List<CalcStepDefinition> Steps, List<string> Comments, string? ArrayMode = null)
{
    #region Properties

    /// <summary>
    /// Gets all input operations from the calculation steps.
    /// </summary>
    /// <remarks>
    /// This property filters calculation steps by their <see cref="StepType.Input"/> type
    /// to isolate input operations from the complete steps sequence.
    /// </remarks>
    public IEnumerable<CalcStepDefinition> Inputs => Steps.Where(s => s.Type == StepType.Input);

    /// <summary>
    /// Gets all calculation operations from the calculation steps.
    /// </summary>
    /// <remarks>
    /// This property filters calculation steps by their <see cref="StepType.Calculation"/> type
    /// to isolate calculation operations from the complete steps sequence.
    /// </remarks>
    public IEnumerable<CalcStepDefinition> Calculations => Steps.Where(s => s.Type == StepType.Calculation);

    /// <summary>
    /// Gets all output operations from the calculation steps.
    /// </summary>
    /// <remarks>
    /// This property filters calculation steps by their <see cref="StepType.Output"/> type
    /// to isolate output operations from the complete steps sequence.
    /// </remarks>
    public IEnumerable<CalcStepDefinition> Outputs => Steps.Where(s => s.Type == StepType.Output);

    #endregion
}
