using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
// No Services namespace exists in this part and nothing from it is used here.
// using Mimebex.PO.Module.CaseGenerator.Services;
using Mimebex.ModuleExpress.Abstractions;
using Mimebex.XllExpress.Extensibility;

namespace Mimebex.PO.Module.CaseGenerator.ViewModels
{
    public partial class CaseGeneratorViewModel : ViewModelBase
    {
        /// <summary>
        /// Root of the preview tree the view binds to.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasPreview))]
        private Models.PreviewRowModel? _previewRoot;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasPreview))]
        private int _fileCount;

        [ObservableProperty]
        private int _tokenCount;

        [ObservableProperty]
        private Models.PreviewRowModel? _selectedPreviewRow;

        /// <summary>True once a successful preview has been built and can be generated.</summary>
        public bool HasPreview => PreviewRoot is not null;

        /// <summary>
        /// The view refreshes its value column headers only when the PreviewRoot property raises a
        /// change, so a preview must be assigned through that property.
        /// </summary>
        public CaseGeneratorViewModel(
            IMenuItems menuItems,
            IPreferences preferences,
            ILogger<CaseGeneratorViewModel> logger)
            : base(menuItems, preferences, logger)
        {
            // Starts collapsed. OnLoaded expands it only after the view has loaded.
            IsExpanded = false;
        }

        public override void OnLoaded()
        {
            IsExpanded = true;
        }
    }
}
