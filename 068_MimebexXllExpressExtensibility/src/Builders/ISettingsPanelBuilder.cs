using System;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Builder for registering settings panels that appear in the Excel Kernel settings dialog.
/// </summary>
public interface ISettingsPanelBuilder
{
    /// <summary>
    /// Adds a settings panel of the specified type.
    /// </summary>
    /// <typeparam name="T">The settings panel type (should implement IModuleSettingsPanel from Shell).</typeparam>
    /// <param name="order">Optional order/sort index (lower values appear first, default: 100).</param>
    /// <returns>This builder for chaining.</returns>
    ISettingsPanelBuilder AddPanel<T>( int order = 100 ) where T : class;

    /// <summary>
    /// Adds a settings panel using a custom factory function.
    /// </summary>
    /// <param name="factory">Factory function to create the panel instance.</param>
    /// <param name="order">Optional order/sort index (lower values appear first, default: 100).</param>
    /// <returns>This builder for chaining.</returns>
    ISettingsPanelBuilder AddPanel( Func<IServiceProvider, object> factory, int order = 100 );
}
