/*
 * Applies the volumetric gas material balance, in which p/z falls linearly with cumulative
 * production Gp and reaches zero at the original gas in place. The single-point methods estimate
 * OGIP from one survey and the initial state, predict pressure or production from a known OGIP,
 * and give recovery fractions. The modified variants first scale p/z by 1 - ce·(pi - p). The
 * regression methods send all surveys through FitPzLine, a least-squares line of p/z against Gp
 * whose Gp-axis crossing is OGIP. The diagnostics variant passes that fit's residuals and Jacobian
 * to Regression.Calculate to get standard errors.
 */
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics.Statistics;

namespace Mimebex.Engineering.MBE.GasMBE;

public static class GasMaterialBalance
{
    public static double PoverZ(double p, double z)
    {
        Validate.That(p, nameof(p)).IsNonNegative();
        Validate.That(z, nameof(z)).IsPositive();
        return p / z;
    }

    public static double EstimateOGIP(double p, double z, double pi, double zi, double Gp)
    {
        Validate.That(p, nameof(p)).IsNonNegative();
        Validate.That(z, nameof(z)).IsPositive();
        Validate.That(pi, nameof(pi)).IsPositive();
        Validate.That(zi, nameof(zi)).IsPositive();
        Validate.That(Gp, nameof(Gp)).IsPositive();

        var currentPoverZ = p / z;
        var initialPoverZ = pi / zi;

        if (initialPoverZ <= currentPoverZ)
            throw new ArgumentException("Current p/z must be less than initial pi/zi for valid OGIP estimate.");

        // This solves p/z = (pi/zi)(1 - Gp/G) for G; e.g. pi/zi=5000, p/z=4000, Gp=10 gives
        // 10·5000/1000 = 50.
        return Gp * initialPoverZ / (initialPoverZ - currentPoverZ);
    }

    public static double EstimateOGIPRegression(double[] p, double[] z, double[] Gp)
    {
        var fit = FitPzLine(p, z, Gp);
        // Setting p/z = intercept + slope·Gp to zero gives Gp = -intercept/slope, and FitPzLine
        // only returns a negative slope, so the division is defined.
        return -fit.Intercept / fit.Slope;
    }

    /// <summary>Fits a volumetric OGIP regression and reports precision.</summary>
    /// <remarks>
    /// Every number here — the p/z–Gp coordinates, the line fit, its covariance, and the
    /// inverted gas initially in place — comes from one pass of <see
    /// cref="FitPzLine">the same fit</see>, so the estimate cannot drift away from its
    /// own error bar.
    /// </remarks>
    public static MaterialBalanceFitDiagnostics EstimateOGIPRegressionWithDiagnostics(
        double[] p,
        double[] z,
        double[] Gp)
    {
        // Three surveys are needed here, one more than FitPzLine demands, because a two-parameter
        // line through two points leaves no residual from which to estimate error.
        if (p.Length < 3)
            throw new ArgumentException("At least 3 surveys are required to measure the fit.");

        var fit = FitPzLine(p, z, Gp);
        var regression = Regression.Calculate(fit.Residuals, fit.TotalSumOfSquares, fit.Jacobian);
        var ogip = -fit.Intercept / fit.Slope;

        // G = -intercept / slope. Its gradient against F = (intercept, slope), propagated
        // through the fit's covariance matrix: VarG = Fᵀ Σ F.
        var dogipIntercept = -1.0 / fit.Slope;
        var dogipSlope = fit.Intercept / (fit.Slope * fit.Slope);
        // Covariance[0], [1] and [3] are read as intercept variance, cross term and slope
        // variance, in the Jacobian's column order; StandardErrors below uses the same order.
        var variance = dogipIntercept * dogipIntercept * regression.Covariance[0]
            + 2.0 * dogipIntercept * dogipSlope * regression.Covariance[1]
            + dogipSlope * dogipSlope * regression.Covariance[3];

        return new MaterialBalanceFitDiagnostics
        {
            FittedValue = ogip,
            FittedValueStandardError = Math.Sqrt(Math.Max(0.0, variance)),
            Slope = fit.Slope,
            SlopeStandardError = regression.StandardErrors[1],
            Intercept = fit.Intercept,
            InterceptStandardError = regression.StandardErrors[0],
            RSquared = regression.RSquared,
            SurveyCount = p.Length,
        };
    }

