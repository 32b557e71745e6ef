/*
 * Drives the Case Generator pane. The user picks a template file. Preview reads the file and the
 * active workbook's selection through CaseFiles, validates them, and builds a preview tree.
 * Generate then writes files from the stored template text into the folder of the previewed
 * template. The two commands share _template and PreviewRoot, and Generate needs a successful
 * Preview first. This order is enforced by the command's CanExecute tied to HasPreview and by a
 * null check. Status reports each outcome.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Mimebex.Excel.WorkbookEngine;
using Mimebex.PO.Module.CaseGenerator.Services;
using Mimebex.ModuleExpress.Abstractions;
using Mimebex.XllExpress.Extensibility;

namespace Mimebex.PO.Module.CaseGenerator.ViewModels
{
    public partial class CaseGeneratorViewModel : ViewModelBase
    {
        private readonly ILogger<CaseGeneratorViewModel> _logger;
        /// <summary>
        /// Used to open the active workbook on every preview, so each preview reads the current
        /// selection.
        /// </summary>
        private readonly IWorkbookEngineFactory _engines;

        // The template text the preview was built from; generating writes this text.
        private string _template = string.Empty;

        /// <summary>
        /// Root of the preview tree the view binds to.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasPreview))]
        [NotifyCanExecuteChangedFor(nameof(GenerateCommand))]
        private Models.PreviewRowModel? _previewRoot;

        /// <summary>
        /// Count of cases from the last preview, set before validation so it still shows the
        /// selection size when validation fails.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasPreview))]
        private int _fileCount;

        /// <summary>
        /// Number of token names read from the selection.
        /// </summary>
        [ObservableProperty]
        private int _tokenCount;

        [ObservableProperty]
        private Models.PreviewRowModel? _selectedPreviewRow;

        [ObservableProperty]
        private string _templatePath = string.Empty;

        /// <summary>What would make a file of the last preview wrong; empty when none would.</summary>
        public ObservableCollection<Models.ValidationEntry> Validation { get; } = [];

        /// <summary>True once a successful preview has been built and can be generated.</summary>
        public bool HasPreview => PreviewRoot is not null;

        public CaseGeneratorViewModel(
            IMenuItems menuItems,
            IPreferences preferences,
            ILogger<CaseGeneratorViewModel> logger,
            IWorkbookEngineFactory engines)
            : base(menuItems, preferences, logger)
        {
            _logger = logger;
            _engines = engines;
            // The pane starts collapsed, and OnLoaded expands it.
            IsExpanded = false;
        }

        public override void OnLoaded()
        {
            IsExpanded = true;
        }

        [RelayCommand]
        private void BrowseTemplate()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Select Template File",
                Filter = "All Files (*.*)|*.*",
                CheckFileExists = true
            };

            // ShowDialog returns a nullable bool; false or null means the dialog was cancelled,
            // and the current TemplatePath is kept.
            if (dlg.ShowDialog() != true)
                return;

            // Choosing a file leaves any earlier preview in place; Generate keeps using the text
            // and path captured by the last Preview until Preview runs again.
            TemplatePath = dlg.FileName;
        }

        [RelayCommand]
        private void Preview()
        {
            // A failed or wrong preview leaves none, so nothing is generated from it.
            PreviewRoot = null;
            // Clears entries from the previous run so only this preview's problems are shown.
            Validation.Clear();
            try
            {
                // A missing or unreadable file throws into the catch, leaving PreviewRoot null and
                // Generate disabled.
                _template = File.ReadAllText(TemplatePath);
                // ReadSelection returns the token names and a list of case rows from the selection
                // of the active workbook.
                var (tokenNames, cases) = CaseFiles.ReadSelection(_engines.OpenActive());
                FileCount = cases.Count;
                TokenCount = tokenNames.Length;
                foreach (var entry in CaseFiles.Validate(_template, tokenNames, cases))
                    Validation.Add(entry);
                // Any single validation entry blocks the preview, but FileCount and TokenCount
                // stay set.
                if (Validation.Count > 0)
                {
                    Status = $"Error: {Validation.Count} problem(s) would make the files wrong.";
                    return;
                }

                // The root stands for the template: its full path, beside which the files are written.
                var root = new Models.PreviewRowModel(TemplatePath, [], tokenNames) { IsExpanded = true };
                // Each case row becomes a child of the root, and Generate writes one file set from
                // these children.
                cases.ForEach(root.Children.Add);
                // PreviewRoot is set last, so HasPreview and GenerateCommand only turn true once
                // everything before it has succeeded; the view also refreshes its column headers
                // on this change.
                PreviewRoot = root;
                Status = $"Preview: {FileCount} files, {TokenCount} tokens.";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error previewing cases of template: {Path}", TemplatePath);
                Status = $"Error: {ex.Message}";
            }
        }

        [RelayCommand(CanExecute = nameof(HasPreview))]
        private void Generate()
        {
            // This repeats the CanExecute check for callers that invoke Generate directly.
            if (PreviewRoot is null)
            {
                Status = "Error: no files written; preview the cases first.";
                return;
            }
            try
            {
                // The target folder is the directory of the root's OutputFile, which was
                // TemplatePath at preview time; for example, a template at C:\cases\tpl.txt writes
                // into C:\cases.
                var written = CaseFiles.Write(_template, Path.GetDirectoryName(PreviewRoot.OutputFile)!, PreviewRoot.Children);
                Status = $"Done. Wrote {written} files.";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error writing case files");
                Status = $"Error: {ex.Message}";
            }
        }
    }
}
