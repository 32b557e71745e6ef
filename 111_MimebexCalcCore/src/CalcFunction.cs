namespace Mimebex.Calc.Core;

/// <summary>
/// A function made available to the calc engine beyond its built-ins, looked up by <see cref="Name"/>.
/// </summary>
public abstract class CalcFunction
{
    /// <summary>Name the function is called by in formulas.</summary>
    public abstract string Name { get; }

    /// <summary>Which way a one-dimensional array result spills; vertical unless a function says otherwise.</summary>
    public virtual CalcSpillOrientation VectorSpill => CalcSpillOrientation.Vertical;

    /// <summary>Runs the function on its evaluated arguments.</summary>
    public abstract CalcResult Execute(IReadOnlyList<CalcFunctionArg> args, CalcFunctionContext context);
}
