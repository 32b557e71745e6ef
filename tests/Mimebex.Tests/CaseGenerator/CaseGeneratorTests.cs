using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.ModuleExpress.Abstractions;
using Mimebex.PO.Module.CaseGenerator;
using Mimebex.PO.Module.CaseGenerator.Models;
using Mimebex.PO.Module.CaseGenerator.ViewModels;
using Mimebex.Tests.Modules;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;

namespace Mimebex.Tests.CaseGenerator;

/// <summary>
/// The part holds no case-generation service: its view model only carries a preview, so the
/// preview rows, the view model's state and the module's start are tested. The view is WPF.
/// </summary>
public class CaseGeneratorTests
{
    private sealed class Menu : IMenuItems;
    private sealed class Prefs : IPreferences;

    [Fact]
    public void PreviewRow_PairsNamesWithValues_UpToTheShorter_AndReadsTheCallersList()
    {
        var values = new List<string> { "100", "0.2", "x", "y", "z" };
        var row = new PreviewRowModel("case1.data", values, ["<%P%>", "<%PORO%>", "<%NAME%>"]);

        Assert.Equal([("<%P%>", "100"), ("<%PORO%>", "0.2"), ("<%NAME%>", "x")], row.TokenPairs);
        Assert.Equal("z", row.Col4);
        Assert.Equal("", row.Col5);

        // The list is kept, not copied.
        values[0] = "200";
        Assert.Equal("200", row.Col0);
        Assert.Empty(new PreviewRowModel("f", values).TokenPairs);
    }

    [Fact]
    public void ViewModel_StartsCollapsed_ExpandsOnLoad_AndHasPreviewFollowsRoot()
    {
        var vm = new CaseGeneratorViewModel(new Menu(), new Prefs(), NullLogger<CaseGeneratorViewModel>.Instance);
        Assert.False(vm.IsExpanded);
        vm.OnLoaded();
        Assert.True(vm.IsExpanded);

        var changed = new List<string?>();
        vm.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        vm.PreviewRoot = new PreviewRowModel("", []);
        Assert.True(vm.HasPreview);
        Assert.Contains(nameof(CaseGeneratorViewModel.HasPreview), changed);
    }

    [Fact]
    public void ModuleStart_PlacesButtonAfterUnitConverter_AndRegistersTransientViewModel()
    {
        // Case Generator contributes first here, so its anchor is not there yet when it is registered.
        var host = ModuleHost.Start(_ => { },
            c => new CaseGeneratorModule(c),
            c => new PO.Module.UnitConverter.UnitConverterModule(c));
        var tab = host.ApplyRibbon("VelneBexTab", new RibbonGroup("ToolsPanelGroup", "Tools"));

        Assert.Equal(["UnitConverterPaneButton", "CaseGeneratorButton"], tab.Groups[0].Items.Select(i => i.Id));
        Assert.Equal(ServiceLifetime.Transient,
            Assert.Single(host.Collection, d => d.ServiceType == typeof(CaseGeneratorViewModel)).Lifetime);
    }
}
