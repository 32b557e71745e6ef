using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Extensions.Logging;

using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Extensibility.Hosting;

/// <summary>
/// Provides access to the kernel-level service provider, messaging, dialog, and logger services available to add-ins.
/// </summary>
public interface IAddinContext
{
    /// <summary>
    /// Gets the child per-workbook <see cref="IServiceProvider"/> for the current
    /// <see cref="ExcelKernel"/>. Add-ins resolve VMs, transient services, and
    /// kernel singletons from this provider — it is the home half of the
    /// home/view scope split. When STA binding is in effect every VM resolved
    /// from this provider is a STA-bound proxy; see
    /// <see cref="CommunityToolkit.Mvvm.Messaging.IMessenger"/> for the
    /// ambient-STA guarantee that holds on the calling STA thread.
    /// </summary>
    IServiceProvider Services { get; }

    /// <summary>
    /// Gets the per-workbook CommunityToolkit messenger used for intra-kernel
    /// pub/sub. Wrapped in <c>StaBoundMessenger</c> when the wrap is in effect
    /// — callers need no special handling.
    /// </summary>
    IMessenger Messenger { get; }

    /// <summary>
    /// Gets the metadata provider service for managing RibbonControl descriptor metadata.
    /// </summary>
    IRibbonItemMetadataProvider MetadataProvider { get; }

    /// <summary>
    /// Gets the dialog service for showing Fluent-styled modal dialogs.
    /// </summary>
    IDialogService DialogService { get; }

    /// <summary>
    /// Creates a logger for the specified type.
    /// </summary>
    /// <typeparam name="T">The type for which to create the logger.</typeparam>
    /// <returns>An <see cref="ILogger"/> instance for the specified type.</returns>
    ILogger CreateLogger<T>();

    /// <summary>
    /// Creates a logger for the specified type.
    /// </summary>
    /// <param name="type">The type for which to create the logger.</param>
    /// <returns>An <see cref="ILogger"/> instance for the specified type.</returns>
    ILogger CreateLogger( Type type );
}
