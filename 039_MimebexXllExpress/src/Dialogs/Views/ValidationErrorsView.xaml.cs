using System.Windows.Controls;

namespace Mimebex.XllExpress.Dialogs.Views;

/// <summary>
///   Code-behind for the validation errors dialog view.
/// </summary>
public partial class ValidationErrorsView : UserControl
{
	/// <summary>
	/// The XAML bindings expect a DataContext that exposes Errors, InsertAnywayCommand and
	/// CancelCommand.
	/// </summary>
	public ValidationErrorsView()
		=> InitializeComponent();
}
