namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// What an <see cref="Absorber"/> learned from running one column: its gas and liquid streams, its stages, its
/// heat and how good the answer is.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="UnitResult.Material"/> carries <see cref="Absorber.GasOutletPort"/> and <see cref="Absorber.LiquidOutletPort"/>;
/// <see cref="UnitResult.Energy"/> is empty. <see cref="GasRate"/>, <see cref="LiquidRate"/> and
/// <see cref="BottomStageHeat"/> are the column's distillate rate, bottoms rate and reboiler duty.
/// </para>
/// </remarks>
public sealed record AbsorberReport : UnitReport
{
    /// <summary>
    /// Record equality compares this list by reference. Two reports with equal stages compare
    /// unequal unless one is a with-copy of the other.
    /// </summary>
    private readonly IReadOnlyList<ColumnStage> stages;
    private readonly double gasRate;
    private readonly double liquidRate;
    private readonly double bottomStageHeat;
    private readonly double residual;
    private readonly double enthalpyResidual;
    private readonly int outerIterations;

    /// <summary>Wraps <paramref name="result"/> with an absorber's stage profile, rates, heat and convergence.</summary>
    /// <exception cref="ArgumentNullException"><paramref name="result"/> or <paramref name="stages"/> is null.</exception>
    public AbsorberReport(
        UnitResult result,
        IReadOnlyList<ColumnStage> stages,
        double gasRate,
        double liquidRate,
        double bottomStageHeat,
        double residual,
        double enthalpyResidual,
        int outerIterations)
        : base(result)
    {
        // Runs after base(result), so a null result is reported before a null stages list.
        System.ArgumentNullException.ThrowIfNull(stages);

        // Copies the list, so later changes to the caller's list do not show here; the ColumnStage
        // items are shared.
        this.stages = [.. stages];
        this.gasRate = gasRate;
        this.liquidRate = liquidRate;
        this.bottomStageHeat = bottomStageHeat;
        this.residual = residual;
        this.enthalpyResidual = enthalpyResidual;
        this.outerIterations = outerIterations;
    }

    /// <summary>Every stage of the column, top to bottom.</summary>
    public IReadOnlyList<ColumnStage> Stages => stages;

    /// <summary>The gas outlet stream's molar rate.</summary>
    public double GasRate => gasRate;

    /// <summary>The liquid outlet stream's molar rate.</summary>
    public double LiquidRate => liquidRate;

    /// <summary>Heat added at the bottom stage.</summary>
    public double BottomStageHeat => bottomStageHeat;

    /// <summary>Largest specification mismatch found.</summary>
    public double Residual => residual;

    /// <summary>Largest energy-side mismatch found.</summary>
    public double EnthalpyResidual => enthalpyResidual;

    /// <summary>Full material-energy passes used.</summary>
    public int OuterIterations => outerIterations;
}
