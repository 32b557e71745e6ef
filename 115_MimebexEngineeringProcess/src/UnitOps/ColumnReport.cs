/*
 * Holds a column's unit result together with its per-stage profile, duties, ratios, product rates,
 * residuals and outer iteration count, keeping its own read-only copy of the stages.
 */
namespace Mimebex.Engineering.Process.UnitOps;

public sealed record ColumnReport : UnitReport
{
    public ColumnReport(
        UnitResult result, IReadOnlyList<ColumnStage> stages, double condenserDuty, double reboilerDuty,
        double? refluxRatio, double boilupRatio, double distillateRate, double bottomsRate,
        double residual, double enthalpyResidual, int outerIterations) : base(result)
    {
        ArgumentNullException.ThrowIfNull(stages, nameof(stages));

        var copy = new ColumnStage[stages.Count];

        for (int i = 0; i < copy.Length; i++)
        {
            // Any null stage throws ArgumentException, so the list held here never contains nulls.
            copy[i] = stages[i] ?? throw new ArgumentException("A stage is null.", nameof(stages));
        }

        // The stages are copied into a new array first, so later edits to the caller's list don't
        // show through Stages.
        Stages = Array.AsReadOnly(copy);
        CondenserDuty = condenserDuty;
        ReboilerDuty = reboilerDuty;
        RefluxRatio = refluxRatio;
        BoilupRatio = boilupRatio;
        DistillateRate = distillateRate;
        BottomsRate = bottomsRate;
        Residual = residual;
        EnthalpyResidual = enthalpyResidual;
        OuterIterations = outerIterations;
    }

    public IReadOnlyList<ColumnStage> Stages { get; }

    public double CondenserDuty { get; }

    public double ReboilerDuty { get; }

    public double? RefluxRatio { get; }

    public double BoilupRatio { get; }

    public double DistillateRate { get; }

    public double BottomsRate { get; }

    public double Residual { get; }

    public double EnthalpyResidual { get; }

    public int OuterIterations { get; }
}