    private static PzFit FitPzLine(double[] p, double[] z, double[] Gp)
    {
        // The arrays must line up survey by survey, because p's length alone sets every later loop
        // bound.
        if (p.Length != z.Length || p.Length != Gp.Length)
            throw new ArgumentException("p, z and Gp arrays must have the same length.");

        if (p.Length < 2)
            throw new ArgumentException("At least 2 surveys are required.");

        var pOverZ = new double[p.Length];
        for (var i = 0; i < p.Length; i++)
        {
            Validate.That(p[i], "p[i]").IsNonNegative();
            Validate.That(z[i], "z[i]").IsPositive();
            Validate.That(Gp[i], "Gp[i]").IsNonNegative();
            pOverZ[i] = p[i] / z[i];
        }

        var meanGp = Gp.Average();
        var meanPoverZ = pOverZ.Average();

        var covariance = 0.0;
        var variance = 0.0;
        var gpScale = 0.0;
        for (var i = 0; i < p.Length; i++)
        {
            covariance += (Gp[i] - meanGp) * (pOverZ[i] - meanPoverZ);
            variance += (Gp[i] - meanGp) * (Gp[i] - meanGp);
            gpScale = Math.Max(gpScale, Math.Abs(Gp[i]));
        }

        // A degenerate survey sequence gives no defined line. Test the absolute variance against
        // the scale of the data: a relative test on mean-centred values would compare a difference
        // with itself and could never fire.
        var rmsGpDeviation = Math.Sqrt(variance / p.Length);
        // A gpScale of zero means every Gp is zero; otherwise an RMS deviation within 1e-8 of the
        // largest Gp counts as constant, e.g. Gp values near 1e6 must spread by more than 0.01.
        if (gpScale == 0 || rmsGpDeviation <= 1e-8 * gpScale)
            throw new ArgumentException("Gp must differ between surveys.");

        // OGIP is the Gp intercept of the p/z line. Material balance makes that line fall with
        // cumulative production: a higher p/z can only be supported by less gas remaining. A
        // rising line would extrapolate the volumetric estimate to a negative gas volume, so it is
        // rejected rather than returned.
        var slope = covariance / variance;

        if (slope >= 0)
            throw new ArgumentException(
                "p/z must fall with cumulative production for a volumetric OGIP estimate.");
        // A least-squares line passes through the mean point, which fixes the intercept once the
        // slope is known.
        var intercept = meanPoverZ - slope * meanGp;

        var residuals = new double[p.Length];
        var jacobian = new double[p.Length, 2];
        var totalSumOfSquares = 0.0;
        for (var i = 0; i < p.Length; i++)
        {
            // Residuals are measured minus fitted p/z, so the Jacobian entries are negated: the
            // residual falls as the intercept or the slope rises.
            residuals[i] = pOverZ[i] - (intercept + slope * Gp[i]);
            jacobian[i, 0] = -1.0;   // ∂p/z-line/∂intercept
            jacobian[i, 1] = -Gp[i]; // ∂p/z-line/∂slope

            var deviation = pOverZ[i] - meanPoverZ;
            // The spread of p/z about its mean is passed to Regression.Calculate alongside the
            // residuals.
            totalSumOfSquares += deviation * deviation;
        }

        return new PzFit
        {
            Intercept = intercept,
            Slope = slope,
            Residuals = residuals,
            Jacobian = jacobian,
            TotalSumOfSquares = totalSumOfSquares,
        };
    }

    /// <summary>
    /// Carries one fit from FitPzLine to both regression methods, so they share the same intercept
    /// and slope.
    /// </summary>
    private sealed record PzFit
    {
        public required double Intercept { get; init; }
        public required double Slope { get; init; }
        public required double[] Residuals { get; init; }
        public required double[,] Jacobian { get; init; }
        public required double TotalSumOfSquares { get; init; }
    }

