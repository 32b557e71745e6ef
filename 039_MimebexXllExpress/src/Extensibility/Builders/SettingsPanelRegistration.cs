using System;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Represents a registration of a settings panel ViewModel to be displayed in the
/// main Settings dialog inside its host task pane's settings ViewModel.
/// </summary>
/// <param name="PanelType">The ViewModel type implementing <see cref="ISettingsPanelViewModel"/>.</param>
/// <param name="Factory">Factory function that creates the ViewModel instance from IServiceProvider.</param>
/// <param name="Order">Sort order within the group.</param>
public sealed record SettingsPanelRegistration(
    Type PanelType,
    Func<IServiceProvider, object> Factory,
    int Order);
