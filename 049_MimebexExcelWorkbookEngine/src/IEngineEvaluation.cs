namespace Mimebex.Excel.WorkbookEngine;

/// <summary>Formula evaluation, outside any cell.</summary>
public interface IEngineEvaluation
{
    /// <summary>Evaluates a formula exactly as if it were typed into a cell, without writing it anywhere.</summary>
    EngineEvaluation Evaluate(string formula);

    /// <summary>Calls a function by name with values as its arguments — without authoring a formula string out of its argument values first.</summary>
    EngineEvaluation Run(string functionName, object?[] arguments);
}
