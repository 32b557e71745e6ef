using Microsoft.Extensions.Logging;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
///   Implementation of <see cref="ISettingsPanelBuilder"/>.
/// </summary>
public class SettingsPanelBuilder : ISettingsPanelBuilder
{
  private ILogger<SettingsPanelBuilder>? _logger;
  private readonly List<SettingsPanelRegistration> _registrations = [];

  /// <summary>
  ///   Initializes a new instance of <see cref="SettingsPanelBuilder"/>.
  /// </summary>
  /// <param name="logger">Optional logger.</param>
  public SettingsPanelBuilder(ILogger<SettingsPanelBuilder>? logger = null)
  {
    _logger = logger;
  }

  /// <summary>
  /// Sets the logger for this builder if none has been set yet.
  /// </summary>
  /// <param name="logger">The logger to use.</param>
  public void SetLogger(ILogger<SettingsPanelBuilder> logger)
  {
    // Only fills in a missing logger. A logger passed to the constructor or to an earlier call is
    // kept.
    _logger ??= logger;
  }

  /// <inheritdoc />
  public IReadOnlyList<SettingsPanelRegistration> Registrations =>
    _registrations.OrderBy(r => r.Order).ToList().AsReadOnly();

  /// <inheritdoc />
  public ISettingsPanelBuilder AddPanel<T>(int order = 100) where T : class
  {
    var registration = new SettingsPanelRegistration(typeof(T), null, order);
    _registrations.Add(registration);
    _logger?.LogDebug("Registered settings panel {PanelType} with order {Order}", typeof(T).Name, order);
    return this;
  }

  /// <inheritdoc />
  public ISettingsPanelBuilder AddPanel(Func<IServiceProvider, object> factory, int order = 100)
  {
    ArgumentNullException.ThrowIfNull(factory);
    var registration = new SettingsPanelRegistration(null, factory, order);
    _registrations.Add(registration);
    _logger?.LogDebug("Registered settings panel factory with order {Order}", order);
    return this;
  }

  /// <summary>
  /// Creates all registered panel instances using the provided service provider.
  /// </summary>
  /// <param name="serviceProvider">Service provider for dependency injection.</param>
  /// <returns>Collection of panel instances.</returns>
  public IEnumerable<object> CreatePanels(IServiceProvider serviceProvider)
  {
    ArgumentNullException.ThrowIfNull(serviceProvider);

    var panels = new List<object>();

    // Each panel is built in its own try, so one failing panel is logged and the rest are still
    // created.
    foreach (var registration in Registrations)
    {
      try
      {
        object? panel = null;

        // A factory takes precedence over a type, and a null result from either is skipped.
        if (registration.Factory is not null)
        {
          panel = registration.Factory(serviceProvider);
        }
        else if (registration.PanelType is not null)
        {
          // The container is asked first. Activator.CreateInstance needs a public parameterless
          // constructor and throws otherwise, which the catch below logs.
          panel = serviceProvider.GetService(registration.PanelType) ??
                  Activator.CreateInstance(registration.PanelType);
        }

        if (panel is not null)
        {
          panels.Add(panel);
        }
      }
      catch (Exception ex)
      {
        _logger?.LogError(ex, "Error creating settings panel {PanelType}",
          registration.PanelType?.Name ?? "Factory");
      }
    }

    return panels;
  }
}
