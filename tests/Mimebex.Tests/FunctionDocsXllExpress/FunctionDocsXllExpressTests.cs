/*
 * Tests the mapper that turns reflected ExcelUDF attribute data into FunctionDoc entries, and the
 * AddFunctionDocs service registration. The two attributed static methods serve as sample
 * functions. Udf reflects one of them into an ExcelUDF, so both the mapper and the UdfSource
 * delegate receive real attribute data.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.Excel.FunctionDocs.XllExpress;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.Tests.FunctionDocsXllExpress;

public class FunctionDocsXllExpressTests
{
    /// <summary>
    /// Its category's leading segment is expected to become "PO", giving hub "curves". Only the
    /// first sentence of its two-sentence description is expected to survive.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.Curves.Create", CategoryName = "VelneBex.Curves", Description = "Creates a curve. Needs two points.")]
    public static double Create([ExcelUDFParameter(UnicodeName = "x", Description = "Abscissa")] double x, double y) => x + y;

    /// <summary>
    /// Has neither a category nor a description, so its category must come from its name.
    /// </summary>
    [ExcelUDF(UnicodeName = "PO.Units.Convert")]
    public static double Convert(double value) => value;

    /// <summary>
    /// Looks the method up by name on this test class and builds its ExcelUDF from the attributes.
    /// </summary>
    private static ExcelUDF Udf(string method) => ExcelUDF.GetFromMethodInfo(typeof(FunctionDocsXllExpressTests).GetMethod(method)!);

    [Fact]
    public void UdfMapper_BuildsDocFromAttribute_RenamingVelneBexCategory()
    {
        var doc = new FunctionDocFromUdfMapper().CreateFromUdf(Udf(nameof(Create)));

        Assert.Equal("PO.Curves.Create", doc.Id);
        Assert.Equal("PO.Curves", doc.Metadata.Category);
        Assert.Equal("curves", doc.Metadata.Hub);
        Assert.Equal("po.fn.curves.create", doc.Metadata.Cid);
        Assert.Equal("=PO.Curves.Create(x, y)", doc.Syntax);
        Assert.Equal("Creates a curve.", doc.Metadata.Description);
        Assert.Equal("Abscissa", doc.Parameters[0].Description);
        Assert.Equal(FunctionDocSource.UdfFallback, doc.Source);
    }

    [Fact]
    public void UdfMapper_CategoryFromOverrideElseFromNamePrefix()
    {
        var mapper = new FunctionDocFromUdfMapper();
        // With no override, the category is the name minus its last segment: "PO.Units.Convert"
        // gives "PO.Units".
        Assert.Equal("PO.Units", mapper.CreateFromUdf(Udf(nameof(Convert))).Metadata.Category);
        // An explicit category argument replaces the one derived from the name.
        Assert.Equal("Utility.Units", mapper.CreateFromUdf(Udf(nameof(Convert)), "Utility.Units").Metadata.Category);
    }

    [Fact]
    public async Task AddFunctionDocs_CatalogSearchesDocsMappedFromUdfSource()
    {
        var services = new ServiceCollection().AddFunctionDocs(o =>
        {
            o.Assemblies.Add(typeof(FunctionDocsXllExpressTests).Assembly); // no embedded docs: skipped
            // Pairs each UDF with its category. Only the curve function's description contains
            // "curve", so the search below finds it alone.
            o.UdfSource = () => [(Udf(nameof(Create)), "PO.Curves"), (Udf(nameof(Convert)), "PO.Units")];
        });
        using var sp = services.BuildServiceProvider();

        var result = await sp.GetRequiredService<IFunctionDocCatalog>().SearchAsync(new FunctionDocSearchQuery { Text = "curve" });

        Assert.Equal(["PO.Curves.Create"], result.Functions.Select(f => f.Id));
        // The composite repository is one singleton, also served for the repository interface.
        Assert.Same(sp.GetRequiredService<CompositeFunctionDocRepository>(), sp.GetRequiredService<IFunctionDocRepository>());
    }
}
