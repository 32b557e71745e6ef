using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Logging;
using Microsoft.Win32;

using Mimebex.Eclipse.Vectors;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Naming;
using Mimebex.Excel.WorkbookEngine;
using Mimebex.Logging.Framework;
using Mimebex.PO.Module.SimResultImport.Models;
using Mimebex.PO.Module.SimResultImport.Simulation;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.PO.Module.SimResultImport.ViewModels;

/// <summary>
/// Tool pane view model for importing simulation results into Excel cells.
/// Browse a results file, browse and select the groups and vectors, choose a
/// layout, then import the selected vectors onto a sheet.
/// </summary>
public partial class SimResultImportViewModel : ToolViewModelBase {

    private readonly ILogger<SimResultImportViewModel> _logger;
    private readonly IUIDispatcher _dispatcher;
    private readonly IWorkbookEngineFactory _engines;
    private readonly ISimulationResultsReaderFactory _readerFactory;

    public SimResultImportViewModel(
        ILogger<SimResultImportViewModel> logger,
        IUIDispatcher dispatcher,
        IWorkbookEngineFactory engines,
        ISimulationResultsReaderFactory readerFactory)
        : base("simResultImport", "Simulation Results Import") {
        // The defaults are written straight to the fields, bypassing change notification. They
        // must equal a label key exactly (ordinal comparison), or the resolvers fall back to their
        // defaults.
        LayoutOptions = new ObservableCollection<string>(LayoutByLabel.Keys);
        _selectedLayout = "Import files in separate sheets";
        OrientationOptions = new ObservableCollection<string>(OrientationByLabel.Keys);
        _selectedOrientation = "Vectors in columns";
        _logger        = logger;
        _dispatcher    = dispatcher;
        _engines       = engines;
        _readerFactory = readerFactory;
    }

    // =====================================================================
    // Layout resolution
    // =====================================================================

    /// <summary>
    /// Layout mode the file should be written in, resolved from the combo
    /// selection and falling back to one sheet per file when the selection
    /// is unrecognized.
    /// </summary>
    private ImportLayout ResolveLayout() =>
        LayoutByLabel.TryGetValue(SelectedLayout, out var layout)
            ? layout
            : ImportLayout.SeparateSheets;

    /// <summary>
    /// Orientation of the imported data, resolved from the combo selection and
    /// falling back to vectors in columns when the selection is unrecognized.
    /// </summary>
    private VectorOrientation ResolveOrientation() =>
        OrientationByLabel.TryGetValue(SelectedOrientation, out var orientation)
            ? orientation
            : VectorOrientation.Columns;

    // =====================================================================
    // Observable Properties
    // =====================================================================

    // ---- Source file selection ----
    [ObservableProperty]
    private string _filePath = "";

    // ---- Step expansion ----
    [ObservableProperty]
    private bool _isStep1Expanded = true;

    [ObservableProperty]
    private bool _isStep2Expanded = true;

    [ObservableProperty]
    private bool _isStep3Expanded = true;

    // =====================================================================
    // Collections
    // =====================================================================

    public ObservableCollection<SimResultFileModel> Files { get; } = new();

    // ---- Wrapper nodes for TreeViews (WPF needs a root node) ----
    [ObservableProperty]
    private SimResultFileModel _filesRoot = new("Root", "", "", [], SimulationFormat.Eclipse) { IsExpanded = true };

    [ObservableProperty]
    private VectorTreeNode _rootNode = new() { Name = "Root", NodeType = VectorNodeType.File, IsExpanded = true };

    public ObservableCollection<VectorTreeNode> VectorTree { get; } = new();

