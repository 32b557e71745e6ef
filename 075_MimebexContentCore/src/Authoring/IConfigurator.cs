namespace Mimebex.Content.Core.Authoring;

/// <summary>
/// Configures content from the given context.
/// </summary>
public interface IConfigurator<in TContext>
{
    /// <summary>
    /// The in modifier lets a configurator for a base context type serve where a derived context is
    /// expected.
    /// </summary>
    void Configure(TContext context);
}
