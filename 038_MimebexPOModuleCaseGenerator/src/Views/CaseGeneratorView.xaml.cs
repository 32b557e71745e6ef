/*
 * Keeps four fixed value column headers in step with the view model's preview. It follows whatever
 * DataContext is set, moving its PropertyChanged subscription whenever the context changes. On
 * each PreviewRoot change it reads the token pairs of the first case row and sets the headers from
 * them, leaving unused columns with empty headers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids;
using Mimebex.PO.Module.CaseGenerator.Models;
using Mimebex.PO.Module.CaseGenerator.ViewModels;

namespace Mimebex.PO.Module.CaseGenerator.Views
{
    /// <summary>
    /// Code-behind for the Case Generator view. The value column's header is the
    /// token name without its <c>&lt;%</c>/<c>%&gt;</c> markers.
    /// This changes per preview, so it is managed here.
    /// </summary>
    public partial class CaseGeneratorView : UserControl
    {
        public CaseGeneratorView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the old view model so that, once replaced, it no longer updates this view.
            if (e.OldValue is INotifyPropertyChanged oldVm)
                oldVm.PropertyChanged -= OnViewModelPropertyChanged;
            if (e.NewValue is INotifyPropertyChanged newVm)
                newVm.PropertyChanged += OnViewModelPropertyChanged;
            // Refreshes at once, since the new context may already hold a preview.
            UpdateValueColumnHeaders();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CaseGeneratorViewModel.PreviewRoot))
                UpdateValueColumnHeaders();
        }

        private void UpdateValueColumnHeaders()
        {
            // The first case row decides the header order through its TokenPairs; with no view
            // model, no preview or no rows, the empty array leaves all headers blank.
            var pairs = (DataContext as CaseGeneratorViewModel)?.PreviewRoot
                            ?.Children.FirstOrDefault()?.TokenPairs
                        ?? (System.Collections.Generic.IReadOnlyList<(string TokenName, string Value)>)System.Array.Empty<(string, string)>();

            // Only four columns exist, so tokens past the fourth get no header; with two tokens,
            // columns 0 and 1 are named and columns 2 and 3 get "".
            var columns = new[] { ValueColumn0, ValueColumn1, ValueColumn2, ValueColumn3 };
            for (int i = 0; i < columns.Length; i++)
                columns[i].Header = i < pairs.Count ? HeaderFor(pairs[i].TokenName) : "";
        }

        /// <summary>Strips the <c>&lt;%</c>/<c>%&gt;</c> delimiters for display.</summary>
        private static string HeaderFor(string token)
        {
            var t = token.Trim();
            // The token is trimmed first, so " <%Name%> " gives "Name"; Length > 4 keeps "<%%>"
            // unchanged because nothing lies between its markers.
            if (t.StartsWith("<%", StringComparison.Ordinal) && t.EndsWith("%>", StringComparison.Ordinal) && t.Length > 4)
                t = t[2..^2];
            return t;
        }
    }
}