    // ---- Checked-vector count backs the Import button enabled state ----
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ImportCommand))]
    private int _checkedVectorCount;

    // ---- Layout / orientation selection and group filter rows ----
    [ObservableProperty]
    private string? _selectedLayout;

    [ObservableProperty]
    private string? _selectedOrientation;

    public ObservableCollection<VectorGroupFilter> VectorGroups { get; } = new();

    public ObservableCollection<string> LayoutOptions { get; }
    
    public ObservableCollection<string> OrientationOptions { get; }


    // ---- Layout preview, one row per sheet the import would create ----
    public ObservableCollection<SheetPreviewRow> SheetPreview { get; } = new();

    [ObservableProperty]
    private SheetPreviewRow _sheetPreviewRoot = new("Root", 0, 0, 0) { IsExpanded = true };

    // ---- File / vector statistics ----
    [ObservableProperty]
    private int _totalFileCount;

    [ObservableProperty]
    private int _totalVectorCount;

    [ObservableProperty]
    private int _filteredVectorCount;

    [ObservableProperty]
    private int _zeroVectorCount;

    [ObservableProperty]
    private int _constantVectorCount;

    [ObservableProperty]
    private int _totalSteps;

    [ObservableProperty]
    private string _estimatedCells = "";

    [ObservableProperty]
    private string _statusMessage = "No files loaded";

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasFiles;

    [ObservableProperty]
    private VectorTreeNode? _selectedNode;

    /// <summary>
    /// Only the layout changes the set of sheets. Orientation is applied at import time and does
    /// not touch the preview.
    /// </summary>
    partial void OnSelectedLayoutChanged(string? value) =>
        RebuildSheetPreview();

    // =====================================================================
    // File browsing commands
    // =====================================================================

    [RelayCommand]
    private void BrowseFiles() {
        OpenFileDialog dialog = new() {
            Title       = "Select Simulation Results Files",
            Filter      = _readerFactory.DialogFilter,
            Multiselect = true,
        };

        bool? result = dialog.ShowDialog();
        // A cancelled dialog returns false or null, and nothing is added.
        if (result == true) {
            foreach (var datasetPath in dialog.FileNames) {
                AddFile(datasetPath);
            }
        }
    }

    /// <summary>
    /// Reads the vectors of one results file and adds it to <see cref="Files"/>.
    /// Safe to call repeatedly; files already in the list are skipped.
    /// </summary>
    /// <param name="datasetPath">Absolute path to simulation results file</param>
    public void AddFile(string datasetPath) {
        // Blank or missing paths are ignored, and no status message is set.
        if (string.IsNullOrWhiteSpace(datasetPath) || !File.Exists(datasetPath)) {
            return;
        }

        var fileName = Path.GetFileName(datasetPath);
        // Duplicates are detected by file name alone, ignoring case, so a same-named file from
        // another folder is skipped as well.
        if (Files.Any(f => f.FileName.Equals(fileName, StringComparison.OrdinalIgnoreCase))) {
            return; // already added
        }

        IsLoading     = true;
        StatusMessage = $"Reading {fileName}...";

        try {
            var reader  = _readerFactory.Create(datasetPath);
            var vectors = reader.ReadVectors(skipEmptyVectors: false);
            // A file with no vectors is not added. The finally block still clears IsLoading.
            if (vectors.Count == 0) {
                StatusMessage = $"No vectors found in {fileName}";
                return;
            }
            var file = new SimResultFileModel(fileName, datasetPath, Path.GetFileNameWithoutExtension(datasetPath), vectors, reader.Format);
            Files.Add(file);

            FilePath      = "";
            HasFiles      = true;
            TotalFileCount = Files.Count;

            // Recompute the step count across all loaded files.
            TotalSteps = Files.Max(f => f.Steps);

            // Seed the group filters from the new file and rebuild the tree.
            RebuildGroupFilters();
            RebuildFilesRoot();
            RebuildFilteredTree();
        }
        catch (Exception ex) {
            StatusMessage = $"Error reading {fileName}: {ex.Message}";
            _logger.LogError(ex, "Error reading simulation results file: {FilePath}", datasetPath);
        }
        finally {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Seeds <see cref="VectorGroups"/> from the loaded file(s), preserving any
    /// filter checkboxes the user has already adjusted.
    /// </summary>
    private void RebuildGroupFilters() {
        // Captures the current checked states by key, ignoring case, so a rebuild keeps what the
        // user set. Keys must be unique ignoring case, or ToDictionary throws.
        var previous = VectorGroups.ToDictionary(g => g.Key, g => g.IsChecked, StringComparer.OrdinalIgnoreCase);

        // Handlers are detached before the rows are dropped, so discarded filters no longer
        // trigger tree rebuilds.
        foreach (var filter in VectorGroups) {
            filter.PropertyChanged -= OnGroupFilterChanged;
        }
        VectorGroups.Clear();

        foreach (var def in SimulationVectorGroups.ForFormats(Files.Select(f => f.Format))) {
            // Keys offered before keep their checked state. Newly offered keys start from the
            // group's default.
            var isChecked = previous.TryGetValue(def.Key, out var wasChecked) ? wasChecked : def.DefaultChecked;
            var filter = new VectorGroupFilter(def.Name, def.Key, isChecked);
            // Subscribed only after construction, so creating the row does not rebuild the tree.
            filter.PropertyChanged += OnGroupFilterChanged;
            VectorGroups.Add(filter);
        }
    }

    /// <summary>
    /// Any property change on a filter row rebuilds the whole tree, which also resets the checked
    /// count and the preview.
    /// </summary>
    private void OnGroupFilterChanged(object? sender, PropertyChangedEventArgs e) =>
        RebuildFilteredTree();

    [RelayCommand]
    private void RemoveFile(SimResultFileModel file) {
        Files.Remove(file);
        TotalFileCount = Files.Count;
        HasFiles = Files.Count > 0;
        // Max throws on an empty sequence, hence the explicit zero.
        TotalSteps = Files.Count == 0 ? 0 : Files.Max(f => f.Steps);

        RebuildGroupFilters();
        RebuildFilesRoot();
        RebuildFilteredTree();
    }

    [RelayCommand]
    private void ClearFiles() {
        Files.Clear();
        VectorTree.Clear();
        SheetPreview.Clear();
        // Runs after Files is cleared, so the filter rows are rebuilt for no loaded formats.
        // Checked states carry over for any key still offered.
        RebuildGroupFilters();
        TotalFileCount       = 0;
        TotalVectorCount     = 0;
        FilteredVectorCount  = 0;
        CheckedVectorCount   = 0;
        ZeroVectorCount      = 0;
        ConstantVectorCount  = 0;
        TotalSteps           = 0;
        EstimatedCells       = "";
        // Counts are reset directly here rather than through a tree rebuild.
        HasFiles             = false;
        FilePath             = "";

        FilesRoot = new SimResultFileModel("Root", "", "", [], SimulationFormat.Eclipse) { IsExpanded = true };
        RootNode  = new VectorTreeNode(this) { Name = "Root", NodeType = VectorNodeType.File, IsExpanded = true };
        StatusMessage = "No files loaded";
    }

    [RelayCommand]
    private void UnselectZeros() {
        foreach (var fileNode in VectorTree) {
            foreach (var groupNode in fileNode.Children) {
                foreach (var vectorNode in groupNode.Children) {
                    if (vectorNode is { IsZero: true }) {
                        vectorNode.IsChecked = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Import is enabled only when at least one vector checkbox is checked.
    /// </summary>
    private bool CanImport => CheckedVectorCount > 0;

    /// <summary>
    /// Imports the selected vectors into one or more Excel sheets. On the
    /// Excel UI thread, each layout block is written to its own new sheet.
    /// File-name header rows are only written in the one-sheet layout when
    /// vectors from several files share a sheet.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanImport))]
    private void Import() {
        var vectorCount = CheckedVectorCount;
        _logger.SimResultImportStarted(vectorCount);

        // The checked count is captured at click time for the status text. The blocks themselves
        // are planned only when the dispatched work runs. Errors end up in the status line and the
        // log and are not rethrown.
        _dispatcher.BeginInvoke(() => {
            try {
                var sheetCount = ImportToWorkbook();
                StatusMessage = sheetCount == 1
                    ? $"Imported {vectorCount} vectors"
                    : $"Imported {vectorCount} vectors into {sheetCount} sheets";
                _logger.SimResultImportCompleted(vectorCount, sheetCount);
            }
            catch (Exception ex) {
                StatusMessage = $"Import error: {ex.Message}";
                _logger.LogError(ex, "Simulation results import failed");
            }
        });
    }

    /// <summary>
    /// Builds the checked vectors into per-sheet import blocks and writes each
    /// block to its own sheet. Returns the number of sheets written. Runs on
    /// the Excel UI thread (managed by <see cref="Import"/>).
    /// </summary>
    private int ImportToWorkbook() {
        // The table is built with vectors in columns. For the rows orientation it is swapped
        // afterwards, so any file-name header rows become leading columns.
        var transpose = ResolveOrientation() == VectorOrientation.Rows;
        var sheetCount = 0;

        foreach (var block in PlanBlocks()) {
            var data = block.IncludeFileNames
                ? SimulationTable.GetTable(block.Vectors, block.FileNames)
                : SimulationTable.GetTable(block.Vectors, null);
            if (transpose) {
                data = Transpose(data);
            }
            WriteTableToSheet(block.SheetName, data);
            sheetCount++;
        }
        return sheetCount;
    }

    /// <summary>
    /// Creates a new sheet named <paramref name="sheetName"/> — made unique
    /// via <see cref="ExcelSheetName.Free"/> so an existing sheet is never
    /// overwritten — and writes the table starting at A1, then autofits the
    /// columns of the used range.
    /// </summary>
    private void WriteTableToSheet(string sheetName, object[,] tableData) {
        var workbook = _engines.OpenActive();
        // Sheet names are re-read on every call, so a sheet added for an earlier block of the same
        // import is seen and a repeated name gets a distinct one.
        sheetName = ExcelSheetName.Free(sheetName, workbook.GetSheets().Select(s => s.Name));
        workbook.AddSheet(sheetName);
        workbook.SetValues(sheetName, "A1", tableData);

        var usedRange = workbook.GetUsedRange(sheetName);
        // Autofit is skipped when the workbook reports no used range.
        if (usedRange != null) {
            workbook.AutofitColumns(sheetName, usedRange);
        }
    }

    /// <summary>
    /// A self-contained block of imported data: a set of vectors sharing
    /// the same axis, the file(s) they came from, and the sheet they belong
    /// on.
    /// </summary>
    internal sealed record ImportBlock(
        string SheetName,
        List<SimulationDataVector> Vectors,
        bool IncludeFileNames,
        List<string> FileNames);

    /// <summary>
    /// Groups the selected vectors into the sheets of the chosen layout.
    /// Empty when nothing is selected.
    ///
    ///   One sheet        → one block per vector axis across all files,
    ///                      with file-name header rows only when the block
    ///                      holds vectors of more than one file.
    ///   Separate sheets  → one block per file and vector axis, named after
    ///                      the file (plus the axis key when there is one),
    ///                      without file-name header rows.
    /// </summary>
    internal List<ImportBlock> PlanBlocks() {
        var selected = EnumerateCheckedVectors().ToList();
        if (selected.Count == 0) {
            return [];
        }

        var oneSheet = ResolveLayout() == ImportLayout.OneSheet;
        // In the one-sheet layout the file part of the key is null for every vector, so grouping
        // is by axis key alone. BuildSheetName never reads the file when oneSheet is true, so the
        // null is not dereferenced.
        IEnumerable<IGrouping<(SimResultFileModel File, string AxisKey), (SimulationDataVector Vector, SimResultFileModel File)>>
            groups = oneSheet
                ? selected.GroupBy(v => (File: (SimResultFileModel?)null!, v.Vector.AxisKey))
                : selected.GroupBy(v => (v.File, v.Vector.AxisKey));

        var blocks = new List<ImportBlock>();
        foreach (var group in groups) {
            var vectors = group.Select(g => g.Vector).ToList();
            // One entry per vector, in the same order as vectors, so a file name repeats once for
            // each vector it contributes. Only the distinct count decides whether file-name
            // headers are written.
            var fileNames = group.Select(g => Path.GetFileNameWithoutExtension(g.File.FileName)).ToList();
            blocks.Add(new ImportBlock(
                SheetName: BuildSheetName(group.Key.File, group.Key.AxisKey, oneSheet),
                Vectors: vectors,
                IncludeFileNames: oneSheet && fileNames.Distinct(StringComparer.OrdinalIgnoreCase).Count() > 1,
                FileNames: fileNames));
        }
        return blocks;
    }

    /// <summary>Builds a import sheet name for the given input file and selected vector's axis.</summary>
    private string BuildSheetName(SimResultFileModel file, string axisKey, bool oneSheet) {
        if (oneSheet) {
            // With an axis key the sheet is named after the key alone, so in the one-sheet layout
            // each axis gets one shared sheet. Without a key, all such vectors go to EclipseData.
            return !string.IsNullOrEmpty(axisKey)
                ? axisKey
                : EclipseOneSheetName;
        }
        // In separate sheets, a file "run.dat" gives "run" without an axis key and "run_K" with
        // axis key K.
        var baseName = Path.GetFileNameWithoutExtension(file.FileName);
        return !string.IsNullOrEmpty(axisKey)
            ? $"{baseName}_{axisKey}"
            : baseName;
    }

    /// <summary>
    /// Name of the sheet that receives vectors without an axis key in the
    /// one-sheet layout.
    /// </summary>
    private const string EclipseOneSheetName = "EclipseData";

    /// <summary>
    /// Walks the vector tree and yields every checked vector together with its
    /// owning file.
    /// </summary>
    private IEnumerable<(SimulationDataVector Vector, SimResultFileModel File)> EnumerateCheckedVectors() {
        foreach (var fileNode in VectorTree) {
            // File nodes are named after FileName in RebuildFilteredTree, so this exact,
            // case-sensitive match finds the owning file. A node without one is skipped.
            var file = Files.FirstOrDefault(f => f.FileName == fileNode.Name);
            if (file is null) {
                continue;
            }
            foreach (var groupNode in fileNode.Children) {
                foreach (var vectorNode in groupNode.Children) {
                    // Group and file nodes carry no Vector, so only leaf vector nodes are yielded.
                    if (vectorNode is { IsChecked: true, Vector: not null }) {
                        yield return (vectorNode.Vector, file);
                    }
                }
            }
        }
    }

    private static object[,] Transpose(object[,] source) {
        // Rows and columns swap: a 3×2 table becomes 2×3, with result[c, r] = source[r, c].
        int rows = source.GetLength(0), cols = source.GetLength(1);
        var result = new object[cols, rows];
        for (int r = 0; r < rows; r++) {
            for (int c = 0; c < cols; c++) {
                result[c, r] = source[r, c];
            }
        }
        return result;
    }

    // =====================================================================
    // Helpers
    // =====================================================================

    /// <summary>Called by the VectorTreeNode when any vector checkbox changes.</summary>
    internal void OnCheckStateChanged() {
        var checkedCount = 0;
        foreach (var fileNode in VectorTree) {
            foreach (var groupNode in fileNode.Children) {
                foreach (var vectorNode in groupNode.Children) {
                    if (vectorNode is { IsChecked: true }) {
                        checkedCount++;
                    }
                }
            }
        }
        // Assigning this re-evaluates ImportCommand's CanExecute. It must happen before
        // UpdateEstimate, whose status text reads the property.
        CheckedVectorCount = checkedCount;
        UpdateEstimate(checkedCount);

        // The layout preview depends on the checked vector set, so refresh it.
        RebuildSheetPreview();
    }

    /// <summary>
    /// Estimated cell count is the worst-case imported-cell total: the number
    /// of selected vectors times the total number of timesteps. Updates the
    /// status line.
    /// </summary>
    private void UpdateEstimate(int vectorCount) {
        // Widened to long so the product cannot overflow int. TotalSteps is the largest step count
        // of any file, so this is an upper bound. For example, 300 vectors × 5,000 steps =
        // 1,500,000 gives "~1.5M", and 12 × 150 = 1,800 gives "~2K". Below 1,000 the exact number
        // is shown.
        var estCells = (long)vectorCount * TotalSteps;
        var text = estCells >= 1_000_000 ? $"~{estCells / 1_000_000.0:F1}M"
                 : estCells >= 1_000     ? $"~{estCells / 1_000.0:F0}K"
                 : $"{estCells}";
        EstimatedCells = text;
        StatusMessage = HasFiles
            ? $"{CheckedVectorCount} of {FilteredVectorCount} vectors selected | {DescribeSteps()} | {EstimatedCells} cells"
            : "No files loaded";
    }

    /// <summary>
    /// Describes the imported column's timestep count: a single value when
    /// every loaded file shares one, or the range when they differ.
    /// </summary>
    private string DescribeSteps() {
        // Step counts are taken per axis key of every file, ignoring zeros. For example, counts of
        // 120 and 240 give "120–240 steps", and a single shared 120 gives "120 steps".
        var counts = Files.SelectMany(f => f.AxisKeys.Select(f.StepsFor))
                          .Where(s => s > 0)
                          .Distinct()
                          .ToList();
        if (counts.Count == 0) {
            return "0 steps";
        }
        var min = counts.Min();
        var max = counts.Max();
        return min == max ? $"{max} steps" : $"{min}–{max} steps";
    }

    /// <summary>
    /// Rebuilds the layout preview from <see cref="PlanBlocks"/>, reporting
    /// each sheet the import would create along with the number of selected
    /// vectors that land on it.
    /// </summary>
    internal void RebuildSheetPreview() {
        SheetPreview.Clear();

        // With no files there is nothing to plan, so the preview stays empty.
        if (!HasFiles) {
            return;
        }

        foreach (var block in PlanBlocks()) {
            SheetPreview.Add(new SheetPreviewRow(
                block.SheetName,
                block.Vectors.Count,
                CountAvailableFor(block),
                block.Vectors.Max(v => v.Steps)));
        }

        var root = new SheetPreviewRow("Root", 0, 0, 0) { IsExpanded = true };
        foreach (var row in SheetPreview) {
            root.Children.Add(row);
        }
        SheetPreviewRoot = root;
    }

    /// <summary>
    /// Counts the filtered vectors sharing the block's axis — across all files
    /// in the one-sheet layout, otherwise across the block's files — so each
    /// sheet can show its selection in relation to what is available.
    /// </summary>
    private int CountAvailableFor(ImportBlock block) {
        // Blocks come from non-empty groups, so the first vector always exists, and every vector
        // of a block shares this axis key.
        var axisKey = block.Vectors[0].AxisKey;
        var fileNames = block.FileNames.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var count = 0;
        foreach (var fileNode in VectorTree) {
            // In separate sheets, only file nodes whose name without extension is among the
            // block's file names are counted. In the one-sheet layout every file is counted. Every
            // filtered vector on the axis counts, checked or not.
            if (ResolveLayout() != ImportLayout.SeparateSheets || fileNames.Contains(Path.GetFileNameWithoutExtension(fileNode.Name))) {
                foreach (var groupNode in fileNode.Children) {
                    foreach (var vectorNode in groupNode.Children) {
                        if (vectorNode is { Vector: { } v } && v.AxisKey == axisKey) {
                            count++;
                        }
                    }
                }
            }
        }
        return count;
    }

    /// <summary>Rebuild the Files tree from the Files collection.</summary>
    private void RebuildFilesRoot() {
        var root = new SimResultFileModel("Root", "", "", [], SimulationFormat.Eclipse) { IsExpanded = true };
        foreach (var file in Files) {
            root.Children.Add(file);
        }
        FilesRoot = root;
    }

    /// <summary>
    /// Rebuild the vector tree from loaded files, applying the selected
    /// group filters. Each file's vectors are split into its format's
    /// vector groups; a group appears in the tree only when its filter is
    /// checked. Vectors of unknown groups fall under an "Other" node, as
    /// long as the "Other" filter is checked or not offered.
    /// </summary>
    private void RebuildFilteredTree() {
        VectorTree.Clear();

        // Vectors whose group key is checked in the group filters.
        var checkedGroups = VectorGroups.Where(g => g.IsChecked && !string.IsNullOrEmpty(g.Key))
            .Select(g => g.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Vectors whose group key is known for the loaded files' simulation types.
        var known = VectorGroups.Where(g => !string.IsNullOrEmpty(g.Key))
            .Select(g => g.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Unknown keys fall under the "Other" node, when its filter is checked
        // or no such filter is offered.
        var otherSelected = VectorGroups.FirstOrDefault(g => g.Key == "")?.IsChecked ?? true;

        // These totals cover every vector of every file before filtering. Only filteredVectors
        // respects the group filters.
        int totalVectors = 0, filteredVectors = 0, zeroVectors = 0, constantVectors = 0;
        foreach (var file in Files) {
            var vectorNode = new VectorTreeNode(this) {
                Name     = file.FileName,
                NodeType = VectorNodeType.File,
                IsExpanded = true,
            };

            // Bucket this file's vectors by vector group.
            var buckets = new Dictionary<string, List<SimulationDataVector>>(StringComparer.OrdinalIgnoreCase);
            foreach (var v in file.Vectors) {
                totalVectors++;
                // An empty vector counts as zero only, never also as constant.
                if (v.IsEmpty) {
                    zeroVectors++;
                } else if (IsConstant(v)) {
                    constantVectors++;
                }

                // A group key that no filter row offers falls under "Other" and follows that
                // filter. If no "Other" row exists, such vectors are kept.
                bool selected = known.Contains(v.GroupKey)
                    ? checkedGroups.Contains(v.GroupKey)
                    : otherSelected;
                if (!selected) {
                    continue;
                }

                // Buckets are keyed by display name. A bucket only gets a node if its name matches
                // one in the ordering below.
                var displayName = SimulationVectorGroups.DisplayNameFor(file.Format, v.GroupKey);
                if (!buckets.TryGetValue(displayName, out var list)) {
                    list = [];
                    buckets[displayName] = list;
                }
                list.Add(v);
                filteredVectors++;
            }

            // One node per group, in the format's panel order, "Other" last,
            // leaving out any group that has no vectors.
            var groupOrder = SimulationVectorGroups.For(file.Format)
                .Select(g => g.DisplayName)
                .Append("Other");

            // Groups without vectors are skipped, so the tree shows only non-empty groups, in
            // panel order, with "Other" last.
            foreach (var groupDisplayName in groupOrder.ToList()) {
                if (!buckets.TryGetValue(groupDisplayName, out var groupVectors)) {
                    continue;
                }

                var groupNode = new VectorTreeNode(this) {
                    Name       = $"{groupDisplayName} ({groupVectors.Count})",
                    NodeType   = VectorNodeType.Group,
                    IsExpanded = false,
                };
                foreach (var v in groupVectors.OrderBy(x => x.Name).ThenBy(x => x.Identifier)) {
                    // This identifier value is shown blank in the tree. The vector itself keeps
                    // its identifier.
                    var id = v.Identifier == ":+:+:+:+" ? "" : v.Identifier;
                    var vNode = new VectorTreeNode(this) {
                        Name       = v.Name,
                        Identifier = id,
                        NodeType   = VectorNodeType.Vector,
                        Unit       = v.Unit,
                        Meaning    = file.Format == SimulationFormat.Eclipse ? EclipseVectors.Meaning(v.Name) : null,
                        Num        = v.Num,
                        Steps      = v.Steps,
                        IsZero     = v.IsEmpty,
                        IsConstant = IsConstant(v),
                        Vector     = v,
                    };
                    groupNode.Children.Add(vNode);
                }
                vectorNode.Children.Add(groupNode);
            }

            VectorTree.Add(vectorNode);
        }

        TotalVectorCount    = totalVectors;
        FilteredVectorCount = filteredVectors;
        ZeroVectorCount     = zeroVectors;
        ConstantVectorCount = constantVectors;
        // Every rebuild sets the checked count to the filtered total. It has to be assigned before
        // UpdateEstimate, which reads this property rather than its argument for the status text.
        CheckedVectorCount  = filteredVectors;

        // The same file nodes are also children of this root; they are shared, not copied.
        var allRoot = new VectorTreeNode(this) {
            Name = "All Files", NodeType = VectorNodeType.File, IsExpanded = true,
        };
        foreach (var node in VectorTree) {
            allRoot.Children.Add(node);
        }
        RootNode = allRoot;

        UpdateEstimate(filteredVectors);
        RebuildSheetPreview();
    }

    private static bool IsConstant(SimulationDataVector v) {
        // No data, or a single value, counts as constant.
        if (v.Data == null || v.Data.Length <= 1) {
            return true;
        }
        double first = v.Data[0];
        // Each value is compared with the first within an absolute 1e-10. Any NaN makes the vector
        // non-constant, because a comparison with NaN is always false.
        return v.Data.All(d => Math.Abs(d - first) < 1e-10);
    }

    /// <summary>
    /// How the imported data is laid out across sheets — see
    /// <see cref="ResolveLayout"/>.
    /// </summary>
    public enum ImportLayout { SeparateSheets, OneSheet }

    /// <summary>
    /// Orientation of the imported data — see <see cref="ResolveOrientation"/>.
    /// </summary>
    public enum VectorOrientation { Columns, Rows }

    private static readonly IReadOnlyDictionary<string, ImportLayout> LayoutByLabel =
        new Dictionary<string, ImportLayout>(StringComparer.Ordinal) {
            ["Import files in separate sheets"] = ImportLayout.SeparateSheets,
            ["Import files in one sheet"]       = ImportLayout.OneSheet,
        };

    private static readonly IReadOnlyDictionary<string, VectorOrientation> OrientationByLabel =
        new Dictionary<string, VectorOrientation>(StringComparer.Ordinal) {
            ["Vectors in columns"] = VectorOrientation.Columns,
            ["Vectors in rows"]    = VectorOrientation.Rows,
        };
}
