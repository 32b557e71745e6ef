/*
 * Backs a function-documentation browser. It loads every doc off the calling thread into a
 * case-insensitive id lookup, builds the base class's category tree from it and maps catalog
 * search hits back onto those loaded docs. The selected doc drives the detail properties and two
 * commands: one writes a bare formula and one inserts the resolved snippet after optional
 * validation. Worksheet selection messages keep TargetCell current until Dispose unregisters them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimebex.Excel.Core;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Module.Functions.Contracts;
using Mimebex.XllExpress.TaskPane;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;

namespace Mimebex.XllExpress.Module.Functions.ViewModels;

public sealed partial class FunctionBrowserViewModel : TreeSearchableToolViewModelBase<FunctionDoc>
{
    private readonly IFunctionDocRepository _provider;
    private readonly IFunctionDocCatalog    _catalog;
    private readonly ISourceStatusProvider   _statusProvider;
    /// <summary>
    /// Optional collaborators each switch a feature off when null: no cell writer makes
    /// InsertFunction only close, no inserter disables snippets, no validator skips checking, no
    /// dialog service aborts invalid snippets, and no cleaner disables ClearCache.
    /// </summary>
    private readonly Mimebex.Excel.Core.ICellWriter? _excelService;
    private readonly Mimebex.Excel.Core.ISnippetInserter? _snippetInserter;
    private readonly ISnippetValidator?       _snippetValidator;
    private readonly IDialogService?          _dialogService;
    private readonly IFunctionCacheCleaner?   _cacheCleaner;
    private readonly IMessenger              _messenger;
    private readonly ILogger<FunctionBrowserViewModel> _logger;
    private readonly Mimebex.Excel.Core.SnippetResolver? _snippetResolver;
    /// <summary>
    /// Recomputed on every selection change and read by CanInsertSnippet and InsertSnippetAsync, so
    /// both use the snippet resolved for the current selection.
    /// </summary>
    private string? _effectiveSnippet;

    public event Action? CloseRequested;

    /// <summary>
    /// LoadFunctionsAsync replaces _allDocs and _docLookup together. The lookup stays null until
    /// the first load finishes, which is why OnItemNodeSelected and GetFilteredAsync check for it.
    /// </summary>
    private IReadOnlyList<FunctionDoc> _allDocs = Array.Empty<FunctionDoc>();
    private Dictionary<string, FunctionDoc> _docLookup = null!;

    // ── Observable properties ───────────────────────────────────────
    [ObservableProperty,
     NotifyPropertyChangedFor(nameof(HasSelection),
                              nameof(HasParameters),
                              nameof(CanInsertSnippet),
                              nameof(HasTheory),
                              nameof(HasReferences),
                              nameof(IsUdfFallback),
                              nameof(ParameterRows)),
     NotifyCanExecuteChangedFor(nameof(InsertSnippetCommand))]
    private FunctionDoc? _selectedFunction;

    /// <summary>
    /// Runs inside the generated setter before the dependent-property and CanExecute notifications,
    /// so CanInsertSnippet is already evaluated against the new snippet.
    /// </summary>
    partial void OnSelectedFunctionChanged(FunctionDoc? value)
    {
        _effectiveSnippet = value.EffectiveSnippet(_snippetResolver);
        // Passes the id to the base tree selection, and a cleared selection passes null.
        SelectedItemId = value?.Id;
    }

    [ObservableProperty] private bool _isLoading;
    /// <summary>
    /// Starts at A1 and is overwritten by each SelectionChanged message.
    /// </summary>
    [ObservableProperty] private string _targetCell = "A1";

    // ── Computed ───────────────────────────────────────────────────
    public bool IsSearchEnabled { get; }
    public System.Collections.ObjectModel.ObservableCollection<FunctionDoc> FilteredFunctions => FilteredItems;
    /// <summary>
    /// Fixed at construction, because the cleaner field never changes.
    /// </summary>
    public bool CanClearCache => _cacheCleaner != null;

    // ── Constructor ────────────────────────────────────────────────
    public FunctionBrowserViewModel(
        IFunctionDocRepository             provider,
        IFunctionDocCatalog                catalog,
        ILogger<FunctionBrowserViewModel>  logger,
        IMessenger                        messenger,
        IUIDispatcher                    dispatcher,
        ISourceStatusProvider?              statusProvider = null,
        ICellWriter?                excelService = null,
        ISnippetInserter?              snippetInserter = null,
        bool                            enableSearch = true,
        IFunctionTreeSource?            treeSource = null,
        IFunctionCacheCleaner?          cacheCleaner = null,
        ISnippetValidator?              snippetValidator = null,
        IDialogService?                 dialogService = null,
        Mimebex.Excel.Core.SnippetResolver? snippetResolver = null)
        : base("FunctionBrowser", "Function Browser", dispatcher, logger,
               treeSource ?? new FlatCategoryFunctionTreeSource(), 150)
    {
        _provider        = provider;
        _catalog         = catalog;
        _statusProvider   = statusProvider!;
        _excelService    = excelService;
        _snippetInserter = snippetInserter;
        _snippetValidator = snippetValidator;
        _snippetResolver  = snippetResolver;
        _dialogService   = dialogService;
        _cacheCleaner    = cacheCleaner;
        _messenger       = messenger;
        _logger          = logger;
        IsSearchEnabled  = enableSearch;

        _logger.LogDebug("FunctionBrowserViewModel created");

        AttachSource(_statusProvider);

        // The handler marshals through the dispatcher, so TargetCell is always assigned on the UI
        // dispatcher whatever thread sends the message.
        messenger.Register<SelectionChanged>(this, (_, msg) =>
        {
            Dispatcher.BeginInvoke(new Action(() => TargetCell = msg.Address));
        });

        // The first load runs without being awaited, so the constructor returns at once and the
        // lists stay empty while IsLoading is true.
        StartDetached(LoadFunctionsAsync);
    }

    protected override void OnSourceDataRefreshed()
    {
        _logger.LogInformation("Function doc data refreshed from API, reloading");
        StartDetached(() => LoadFunctionsAsync());
    }

    public bool HasSelection      => SelectedFunction != null;
    /// <summary>
    /// With no selection the lifted comparison null &gt; 0 is false. HasReferences works the same
    /// way.
    /// </summary>
    public bool HasParameters     => SelectedFunction?.Parameters.Count > 0;
    public bool CanInsertSnippet => _snippetInserter != null
                                     && !string.IsNullOrWhiteSpace(_effectiveSnippet);
    public bool HasTheory         => !string.IsNullOrWhiteSpace(SelectedFunction?.Theory);
    public bool HasReferences     => SelectedFunction?.References.Count > 0;
    public bool IsUdfFallback     => SelectedFunction?.Source == FunctionDocSource.UdfFallback;

    /// <summary>Pre-built rows for the parameters table.</summary>
    public System.Collections.Generic.IReadOnlyList<ParameterRowData>? ParameterRows =>
        SelectedFunction == null || !HasParameters ? null :
        SelectedFunction.Parameters.Select(p => new ParameterRowData(p.Name, p.Description ?? "")).ToList();

    protected override string ItemNoun => "function";

    public override Material.Icons.MaterialIconKind ItemIcon => Material.Icons.MaterialIconKind.Function;

    protected override void OnItemNodeSelected(string itemId)
    {
        // An empty id, an unknown id or a call before the first load clears the selection. Because
        // the lookup ignores case, "sum" finds a doc stored as "SUM".
        SelectedFunction = itemId is { Length: > 0 } && _docLookup != null && _docLookup.TryGetValue(itemId, out var doc)
            ? doc
            : null;
    }

    protected override IReadOnlyList<Extensibility.Contracts.ContentTreeEntry> TreeEntries()
    {
        // Yields one tree entry per loaded doc, grouped by its category with no extra payload.
        return _allDocs.Select(d => new Extensibility.Contracts.ContentTreeEntry(d.Id, d.Metadata.Category!, null)).ToList();
    }

    [RelayCommand(CanExecute = nameof(CanClearCache))]
    private void ClearCache()
    {
        _logger.LogDebug("Clear cache requested from the Function Browser");
        // Does nothing without a cleaner, although the command is already disabled in that case.
        _cacheCleaner?.Clear();
    }

    // ── Search filtering ───────────────────────────────────────────

    protected override async Task<IEnumerable<FunctionDoc>> GetFilteredAsync(
        string searchText, CancellationToken ct)
    {
        // Blank or whitespace search text is sent as a null Text.
        var query = new FunctionDocSearchQuery
        {
            Text = string.IsNullOrWhiteSpace(searchText) ? null : searchText
        };

        var result = await _catalog.SearchAsync(query, ct);
        _logger.LogDebug("Search returned {Count} results", result.Functions.Count);

        // Search results that arrive before the first load produce an empty list.
        if (_docLookup is null) return Array.Empty<FunctionDoc>();

        // Keeps catalog order but drops hits whose id was not loaded. Each hit is swapped for the
        // loaded instance, so the filtered list holds the same objects as _docLookup.
        return result.Functions
            .Where(s => _docLookup.ContainsKey(s.Id))
            .Select(s => _docLookup[s.Id])
            .ToList();
    }

    private FunctionDoc? _previousSelectionSnapshot;

    protected override void OnBeforeFilteredUpdate()
    {
        // Saves the selection and clears it before the list changes, and OnAfterFilteredUpdate
        // decides what to reselect.
        _previousSelectionSnapshot = SelectedFunction;
        SelectedFunction = null;
    }

    protected override void OnAfterFilteredUpdate()
    {
        // If the old doc survives the filter it is restored. Otherwise list view picks the first
        // item and tree view picks nothing. For example, with filtered items [SUM, AVERAGE] and a
        // lost selection of MAX, list view selects SUM.
        if (_previousSelectionSnapshot != null && FilteredItems.Contains(_previousSelectionSnapshot))
            SelectedFunction = _previousSelectionSnapshot;
        else if (IsListView)
            SelectedFunction = FilteredItems.Count > 0 ? FilteredItems[0] : null;
        else
            SelectedFunction = null;
        // Cleared so that a later update cannot restore a stale doc.
        _previousSelectionSnapshot = null;
    }

    public async Task LoadFunctionsAsync()
    {
        IsLoading = true;
        try
        {
            // The fetch and the dictionary build run on the thread pool. Ids that repeat, even if
            // they differ only in case, make ToDictionary throw, and the exception leaves this
            // method after the finally block.
            var (allDocs, lookup) = await Task.Run(async () =>
            {
                var docs = await _provider.GetAllAsync();
                var lk = docs.ToDictionary(d => d.Id, StringComparer.OrdinalIgnoreCase);
                return (docs, lk);
            });

            // Assigned after the await, on the caller's context, and both fields are updated
            // together before any consumer reads them.
            _allDocs = allDocs;
            _docLookup = lookup;

            // The order matters: the tree is built from the new docs, then the filter reruns
            // against the new lookup, and only then are the initial branch and source status
            // applied.
            RebuildTree();
            await RefreshFilterAsync();
            SelectFirstBranchOnOpen();
            RefreshSourceStatus();
        }
        finally
        {
            // Cleared even when loading fails.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void InsertFunction()
    {
        if (SelectedFunction == null)
        {
            return;
        }

        var functionId = SelectedFunction.Id;
        _logger.LogDebug("Insert function requested: {Function}", functionId);
        CloseRequested?.Invoke();
        // Writes the id as a call with no arguments, so SUM becomes =SUM().
        _excelService?.InsertFormula($"={functionId}()", true);
    }

    [RelayCommand(CanExecute = nameof(CanInsertSnippet))]
    private async Task InsertSnippetAsync()
    {
        // Guards direct invocation when the CanExecute check was bypassed.
        if (_effectiveSnippet == null || SelectedFunction == null)
            return;

        // A local copy keeps the validated text and the inserted text identical across the awaits
        // below.
        var snippet = _effectiveSnippet;
        _logger.LogDebug("Insert snippet requested for: {Function}", SelectedFunction.Id);
        try
        {
            if (_snippetValidator != null)
            {
                var v = await _snippetValidator.ValidateAsync(snippet);
                if (!v.IsValid)
                {
                    if (_dialogService == null)
                    {
                        // Without a dialog the user cannot override, so the conflicting target
                        // cells are counted in the log and nothing is inserted.
                        _logger.LogWarning("Snippet insert for {Function} aborted: {Count} target cells are occupied and no dialog service is registered to offer Insert Anyway",
                            SelectedFunction.Id, v.CellConflicts.Count());
                        return;
                    }

                    var p = new DialogParameters();
                    p.Add("ValidationResult", v);
                    var r = await _dialogService.ShowDialogAsync("ValidationErrors", p);
                    // Any result other than OK cancels the insertion.
                    if (r.Result != ButtonResult.OK) return;
                }
            }

            // The browser closes before the snippet is inserted, as in InsertFunction.
            CloseRequested?.Invoke();
            _snippetInserter?.InsertSnippet(snippet);
        }
        catch (Exception ex)
        {
            // Failures in validation, the dialog or insertion are logged and not rethrown, so the
            // command task never faults.
            _logger.LogError(ex, "Failed to insert snippet for {Function}", SelectedFunction.Id);
        }
    }

    public override void Dispose()
    {
        // Drops the SelectionChanged registration so the messenger no longer calls back into a
        // disposed instance.
        _messenger.UnregisterAll(this);
        base.Dispose();
    }
}
