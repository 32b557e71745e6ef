namespace Mimebex.Calc.Core;

/// <summary>
/// Represents the categorical type of a processing step within a calculation sequence.
/// </summary>
public enum StepType
{
    /// <summary>
    /// Indicates an input operation step type.
    /// </summary>
    Input,

    /// <summary>
    /// Indicates a calculation step type.
    /// </summary>
    Calculation,

    /// <summary>
    /// Indicates an output operation step type.
    /// </summary>
    Output
}
