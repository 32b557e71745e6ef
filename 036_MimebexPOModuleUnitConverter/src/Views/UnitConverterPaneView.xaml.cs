using System.Windows.Controls;

namespace Mimebex.PO.Module.UnitConverter.Views;

/// <summary>
/// View for converting a value between units: pick the category and the from/to units, read the
/// result and formula, or convert the selected cells. Everything is bound to the
/// UnitConverterPaneViewModel.
/// </summary>
public partial class UnitConverterPaneView : UserControl
{
    public UnitConverterPaneView()
    {
        InitializeComponent();
    }
}
