/*
 * Tests the feature-flag pieces. FeatureRules rules are evaluated against contexts built by Ctx.
 * FeatureCatalogBuilder and FeatureCatalog hold descriptors by id. FeatureGate answers IsEnabled
 * for declared ids, and FeatureGateModuleAdapter maps module availability onto the gate.
 */
using Mimebex.Features;

namespace Mimebex.Tests.Features;

public class FeatureGateTests
{
    /// <summary>
    /// The third context argument is left null, and now defaults to one fixed UTC instant so that
    /// date rules give the same answer on every run.
    /// </summary>
    private static FeatureContext Ctx(string version, bool debug = false, DateTimeOffset? now = null) =>
        new(Version.Parse(version), debug, null, now ?? new DateTimeOffset(2025, 6, 1, 0, 0, 0, TimeSpan.Zero));

    [Fact]
    public void FromVersion_IsInclusiveAndMissingPartsCompareLower()
    {
        var rule = FeatureRules.FromVersion("1.2.0");

        Assert.True(rule.Evaluate(Ctx("1.2.0")));
        // Versions compare part by part, so minor 10 is above minor 2.
        Assert.True(rule.Evaluate(Ctx("1.10")));
        Assert.False(rule.Evaluate(Ctx("1.1.9")));
        // 1.2 has no build part (-1), so it sorts below 1.2.0.
        Assert.False(rule.Evaluate(Ctx("1.2")));
        Assert.Equal("version >= 1.2.0", rule.Describe());
    }

    [Fact]
    public void VersionRange_IsHalfOpenAndRejectsBadDeclarations()
    {
        // The start is included and the end left out.
        var rule = FeatureRules.VersionRange("1.0", "2.0");

        Assert.True(rule.Evaluate(Ctx("1.0")));
        Assert.True(rule.Evaluate(Ctx("1.9.9")));
        Assert.False(rule.Evaluate(Ctx("2.0")));
        Assert.False(rule.Evaluate(Ctx("0.9")));
        Assert.Throws<ArgumentException>(() => FeatureRules.VersionRange("2.0", "2.0"));
        // A one-part bound raises FormatException, which the test keeps apart from the
        // ArgumentException of an empty range.
        Assert.Throws<FormatException>(() => FeatureRules.VersionRange("1", "0.5"));
    }

    [Fact]
    public void DateWindow_ComparesUtcInstantsHalfOpen()
    {
        var start = new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var end = new DateTimeOffset(2025, 2, 1, 0, 0, 0, TimeSpan.Zero);
        var rule = FeatureRules.DateWindow(start, end);

        // The start instant itself falls inside the window.
        Assert.True(rule.Evaluate(Ctx("1.0", now: start)));
        // 01:00 local at +02:00 is 2024-12-31T23:00Z, before the window.
        Assert.False(rule.Evaluate(Ctx("1.0", now: new DateTimeOffset(2025, 1, 1, 1, 0, 0, TimeSpan.FromHours(2)))));
        Assert.False(rule.Evaluate(Ctx("1.0", now: end)));
        // An end before the start is refused as soon as the rule is built.
        Assert.Throws<ArgumentException>(() => FeatureRules.DateWindow(end, start));
    }

    [Fact]
    public void Gate_EvaluatesDeclaredRulesAndThrowsOnUndeclared()
    {
        var catalog = new FeatureCatalogBuilder()
            .Add(new FeatureDescriptor("debug-tools", "Debug tools.", FeatureRules.Debug))
            .Add(new FeatureDescriptor("off", "Off.", FeatureRules.Never))
            .Build();

        Assert.True(new FeatureGate(catalog, Ctx("1.0", debug: true)).IsEnabled("debug-tools"));
        var release = new FeatureGate(catalog, Ctx("1.0"));
        Assert.False(release.IsEnabled("debug-tools"));
        Assert.False(release.IsEnabled("off"));
        // Ids match exactly: "off" is declared, but "Off" is not.
        Assert.Throws<KeyNotFoundException>(() => release.IsEnabled("Off"));
    }

    [Fact]
    public void ModuleAdapter_UndeclaredModulesStayAvailable()
    {
        var catalog = new FeatureCatalogBuilder()
            .Add(new FeatureDescriptor("blueprints", "Blueprints.", FeatureRules.Never))
            .Build();
        var adapter = new FeatureGateModuleAdapter(new FeatureGate(catalog, Ctx("1.0")), catalog);

        Assert.False(adapter.IsAvailable("blueprints"));
        // An id the catalog does not declare counts as available rather than throwing.
        Assert.True(adapter.IsAvailable("functions"));
    }

    [Fact]
    public void Builder_SeedKeepsExplicitDescriptorsAndAddRejectsRepeats()
    {
        var builder = new FeatureCatalogBuilder()
            .Add(new FeatureDescriptor("about", "About.", FeatureRules.Never))
            .SeedModules(["about", "settings", " ", "settings"]);

        var catalog = builder.Build();
        Assert.Equal(["about", "settings"], catalog.All.Select(d => d.Id).Order());
        Assert.Same(FeatureRules.Never, catalog.Get("about").Rule);
        Assert.Same(FeatureRules.Always, catalog.Get("settings").Rule);
        Assert.Throws<ArgumentException>(() => builder.Add(new FeatureDescriptor("settings", "x", FeatureRules.Always)));

        // AddOrReplace swaps the rule where Add refused, and the same builder can build again.
        builder.AddOrReplace(new FeatureDescriptor("settings", "x", FeatureRules.Never));
        Assert.Same(FeatureRules.Never, builder.Build().Get("settings").Rule);
    }

    [Fact]
    public void Catalog_RejectsDuplicateIds()
    {
        var d = new FeatureDescriptor("a", "A.", FeatureRules.Always);
        // Two descriptors collide on their id even though the copy's description differs.
        Assert.Throws<ArgumentException>(() => new FeatureCatalog([d, d with { Description = "again" }]));
    }
}
