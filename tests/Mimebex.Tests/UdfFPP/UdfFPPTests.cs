using Mimebex.PO.Module.Udf.Category.FPP.Profiles;

namespace Mimebex.Tests.UdfFPP;

public class UdfFPPTests
{
    [Fact]
    public void FieldRateAndProd_BuildupPlateauThenArps()
    {
        // Buildup 2, plateau 3 at 100, then Arps Di 0.5, b 0.5 from t = 5.
        Assert.Equal(50, FieldProfileFunctions.FieldRate(2, 3, 100, 0.5, 0.5, 1), 12);
        Assert.Equal(100, FieldProfileFunctions.FieldRate(2, 3, 100, 0.5, 0.5, 4), 12);
        // At t = 9: 100/(1 + 0.25·4)^2 = 25.
        Assert.Equal(25, FieldProfileFunctions.FieldRate(2, 3, 100, 0.5, 0.5, 9), 9);
        // Ramp 100·2/2 + plateau 300 + Arps 100/0.25·(1 - 2^-1) = 600.
        Assert.Equal(600, FieldProfileFunctions.FieldProd(2, 3, 100, 0.5, 0.5, 9), 9);
    }

    [Fact]
    public void FieldProfile_RejectsOutOfRangeArguments()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => FieldProfileFunctions.FieldRate(2, 3, 100, -0.5, 0.5, 9));
        Assert.Throws<ArgumentOutOfRangeException>(() => FieldProfileFunctions.FieldProd(2, 3, 100, 0.5, 0.5, -1));
    }

    [Fact]
    public void Schedule_ConvolvesWellsAndIntegratesTrapezoids()
    {
        double[] time = [0, 1, 2], profile = [100, 80, 60], schedule = [2, 1, 0];
        // t = 1: 1·100 + 2·80 = 260; t = 2: 0·100 + 1·80 + 2·60 = 200.
        Assert.Equal(260, FieldProfileFunctions.SchedRate(time, profile, schedule, 1), 12);
        // Rates 200, 260, 200: (200+260)/2 + (260+200)/2 = 460.
        Assert.Equal(460, FieldProfileFunctions.SchedProd(time, profile, schedule, 2), 12);
        // Half way into the second step the rate is 230: 230 + (260+230)/2·0.5.
        Assert.Equal(352.5, FieldProfileFunctions.SchedProd(time, profile, schedule, 1.5), 12);
        // A time that is not a sample has no rate.
        Assert.Equal(0, FieldProfileFunctions.SchedRate(time, profile, schedule, 0.5));
        Assert.Throws<ArgumentNullException>(() => FieldProfileFunctions.SchedRate(null!, profile, schedule, 1));
    }
}
