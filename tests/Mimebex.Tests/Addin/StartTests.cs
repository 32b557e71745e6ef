using ExcelDna.Registration;
using Mimebex.ModuleExpress;
using Mimebex.PO.Addin;
using Mimebex.XllExpress.Hosting;

namespace Mimebex.Tests.Addin;

/// <summary>
/// The start as Excel drives it: AutoOpen brings every listed module up, the functions register
/// behind the licence gate, and AutoClose takes the modules down once. Shares the Excel-DNA
/// registry with the Aspects tests, so it runs in their collection.
/// </summary>
[Collection("Aspects")]
public class StartTests
{
    [Fact]
    public void AutoOpen_starts_the_listed_modules_and_AutoClose_stops_them_once()
    {
        var addIn = new VelneBexAddIn();
        addIn.AutoOpen();

        var manager = AddinContext.Current!.ModuleManager;
        var moduleTypes = addIn.GetModuleTypes().ToList();
        Assert.All(moduleTypes, t => Assert.Equal(ModuleState.Initialized, manager.GetModuleState(t)));
        Assert.Empty(manager.LoadResult.Errors);

        // Signed out here: every worksheet function answers through the closed gate.
        var function = Assert.Single(ExcelRegistration.Registered, f => f.Name == "PO.PVT.Pb.ByStanding");
        Assert.Equal("License required for this function", function.Invoke(0.75, 35.0, 500.0, 180.0));

        addIn.AutoClose();
        Assert.All(moduleTypes, t => Assert.Equal(ModuleState.ShutDown, manager.GetModuleState(t)));
        Assert.Null(AddinContext.Current);

        addIn.AutoClose();
        Assert.Null(AddinContext.Current);
    }
}
