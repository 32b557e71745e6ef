using Mimebex.PO.Version;

namespace Mimebex.Tests.POVersion;

public class ProductVersionTests
{
    [Fact]
    public void ProductVersion_ComesFromTheDeclaredAssemblyVersion()
    {
        // Product.AssemblyVersion is "1.15.*": major and minor are fixed, build and revision vary.
        Assert.Equal((1, 15), (Product.Version.Major, Product.Version.Minor));
        Assert.Equal(Product.Version, AssemblyHelpers.GetVersion());
    }
}
