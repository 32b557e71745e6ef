using Mimebex.PO.Module.Udf.Category.SCAL;

namespace Mimebex.Tests.UdfSCAL;

public class UdfSCALTests
{
    [Fact]
    public void Corey_ReadsOnlyTheRequestedPhase()
    {
        // Swi = Sorw = 0.2, Sw = 0.5: Swn = 0.3/0.6 = 0.5.
        // Krw = 0.3·0.5^2 = 0.075; Krow = 0.8·(1 - 0.5)^3 = 0.1.
        Assert.Equal(0.075, CoreyFunctions.KrwCorey(0.5, 0.2, 0.2, 0.3, 2), 12);
        Assert.Equal(0.1, CoreyFunctions.KrowCorey(0.5, 0.2, 0.2, 0.8, 3), 12);
        // Sw above 1 - Sorw is refused, not clamped.
        Assert.Throws<ArgumentOutOfRangeException>(() => CoreyFunctions.KrwCorey(0.9, 0.2, 0.2, 0.3, 2));
    }

    [Fact]
    public void StoneI_And_StoneII_NormalisedForms()
    {
        // So = 0.5, So - Som = 0.4, 1 - Swi - Som = 0.7:
        // (4/7)·(0.5/(6/7))·(0.6/(5/7)) = 0.28.
        Assert.Equal(0.28, StoneFunctions.StoneI_Kro(0.3, 0.2, 0.1, 0.2, 0.2, 0.05, 0.25, 0.5, 0.6), 12);
        // (0.5 + 0.1)(0.4 + 0.2) - 0.1 - 0.2 = 0.06.
        Assert.Equal(0.06, StoneFunctions.StoneII_Kro(0.3, 0.2, 0.2, 0.2, 0.05, 0.25, 0.5, 0.4, 0.1, 0.2), 12);
        // At or below Som there is no mobile oil.
        Assert.Equal(0, StoneFunctions.StoneI_Kro(0.5, 0.45, 0.1, 0.2, 0.2, 0.05, 0.25, 0.5, 0.6));
    }

    [Fact]
    public void Stone_RejectsInconsistentSaturations()
    {
        Assert.Throws<ArgumentException>(() => StoneFunctions.StoneI_Kro(0.1, 0.2, 0.1, 0.2, 0.2, 0.05, 0.25, 0.5, 0.6));
        Assert.Throws<ArgumentException>(() => StoneFunctions.StoneII_Krw(0.7, 0.4, 0.2, 0.2, 0.3));
        Assert.Throws<ArgumentOutOfRangeException>(() => StoneFunctions.StoneII_Krg(0.3, 0.2, 0.05, 0.25, 1.2));
    }

    [Fact]
    public void Leverett_ContactAngleIsTakenInDegrees()
    {
        // Field form J = 0.2166·Pc/(σ cos θ)·sqrt(k/φ): 0.2166/25·sqrt(500) ≈ 0.1937.
        double j0 = CapillaryPressureFunctions.Leverett_J(1, 100, 0.2, 25, 0);
        Assert.Equal(0.1937, j0, 3);
        // cos 60° = 0.5 doubles J; Pc inverts J on the same rock.
        Assert.Equal(2 * j0, CapillaryPressureFunctions.Leverett_J(1, 100, 0.2, 25, 60), 9);
        Assert.Equal(1, CapillaryPressureFunctions.Leverett_Pc(j0, 100, 0.2, 25, 0), 9);
    }
}
