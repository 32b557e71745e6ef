using Microsoft.Extensions.DependencyInjection;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.PO.Blueprints.V2.Resources;

namespace Mimebex.Tests.BlueprintsV2Resources;

public class BlueprintsV2ResourcesTests
{
    [Fact]
    public async Task BuiltInPack_IsRegisteredAsTheBlueprintProvider()
    {
        using var services = new ServiceCollection().AddPOBlueprintsV2Packs().BuildServiceProvider();

        var provider = services.GetRequiredService<IBlueprintProvider>();

        // The shipped pack holds no blueprints yet; it must still load, and an unknown id finds nothing.
        Assert.Empty(await provider.ListAsync());
        Assert.Null(await provider.GetSnapshotAsync("po.bp.none"));
        Assert.Equal("", BlueprintV2Pack.Load().CreatedAt);
    }
}
