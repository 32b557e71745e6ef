using Microsoft.Extensions.DependencyInjection;
using Mimebex.PO.Module.Udf.Library;
using Mimebex.PO.Taxonomy;
using Mimebex.Taxonomy;
using Mimebex.XllExpress.Extensibility.Contracts;

namespace Mimebex.Tests.UdfLibrary;

public class UdfLibraryTests
{
    private sealed class Repo(params TaxonomyNode[] roots) : ITaxonomyRepository, ITaxonomyChangeNotifier
    {
        public event EventHandler? TaxonomyChanged;
        public void Raise() => TaxonomyChanged?.Invoke(this, EventArgs.Empty);
        public IReadOnlyList<TaxonomyNode> GetRoots() => roots;
        public TaxonomyNode GetBySlug(string slug) => null!;
        public TaxonomyNode GetByItem(string itemId) => null!;
    }

    private static ContentTreeEntry[] Entries(params string[] ids) => ids.Select(id => new ContentTreeEntry(id, null, id + " label")).ToArray();

    [Fact]
    public void EmbeddedPOCatalog_PlacesRegisteredFunctionsUnderTheirCategory()
    {
        var repo = new ServiceCollection().AddPOTaxonomy().BuildServiceProvider().GetRequiredService<ITaxonomyRepository>();
        Assert.Equal(16, repo.GetRoots().Count);
        Assert.Equal("utilities-functions", repo.GetByItem("PO.Math.Ei")!.Slug);

        var tree = new TaxonomyFunctionTreeSource(repo).BuildTree(Entries("PO.Spline.Step.Interp", "PO.Math.Ei", "", "NOT.PLACED"));

        var root = Assert.Single(tree);
        Assert.Equal(("node:utilities-functions", "Utilities Functions"), (root.Id, root.Label));
        // Catalog order, not entry order: Ei is listed before Step.
        Assert.Equal(new[] { "PO.Math.Ei", "PO.Spline.Step.Interp" }, root.Children.Select(c => c.ItemId));
        Assert.Equal("PO.Math.Ei label", root.Children[0].Label);
    }

    [Fact]
    public void BuildTree_BranchesBeforeItems_DropsEmptyBranches_FirstPlacementWins()
    {
        var root = new TaxonomyParser().Parse("---\ntitle: Root\n---\n- fn:B\n## Empty\n- lm:A\n## Sub\n- fn:A\n## Again\n- fn:A\n")!;
        var tree = new TaxonomyFunctionTreeSource(new Repo(root)).BuildTree(Entries("A", "B"));

        var node = Assert.Single(tree);
        Assert.Equal(new[] { "node:sub", "item:B" }, node.Children.Select(c => c.Id));
        Assert.Equal("A", Assert.Single(node.Children[0].Children).ItemId);
        // The lambda source sees only the lambda placement.
        Assert.Equal("node:empty", new TaxonomyLambdaTreeSource(new Repo(root)).BuildTree(Entries("A")).Single().Children.Single().Id);
    }

    [Fact]
    public void TaxonomyChange_IsRelayedUntilDisposed()
    {
        var repo = new Repo();
        var source = new TaxonomyBlueprintTreeSource(repo);
        object? sender = null;
        source.TreeChanged += (s, _) => sender = s;

        repo.Raise();
        Assert.Same(source, sender);

        sender = null;
        source.Dispose();
        repo.Raise();
        Assert.Null(sender);
    }
}
