namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Optional interface for cleaning up content instances when a per-workbook
/// service provider is disposed. Exposed publicly so cross-assembly content
/// instances (e.g. DrawerFormManager view holders) can be torn down without
/// reflection-based type matching.
/// </summary>
public interface ITaskPaneContentDisposer
{
    /// <summary>
    /// Clears hosted content/ViewModel references from this view holder
    /// (which typically returns it to its cached region where
    /// <see cref="System.Windows.Window.Owner"/> is null).
    /// </summary>
    void DisposeContent();
}
