using Mimebex.PO.Module.Udf.Category.PVT;

namespace Mimebex.Tests.UdfPVT;

// Called through the functions' own methods (behind the licence gate). Expected values are worked
// by hand from the published correlations, on the snippet catalogue's examples.
public class UdfPVTTests
{
    [Fact]
    public void Standing_Pb_InDegF_And_LGE_Ug_InDegR()
    {
        // Standing (1947), SGg 0.75, 35 API, Rs 500, 180 degF:
        // (500/0.75)^0.83 = 220.72; 10^(0.00091·180 − 0.0125·35) = 10^-0.2737 = 0.5325;
        // Pb = 18.2·(220.72·0.5325 − 1.4) = 2113.5 psi.
        Assert.Equal(2113.5, OilFunctions.PbStanding(0.75, 35, 500, 180), 1);

        // LGE, Z 0.905, SG 0.65, 3000 psi, 659.67 degR (200 degF): M = 0.65·28.97 = 18.83;
        // rho = 0.0014935·3000·18.83/(0.905·659.67) = 0.1413 g/cm3;
        // K = (9.379 + 0.01607·18.83)·659.67^1.5/(209.2 + 19.26·18.83 + 659.67) = 133.2;
        // X = 3.448 + 986.4/659.67 + 0.01009·18.83 = 5.133, Y = 2.447 − 0.2224·X = 1.305;
        // Ug = 1e-4·K·exp(X·rho^Y) = 0.01985 cP. Reading T as degF would give about 0.0243.
        Assert.Equal(0.0199, GasFunctions.UgLge(0.905, 0.65, 3000, 659.67), 4);
    }

    [Fact]
    public void OutOfRangeArgument_Throws_SoTheCellShowsAnError()
    {
        // Gas gravity below 0.5 (air = 1) and API above 70 are outside the correlations' range;
        // the engine refuses rather than extrapolating.
        Assert.Throws<ArgumentOutOfRangeException>(() => GasFunctions.PpcSutton(0.3));
        Assert.Throws<ArgumentOutOfRangeException>(() => OilFunctions.UoDeadBeal(80, 180));
    }
}
