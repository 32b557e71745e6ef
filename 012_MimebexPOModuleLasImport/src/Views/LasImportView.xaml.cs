namespace Mimebex.PO.Module.LasImport.Views;

using System.Windows.Controls;

/// <summary>
/// View for importing a LAS file: pick the file, choose the curves in the tree and the
/// sheet layout, then import. Everything is bound to the LasImportViewModel.
/// </summary>
public partial class LasImportView : UserControl
{
	public LasImportView()
	{
		InitializeComponent();
	}
}
