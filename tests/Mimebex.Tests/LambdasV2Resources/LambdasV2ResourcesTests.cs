/*
 * Checks that AddPOLambdasV2Packs registers the built-in pack as the ILambdaProvider, that it does
 * not replace a provider registered earlier, and that a pack reader pointed at an absent resource
 * throws an error naming the full resource file it looked for.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Content.V2.Packs;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.PO.Lambdas.V2.Resources;

namespace Mimebex.Tests.LambdasV2Resources;

public class LambdasV2ResourcesTests
{
    [Fact]
    public async Task BuiltInPack_IsRegisteredAsTheLambdaProvider()
    {
        using var services = new ServiceCollection().AddPOLambdasV2Packs().BuildServiceProvider();

        var listings = await services.GetRequiredService<ILambdaProvider>().ListAsync();

        // The shipped pack holds no lambdas yet; it must still load.
        Assert.Empty(listings);
        // The empty pack still loads without throwing.
        Assert.Empty(LambdaV2Pack.Load().Lambdas);
    }

    [Fact]
    public void EarlierProviderRegistrationWins()
    {
        var own = new InMemoryLambdaProvider([]);
        using var services = new ServiceCollection()
            .AddSingleton<ILambdaProvider>(own)
            .AddPOLambdasV2Packs()
            .BuildServiceProvider();

        Assert.Same(own, services.GetRequiredService<ILambdaProvider>());
    }

    [Fact]
    public void MissingResource_IsNamedInTheError()
    {
        // The reader is given only a base name, and the message below shows that .pack.gz is
        // appended to it.
        var reader = new LambdaPackReader(typeof(LambdaV2Pack).Assembly, "Mimebex.PO.Lambdas.V2.Resources.Packs.none");

        var ex = Assert.Throws<InvalidOperationException>(() => reader.Load());

        Assert.Contains("Mimebex.PO.Lambdas.V2.Resources.Packs.none.pack.gz", ex.Message);
    }
}
