namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Host-side contract for a cross-assembly task pane content view. Lets the task pane service
/// bind a ViewModel to a content instance without reflection when its view type may live in
/// an assembly the shell does not reference.
/// </summary>
public interface IModuleTaskPaneHost
{
    /// <summary>
    /// Assigns the given ViewModel instance to this content's <c>DataContext</c>.
    /// Implementations should throw <see cref="ArgumentException"/> if the ViewModel
    /// is not of the expected type.
    /// </summary>
    /// <param name="viewModel">The ViewModel instance adapted to the previously requested namespace.</param>
    void BindViewModel( object viewModel );
}
