/*
 * Drives FunctionBrowserViewModel and FunctionBrowserModule with small fakes for cell writing,
 * snippet validation and cache clearing, plus helpers from the module test kit. The shared Docs
 * repository holds two PVT markdown docs and one Rate doc built from a UDF. Open awaits
 * PendingWork before returning, so the initial load has finished before anything is asserted. The
 * tests cover ribbon placement, the category tree, list search and selection, formula and snippet
 * insertion, cache clearing and target-cell tracking.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.Excel.Core;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.Tests.Modules;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Module.Functions;
using Mimebex.XllExpress.Module.Functions.Contracts;
using Mimebex.XllExpress.Module.Functions.ViewModels;

namespace Mimebex.Tests.FunctionsModule;

public class FunctionBrowserTests
{
    sealed class Repo(params FunctionDoc[] docs) : IFunctionDocRepository
    {
        public Task<IReadOnlyList<FunctionDoc>> GetAllAsync(CancellationToken ct = default) => Task.FromResult<IReadOnlyList<FunctionDoc>>(docs);
        public Task<FunctionDoc?> GetByIdAsync(string id, CancellationToken ct = default) => Task.FromResult(docs.FirstOrDefault(d => d.Id == id));
    }

    /// <summary>
    /// Records each formula with its dialog flag. The other write methods throw, so a test fails if
    /// the view model uses them.
    /// </summary>
    sealed class Writer : ICellWriter
    {
        public List<(string Formula, bool Dialog)> Formulas { get; } = [];
        public void InsertFormula(string f, bool dialog = false) => Formulas.Add((f, dialog));
        public void InsertValue(string v) => throw new NotSupportedException();
        public void InsertRange(object[,] v) => throw new NotSupportedException();
    }

    /// <summary>
    /// Always reports a cell conflict, as if the snippet's target cells were occupied.
    /// </summary>
    sealed class Occupied : ISnippetValidator
    {
        public Task<ValidationResult> ValidateAsync(string s) => Task.FromResult(ValidationResult.WithErrors([ValidationError.CellConflict("A1", "x", "y")]));
    }

    sealed class Cleaner : IFunctionCacheCleaner { public int Cleared { get; private set; } public void Clear() => Cleared++; }

    /// <summary>
    /// The slug is the lowercased id, the cid is the id itself, and hub and category are the same
    /// value.
    /// </summary>
    static FunctionDoc Doc(string id, string category, string description, FunctionDocSource source = FunctionDocSource.Markdown) => new()
    {
        Id = id,
        Description = description,
        Source = source,
        SourceContent = "",
        Metadata = new FunctionDocMetadata { Function = id, Title = id, Description = description, Slug = id.ToLowerInvariant(), Cid = id, Hub = category, Category = category },
    };

    /// <summary>
    /// Both PVT descriptions contain "bubble", but only the first names "Bubble point" as a leading
    /// phrase. The Rate doc is marked as a UDF fallback.
    /// </summary>
    static readonly Repo Docs = new(
        Doc("PO.PVT.Bubble.Point", "PVT", "Bubble point pressure"),
        Doc("PO.PVT.Bo", "PVT", "Oil formation volume factor below the bubble point"),
        Doc("PO.Rate.Arps", "Rate", "Arps decline rate", FunctionDocSource.UdfFallback));

    /// <summary>
    /// Any service left null is passed as absent, so each test supplies only what it needs.
    /// </summary>
    static async Task<FunctionBrowserViewModel> Open(ICellWriter? writer = null, ISnippetInserter? inserter = null, ISnippetValidator? validator = null,
        IDialogService? dialogs = null, IFunctionCacheCleaner? cleaner = null, IMessenger? messenger = null)
    {
        var vm = new FunctionBrowserViewModel(Docs, new InMemoryFunctionDocCatalog(Docs), NullLogger<FunctionBrowserViewModel>.Instance,
            messenger ?? new StrongReferenceMessenger(), new InlineDispatcher(), excelService: writer, snippetInserter: inserter,
            cacheCleaner: cleaner, snippetValidator: validator, dialogService: dialogs);
        await vm.PendingWork;
        return vm;
    }

    /// <summary>
    /// Awaits the refresh explicitly, so the filter has been applied before the caller asserts.
    /// </summary>
    static async Task Search(FunctionBrowserViewModel vm, string text)
    {
        vm.SearchText = text;
        await vm.RefreshFilterAsync();
    }

    /// <summary>
    /// Starts the module with the given button reference, applies it to a group that already holds
    /// buttons A and B, and returns the resulting item ids in order.
    /// </summary>
    static IEnumerable<string> ToolsGroup(string? reference)
    {
        var host = ModuleHost.Start(s => s
            .AddSingleton<IFunctionBrowserConfiguration>(new FunctionBrowserConfiguration { TargetGroupId = "ToolsGroup", TargetPaneId = "Mimebex.Library", ButtonReferenceId = reference }),
            c => new FunctionBrowserModule(c));
        var group = new RibbonGroup("ToolsGroup", "Tools").AddButton(new RibbonButton("A")).AddButton(new RibbonButton("B"));
        return host.ApplyRibbon("VelneBexTab", group).Groups.Single().Items.Select(i => i.Id);
    }

    [Fact]
    public async Task Module_PlacesItsButtonByTheReference_AndBuildsTheViewModelFromServices()
    {
        // With no reference the browser button goes last; with reference "A" it goes right after
        // A.
        Assert.Equal(["A", "B", FunctionBrowserIds.Controls.FunctionBrowserButton], ToolsGroup(null));
        Assert.Equal(["A", FunctionBrowserIds.Controls.FunctionBrowserButton, "B"], ToolsGroup("A"));

        var host = ModuleHost.Start(s => s
            .AddSingleton<IFunctionBrowserConfiguration>(new FunctionBrowserConfiguration { TargetGroupId = "ToolsGroup", TargetPaneId = "Mimebex.Library" })
            .AddSingleton<IFunctionDocRepository>(Docs).AddSingleton<IFunctionDocCatalog>(new InMemoryFunctionDocCatalog(Docs))
            .AddSingleton<IUIDispatcher>(new InlineDispatcher()).AddSingleton<ISnippetInserter>(new RecordingSnippetInserter()),
            c => new FunctionBrowserModule(c));
        using var vm = host.Services.GetRequiredService<FunctionBrowserViewModel>();
        await vm.PendingWork;
        Assert.Equal(3, vm.FilteredFunctions.Count);
        // No cache cleaner is registered, so clearing the cache is unavailable.
        Assert.False(vm.CanClearCache);
    }

    [Fact]
    public async Task Tree_GroupsByCategory_AndOpensOnTheFirstBranch()
    {
        using var vm = await Open();
        // Roots and children are sorted by label, so Bo comes before Bubble.Point.
        Assert.Equal(["PVT", "Rate"], vm.TreeRoots.Select(r => r.Label));
        Assert.Equal(["PO.PVT.Bo", "PO.PVT.Bubble.Point"], vm.TreeRoots[0].Children.Select(c => c.Label));
        // On opening, the first root node is selected.
        Assert.Same(vm.TreeRoots[0], vm.SelectedNode);

        // Picking a leaf selects its function; a UDF without a markdown page is flagged as such.
        vm.SelectedNode = vm.TreeRoots[1].Children[0];
        Assert.Equal("PO.Rate.Arps", vm.SelectedFunction?.Id);
        Assert.True(vm.IsUdfFallback);
    }

    [Fact]
    public async Task ListSearch_KeepsAMatchingSelection_ElseSelectsTheFirstMatch()
    {
        using var vm = await Open();
        // Switches to the list view before searching.
        vm.ShowListCommand.Execute(null);
        await Search(vm, "bubble");
        Assert.Equal(["PO.PVT.Bubble.Point", "PO.PVT.Bo"], vm.FilteredFunctions.Select(f => f.Id));
        Assert.Equal("PO.PVT.Bubble.Point", vm.SelectedFunction?.Id);

        vm.SelectedFunction = vm.FilteredFunctions[1];
        await Search(vm, "bubble point");
        // Bo's description also contains "bubble point", so the current selection still matches
        // and is kept.
        Assert.Equal("PO.PVT.Bo", vm.SelectedFunction?.Id);

        await Search(vm, "arps");
        // The previous selection no longer matches, so the first match is selected.
        Assert.Equal("PO.Rate.Arps", vm.SelectedFunction?.Id);
    }

    [Fact]
    public async Task InsertFunction_ClosesAndWritesAnEmptyCallWithTheArgumentsDialog()
    {
        var writer = new Writer();
        using var vm = await Open(writer);
        var closed = 0;
        vm.CloseRequested += () => closed++;
        vm.SelectedFunction = vm.FilteredFunctions.Single(f => f.Id == "PO.PVT.Bo");

        vm.InsertFunctionCommand.Execute(null);

        // The call is written with no arguments and the dialog flag set, and the browser asks to
        // close once.
        Assert.Equal([("=PO.PVT.Bo()", true)], writer.Formulas);
        Assert.Equal(1, closed);
    }

    [Theory]
    [InlineData(false, ButtonResult.None, 0)]  // occupied cells and no dialog to ask: aborted
    [InlineData(true, ButtonResult.Cancel, 0)]
    [InlineData(true, ButtonResult.OK, 1)]     // "Insert anyway"
    public async Task InsertSnippet_OverOccupiedCells_NeedsAnExplicitOk(bool dialog, ButtonResult answer, int inserted)
    {
        var inserter = new RecordingSnippetInserter();
        // When dialog is false no dialog service is given, so nobody can confirm and the insert is
        // aborted.
        using var vm = await Open(inserter: inserter, validator: new Occupied(), dialogs: dialog ? new AnsweringDialogs(answer) : null);
        vm.SelectedFunction = vm.FilteredFunctions[0];
        Assert.True(vm.CanInsertSnippet);

        await vm.InsertSnippetCommand.ExecuteAsync(null);

        Assert.Equal(inserted, inserter.Inserted.Count);
    }

    [Fact]
    public async Task ClearCache_RunsTheRegisteredCleaner_AndTargetCellFollowsTheSelection()
    {
        var cleaner = new Cleaner();
        var messenger = new StrongReferenceMessenger();
        using var vm = await Open(cleaner: cleaner, messenger: messenger);

        Assert.True(vm.ClearCacheCommand.CanExecute(null));
        vm.ClearCacheCommand.Execute(null);
        Assert.Equal(1, cleaner.Cleared);

        // A selection-change message sent on the messenger updates the target cell.
        messenger.Send(new SelectionChanged("$C$7", null));
        Assert.Equal("$C$7", vm.TargetCell);
    }
}
