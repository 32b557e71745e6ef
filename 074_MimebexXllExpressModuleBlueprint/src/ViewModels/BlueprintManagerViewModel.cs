using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Material.Icons;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Blueprints.Core;
using Mimebex.Excel.Blueprints.OpenXml;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Compatibility;
using Mimebex.XllExpress.DataSources;
using Mimebex.XllExpress.Extensibility.Contracts;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Module.Blueprints.Contracts;
using Mimebex.XllExpress.TaskPane;


namespace Mimebex.XllExpress.Module.Blueprints.ViewModels;

public sealed partial class BlueprintManagerViewModel : TreeSearchableToolViewModelBase<BlueprintListing>
{
    private readonly IBlueprintProvider _blueprints;
    private readonly ISourceStatusProvider? _statusProvider;
    private readonly IBlueprintValidator _validator;
    private readonly IBlueprintInserter _inserter;
    private readonly IDialogService? _dialogService;
    private readonly ILogger<BlueprintManagerViewModel> _logger;

    // Maps listing Slug → BlueprintListing for O(1) lookup in OnItemNodeSelected and GetFilteredAsync.
    private Dictionary<string, BlueprintListing>? _blueprintLookup;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection), nameof(ShowInsertButton))]
    [NotifyCanExecuteChangedFor(nameof(InsertCommand))]
    private BlueprintListing? _selectedBlueprint;

    /// <summary>
    /// InsertCommand is re-evaluated here because CanInsert reads CannotCalculateHere, which
    /// depends on the detail.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(SelectedBlueprintDescription),
        nameof(RequiredFunctions),
        nameof(HasRequiredFunctions),
        nameof(SizeSummary),
        nameof(ShowSizeSummary),
        nameof(ExcelRequirement),
        nameof(ShowExcelRequirement),
        nameof(ExcelRequirementDetail),
        nameof(CannotCalculateHere),
        nameof(CannotCalculateDetail),
        nameof(ShowCannotCalculateHere))]
    [NotifyCanExecuteChangedFor(nameof(InsertCommand))]
    [NotifyPropertyChangedFor(nameof(TargetValue), nameof(HasTargetSheet))]
    private BlueprintDetail? _selectedDetail;

    [ObservableProperty]
    private bool _isLoading;

    // The most recently loaded detail, reused when its listing is selected again.
    private BlueprintDetail? _lastDetail;

    public bool IsSearchEnabled { get; }

    public ObservableCollection<BlueprintListing> FilteredBlueprints => FilteredItems;

    private IReadOnlyList<BlueprintListing> _allBlueprints = [];

    public BlueprintManagerViewModel(
        IBlueprintProvider blueprints,
        IBlueprintValidator validator,
        IBlueprintInserter inserter,
        ILogger<BlueprintManagerViewModel> logger,
        IUIDispatcher dispatcher,
        ISourceStatusProvider? statusProvider = null,
        IDialogService? dialogService = null,
        bool enableSearch = true,
        IBlueprintTreeSource? treeSource = null)
        : base(
            serializationId: "BlueprintManager",
            title: "Blueprint Manager",
            dispatcher: dispatcher,
            logger: logger,
            treeSource: treeSource ?? new FlatCategoryBlueprintTreeSource(),
            150)
    {
        _blueprints = blueprints;
        _statusProvider = statusProvider;
        _validator = validator;
        _inserter = inserter;
        _dialogService = dialogService;
        _logger = logger;
        IsSearchEnabled = enableSearch;

        _logger.LogDebug("BlueprintManagerViewModel created");

        // Subscribe so the source status reflects the live availability of the
        // catalogue. AttachSource no-ops when statusProvider is null.
        AttachSource(_statusProvider);

        // Loading starts without being awaited, so the view model is usable before any listing
        // arrives.
        StartDetached(LoadBlueprintsAsync);
    }

    protected override void OnSourceDataRefreshed()
    {
        _logger.LogInformation("Blueprint data refreshed from API, reloading");
        // A refresh rebuilds the listing, lookup and tree from scratch, and it replaces every
        // listing instance.
        StartDetached(LoadBlueprintsAsync);
    }

    public bool HasSelection => SelectedBlueprint is not null;

    partial void OnSelectedBlueprintChanged(BlueprintListing? value)
    {
        // Reference equality, not value equality. After a reload the lookup holds new listing
        // instances, so a cached detail from before the reload never matches and is fetched again.
        if (value is not null && ReferenceEquals(_lastDetail?.Listing, value))
        {
            SelectedDetail = _lastDetail;
        }
        else
        {
            SelectedDetail = null;
            if (value is not null)
            {
                // Not awaited and not cancelled. A reply for a listing that is no longer selected
                // is dropped in LoadDetailAsync.
                TrackDetached(LoadDetailAsync(value));
            }
        }

        // This keeps the tree's highlighted node in step with the selection, including when the
        // selection is cleared.
        SelectedItemId = value?.Slug;
    }

    partial void OnSelectedDetailChanged(BlueprintDetail? value)
    {
        if (value is not null)
        {
            // A null assignment leaves the cache alone, so reselecting the previous listing shows
            // its detail without another fetch.
            _lastDetail = value;
        }
    }

    private async Task LoadDetailAsync(BlueprintListing listing)
    {
        var detail = await _blueprints.GetAsync(listing.Id);

        // Only apply if this listing is still selected
        if (SelectedBlueprint == listing)
        {
            SelectedDetail = detail;
        }
    }

    public string TargetPrefix => "Sheet: ";

    /// <summary>
    /// This is empty both when no detail is loaded and when the blueprint names no sheet.
    /// </summary>
    public string TargetValue => SelectedDetail?.Shape.TargetSheet ?? string.Empty;

    /// <summary>True when the selected blueprint names a target sheet - the trigger for showing it.</summary>
    public bool HasTargetSheet => TargetValue.Length > 0;

    public string? SelectedBlueprintDescription => SelectedDetail?.DisplayDescription;

    /// <summary>The Excel functions the blueprint relies on.</summary>
    public IReadOnlyList<string> RequiredFunctions =>
        SelectedDetail?.Shape.Functions ?? Array.Empty<string>();

    /// <summary>True when there is at least one function to show - drives the "Requires" line's
    /// visibility without leaning on a string length, which reads oddly in a binding.</summary>
    public bool HasRequiredFunctions => RequiredFunctions.Count > 0;

    /// <summary>A terse size line shown under the panel header, or empty when the size isn't known.
    /// Sheets lead because a multi-sheet layout is the detail people want to see before inserting.</summary>
    public string SizeSummary => DescribeSize(SelectedDetail?.Shape);

    public bool ShowSizeSummary => SizeSummary.Length > 0;

    /// <summary>How new the blueprint's own formulas need Excel to be, as a short label — empty when
    /// they all date from Excel 2016 or before.</summary>
    public string ExcelRequirement =>
        NewerThan2016Functions.LabelFor(SelectedDetail?.Shape.NewerExcelFunctions ?? []);

    public bool ShowExcelRequirement => ExcelRequirement.Length > 0;

    /// <summary>The longer explanation shown in the info popup, naming the newer functions.</summary>
    public string ExcelRequirementDetail =>
        NewerThan2016Functions.Sentence(SelectedDetail?.Shape.NewerExcelFunctions ?? []);

    /// <summary>
    /// Why this workbook cannot host the blueprint's formulas, or empty when it can.
    /// </summary>
    /// <remarks>
    /// A string rather than a flag because it gates a command. The decision lives in the
    /// shared <c>Excel.Core.Compatibility</c> rules. Instance and static forms are kept in step
    /// by construction - the instance one only supplies the values, the static one does the comparing.
    /// </remarks>
    public string CannotCalculateHere => CannotCalculate(SelectedDetail);

    /// <summary>The tooltip detail: which workbooks decline which functions.</summary>
    public string CannotCalculateDetail
    {
        get
        {
            var needed = SelectedDetail?.Shape.NewerExcelFunctions ?? Array.Empty<string>();
            // This uses the same missing-function test as CannotCalculate, so the tooltip is empty
            // exactly when CannotCalculateHere is empty.
            var missing = RunningExcelFunctions.MissingOf(needed);
            return missing.Count == 0
                ? string.Empty
                : NewerThan2016Functions.Refusal(needed, missing);
        }
    }

    /// <summary>
    /// The decision behind <see cref="CannotCalculateHere"/>, as a static function of the detail.
    /// </summary>
    internal static string CannotCalculate(BlueprintDetail? detail)
    {
        var needed = detail?.Shape.NewerExcelFunctions ?? Array.Empty<string>();
        return RunningExcelFunctions.MissingOf(needed).Count == 0
            ? string.Empty
            : NewerThan2016Functions.Incompatible(needed);
    }

    /// <summary>
    /// True when the selected blueprint cannot calculate in the running Excel.
    /// </summary>
    public bool ShowCannotCalculateHere => CannotCalculateHere.Length > 0;

    /// <summary>
    /// While the detail is still loading, SelectedDetail is null and nothing counts as missing, so
    /// the command is enabled. InsertAsync repeats the check once it has the detail.
    /// </summary>
    public bool CanInsert => SelectedBlueprint is not null && !ShowCannotCalculateHere;

    /// <summary>True when a blueprint is selected - the trigger for showing the insert button.</summary>
    public bool ShowInsertButton => SelectedBlueprint is not null;

    /// <summary>
    /// The text behind <see cref="SizeSummary"/>, as a pure function of the shape so
    /// it can be unit-tested without standing up the whole view model.
    /// </summary>
    internal static string DescribeSize(BlueprintShape? shape)
    {
        if (shape is null)
        {
            return string.Empty;
        }

        // There are at most two parts: one size part and one chart part. For example, 3 sheets and
        // 1 chart give "3 sheets · 1 chart", and one sheet of 10 rows by 4 columns with no charts
        // gives "10 x 4 cells".
        var parts = new List<string>(2);

        // A sheet count above one replaces the cell dimensions. A single sheet with zero rows or
        // columns shows only the chart part, or nothing at all.
        if (shape.SheetCount > 1)
        {
            parts.Add($"{shape.SheetCount} sheets");
        }
        else if (shape.Rows > 0 && shape.Columns > 0)
        {
            parts.Add($"{shape.Rows} x {shape.Columns} cells");
        }

        if (shape.Charts > 0)
        {
            // A singular label only for exactly one chart.
            parts.Add(shape.Charts == 1 ? "1 chart" : $"{shape.Charts} charts");
        }

        return string.Join(" · ", parts);
    }

    protected override string ItemNoun => "blueprint";

    public override MaterialIconKind ItemIcon => MaterialIconKind.TableColumnPlusAfter;

    protected override IReadOnlyList<ContentTreeEntry> TreeEntries()
    {
        return _allBlueprints
            .Select(b => new ContentTreeEntry(b.Slug, b.Category, b.Title))
            .ToList();
    }

    protected override void OnItemNodeSelected(string itemId)
    {
        // An empty id, or a lookup not yet built by the first load, clears the selection.
        SelectedBlueprint = !string.IsNullOrEmpty(itemId)
            && _blueprintLookup is not null
            && _blueprintLookup.TryGetValue(itemId, out var listing)
                ? listing
                : null;
    }

    protected override async Task<IEnumerable<BlueprintListing>> GetFilteredAsync(
        string? searchText,
        CancellationToken ct)
    {
        var results = await _blueprints.ListAsync(searchText, ct);
        _logger.LogDebug("Search returned {Count} results", results.Count);

        // Build a fresh list from the provider's results, looking each one up by slug.
        // Using the provider result directly would cause an ObservableCollection replace storm
        // because the provider returns new instances on every call, defeating reference equality.
        if (_blueprintLookup is null) return [];

        // Slugs missing from the lookup are dropped, and the lookup's own instances are returned.
        // The filtered items then stay reference-equal to the selection and to the cached detail's
        // listing.
        return results
            .Where(s => _blueprintLookup.ContainsKey(s.Slug))
            .Select(s => _blueprintLookup[s.Slug])
            .ToList();
    }

    [RelayCommand(CanExecute = nameof(CanInsert))]
    private async Task InsertAsync()
    {
        if (SelectedBlueprint is null)
        {
            return;
        }

        var listing = SelectedBlueprint;

        try
        {
            // Get the detail (fetch if not already loaded)
            var detail = SelectedDetail ?? await _blueprints.GetAsync(listing.Id);
            // The failure is only logged. The user sees no dialog.
            if (detail is null)
            {
                _logger.LogError("No detail for blueprint '{Id}'", listing.Id);
                return;
            }

            // A blueprint that carries a formula the running Excel has never heard of cannot
            // calculate, and inserting it anyway produces #NAME? cells that read as a defect
            // in the blueprint rather than a mismatch in versions.
            //
            // The command refuses outright rather than asking, and the button is disabled
            // before it can be pressed - see CannotCalculateHere.
            var refusal = CannotCalculate(detail);
            // The refusal returns without logging or a dialog. The visible explanation comes from
            // CannotCalculateHere.
            if (refusal.Length > 0)
            {
                // Make sure the explanation is current even if the selection moved since.
                if (SelectedDetail is null)
                {
                    SelectedDetail = detail;
                }

                return;
            }

            // Build name definitions from the blueprint's named ranges and defined names
            var snapshot = await _blueprints.GetSnapshotAsync(listing.Id);
            var names = BlueprintNameDefinitions.Of(detail, snapshot);

            // Validate against current workbook state
            var validation = await _validator.ValidateAsync(detail.Shape.Sheets, names);

            // Without a dialog service an invalid result ends the command silently.
            if (!validation.IsValid)
            {
                if (_dialogService is not null)
                {
                    var overlapDialogParams = new DialogParameters();
                    overlapDialogParams.Add("ValidationResult", validation);
                    await _dialogService.ShowDialogAsync(
                        "ValidationErrors",
                        overlapDialogParams);
                }

                return;
            }

            // Insert — the inserter validates again as part of its own API safety checks.
            var result = await _inserter.InsertAsync(listing.Id);

            // A blueprint that needs a modern Excel worksheet or a newer .xll is refused before any XML
            // is generated — surface that distinctly from a malformed insert.
            if (result.Refusal.Length > 0)
            {
                // Refusal is checked before Succeeded, so a refused insert logs its reason rather
                // than the generic failure.
                _logger.LogWarning("Did not insert blueprint '{Id}': {Refusal}", listing.Id, result.Refusal);
            }
            else if (!result.Succeeded)
            {
                _logger.LogWarning("Insert of blueprint '{Id}' did not succeed", listing.Id);
            }
            else if (result.RefusedNames.Count > 0)
            {
                _logger.LogWarning(
                    "Inserted blueprint '{Id}', but Excel refused {Count} names: {Names}",
                    listing.Id,
                    result.RefusedNames.Count,
                    string.Join(", ", result.RefusedNames));
            }
        }
        catch (Exception e)
        {
            // Failures from fetching, validating or inserting are logged and swallowed, so the
            // command itself never faults.
            _logger.LogError(e, "Failed to insert blueprint");
        }
    }

    public async Task LoadBlueprintsAsync()
    {
        IsLoading = true;
        try
        {
            // The slug/name listing and its Slug -> listing lookup only change when the data is
            // refreshed, which calls this method again — so they are built once, off the UI thread.
            // RebuildTree() runs after this and folds the same listings into a category/slug tree.
            var (all, lookup) = await Task.Run(async () =>
            {
                var results = await _blueprints.ListAsync();
                // A slug that repeats, even only in letter case, makes ToDictionary throw before
                // anything is assigned, so the previous listing and lookup stay in place. The
                // case-insensitive comparer also lets tree ids match slugs whatever their case.
                var map = results.ToDictionary(b => b.Slug, StringComparer.OrdinalIgnoreCase);
                return (results, map);
            });

            _allBlueprints = all;
            _blueprintLookup = lookup;

            // Build the category -> blueprint tree before running the first search, so
            // RefreshFilterAsync has a populated tree to rebuild from.
            RebuildTree();

            await RefreshFilterAsync();

            // This runs after the filter refresh so the tree it picks from already holds the new
            // listings.
            SelectFirstBranchOnOpen();

            RefreshSourceStatus();
        }
        finally
        {
            // The flag drops even when listing or filtering throws.
            IsLoading = false;
        }
    }
}