    public static double ModifiedPoverZ(double p, double z, double pi, double ce)
    {
        Validate.That(p, nameof(p)).IsNonNegative();
        Validate.That(z, nameof(z)).IsPositive();
        Validate.That(pi, nameof(pi)).IsPositive();
        MbeBounds.EffectiveCompressibility.Validate(ce, nameof(ce));

        var pressureDrop = pi - p;
        // For example, ce=1e-5 and a drop of 2000 give a factor of 0.98.
        var correctionFactor = 1.0 - ce * pressureDrop;

        // A factor at or below zero would make the modified p/z zero or negative, so such drops
        // are rejected.
        if (correctionFactor <= 0)
            throw new ArgumentException("Effective compressibility times pressure drop must be less than 1.", nameof(ce));

        return p / z * correctionFactor;
    }

    public static double EstimateOGIPModified(double p, double z, double pi, double zi, double Gp, double ce)
    {
        Validate.That(Gp, nameof(Gp)).IsPositive();
        var currentModified = ModifiedPoverZ(p, z, pi, ce);
        var initialPoverZ = pi / zi;

        // This is the same inversion as EstimateOGIP with the corrected current p/z; p, z, pi and
        // ce are checked inside ModifiedPoverZ.
        if (initialPoverZ <= currentModified)
            throw new ArgumentException("Modified p/z must be less than initial pi/zi for valid OGIP estimate.");

        return Gp * initialPoverZ / (initialPoverZ - currentModified);
    }

    public static double PredictPressure(double G, double Gp, double pi, double zi, double z)
    {
        Validate.That(G, nameof(G)).IsPositive();
        Validate.That(Gp, nameof(Gp)).IsNonNegative();
        Validate.That(pi, nameof(pi)).IsPositive();
        Validate.That(zi, nameof(zi)).IsPositive();
        Validate.That(z, nameof(z)).IsPositive();

        if (Gp >= G)
            throw new ArgumentException("Cumulative production cannot exceed OGIP.");

        var initialPoverZ = pi / zi;
        var productionFraction = 1.0 - Gp / G;
        // The straight line rearranged for p is z·(pi/zi)·(1 - Gp/G), with z taken at the pressure
        // being sought; e.g. z=0.9, pi/zi=5000, Gp/G=0.2 gives 3600.
        return z * initialPoverZ * productionFraction;
    }

    public static double PredictProduction(double G, double p, double z, double pi, double zi)
    {
        Validate.That(G, nameof(G)).IsPositive();
        Validate.That(p, nameof(p)).IsNonNegative();
        Validate.That(z, nameof(z)).IsPositive();
        Validate.That(pi, nameof(pi)).IsPositive();
        Validate.That(zi, nameof(zi)).IsPositive();

        var currentPoverZ = p / z;
        var initialPoverZ = pi / zi;

        if (currentPoverZ > initialPoverZ)
            throw new ArgumentException("Current p/z cannot exceed initial pi/zi.");

        // The fraction of OGIP already produced equals the fractional drop in p/z.
        return G * (1.0 - currentPoverZ / initialPoverZ);
    }

    public static double RecoveryFactor(double G, double Gp)
    {
        Validate.That(G, nameof(G)).IsPositive();
        Validate.That(Gp, nameof(Gp)).IsNonNegative();

        if (Gp > G)
            throw new ArgumentException("Cumulative production cannot exceed OGIP.");

        return Gp / G;
    }

    public static double UltimateRecoveryFactor(double pi, double zi, double pa, double za)
    {
        Validate.That(pi, nameof(pi)).IsPositive();
        Validate.That(zi, nameof(zi)).IsPositive();
        Validate.That(pa, nameof(pa)).IsNonNegative();
        Validate.That(za, nameof(za)).IsPositive();

        var initialPoverZ = pi / zi;
        var abandonmentPoverZ = pa / za;

        if (abandonmentPoverZ > initialPoverZ)
            throw new ArgumentException("Abandonment p/z cannot exceed initial pi/zi.");

        // The same line evaluated at abandonment p/z gives the fraction recovered by the time
        // pressure reaches pa; pa = 0 gives 1.
        return 1.0 - abandonmentPoverZ / initialPoverZ;
    }
}
