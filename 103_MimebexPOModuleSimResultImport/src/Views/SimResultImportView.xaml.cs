namespace Mimebex.PO.Module.SimResultImport.Views;

using System.Windows.Controls;

using ActiproSoftware.Windows.Controls.Grids;

/// <summary>
/// View for importing simulation result data.
/// Explicitly references assemblies
/// used only via XAML namespace declarations so the linker includes them.
/// </summary>
public partial class SimResultImportView : UserControl
{
	/// <summary>
	/// Only the typeof reference matters; the field is never read, so removing it as unused would
	/// drop the grids assembly.
	/// </summary>
	private static readonly Type _gridsAssemblyRef = typeof(TreeListView);

	public SimResultImportView()
	{
		InitializeComponent();
	}
}
