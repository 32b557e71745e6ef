namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The Fenske-Underwood-Gilliland shortcut method, as its three equations.
/// </summary>
/// <remarks>
/// <para>
/// The method is Fenske for the stages at total reflux, Underwood for the
/// minimum reflux ratio, and Gilliland, in Molokanov's form, for what a real
/// column needs between the two, with Kirkbride's ratio for where the feed goes.
/// </para>
/// </remarks>
public static class ShortcutDistillation
{
    /// <summary>
    /// The stages the Fenske equation estimates at total reflux.
    /// </summary>
    /// <param name="lightKeyVolatility">
    /// Volatility of the light key against the heavy key, so above one.
    /// </param>
    /// <param name="lightKeyRecovery">The light key's share in the distillate.</param>
    /// <param name="heavyKeyRecovery">The heavy key's share in the bottoms.</param>
    /// <returns>The minimum number of theoretical stages.</returns>
    public static double MinimumStages(double lightKeyVolatility,
        double lightKeyRecovery, double heavyKeyRecovery)
    {
        // A volatility of exactly one would make the log in the denominator zero.
        if (!(lightKeyVolatility > 1) || !double.IsFinite(lightKeyVolatility))
        {
            throw new ArgumentOutOfRangeException(nameof(lightKeyVolatility),
                lightKeyVolatility,
                "The light key must be more volatile than the heavy key.");
        }

        Recovery(lightKeyRecovery, nameof(lightKeyRecovery));
        Recovery(heavyKeyRecovery, nameof(heavyKeyRecovery));

        // Example: both recoveries 0.99 give 99 * 99 = 9801. At volatility 2 that is ln 9801 / ln
        // 2, about 13.26 stages.
        var separation = lightKeyRecovery / (1 - lightKeyRecovery)
            * (heavyKeyRecovery / (1 - heavyKeyRecovery));
        return Math.Log(separation) / Math.Log(lightKeyVolatility);
    }

    /// <summary>
    /// One component's share in the distillate at total reflux, for the
    /// Underwood minimum reflux.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The Fenske equation, at the minimum stages and with the heavy key's
    /// bottoms recovery, gives each component's ratio of distillate to bottoms;
    /// this is that ratio turned into a share.
    /// </para>
    /// <para>
    /// The form depends on the sign of the exponent: <c>N ln(alpha)</c>
    /// overflows for a volatility far above one. Each form keeps its exponent at
    /// or below zero.
    /// </para>
    /// </remarks>
    public static double DistillateShare(double volatility,
        double minimumStages, double heavyKeyRecovery)
    {
        Recovery(heavyKeyRecovery, nameof(heavyKeyRecovery));

        // This is the log of the component's distillate-to-bottoms ratio, alpha^N * (1 - r) / r.
        // For the heavy key, alpha is 1 and r is 0.99, so the share is 0.01: its distillate share
        // is one minus its recovery, as it must be.
        var exponent = minimumStages * Math.Log(volatility) + Math.Log(
            (1 - heavyKeyRecovery) / heavyKeyRecovery);
        // Both branches equal e / (1 + e). Each one keeps the argument of Exp at or below zero, so
        // it cannot overflow.
        if (exponent <= 0)
        {
            var expanded = Math.Exp(exponent);
            return expanded / (1 + expanded);
        }

        return 1 / (1 + Math.Exp(-exponent));
    }

    /// <summary>
    /// The Underwood root: the theta between the heavy key's volatility, one,
    /// and the nearest volatility above it, at which
    /// <c>sum(alpha_i * x_i / (alpha_i - theta))</c> equals <c>1 - q</c>.
    /// </summary>
    /// <remarks>
    /// Between two neighbouring volatilities the sum rises from minus to plus
    /// infinity, so the root is bracketed by them and bisected.
    /// </remarks>
    public static double UnderwoodRoot(IReadOnlyList<double> volatilities,
        IReadOnlyList<double> feed, double feedQuality)
    {
        ArgumentNullException.ThrowIfNull(volatilities);
        ArgumentNullException.ThrowIfNull(feed);
        if (volatilities.Count != feed.Count)
        {
            throw new ArgumentException(
                $"{volatilities.Count} volatilities for {feed.Count} feed fractions.",
                nameof(feed));
        }

        // The volatility nearest above the heavy key's.
        var light = volatilities.Where(a => a > 1 + 1e-12).DefaultIfEmpty(
            double.NaN).Min();

        // Volatilities are relative to the heavy key, so the heavy key sits at 1. Each midpoint
        // lies strictly between 1 and the nearest volatility above it, so neither of those two
        // terms divides by zero.
        double F(double theta)
        {
            var sum = 0.0;
            for (var i = 0; i < feed.Count; i++)
            {
                sum += volatilities[i] * feed[i] / (volatilities[i] - theta);
            }

            return sum - (1 - feedQuality);
        }

        // NaN comes from DefaultIfEmpty when no volatility exceeds one by more than 1e-12.
        if (double.IsNaN(light))
        {
            throw new ArgumentException(
                "No component is more volatile than the heavy key.", nameof(volatilities));
        }

        // Bisect between the heavy key's volatility and that one.
        var low = 1.0;
        var high = light;
        // The loop stops after at most 200 halvings, or sooner once the bracket is within 1e-15 of
        // high in relative terms.
        for (var i = 0; i < 200 && high - low > 1e-15 * high; i++)
        {
            var theta = 0.5 * (low + high);
            // F rises across the bracket, so a positive value puts the root below theta.
            if (F(theta) > 0)
            {
                high = theta;
            }
            else
            {
                low = theta;
            }
        }

        return 0.5 * (low + high);
    }

