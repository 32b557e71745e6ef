using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.MBE.DriveIndices;

namespace Mimebex.Engineering.MBE.OilMBE;

/// <summary>
/// Havlena-Odeh straight-line forms of the oil material balance, F = N·Et + We.
/// </summary>
public static class HavlenaOdeh
{
    /// <summary>
    /// N = F / Et, with no water influx. For example, F = 1.6e6 and Et = 0.08 give 2e7.
    /// </summary>
    public static double EstimateOOIP(double F, double Et)
    {
        Validate.That(F, nameof(F)).IsPositive();
        Validate.That(Et, nameof(Et)).IsPositive();
        return F / Et;
    }

    /// <summary>
    /// Least-squares line through the origin of F against Et: N = ΣF·Et / ΣEt². For example, Et =
    /// [0.01, 0.02] and F = [1e5, 2e5] give 5e3/5e-4 = 1e7.
    /// </summary>
    public static double EstimateOOIPRegression(double[] F, double[] Et)
    {
        if (F.Length != Et.Length)
            throw new ArgumentException("F and Et arrays must have the same length.");

        if (F.Length < 2)
            throw new ArgumentException("At least 2 surveys are required.");

        var sumFEt = 0.0;
        var sumEt2 = 0.0;
        for (var i = 0; i < F.Length; i++)
        {
            Validate.That(F[i], "F[i]").IsNonNegative();
            Validate.That(Et[i], "Et[i]").IsNonNegative();
            sumFEt += F[i] * Et[i];
            sumEt2 += Et[i] * Et[i];
        }

        if (sumEt2 <= 0)
            throw new ArgumentException("Et must not be zero at every survey.");

        return sumFEt / sumEt2;
    }

    /// <summary>
    /// N = (F − We) / Et. The influx must be less than the withdrawal, or N would not be positive.
    /// </summary>
    public static double EstimateOOIPWithWaterInflux(double F, double Et, double We)
    {
        Validate.That(F, nameof(F)).IsPositive();
        Validate.That(Et, nameof(Et)).IsPositive();
        Validate.That(We, nameof(We)).IsNonNegative();

        if (We >= F)
            throw new ArgumentException("Water influx must be less than underground withdrawal.", nameof(We));

        return (F - We) / Et;
    }

    /// <summary>
    /// Gas-cap plot: F/Eo = N + N·m·(Eg/Eo), fitted by ordinary least squares with Eg/Eo as the
    /// abscissa. The intercept is N and m is the slope divided by N; for example, intercept 1e7 and
    /// slope 5e6 give m = 0.5.
    /// </summary>
    public static (double N, double m) EstimateNAndM(double[] F, double[] Eo, double[] Eg)
    {
        if (F.Length != Eo.Length || F.Length != Eg.Length)
            throw new ArgumentException("F, Eo and Eg arrays must have the same length.");

        if (F.Length < 2)
            throw new ArgumentException("At least 2 surveys are required.");

        var x = new double[F.Length];
        var y = new double[F.Length];
        for (var i = 0; i < F.Length; i++)
        {
            Validate.That(F[i], "F[i]").IsNonNegative();
            Validate.That(Eo[i], "Eo[i]").IsPositive();
            Validate.That(Eg[i], "Eg[i]").IsNonNegative();
            x[i] = Eg[i] / Eo[i];
            y[i] = F[i] / Eo[i];
        }

        var meanX = x.Average();
        var meanY = y.Average();
        var covariance = 0.0;
        var variance = 0.0;
        for (var i = 0; i < x.Length; i++)
        {
            covariance += (x[i] - meanX) * (y[i] - meanY);
            variance += (x[i] - meanX) * (x[i] - meanX);
        }

        if (variance <= 0)
            throw new ArgumentException("Eg/Eo must differ between surveys.");

        var slope = covariance / variance;
        var n = meanY - slope * meanX;

        // m = slope / N needs a positive intercept.
        if (n <= 0)
            throw new ArgumentException("The F/Eo intercept must be positive to give N and m.");

        return (n, slope / n);
    }

    /// <summary>
    /// We = F − N·Et, reported as zero when N·Et exceeds F (see
    /// <see cref="DriveIndexCalculator.InferWaterInflux"/>).
    /// </summary>
    public static double InferWaterInflux(double F, double N, double Et)
        => DriveIndexCalculator.InferWaterInflux(F, N, Et);

    /// <summary>
    /// (F − N·Et − We) / F: the share of the withdrawal the balance leaves unexplained, 0 for an
    /// exact balance. For example, F = 1.6e6, N = 1.8e7, Et = 0.08 and We = 1.6e5 give 0.
    /// </summary>
    public static double NormalizedResidual(double F, double N, double Et, double We)
    {
        Validate.That(F, nameof(F)).IsPositive();
        Validate.That(N, nameof(N)).IsPositive();
        Validate.That(Et, nameof(Et)).IsNonNegative();
        Validate.That(We, nameof(We)).IsNonNegative();
        return (F - N * Et - We) / F;
    }
}
