using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Mimebex.PO.Module.SimResultImport.Models
{
    /// <summary>
    /// Top-level row in the Details grid: one worksheet with its running totals. Expandable to list
    /// the individual result files placed on that sheet.
    /// </summary>
    public partial class SheetPreviewRow : ObservableObject
    {
        public string SheetName { get; }

        /// <summary>Distinct vectors selected for the sheet</summary>
        public int SelectedVectors { get; }

        /// <summary>Distinct vectors found in all result files for the sheet</summary>
        public int TotalVectors { get; }

        /// <summary>Accumulated steps across all files and groups placed on the sheet</summary>
        public int Steps { get; }

        /// <summary>
        /// The toolkit generates IsExpanded and IsSelected with change notification for grid
        /// binding.
        /// </summary>
        [ObservableProperty]
        private bool _isExpanded;

        [ObservableProperty]
        private bool _isSelected;

        /// <summary>
        /// File rows for this sheet. They use the same type so the grid can nest them under the
        /// sheet row.
        /// </summary>
        public ObservableCollection<SheetPreviewRow> Children { get; } = new();

        /// <summary>
        /// The totals are get-only and fixed at construction. A changed selection or filter needs a
        /// new row.
        /// </summary>
        public SheetPreviewRow(string sheetName, int selectedVectors, int totalVectors, int steps)
        {
            SheetName = sheetName;
            SelectedVectors = selectedVectors;
            TotalVectors = totalVectors;
            Steps = steps;
        }
    }
}
