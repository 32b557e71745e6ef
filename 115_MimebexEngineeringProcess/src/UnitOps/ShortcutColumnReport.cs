using Mimebex.Numerics;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>The sizing of a shortcut column from the Fenske-Underwood-Gilliland estimate.</summary>
/// <remarks>
/// <para>
/// The splits behind the products are the Fenske and Underwood estimates for this feed: the two keys
/// recovered (or depleted) as specified, the rest apportioned between them by relative volatility,
/// at the column's own top and bottom conditions.
/// </para>
/// <para>
/// The outlets are computed at those conditions, which is what a shortcut column is for.
/// </para>
/// </remarks>
public sealed record ShortcutColumnReport : UnitReport
{
    /// <summary>
    /// Internal so that only the column builds a report, from the values of its final pass.
    /// </summary>
    internal ShortcutColumnReport(
        UnitResult result,
        IReadOnlyList<double> volatilities,
        double feedQuality,
        double minimumStages,
        double underwoodRoot,
        double minimumRefluxRatio,
        double refluxRatio,
        double stages,
        double rectifyingStages,
        double strippingStages,
        double condenserDuty,
        double reboilerDuty,
        bool totalCondenser) : base(result)
    {
        // Drives ColumnStages and FeedStage. With a total condenser, 20 stages count as 21, and 12
        // rectifying stages put the feed on stage 14 (condenser 1, rectifying 2 to 13). With a
        // partial condenser the feed is on stage 13.
        TotalCondenser = totalCondenser;
        // Relative to the heavy key, so the heavy key's entry is 1 and the light key's is above 1.
        Volatilities = volatilities;
        FeedQuality = feedQuality;
        MinimumStages = minimumStages;
        UnderwoodRoot = underwoodRoot;
        MinimumRefluxRatio = minimumRefluxRatio;
        RefluxRatio = refluxRatio;
        Stages = stages;
        // Rectifying and stripping stages sum to Stages. All three stay as the fractional values
        // Gilliland and Kirkbride give.
        RectifyingStages = rectifyingStages;
        StrippingStages = strippingStages;
        // Both duties arrive positive; the column rejects any other before building the report.
        CondenserDuty = condenserDuty;
        ReboilerDuty = reboilerDuty;
    }

    /// <summary>The average relative volatility between each component and the heavy key.</summary>
    /// <remarks>
    /// At the geometric mean of the two relative volatilities computed at the column conditions,
    /// which is where the method puts a single value for a non-ideal system.
    /// </remarks>
    public IReadOnlyList<double> Volatilities { get; }

    /// <summary>The feed as Underwood reads it: the fraction of it above its bubble point.</summary>
    public double FeedQuality { get; }

    /// <summary>Fenske's minimum stages, at total reflux.</summary>
    public double MinimumStages { get; }

    /// <summary>The Underwood root, the parameter between the keys' relative volatilities.</summary>
    public double UnderwoodRoot { get; }

    /// <summary>Underwood's minimum reflux ratio.</summary>
    public double MinimumRefluxRatio { get; }

    /// <summary>The reflux ratio the column runs at, as specified by either route.</summary>
    public double RefluxRatio { get; }

    /// <summary>Gilliland's equilibrium stages, no plate efficiency applied.</summary>
    public double Stages { get; }

    /// <summary><see cref="Stages"/>, with the total condenser counted as the stage it is.</summary>
    public double ColumnStages => Stages + (TotalCondenser ? 1 : 0);

    /// <summary>Whether the condenser is total: <see cref="ColumnStages"/> then counts it.</summary>
    public bool TotalCondenser { get; }

    /// <summary>The rectifying stages Kirkbride's relation puts above the feed.</summary>
    public double RectifyingStages { get; }

    /// <summary>The stripping stages below it.</summary>
    public double StrippingStages { get; }

    /// <summary>
    /// The feed stage counted from the top, its condenser included when the condenser is total.
    /// </summary>
    /// <remarks>
    /// The feed stage is the one below Kirkbride's <see cref="RectifyingStages"/>; a total condenser adds
    /// one more stage above them.
    /// </remarks>
    public double FeedStage => RectifyingStages + (TotalCondenser ? 2 : 1);

    /// <summary>The heat removed in the condenser, in watts.</summary>
    public double CondenserDuty { get; }

    /// <summary>The heat added in the reboiler, in watts.</summary>
    public double ReboilerDuty { get; }
}
