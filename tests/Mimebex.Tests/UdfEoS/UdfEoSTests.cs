using Mimebex.Engineering.Core.Exceptions;
using Mimebex.PO.Module.Udf.Category.EoS;

namespace Mimebex.Tests.UdfEoS;

// Called through the functions' own methods (behind the licence gate). Expected values are worked
// by hand from Peng-Robinson (1976) with kij = 0 and from Chueh-Prausnitz (1967).
public class UdfEoSTests
{
    // Tc [K], Pc [Pa], ω, Mw [kg/mol]; a fifth column Vc [m3/mol] for Chueh-Prausnitz.
    private static readonly double[,] Props = { { 190.56, 4.599e6, 0.011, 0.01604, 9.86e-5 }, { 369.83, 4.248e6, 0.1520, 0.0441, 2.0e-4 } };
    private static readonly double[] Equimolar = [0.5, 0.5];
    private static readonly double[,] NoKij = { { 0 } };   // an omitted kij arrives as one empty cell

    [Fact]
    public void ZPR_PureMethane_PicksTheRootOfThePhase()
    {
        // 150 K, 1 MPa: A = 0.174944, B = 0.021491; the PR cubic's roots are 0.033124, 0.120305
        // and 0.825080. 'V' takes the largest, 'l' (any case) the smallest.
        double[,] methane = { { 190.56, 4.599e6, 0.011, 0.01604 } };
        Assert.Equal(0.825080, CompressibilityFunctions.ZFactorPR(150, 1e6, [1.0], methane, "V", NoKij), 6);
        Assert.Equal(0.033124, CompressibilityFunctions.ZFactorPR(150, 1e6, [1.0], methane, "l", NoKij), 6);
    }

    [Fact]
    public void KijChuehPrausnitz_PairAndMatrix()
    {
        // 1 − [2(Vci·Vcj)^(1/6)/(Vci^(1/3) + Vcj^(1/3))]³ for 9.86e-5 and 2.0e-4 m3/mol = 0.0205788.
        Assert.Equal(0.0205788, KijFunctions.KijChuehPrausnitz(9.86e-5, 2.0e-4), 6);
        var m = KijFunctions.KijMatrix(["methane", "propane"], Props, "chueh prausnitz");
        Assert.Equal((0.0, 0.0205788, 0.0205788), (m[0, 0], Math.Round(m[0, 1], 7), Math.Round(m[1, 0], 7)));
        // Without the Vc column, and Nikos without T, the call is refused.
        double[,] fourColumns = { { 190.56, 4.599e6, 0.011, 0.01604 }, { 369.83, 4.248e6, 0.1520, 0.0441 } };
        Assert.Throws<ArgumentException>(() => KijFunctions.KijMatrix(["methane", "propane"], fourColumns, "Chueh-Prausnitz"));
        Assert.Throws<ArgumentException>(() => KijFunctions.KijMatrix(["methane", "propane"], fourColumns, "Nikos"));
    }

    [Fact]
    public void FlashPR_VapourFractionAndCompositionColumn()
    {
        // 280 K, 4 MPa, z = (0.5, 0.5): successive substitution on K = φL/φV with Rachford–Rice
        // gives V = 0.480923 and x = (0.238671, 0.761329), spilled as a 2×1 column.
        Assert.Equal(0.480923, (double)FlashFunctions.FlashPR(280, 4e6, Equimolar, Props, "V", NoKij), 5);
        var x = Assert.IsType<object[,]>(FlashFunctions.FlashPR(280, 4e6, Equimolar, Props, "x", NoKij));
        Assert.Equal((2, 1), (x.GetLength(0), x.GetLength(1)));
        Assert.Equal(0.238671, (double)x[0, 0], 5);
        Assert.Throws<ArgumentException>(() => FlashFunctions.FlashPR(280, 4e6, Equimolar, Props, "Z", NoKij));
    }

    [Fact]
    public void BadArguments_AreRefused()
    {
        double[,] threeColumns = { { 190.56, 4.599e6, 0.011 } };
        Assert.Throws<ArgumentException>(() => CompressibilityFunctions.ZFactorSRK(300, 1e6, [1.0], threeColumns, "V", NoKij));
        Assert.Throws<ArgumentException>(() => DensityFunctions.DensityPR(300, 1e6, Equimolar, Props, "Vapor", NoKij));
        Assert.Throws<ArgumentException>(() => FugacityFunctions.FugacityCoeffPR(300, 1e6, Equimolar, Props, "V", new double[3, 3]));
        Assert.Throws<ArgumentException>(() => FugacityFunctions.KValuesPR(300, 1e6, Equimolar, [1.0], Props, NoKij));
        // 400 K lies above the cricondentherm (≈328 K): no bubble point, a catchable error.
        Assert.Throws<PhysicsConstraintException>(() => SaturationFunctions.BubblePressurePR(400, Equimolar, Props, NoKij));
    }
}