    /// <summary>
    /// The minimum reflux ratio, mole reflux to distillate, at the Underwood
    /// root: <c>sum(alpha_i * d_i / (alpha_i - theta)) / sum(d_i) - 1</c>.
    /// </summary>
    public static double MinimumRefluxRatio(IReadOnlyList<double> volatilities,
        IReadOnlyList<double> distillate, double root)
    {
        ArgumentNullException.ThrowIfNull(volatilities);
        ArgumentNullException.ThrowIfNull(distillate);

        // The flows need not be normalised, because dividing by their sum turns them into shares.
        var total = distillate.Sum();
        var sum = 0.0;
        // Only distillate's count is used, so volatilities must have at least that many entries,
        // in the same order.
        for (var i = 0; i < distillate.Count; i++)
        {
            sum += volatilities[i] * distillate[i] / (volatilities[i] - root);
        }

        return sum / total - 1;
    }

    /// <summary>
    /// The Gilliland correlation: total stages for a given reflux ratio.
    /// </summary>
    /// <param name="minimumRefluxRatio">From the Underwood calculation.</param>
    /// <param name="refluxRatio">Above the minimum.</param>
    /// <returns>The stages, never below the minimum stages.</returns>
    public static double Stages(double minimumStages, double minimumRefluxRatio,
        double refluxRatio)
    {
        // The negated form also rejects NaN. At the minimum itself, x would be zero and the
        // division by its square root would be infinite.
        if (!(refluxRatio > minimumRefluxRatio))
        {
            throw new ArgumentOutOfRangeException(nameof(refluxRatio), refluxRatio,
                $"The reflux ratio must be above the minimum, {minimumRefluxRatio:G6}.");
        }

        // The abscissa between the minimum, 0, and total reflux, 1.
        var x = (refluxRatio - minimumRefluxRatio) / (refluxRatio + 1);
        // Molokanov's fit. Example: R = 2 and Rmin = 1 give x = 1/3 and y ≈ 0.357; with 10 minimum
        // stages, that gives 10.357 / 0.643 ≈ 16.1 stages.
        var y = 1 - Math.Exp(
            (1 + 54.4 * x) / (11 + 117.2 * x) * ((x - 1) / Math.Sqrt(x)));
        // This is y = (N - Nmin) / (N + 1) solved for N.
        return (minimumStages + y) / (1 - y);
    }

    /// <summary>
    /// The Kirkbride ratio of rectifying to stripping stages, for working out
    /// which side of the feed each stage of the Gilliland answer belongs to.
    /// </summary>
    public static double KirkbrideRatio(double feedLightKey,
        double feedHeavyKey, double bottomsLightKey, double distillateHeavyKey,
        double bottoms, double distillate)
    {
        // The ratio of bottoms light key to distillate heavy key enters squared, and the whole
        // product enters at the 0.206 power.
        var ratio = bottomsLightKey / distillateHeavyKey;
        return Math.Pow(
            feedHeavyKey / feedLightKey * ratio * ratio * (bottoms / distillate), 0.206);
    }

    /// <summary>
    /// The same bounds as ShortcutColumnSpec, so a spec that passed its own checks also passes
    /// here.
    /// </summary>
    private static void Recovery(double recovery, string name)
    {
        if (!(recovery > 0) || !(recovery < 1))
        {
            throw new ArgumentOutOfRangeException(name, recovery,
                "A recovery is a share strictly between 0 and 1.");
        }
    }
}
