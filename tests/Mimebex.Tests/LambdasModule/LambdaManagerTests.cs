/*
 * Tests the lambda manager view model and its module against small recording types. Installer logs
 * each install with its scope and can reject one name, Conflicts returns fixed validation errors,
 * and Pack returns a fixed pack-install result. Open builds a view model over the four-item
 * Catalog and awaits PendingWork so loading has finished. Select sets the selection and awaits
 * PendingWork again, so the detail is fetched before any command runs. The class runs in a
 * non-parallel collection because one test changes the process-wide RunningExcelFunctions state
 * and restores it in finally.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Compatibility;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.Tests.Modules;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Module.Lambdas;
using Mimebex.XllExpress.Module.Lambdas.Contracts;
using Mimebex.XllExpress.Module.Lambdas.Services;
using Mimebex.XllExpress.Module.Lambdas.ViewModels;
using XL = Microsoft.Office.Interop.Excel;

namespace Mimebex.Tests.LambdasModule;

/// <summary>
/// Disabling parallelization keeps tests in this collection from running at the same time as tests
/// in any other collection.
/// </summary>
[CollectionDefinition("RunningExcelFunctions", DisableParallelization = true)]
public sealed class RunningExcelFunctionsCollection;

// RunningExcelFunctions is process-wide: the refusal test sets it, so this class runs alone.
[Collection("RunningExcelFunctions")]
public class LambdaManagerTests
{
    /// <summary>
    /// Only InstallAsync does work: it records the name and scope, then reports failure for the
    /// name held in Rejects. Every other member throws, so any call the tests do not expect makes
    /// the test fail.
    /// </summary>
    sealed class Installer : ILambdaInstaller
    {
        public List<(string Name, LambdaScope Scope)> Calls { get; } = [];
        public string? Rejects { get; init; }
        public Task<bool> InstallAsync(LambdaDefinition l, LambdaScope s) { Calls.Add((l.Name, s)); return Task.FromResult(l.Name != Rejects); }
        public Task<IReadOnlyList<InstalledLambda>> GetInstalledLambdasAsync() => throw new NotSupportedException();
        public Task<string> GetActiveSheetNameAsync() => throw new NotSupportedException();
        public bool Install(LambdaDefinition l, LambdaScope s) => throw new NotSupportedException();
        public Task<bool> RemoveAsync(string n) => throw new NotSupportedException();
        public Task<bool> IsInstalledAsync(string n) => throw new NotSupportedException();
    }

    /// <summary>
    /// Returns the given errors for any input, or success when no errors are given.
    /// </summary>
    sealed class Conflicts(params ValidationError[] errors) : ILambdaConflictValidator
    {
        public ValidationResult CheckConflicts(IReadOnlyList<NamedRange> l) => errors.Length > 0 ? ValidationResult.WithErrors(errors) : ValidationResult.Success;
    }

    /// <summary>
    /// Returns the same install result for every id.
    /// </summary>
    sealed class Pack(LambdaInstallResult result) : ILambdaPackInstaller
    {
        public Task<LambdaInstallResult> InstallByIdAsync(string id, CancellationToken ct = default) => Task.FromResult(result);
    }

    static NamedRange Entry(string name, string formula) => new() { Name = name, RefersTo = formula };

    /// <summary>
    /// Derives the id, title and the single listed name from the slug, so "gor" becomes id "id-gor"
    /// with title and name "GOR".
    /// </summary>
    static LambdaItem Item(string slug, string hub, params NamedRange[] entries) => new(new LambdaDetail
    {
        Listing = new LambdaListing { Id = "id-" + slug, Slug = slug, Title = slug.ToUpperInvariant(), Hub = hub, Names = [slug.ToUpperInvariant()] },
        Entries = entries,
    }, ExcelStateSnapshot.Empty);

    /// <summary>
    /// Two items share hub "pvt" and two have an empty hub. LOOK calls XLOOKUP, which the refusal
    /// test depends on. BO has two entries, so a failure on the first can be checked against the
    /// second.
    /// </summary>
    static readonly LambdaItem[] Catalog =
    [
        Item("gor", "pvt", Entry("GOR", "=LAMBDA(r, r*5.615)")),
        Item("bo", "pvt", Entry("BO", "=LAMBDA(p, 1+p)"), Entry("BO_X", "=LAMBDA(x, x)")),
        Item("misc", "", Entry("MISC", "=LAMBDA(x, x+1)")),
        Item("look", "", Entry("LOOK", "=LAMBDA(k, _xlfn.XLOOKUP(k, A:A, B:B))")),
    ];

    static async Task<LambdaManagerViewModel> Open(Installer installer, ILambdaConflictValidator? conflicts = null,
        IDialogService? dialogs = null, ILambdaPackInstaller? pack = null, ISnippetInserter? inserter = null)
    {
        // Conflicts defaults to a validator with no errors. The in-line dispatcher runs queued UI
        // work at once, so awaiting PendingWork is enough to see the results.
        var vm = new LambdaManagerViewModel(new InMemoryLambdaProvider(Catalog), installer, conflicts ?? new Conflicts(),
            NullLogger<LambdaManagerViewModel>.Instance, new InlineDispatcher(), dialogService: dialogs, packInstaller: pack, snippetInserter: inserter);
        await vm.PendingWork;
        return vm;
    }

    static async Task Select(LambdaManagerViewModel vm, string slug)
    {
        vm.SelectedLambda = vm.FilteredLambdas.Single(l => l.Slug == slug);
        await vm.PendingWork;
    }

    [Fact]
    public async Task Module_PutsItsButtonAfterTheFunctionsButton_AndBuildsTheViewModelFromServices()
    {
        // The configuration names the target ribbon group and the button to place after. The
        // application provider has no active workbook.
        var host = ModuleHost.Start(s => s
            .AddSingleton<ILambdaConfiguration>(new LambdaConfiguration { TargetGroupId = "ToolsGroup", TargetPaneId = "Library", ButtonReferenceId = "FunctionBrowserButton" })
            .AddSingleton<ILambdaProvider>(new InMemoryLambdaProvider(Catalog)).AddSingleton<ILambdaInstaller>(new Installer())
            .AddSingleton<IUIDispatcher>(new InlineDispatcher()).AddSingleton<IExcelApplicationProvider>(new ActiveWorkbookApp(null)),
            c => new LambdaManagerModule(c));

        var group = new RibbonGroup("ToolsGroup", "Tools").AddButton(new RibbonButton("FunctionBrowserButton")).AddButton(new RibbonButton("B"));
        // The module's button lands directly after FunctionBrowserButton and before B, the button
        // that was already there.
        Assert.Equal(["FunctionBrowserButton", LambdaManagerIds.Controls.LambdaManagerButton, "B"],
            host.ApplyRibbon("VelneBexTab", group).Groups.Single().Items.Select(i => i.Id));

        using var vm = host.Services.GetRequiredService<LambdaManagerViewModel>();
        await vm.PendingWork;
        // All four catalog items are listed once the view model has finished loading.
        Assert.Equal(4, vm.FilteredLambdas.Count);
    }

    [Fact]
    public async Task Tree_GroupsByUpperCaseHub_AndListSearchSelectsTheFirstMatch()
    {
        using var vm = await Open(new Installer());
        // Hubs are upper-cased into group labels and an empty hub goes under Uncategorized.
        // Children come out as BO then GOR, not in catalog order.
        Assert.Equal(["PVT", "Uncategorized"], vm.TreeRoots.Select(r => r.Label));
        Assert.Equal(["BO", "GOR"], vm.TreeRoots[0].Children.Select(c => c.Label));

        vm.ShowListCommand.Execute(null);
        // In list mode the search is applied by RefreshFilterAsync, and the first match becomes
        // the selection. PendingWork is awaited again for the detail that this selection starts.
        vm.SearchText = "gor";
        await vm.RefreshFilterAsync();
        await vm.PendingWork;

        Assert.Equal("gor", Assert.Single(vm.FilteredLambdas).Slug);
        Assert.Equal("gor", vm.SelectedLambda?.Slug);
        // The detail of the selection is fetched behind it.
        Assert.Equal("GOR", Assert.Single(vm.LambdaEntryRows!).Name);
    }

    [Fact]
    public async Task AddToWorkbook_InstallsEveryEntryInWorkbookScope_EvenPastAFailedOne()
    {
        // The installer rejects BO. BO_X is still installed afterwards and the dialog still asks
        // to close once.
        var installer = new Installer { Rejects = "BO" };
        using var vm = await Open(installer);
        var closed = 0;
        vm.CloseRequested += () => closed++;
        await Select(vm, "bo");

        await vm.AddToWorkbookCommand.ExecuteAsync(null);

        Assert.Equal([("BO", LambdaScope.Workbook), ("BO_X", LambdaScope.Workbook)], installer.Calls);
        Assert.Equal(1, closed);
    }

    [Fact]
    public async Task NameConflict_CancelsEvenWhenTheDialogAnswersOk()
    {
        var installer = new Installer();
        var dialogs = new AnsweringDialogs(ButtonResult.OK);
        // The validator reports GOR as already defined with another formula. The dialog is shown
        // once, and even an OK answer leaves the installer untouched.
        using var vm = await Open(installer, new Conflicts(ValidationError.NameConflict("GOR", "=1", "=LAMBDA(r, r*5.615)")), dialogs);
        await Select(vm, "gor");

        await vm.AddToWorkbookCommand.ExecuteAsync(null);

        Assert.Single(dialogs.Shown);
        Assert.Empty(installer.Calls);
    }

    [Fact]
    public async Task InsertSnippet_InsertsTheFormulaOnlyWhenThePackInstalled()
    {
        var inserter = new RecordingSnippetInserter();
        using (var vm = await Open(new Installer(), pack: new Pack(LambdaInstallResult.Done), inserter: inserter))
        {
            await Select(vm, "gor");
            await vm.InsertSnippetCommand.ExecuteAsync(null);
        }
        // After a Done result from the pack installer, the formula is inserted once.
        Assert.Single(inserter.Inserted);

        var installer = new Installer();
        using (var vm = await Open(installer, pack: new Pack(LambdaInstallResult.Refused("no")), inserter: inserter))
        {
            await Select(vm, "gor");
            await vm.InsertSnippetCommand.ExecuteAsync(null);
        }
        // The inserter is shared by both runs, so a count that stays at one shows that the refused
        // pack inserted nothing.
        Assert.Single(inserter.Inserted);
        // With a pack installer the entries are not installed one by one.
        Assert.Empty(installer.Calls);
    }

    [Fact]
    public async Task LambdaCallingAFunctionThisExcelLacks_IsRefused()
    {
        RunningExcelFunctions.Assume(["XLOOKUP"]);
        try
        {
            var installer = new Installer();
            using var vm = await Open(installer);
            await Select(vm, "look");

            // With a function reported missing, adding is disabled, and running the command anyway
            // installs nothing.
            Assert.False(vm.CanAddToWorkbook);
            // LAMBDA and XLOOKUP are both post-2016 calls; only XLOOKUP is missing, and the refusal names both.
            Assert.Equal("This Excel cannot calculate LAMBDA and XLOOKUP.", vm.CannotCalculateHere);
            await vm.AddToWorkbookCommand.ExecuteAsync(null);
            Assert.Empty(installer.Calls);
        }
        finally
        {
            // Resetting with an empty list in finally restores the state for every later test,
            // even if an assertion above fails.
            RunningExcelFunctions.Assume([]);
        }
    }

    [Fact]
    public void ConflictValidator_FlagsOnlyNamesDefinedWithAnotherFormula()
    {
        // Workbook names are COM-shaped objects that answer only the listed getters.
        var names = new List<XL.Name>
        {
            FakeCom.Of<XL.Name>(("get_Name", "SAME"), ("get_RefersTo", "=LAMBDA(x,x+1)")),
            FakeCom.Of<XL.Name>(("get_Name", "Other"), ("get_RefersTo", "=LAMBDA(x,x*2)")),
        };
        var workbook = FakeCom.Of<XL.Workbook>(("get_Names", FakeCom.Of<XL.Names>(("GetEnumerator", names.GetEnumerator()))));

        // "same" matches SAME even though the case differs, and its formula matches even though
        // the spacing differs, so it is not flagged. OTHER has a different formula and is flagged.
        // NEW does not exist yet.
        var result = new LambdaConflictValidator(new ActiveWorkbookApp(workbook)).CheckConflicts(
            [Entry("same", "=LAMBDA(x, x + 1)"), Entry("OTHER", "=LAMBDA(x, x*3)"), Entry("NEW", "=LAMBDA(x, x)")]);

        var error = Assert.Single(result.Errors);
        Assert.Equal(("OTHER", "=LAMBDA(x,x*2)"), (error.ConflictingName, error.ExistingFormula));
        // With no active workbook there is nothing to conflict with, and the check succeeds.
        Assert.True(new LambdaConflictValidator(new ActiveWorkbookApp(null)).CheckConflicts([Entry("A", "=1")]).IsValid);
    }
}
