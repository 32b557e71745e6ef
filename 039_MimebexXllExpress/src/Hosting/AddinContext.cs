using CommunityToolkit.Mvvm.Messaging;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimebex.XllExpress.Hosting
{
	/// <summary>
	/// Wraps the XLL services, ribbon state, and messaging infrastructure for consumption by add-in code.
	/// </summary>
	public class AddinContext(IServiceProvider services, IMessenger messenger, IRibbonItemMetadataProvider metadataProvider, ModuleManager moduleManager, ILoggerFactory loggerFactory) : IWindowsAddinContext
	{
		/// <summary>
		/// Kept only as the fallback for LoggerFactory when Services does not register an
		/// ILoggerFactory.
		/// </summary>
		private readonly ILoggerFactory _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

		/// <summary>
		/// Gets the service provider tied to the active add-in instance.
		/// </summary>
		public IServiceProvider Services { get; internal set; } = services ?? throw new ArgumentNullException(nameof(services));

		/// <summary>
		/// Gets the MVVM messenger for publishing and subscribing to application messages.
		/// </summary>
		public IMessenger Messenger { get; } = messenger ?? throw new ArgumentNullException(nameof(messenger));

		/// <summary>
		/// Gets the metadata provider used to resolve ribbon item metadata.
		/// </summary>
		public IRibbonItemMetadataProvider MetadataProvider { get; } = metadataProvider ?? throw new ArgumentNullException(nameof(metadataProvider));

		/// <summary>
		/// Gets the dialog service for displaying modal dialogs.
		/// </summary>
		public IDialogService DialogService =>
			(IDialogService?)Services.GetService(typeof(IDialogService))
				?? throw new InvalidOperationException("IDialogService is not registered in the current provider.");

		/// <summary>
		/// Gets the XLL module manager responsible for handling loaded XLL modules and custom functions.
		/// </summary>
		public ModuleManager ModuleManager { get; } = moduleManager ?? throw new ArgumentNullException(nameof(moduleManager));

		/// <summary>
		/// Gets or sets the active ribbon user interface. Assigned by <see cref="ModularExcelRibbon"/>.
		/// </summary>
		public ExcelDna.Integration.CustomUI.IRibbonUI? RibbonUI { get; set; }

		/// <summary>
		/// Gets or sets the active ribbon instance. Assigned by <see cref="ModularExcelRibbon"/>.
		/// </summary>
		public ModularExcelRibbon? Ribbon { get; set; }

		/// <summary>
		/// Looked up again on every access, so a logger factory registered in a replaced Services
		/// provider takes effect without rebuilding this context. The constructor factory is used
		/// only when the provider has none.
		/// </summary>
		private ILoggerFactory LoggerFactory =>
			Services.GetService(typeof(ILoggerFactory)) as ILoggerFactory
				?? _loggerFactory;

		/// <summary>
		/// Creates a logger of the specified type.
		/// </summary>
		/// <typeparam name="T">The type to use for logger category name.</typeparam>
		/// <returns>A logger instance.</returns>
		public ILogger CreateLogger<T>()
		{
			// Each call takes the factory in effect at that moment, so loggers created before
			// Services is replaced keep their earlier factory.
			return LoggerFactory.CreateLogger<T>();
		}

		/// <summary>
		/// Creates a logger of the specified type.
		/// </summary>
		/// <param name="type">The type to use for logger category name.</param>
		/// <returns>A logger instance.</returns>
		public ILogger CreateLogger(Type type)
		{
			return LoggerFactory.CreateLogger(type);
		}

		/// <summary>
		/// Gets the current Windows add-in context instance.
		/// </summary>
		public static IWindowsAddinContext Current
		{
			get => _current;
			// Only this assembly can assign the shared context.
			internal set => _current = value;
		}

		private static IWindowsAddinContext? _current;

		/// <summary>
		/// Resets the static context instance. This is only intended for testing purposes.
		/// </summary>
		internal static void Reset()
		{
			// Current returns null after this until it is assigned again.
			_current = null;
		}
	}
}
