/*
 * Backs a searchable lambda browser pane. It loads the lambda catalogue off the UI thread, indexes
 * it by slug and hands it to the base class, which builds the tree and filtered list. Picking a
 * listing loads its detail asynchronously, and that detail drives every display property and the
 * effective snippet. Both commands follow the same order: a refusal or conflict check,
 * confirmation through ConfirmAsync, CloseRequested, then InstallAsync. InstallAsync prefers the
 * pack installer and otherwise installs each entry through the plain installer.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Compatibility;
using Mimebex.Excel.Lambdas.Core;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Module.Lambdas.Contracts;
using Mimebex.XllExpress.Module.Lambdas.Services;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.XllExpress.Module.Lambdas.ViewModels;

public sealed partial class LambdaManagerViewModel : TreeSearchableToolViewModelBase<LambdaListing>
{
    private readonly ILambdaProvider _lambdas;
    private readonly ILambdaInstaller _installer;
    /// <summary>
    /// When null, InstallAsync skips the snapshot path and installs each entry through _installer
    /// instead.
    /// </summary>
    private readonly ILambdaPackInstaller? _packInstaller;
    private readonly ILambdaConflictValidator _conflictValidator;
    private readonly ISourceStatusProvider? _statusProvider;
    private readonly ILogger<LambdaManagerViewModel> _logger;
    /// <summary>
    /// Without a dialog service, ConfirmAsync turns any invalid validation result into an abort.
    /// </summary>
    private readonly IDialogService? _dialogService;
    /// <summary>
    /// Null makes CanInsertSnippet false, so snippet insertion is unavailable.
    /// </summary>
    private readonly ISnippetInserter? _snippetInserter;
    /// <summary>
    /// When null, the snippet is treated as valid (ValidationResult.Success).
    /// </summary>
    private readonly ISnippetValidator? _snippetValidator;
    private readonly SnippetResolver? _snippetResolver;

    /// <summary>
    /// Raised by both commands only after every check has passed and just before installing; a
    /// command that stops early never raises it.
    /// </summary>
    public event Action? CloseRequested;

    public bool IsSearchEnabled { get; }
    public bool CanInsertIntoSheet { get; }

    public ObservableCollection<LambdaListing> FilteredLambdas => FilteredItems;

    /// <summary>
    /// Full catalogue from the last successful load; TreeEntries builds the tree from this list.
    /// </summary>
    private IReadOnlyList<LambdaListing> _allLambdas = Array.Empty<LambdaListing>();
    /// <summary>
    /// Maps slug to listing, ignoring case; while it is null, search results are empty and node
    /// selection yields no lambda.
    /// </summary>
    private Dictionary<string, LambdaListing>? _lambdaLookup;
    /// <summary>
    /// Holds the selection across a rebuild of the filtered list; it is set before the rebuild and
    /// cleared after.
    /// </summary>
    private LambdaListing? _previousSelectionSnapshot;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    [NotifyCanExecuteChangedFor(nameof(AddToWorkbookCommand))]
    private LambdaListing? _selectedLambda;

    /// <summary>
    /// Lists every view property and command guard derived from the detail, so bindings refresh
    /// whenever the detail changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasParameters))]
    [NotifyPropertyChangedFor(nameof(HasLambdas))]
    [NotifyPropertyChangedFor(nameof(HasWorkflow))]
    [NotifyPropertyChangedFor(nameof(SelectedWorkflow))]
    [NotifyPropertyChangedFor(nameof(ParameterRows))]
    [NotifyPropertyChangedFor(nameof(LambdaEntryRows))]
    [NotifyPropertyChangedFor(nameof(FormulaText))]
    [NotifyPropertyChangedFor(nameof(CanInsertSnippet))]
    [NotifyPropertyChangedFor(nameof(CannotCalculateHere))]
    [NotifyPropertyChangedFor(nameof(CannotCalculateDetail))]
    [NotifyPropertyChangedFor(nameof(ShowCannotCalculateHere))]
    [NotifyCanExecuteChangedFor(nameof(InsertSnippetCommand))]
    [NotifyCanExecuteChangedFor(nameof(AddToWorkbookCommand))]
    private LambdaDetail? _selectedDetail;

    [ObservableProperty]
    private bool _isLoading;

    /// <summary>
    /// Cache for CannotCalculateHere; the probe reruns only when SelectedDetail is a different
    /// object.
    /// </summary>
    private LambdaDetail? _cannotCalculateFor;
    private string _cannotCalculate = string.Empty;

    // Derived from SelectedDetail via _snippetResolver, so it always matches the detail.
    private string? _effectiveSnippet;
    /// <summary>
    /// Last non-null detail, so reselecting the same listing shows it at once instead of clearing
    /// and reloading.
    /// </summary>
    private LambdaDetail? _lastDetail;

    /// <summary>
    /// Defaults to a flat category tree when no tree source is given; the search and insert
    /// switches are fixed for the view model's lifetime.
    /// </summary>
    public LambdaManagerViewModel(
        ILambdaProvider lambdas,
        ILambdaInstaller installer,
        ILambdaConflictValidator conflictValidator,
        ILogger<LambdaManagerViewModel> logger,
        IUIDispatcher dispatcher,
        ISourceStatusProvider? statusProvider = null,
        IDialogService? dialogService = null,
        bool enableSearch = true,
        bool enableInsertIntoSheet = true,
        ILambdaTreeSource? treeSource = null,
        ILambdaPackInstaller? packInstaller = null,
        ISnippetInserter? snippetInserter = null,
        ISnippetValidator? snippetValidator = null,
        SnippetResolver? snippetResolver = null)
        : base("LambdaManager", "Lambda Manager", dispatcher, logger, treeSource ?? new FlatCategoryLambdaTreeSource(), 150)
    {
        _lambdas = lambdas;
        _installer = installer;
        _packInstaller = packInstaller;
        _conflictValidator = conflictValidator;
        _statusProvider = statusProvider;
        _logger = logger;
        _dialogService = dialogService;
        _snippetInserter = snippetInserter;
        _snippetValidator = snippetValidator;
        _snippetResolver = snippetResolver;
        IsSearchEnabled = enableSearch;
        CanInsertIntoSheet = enableInsertIntoSheet;
        _logger.LogDebug("LambdaManagerViewModel created");

        // The catalogue load runs detached, so the constructor returns before any data arrives and
        // IsLoading reports progress meanwhile.
        AttachSource(_statusProvider);
        // Synchronous tool-open path: load asynchronously, off the caller's stack.
        StartDetached(LoadLambdasAsync);
    }

    /// <summary>
    /// Reloads catalogue, lookup and tree through the same path as opening the pane.
    /// </summary>
    protected override void OnSourceDataRefreshed()
    {
        StartDetached(LoadLambdasAsync);
    }

    // Derived properties for view visibility
    public bool HasSelection => SelectedLambda is not null;
    /// <summary>
    /// A null ParameterRows makes the lifted comparison false, so no detail means no parameters.
    /// </summary>
    public bool HasParameters => ParameterRows?.Count > 0;

    /// <summary>
    /// All three must hold: the pane allows insertion, an inserter exists, and the resolved snippet
    /// has visible text.
    /// </summary>
    public bool CanInsertSnippet =>
        CanInsertIntoSheet
        && _snippetInserter is not null
        && !string.IsNullOrWhiteSpace(_effectiveSnippet);

    /// <summary>
    /// Guards the insert command; a snippet that is present is still blocked when the running Excel
    /// lacks a function the lambda needs.
    /// </summary>
    public bool CanRunInsertSnippet => CanInsertSnippet && !ShowCannotCalculateHere;

    public string CannotCalculateHere
    {
        get
        {
            // Compares by reference so the probe runs once per detail object, not once per binding
            // read.
            if (!ReferenceEquals(_cannotCalculateFor, SelectedDetail))
            {
                _cannotCalculateFor = SelectedDetail;
                _cannotCalculate = CannotCalculate(SelectedDetail);
            }
            return _cannotCalculate;
        }
    }

    // The argument list the running Excel lacks support for. Empty while the lambda calculates fine.
    public string CannotCalculateDetail
    {
        get
        {
            // Unlike CannotCalculateHere, this is recomputed on every read.
            var functions = Needed(SelectedDetail);
            IReadOnlyList<string> missing = RunningExcelFunctions.MissingOf(functions);
            // Refusal receives both the full needed list and the missing subset to build its
            // explanation.
            return missing.Count == 0 ? string.Empty : NewerThan2016Functions.Refusal(functions, missing);
        }
    }

    // One question, asked two ways: "Does this refuse?" (the chip) and "Why?" (the row's tooltip) must
    // agree, since they read one probe. Non-empty is the refusal.
    internal static string CannotCalculate(LambdaDetail? detail)
    {
        // Non-empty when any needed function is missing; the text comes from Incompatible, while
        // the tooltip uses Refusal.
        var functions = Needed(detail);
        return RunningExcelFunctions.MissingOf(functions).Count == 0
            ? string.Empty
            : NewerThan2016Functions.Incompatible(functions);
    }

    // The post-2016 functions this lambda's bodies call, or none to ask.
    static IReadOnlyList<string> Needed(LambdaDetail? detail) =>
        NewerThan2016Functions.Find((detail?.Entries ?? Array.Empty<NamedRange>()).Select(e => e.RefersTo));

    public bool ShowCannotCalculateHere => CannotCalculateHere.Length > 0;
    /// <summary>
    /// Used as the CanExecute guard of AddToWorkbookCommand.
    /// </summary>
    public bool CanAddToWorkbook => HasSelection && !ShowCannotCalculateHere;

    private async Task LoadDetailAsync(LambdaListing listing)
    {
        // Uses the default token, so the fetch cannot be cancelled and may finish after the
        // selection has moved on.
        var detail = await _lambdas.GetAsync(listing.Id, default);
        // Discards a stale result: if another listing was picked during the fetch, this detail
        // must not overwrite the newer one.
        if (ReferenceEquals(SelectedLambda, listing))
        {
            SelectedDetail = detail;
        }
    }

    // Additional view-specific properties for bindings
    public bool HasLambdas => SelectedDetail?.Entries.Count > 0;
    public bool HasWorkflow => !string.IsNullOrWhiteSpace(SelectedDetail?.Workflow);
    public string? SelectedWorkflow => HasWorkflow ? SelectedDetail!.Workflow : null;
    public IReadOnlyList<ParameterRowData>? ParameterRows
    {
        get
        {
            var detail = SelectedDetail;
            if (detail is null) return null;
            // Builds a new list on each read; a null Unit or Description becomes an empty string.
            return detail.Parameters.Select(p => new ParameterRowData(p.Name, p.Unit ?? "", p.Description ?? "")).ToList();
        }
    }

    public IReadOnlyList<LambdaEntryRowData>? LambdaEntryRows
    {
        get
        {
            if (!HasLambdas) return null;
            return SelectedDetail!.Entries.Select(e => new LambdaEntryRowData(e.Name, e.RefersTo, e.Comment ?? "")).ToList();
        }
    }

    public string? FormulaText
    {
        get
        {
            if (!HasLambdas) return null;
            // Only the first entry is shown; with three entries, the formula text is Entries[0]
            // formatted.
            return FormulaFormatter.Format(SelectedDetail!.Entries[0].RefersTo);
        }
    }

    partial void OnSelectedLambdaChanged(LambdaListing? value)
    {
        // A cache hit on the same listing restores the detail without refetching.
        if (value is not null && _lastDetail?.Listing == value)
        {
            // Reuse cached detail to avoid flash
            SelectedDetail = _lastDetail;
        }
        else
        {
            // Cleared first so the panel never shows the previous lambda's detail while the new
            // one loads.
            SelectedDetail = null;
            if (value is not null)
            {
                // Not awaited; LoadDetailAsync itself ignores the result if the selection changes
                // meanwhile.
                TrackDetached(LoadDetailAsync(value));
            }
        }
        // Keeps the base class's tree selection in step; clearing the lambda clears the item id.
        SelectedItemId = value?.Slug;
    }

    partial void OnSelectedDetailChanged(LambdaDetail? value)
    {
        if (value is not null)
        {
            // Null is not stored, so clearing the selection keeps the last detail available for
            // reuse.
            _lastDetail = value;
        }
        // The generated setter calls this before raising its change notifications, so
        // CanInsertSnippet already sees the new snippet when it is re-read; a null detail gives a
        // null snippet.
        _effectiveSnippet = value is not null ? value.EffectiveSnippet(_snippetResolver) : null;
    }

    protected override string ItemNoun => "lambda";
    public override MaterialIconKind ItemIcon => MaterialIconKind.FunctionVariant;

    /// <summary>
    /// Tree items are keyed by slug, grouped by category and labelled with the formula name.
    /// </summary>
    protected override IReadOnlyList<ContentTreeEntry> TreeEntries() =>
        _allLambdas.Select(l => new ContentTreeEntry(l.Slug, l.Category, l.FormulaName)).ToList();

    protected override void OnItemNodeSelected(string itemId)
    {
        // An empty id, an unknown id or a missing lookup clears the selection.
        SelectedLambda = !string.IsNullOrEmpty(itemId) && _lambdaLookup is not null
            && _lambdaLookup.TryGetValue(itemId, out var l)
                ? l
                : null;
    }

    protected override async Task<IEnumerable<LambdaListing>> GetFilteredAsync(string? searchText, CancellationToken ct)
    {
        // The provider does the searching; results are mapped back to the loaded listing objects
        // through the lookup, and slugs it does not know are dropped.
        var summaries = await _lambdas.ListAsync(searchText, ct);
        _logger.LogDebug("Search returned {Count} results", summaries.Count);
        return _lambdaLookup is null
            ? Array.Empty<LambdaListing>()
            : summaries.Where(s => _lambdaLookup.ContainsKey(s.Slug)).Select(s => _lambdaLookup[s.Slug]).ToList();
    }

    protected override void OnBeforeFilteredUpdate()
    {
        // Snapshot then clear, so the rebuild never runs with a selection that may vanish from the
        // list.
        _previousSelectionSnapshot = SelectedLambda;
        SelectedLambda = null;
    }

    protected override void OnAfterFilteredUpdate()
    {
        // Restores the earlier selection only if it survived the new filter.
        if (_previousSelectionSnapshot is not null &&
            FilteredItems.Contains(_previousSelectionSnapshot))
        {
            SelectedLambda = _previousSelectionSnapshot;
        }
        else if (IsListView)
        {
            // Flat mode keeps searching: re-select the first match. Tree
            // mode waits for a branch with nothing selected, so narrowing
            // the search never expands branches on its own.
            SelectedLambda = FilteredItems.Count > 0 ? FilteredItems[0] : null;
        }
        else
        {
            SelectedLambda = null;
        }

        _previousSelectionSnapshot = null;
    }

    // Public method for initial loading
    public async Task LoadLambdasAsync()
    {
        IsLoading = true;
        try
        {
            // Listing and indexing run on the thread pool; two slugs equal apart from case make
            // ToDictionary throw, so the fields keep their previous values and the finally still
            // clears IsLoading.
            var (lambdas, lambdaLookup) = await Task.Run(async () =>
            {
                var lambdas = await _lambdas.ListAsync(null, default);
                var lambdaLookup = lambdas.ToDictionary(l => l.Slug, StringComparer.OrdinalIgnoreCase);
                return (lambdas, lambdaLookup);
            });

            _allLambdas = lambdas;
            _lambdaLookup = lambdaLookup;

            // Order matters: the tree is built from _allLambdas, then the filter maps through
            // _lambdaLookup, then a first branch is chosen once filtered items exist.
            RebuildTree();
            await RefreshFilterAsync();
            SelectFirstBranchOnOpen();
            RefreshSourceStatus();
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanAddToWorkbook))]
    private async Task AddToWorkbookAsync()
    {
        if (SelectedLambda is null) return;
        var listing = SelectedLambda;
        // Fetches the detail directly if the command runs before LoadDetailAsync has delivered it.
        var detail = SelectedDetail ?? await _lambdas.GetAsync(listing.Id, default);
        if (detail is null)
        {
            _logger.LogError("No detail for lambda '{Id}'", listing.Id);
            return;
        }
        var entries = detail.Entries;
        _logger.LogDebug("Add to workbook requested: {Lambda} ({Count} entries)", listing.Id, entries.Count);

        // A lambda whose bodies call functions the running Excel does not implement must not be
        // installed. Refuse it before the conflict check and the close, so a refusal leaves the
        // workbook untouched and the pane open.
        var refusal = CannotCalculate(detail);
        if (refusal.Length > 0)
        {
            // The detail panel shows the same reason.
            if (SelectedDetail is null) SelectedDetail = detail;
            // Returns before the conflict check and before CloseRequested, so a refusal leaves the
            // pane open.
            _logger.LogWarning("Did not add lambda '{Id}': {Refusal}", listing.Id, refusal);
            return;
        }

        // Conflicts are checked for every entry of the lambda, not just the first.
        var validation = _conflictValidator.CheckConflicts(entries);
        if (!await ConfirmAsync(validation))
            return;

        // The pane is asked to close before the install, so install failures appear only in the
        // log.
        CloseRequested?.Invoke();
        await InstallAsync(listing, entries);
    }

    [RelayCommand(CanExecute = nameof(CanRunInsertSnippet))]
    private async Task InsertSnippetAsync()
    {
        // Any missing piece silently does nothing, even though the command guard normally prevents
        // this.
        if (SelectedLambda is null || SelectedDetail is null || _effectiveSnippet is null)
            return;
        var listing = SelectedLambda;
        // Captured before the async dialog: SelectedDetail may change while the
        // validation prompt is up, and the installed entries must match the
        // formula we are about to insert.
        var effectiveSnippet = _effectiveSnippet;
        var entries = SelectedDetail.Entries;
        _logger.LogDebug("Insert snippet requested: {Lambda}", listing.Id);

        try
        {
            var validation = _conflictValidator.CheckConflicts(entries);
            var snippetValidation = _snippetValidator is null
                ? ValidationResult.Success
                : await _snippetValidator.ValidateAsync(effectiveSnippet);
            // Merged so a single dialog reports both name conflicts and snippet problems.
            var combined = ValidationResult.Combine(validation, snippetValidation);

            if (!await ConfirmAsync(combined))
                return;

            CloseRequested?.Invoke();

            // The snippet is inserted only after a successful install, so the formula is only put
            // into the sheet once its names are installed.
            if (await InstallAsync(listing, entries))
            {
                _snippetInserter?.InsertSnippet(effectiveSnippet);
            }
        }
        catch (Exception ex)
        {
            // Covers validator, dialog and install failures; if CloseRequested already fired, the
            // pane stays closed and only this log entry remains.
            _logger.LogError(ex, "Failed to insert snippet for {Lambda}", listing.Id);
        }
    }

    private async Task<bool> ConfirmAsync(ValidationResult validation)
    {
        // A valid result needs no dialog and proceeds at once.
        if (validation.IsValid)
            return true;

        if (_dialogService is null)
        {
            _logger.LogWarning("Lambda insert aborted: {Errors} conflict(s) and no dialog service is registered to resolve them",
                validation.Errors.Count);
            return false;
        }

        var parameters = new DialogParameters { { "ValidationResult", validation } };
        var result = await _dialogService.ShowDialogAsync("ValidationErrors", parameters);
        // The dialog is still shown when overwriting is blocked, but the answer is then always
        // false, even on OK.
        return !validation.BlocksOverwrite && result.Result == ButtonResult.OK;
    }

    private async Task<bool> InstallAsync(LambdaListing listing,
        IReadOnlyList<Mimebex.Excel.Core.NamedRange> entries)
    {
        // Prefer a single snapshot install of the whole lambda.
        if (_packInstaller is not null)
        {
            // The snapshot result is final; a failed snapshot install does not fall back to the
            // per-entry path.
            var packResult = await _packInstaller.InstallByIdAsync(listing.Id, default);
            if (packResult.Installed)
            {
                _logger.LogInformation("Installed lambda '{Id}' from snapshot", listing.Id);
            }
            else if (packResult.Refusal.Length > 0)
            {
                _logger.LogWarning("Did not install lambda '{Id}': {Refusal}",
                    listing.Id, packResult.Refusal);
            }
            else
            {
                _logger.LogWarning("Failed to install lambda '{Id}' from snapshot", listing.Id);
            }
            return packResult.Installed;
        }

        // Fall back to iterating the source-derived entries when no snapshot
        // service is registered.
        var functions = NewerThan2016Functions.Find(entries.Select(e => e.RefersTo));
        IReadOnlyList<string> missing = RunningExcelFunctions.MissingOf(functions);
        // Repeats the calculability check here because the per-entry path has no installer-side
        // refusal.
        if (missing is { Count: > 0 })
        {
            _logger.LogWarning("Did not install lambda '{Id}': {Refusal}",
                listing.Id, NewerThan2016Functions.Refusal(functions, missing));
            return false;
        }

        // Becomes false on any failed entry, yet later entries are still attempted; an empty entry
        // list returns true.
        var all = true;
        foreach (var entry in entries)
        {
            var definition = new LambdaDefinition
            {
                Name = entry.Name,
                Formula = entry.RefersTo,
                Description = entry.Comment ?? ""
            };

            // Each entry is installed with workbook scope, using its comment as the description or
            // an empty string when there is none.
            var ok = await _installer.InstallAsync(definition, LambdaScope.Workbook);
            if (ok)
            {
                _logger.LogInformation("Installed lambda entry '{Name}'", entry.Name);
            }
            else
            {
                _logger.LogWarning("Failed to install lambda entry '{Name}'", entry.Name);
            }

            all &= ok;
        }

        return all;
    }
}
