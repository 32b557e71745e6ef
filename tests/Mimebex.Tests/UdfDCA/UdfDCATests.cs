using Mimebex.PO.Module.Udf.Category.DCA.DeclineModels;
using Mimebex.PO.Module.Udf.Category.DCA.Diagnostics;
using Mimebex.PO.Module.Udf.Category.DCA.Utilities;

namespace Mimebex.Tests.UdfDCA;

public class UdfDCATests
{
    [Fact]
    public void ArpsRateAndEur_FollowTheHyperbolicForm()
    {
        // 1000/(1 + 0.5·0.5·4)^2 = 250; Np = 1000/(0.5·0.5)·(1 - 2^-1) = 2000.
        Assert.Equal(250, ArpsFunctions.HyperbolicDeclineRate(1000, 0.5, 0.5, 4), 9);
        Assert.Equal(2000, ArpsFunctions.HyperbolicDeclineEUR(1000, 0.5, 0.5, 250), 9);
    }

    [Fact]
    public void WorksheetArgumentsReachTheirModelParameters()
    {
        // Duong, sheet order q1, qInf, a, m: m = 1 gives q1·t^(a-1) + qInf = 100·4^0.5 + 5.
        Assert.Equal(205, DuongFunctions.DuongDeclineRate(100, 5, 1.5, 1, 4), 9);
        // PLE: 100·exp(-0.1·4 - 0.5·4^0.5).
        Assert.Equal(100 * Math.Exp(-1.4), PowerLawFunctions.PowerLawExponentialDeclineRate(100, 0.5, 0.1, 0.5, 4), 9);
        // Modified hyperbolic switches at (0.2/0.1 - 1)/(1·0.2) = 5 with q = 500, then exp(-0.1·10).
        Assert.Equal(500 * Math.Exp(-1), ModifiedHyperbolicFunctions.ModifiedHyperbolicDeclineRate(1000, 0.2, 0.1, 1, 15), 9);
        // SEDM: 100·exp(-(10/10)^1).
        Assert.Equal(100 * Math.Exp(-1), StretchedExponentialFunctions.StretchedExponentialDeclineRate(100, 10, 1, 10), 9);
        // AKB with alpha = 1 is exponential at beta: 1000·e^-2.
        Assert.Equal(1000 * Math.Exp(-2), AnsahKnowlesBubaFunctions.AnsahKnowlesBubaDeclineRate(1000, 1, 0.5, 4), 9);
        // THM with bi = bf is Arps at that b.
        Assert.Equal(250, TransientHyperbolicFunctions.TransientHyperbolicDeclineRate(1000, 0.5, 0.5, 0.5, 10, 4), 6);
        // LGM: 1000·1·100·100^0/(100 + 100)^2.
        Assert.Equal(2.5, LogisticGrowthFunctions.LogisticGrowthDeclineRate(1000, 100, 1, 100), 12);
    }

    [Fact]
    public void EurWithoutPositiveLimit_GivesTheTerminalEstimate()
    {
        Assert.Equal(10000, ExtendedExponentialFunctions.ExtendedExponentialDeclineEUR(100, 0.01, 0.5, 0.5, 0), 9);
        Assert.Equal(10000, ExtendedExponentialFunctions.ExtendedExponentialDeclineEUR(100, 0.01, 0.5, 0.5, double.NaN), 9);
        Assert.Equal(1000, LogisticGrowthFunctions.LogisticGrowthDeclineEUR(1000, 100, 1, 0), 12);
        // A positive limit: Np = K·t/(a + t) at q = 2.5, reached at t = 100, is K/2.
        Assert.Equal(500, LogisticGrowthFunctions.LogisticGrowthDeclineEUR(1000, 100, 1, 2.5), 4);
    }

    [Fact]
    public void ArpsFit_SpillsQiDiBInTheRateArgumentOrder()
    {
        double[] t = [.. Enumerable.Range(1, 36).Select(i => i * 10.0)];
        double[] q = [.. t.Select(x => 1000 / Math.Pow(1 + 0.8 * 0.01 * x, 1 / 0.8))];
        double[] p = ArpsFunctions.HyperbolicDeclineFitParameters(t, q);
        Assert.Equal(3, p.Length);
        Assert.Equal(1000, p[0], 2);
        Assert.Equal(0.01, p[1], 6);
        Assert.Equal(0.8, p[2], 4);
    }

    [Fact]
    public void Diagnostics_DerivativeAtASampleAndArgumentErrors()
    {
        // y = 3·ln x is a straight line against ln x, slope 3.
        double[] x = [1, 2, 4];
        Assert.Equal(3, DiagnosticFunctions.BourdetSemiLogDerivative(x, [.. x.Select(v => 3 * Math.Log(v))], 2, 0), 12);
        Assert.Throws<ArgumentException>(() => DiagnosticFunctions.BourdetDerivative(x, [1, 4], 2, 0));
        Assert.Throws<ArgumentException>(() => DiagnosticFunctions.BourdetDerivative(x, [1, 4, 16], 3, 0));
        Assert.Throws<ArgumentException>(() => DiagnosticFunctions.Beta([1, 4, 2], [3, 2, 1], 4, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => DiagnosticFunctions.BParam(x, [3, 2, 1], 2, -0.1));
        Assert.Throws<ArgumentOutOfRangeException>(() => DiagnosticFunctions.BourdetDerivative([1], [1], 1, 0));
    }

    [Fact]
    public void DataAndStats_CheckArgumentsAndCompute()
    {
        double[] t = [1, 2, 3, 4, 5];
        Assert.Throws<ArgumentOutOfRangeException>(() => DataQualityFunctions.OutlierFlag(t, t, window: 2));
        Assert.Throws<ArgumentOutOfRangeException>(() => DataQualityFunctions.Clean(t, t, nSigma: 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => DataQualityFunctions.Clean([1, 2], [1, 2]));
        // Residuals 0, 0, -2: SSE 4; TSS about mean 2 is 2, so R² = 1 - 4/2.
        Assert.Equal(4, FittingObjectiveFunctions.ComputeSse([1, 2, 3], [1, 2, 5]), 12);
        Assert.Equal(-1, FittingObjectiveFunctions.ComputeRSquared([1, 2, 3], [1, 2, 5]), 12);
        Assert.Equal(8, FittingObjectiveFunctions.ComputeWeightedSse([1, 2, 3], [1, 2, 5], [1, 1, 2]), 12);
    }
}
