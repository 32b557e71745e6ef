namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>What a <see cref="Calculator"/> learned from running: the value it was given.</summary>
/// <remarks>
/// Carries nothing beyond <see cref="Value"/> — no <see cref="MaterialStream"/> or
/// <see cref="EnergyStream"/> of its own — so <see cref="UnitResult.Material"/> and
/// <see cref="UnitResult.Energy"/> here are present and empty by design, not by omission.
/// </remarks>
public sealed record CalculatorReport : UnitReport
{
    /// <summary>The value the <see cref="Calculator"/> was constructed with; NaN if none was given.</summary>
    private readonly double value;

    /// <summary>
    /// Internal, so only this assembly creates reports. The base gets empty material and energy
    /// lists and no diagnostics.
    /// </summary>
    internal CalculatorReport(double value)
        : base(new UnitResult([], [], diagnostics: null)) =>
        this.value = value;

    /// <summary>The value the <see cref="Calculator"/> reports; NaN if none was given at construction.</summary>
    public double Value => value;
}
