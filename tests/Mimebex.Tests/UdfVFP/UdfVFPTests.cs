using Mimebex.PO.Module.Udf.Category.VFP;

namespace Mimebex.Tests.UdfVFP;

// Called through the functions' own methods (behind the licence gate); values worked by hand.
public class UdfVFPTests
{
    [Fact]
    public void LiqPout_VerticalWaterProducer_LosesFrictionAndHead()
    {
        // PO.VFP.Liq.Pout 1000 1000 62.4 1 2.441 1000 0.0006 90: Re = 1.48·1000·62.4/2.441 = 37,834,
        // Chen f = 0.0060126, v = 1.99938 ft/s, friction 2·f·ρ·v²·L/(g·d)/144 = 3.1828 psi,
        // head 62.4·1000/144 = 433.333 psi, so 1000 − 436.516 = 563.484 psi.
        Assert.Equal(563.484, SinglePhaseLiquidFunctions.LiqPout(1000, 1000, 62.4, 1, 2.441, 1000, 0.0006, 90), 3);
        // The sheet puts Rho_l before Ul, the library viscosity before density.
        Assert.Equal(3.1828, SinglePhaseLiquidFunctions.LiqDPfrc(1000, 62.4, 1, 2.441, 1000, 0.0006), 4);
        // Pin from that outlet returns the inlet.
        Assert.Equal(1000, SinglePhaseLiquidFunctions.LiqPin(1000, 563.484, 62.4, 1, 2.441, 1000, 0.0006, 90), 2);
    }

    [Fact]
    public void MissingOrOutOfRangeArguments_Throw_SoTheCellShowsAnError()
    {
        // A negative rate and a missing (0) pipe_ID fall outside the measure bounds.
        Assert.Throws<ArgumentOutOfRangeException>(() => SinglePhaseLiquidFunctions.LiqRe(-10, 62.4, 2.441, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => SinglePhaseLiquidFunctions.LiqDPfrc(1000, 62.4, 1, 0, 1000, 0.0006));
    }
}
