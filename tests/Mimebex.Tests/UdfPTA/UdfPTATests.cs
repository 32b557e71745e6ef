using Mimebex.PO.Module.Udf.Category.PTA;

namespace Mimebex.Tests.UdfPTA;

public class UdfPTATests
{
    [Fact]
    public void ConversionsAndHorner_HandValues()
    {
        // tD = 0.0002637·100·1/(0.2·1·1e-5·0.25) = 52740; pD = 100·50·100/(141.2·100·1.2·1).
        Assert.Equal(52740, ConversionFunctions.ToDimtD(1, 100, 0.2, 1, 1e-5, 0.5), 6);
        Assert.Equal(500000 / 16944.0, ConversionFunctions.ToDimPD(2900, 3000, 100, 100, 50, 1.2, 1), 9);
        Assert.Equal(100, ConversionFunctions.FromDimdP(500000 / 16944.0, 100, 100, 50, 1.2, 1), 9);
        // k = 162.6·500·1.2·1/(|−40|·50) = 48.78 mD; p* = 2500 + 50·log10(100) = 2600 psi.
        Assert.Equal(48.78, HornerFunctions.HornerPermeability(-40, 500, 1.2, 1, 50), 9);
        Assert.Equal(2600, HornerFunctions.HornerPstar(2500, -50, 99, 1), 9);
        // S = 1.151·(200/40 − log10(100/(0.2·1·1e-5·0.25)) + 3.23) = 1.151·(5 − 8.30103 + 3.23).
        Assert.Equal(1.151 * (5 - Math.Log10(2e8) + 3.23), HornerFunctions.HornerSkin(2700, 2500, -40, 100, 0.2, 1, 1e-5, 0.5), 9);
    }

    [Fact]
    public void DimensionlessModels_LineSourceAndBoundaryImages()
    {
        // −½·Ei(−1/(4·100)) = ½·E1(0.0025) = 2.708374.
        Assert.Equal(2.708374, PdModelsFunctions.PdLss(100, 1), 6);
        // A sealing fault at LD = 100 adds ½·E1(LD²/tD) = ½·E1(1) = 0.109692 at tD = 1e4.
        var pd = PdModelsFunctions.PdVW(1e4, 0, 0);
        Assert.Equal(0.109692, PdModelsFunctions.PdVWLinSealF(1e4, 0, 0, 100) - pd, 6);
        // Mixed: LD1 is the fault, LD2 the constant-pressure side: ½·(E1(1) − E1(1) − E1(2)).
        Assert.Equal(-0.024450, PdModelsFunctions.PdVWPerpMix(1e4, 0, 0, 100, 100) - pd, 6);
    }

    private static double Pw(double t, double[,] prod) =>
        PwModelsFunctions.PwVW(t, prod, 1.2, 1, 0.01, 0.5, 2, 1e-5, 0.2, 50, 100);

    [Fact]
    public void PwProdData_ConstantRateOrRateHistory()
    {
        var constant = Pw(20, new double[,] { { 100 } });
        Assert.True(constant > 0);
        // A one-row history from time 0 is the constant rate; blank trailing rows are dropped.
        Assert.Equal(constant, Pw(20, new double[,] { { 0, 100 }, { 0, 0 }, { 0, 0 } }), 9);
        // Shut-in at 10 h superposes −q from 10 h: Δp(20) − Δp(10).
        var buildup = Pw(20, new double[,] { { 0, 100 }, { 10, 0 } });
        Assert.Equal(constant - Pw(10, new double[,] { { 100 } }), buildup, 9);
    }

    [Fact]
    public void PwProdData_BadShapesAndTimes_Throw()
    {
        var across = Assert.Throws<ArgumentException>(() => Pw(20, new double[,] { { 0, 10, 20 }, { 100, 50, 0 } }));
        Assert.Contains("Transpose", across.Message);
        Assert.Throws<ArgumentException>(() => Pw(20, new double[,] { { 100 }, { 50 } }));
        var order = Assert.Throws<ArgumentException>(() => Pw(20, new double[,] { { 0, 100 }, { 5, 50 }, { 0, 20 } }));
        Assert.Contains("row 3", order.Message);
    }
}
