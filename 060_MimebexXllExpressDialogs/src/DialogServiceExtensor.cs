using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Mimebex.XllExpress.Dialogs.Views;
using Mimebex.XllExpress.Extensibility.Dialogs;

namespace Mimebex.XllExpress.Dialogs
{
    /// <summary>
    /// Wires the registry, the service and dialog registrations into the container. The registry
    /// reads its dialogs from DialogRegistryOptions.
    /// </summary>
    public static class DialogServiceExtensions
    {
        /// <summary>
        /// Adds the dialog service with custom DialogService and DialogRegistry implementations.
        /// </summary>
        public static IServiceCollection AddDialogService(this IServiceCollection services)
        {
            // Uses AddSingleton, not TryAdd. Calling this twice adds a second IDialogService
            // registration, and the last one is what resolves.
            services.AddOptions<DialogRegistryOptions>();

            // Register the dialog registry as singleton with configured dialogs
            services.AddSingleton<IDialogRegistry>(sp =>
            {
                // Options are copied in once, when the registry is first resolved. All Configure
                // calls made on the collection before the provider is built are included.
                var registry = new DialogRegistry();
                
                var options = sp.GetService<IOptions<DialogRegistryOptions>>()?.Value;
                if (options?.Dialogs != null)
                {
                    foreach (var (name, (viewType, viewModelType)) in options.Dialogs)
                    {
                        // A configured view model type lacking IDialogAware throws here, at first
                        // resolution, not at configuration.
                        registry.RegisterDialog(name, viewType, viewModelType);
                    }
                }
                
                return registry;
            });

            // Register default dialog service
            services.AddSingleton<IDialogService, DialogService>();

            return services;
        }

        /// <summary>
        /// Adds the dialog service with custom implementations.
        /// </summary>
        public static IServiceCollection AddDialogService<TDialogService>(this IServiceCollection services)
            where TDialogService : class, IDialogService
        {
            services.AddOptions<DialogRegistryOptions>();

            services.AddSingleton<IDialogRegistry>(sp =>
            {
                // Same registry setup as AddDialogService; only the service implementation
                // differs.
                var registry = new DialogRegistry();
                
                var options = sp.GetService<IOptions<DialogRegistryOptions>>()?.Value;
                if (options?.Dialogs != null)
                {
                    foreach (var (name, (viewType, viewModelType)) in options.Dialogs)
                    {
                        registry.RegisterDialog(name, viewType, viewModelType);
                    }
                }
                
                return registry;
            });

            services.AddSingleton<IDialogService, TDialogService>();

            return services;
        }

        /// <summary>
        /// Adds the dialog service with standard dialogs pre-registered (MessageDialog and ConfirmationDialog).
        /// </summary>
        public static IServiceCollection AddDialogServiceWithStandardDialogs(this IServiceCollection services)
        {
            // The registry must be added for the standard dialogs' options to be read at all.
            services.AddDialogService();
            services.AddStandardDialogs();

            return services;
        }

        /// <summary>
        /// Registers the standard dialog views and view models (MessageDialog and ConfirmationDialog).
        /// </summary>
        public static IServiceCollection AddStandardDialogs(this IServiceCollection services)
        {
            // Register standard dialog models
            services.AddTransient<MessageDialog>();
            // Transient, so each showing gets a fresh view and view model with no state carried
            // over.
            services.AddTransient<MessageDialogViewModel>();
            services.AddTransient<ConfirmationDialog>();
            services.AddTransient<ConfirmationDialogViewModel>();

            // Configure the dialog registry options
            services.Configure<DialogRegistryOptions>(options =>
            {
                // Configure delegates run in registration order. A later registration under the
                // same name replaces this one.
                options.Dialogs["MessageDialog"] = (typeof(MessageDialog), typeof(MessageDialogViewModel));
                options.Dialogs["ConfirmationDialog"] = (typeof(ConfirmationDialog), typeof(ConfirmationDialogViewModel));
            });

            return services;
        }

        /// <summary>
        /// Registers a custom dialog with the DI container.
        /// </summary>
        public static IServiceCollection RegisterDialog<TView, TViewModel>(this IServiceCollection services, string name)
            where TView : class
            where TViewModel : class, IDialogAware
        {
            // Register the view and view model as transient
            services.AddTransient<TView>();
            // Transient for the same reason as the standard dialogs: one instance per showing.
            services.AddTransient<TViewModel>();

            // Configure in the options for the registry to pick up
            services.Configure<DialogRegistryOptions>(options =>
            {
                // The last registration for a given name wins once the options are built.
                options.Dialogs[name] = (typeof(TView), typeof(TViewModel));
            });

            return services;
        }

        /// <summary>
        /// Configures dialogs using a fluent builder pattern.
        /// </summary>
        public static IServiceCollection ConfigureDialogs(this IServiceCollection services, Action<IDialogRegistryBuilder> configure)
        {
            ArgumentNullException.ThrowIfNull(configure);

            // The builder writes straight to the collection, so this matches calling
            // RegisterDialog once for each dialog.
            var builder = new DialogRegistryBuilder(services);
            configure(builder);

            return services;
        }
    }

    /// <summary>
    /// Options for configuring dialog registration.
    /// </summary>
    public class DialogRegistryOptions
    {
        /// <summary>
        /// Uses the default ordinal string comparison, matching the registry's lookup.
        /// </summary>
        public Dictionary<string, (Type ViewType, Type ViewModelType)> Dialogs { get; } = new();
    }

    /// <summary>
    /// Builder for registering dialogs via fluent API.
    /// </summary>
    internal class DialogRegistryBuilder : IDialogRegistryBuilder
    {
        private readonly IServiceCollection _services;

        public DialogRegistryBuilder(IServiceCollection services)
        {
            _services = services;
        }

        public IDialogRegistryBuilder RegisterDialog<TView, TViewModel>(string name)
            where TView : class
            where TViewModel : class, IDialogAware
        {
            _services.AddTransient<TView>();
            _services.AddTransient<TViewModel>();
            
            _services.Configure<DialogRegistryOptions>(options =>
            {
                options.Dialogs[name] = (typeof(TView), typeof(TViewModel));
            });

            return this;
        }
    }
}
