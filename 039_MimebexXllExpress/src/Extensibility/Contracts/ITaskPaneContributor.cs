using Mimebex.XllExpress.Extensibility.Builders;

namespace Mimebex.XllExpress.Extensibility.Contracts;

/// <summary>
/// Optional contract for modules that register task panes through the fluent <see cref="ITaskPaneBuilder"/> API.
/// </summary>
public interface ITaskPaneContributor
{
    /// <summary>
    /// Configures task panes using the fluent builder API.
    /// </summary>
    void ConfigureTaskPanes(ITaskPaneBuilder builder);
}
