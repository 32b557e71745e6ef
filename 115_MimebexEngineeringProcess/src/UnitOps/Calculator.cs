namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// A unit operation with no ports: it reports a single double given to it.
/// </summary>
public sealed class Calculator : IUnitOperation
{
    /// <inheritdoc />
    public IReadOnlyList<Port> Inlets { get; } = [];

    /// <inheritdoc />
    public IReadOnlyList<Port> Outlets { get; } = [];

    /// <param name="name">The unit's name; <see cref="SpecRules.UnitName"/> applies.</param>
    /// <param name="value">The value every <see cref="Run(UnitInputs, UnitContext)"/> reports; defaults to NaN.</param>
    public Calculator(string name, double value = double.NaN)
    {
        // The value is stored as given, NaN and infinities included.
        Name = SpecRules.UnitName(name);
        Value = value;
    }

    /// <inheritdoc />
    public string Name { get; }

    /// <summary>The value reported by every run.</summary>
    public double Value { get; }

    UnitResult IUnitOperation.Run(UnitInputs inlets, UnitContext context) => Run(inlets, context);

    /// <inheritdoc cref="Run(UnitInputs, UnitContext)" />
    public CalculatorReport Run(UnitInputs inlets, UnitContext context)
    {
        // Inlets are never read, so a null inlets argument is accepted; only the context must be
        // present.
        System.ArgumentNullException.ThrowIfNull(context);

        // A cancelled token throws even though the run does no work.
        context.Cancellation.ThrowIfCancellationRequested();

        return new CalculatorReport(Value);
    }
}
