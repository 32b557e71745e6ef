/*
 * Registers the singleton configuration objects that the host modules read: settings, about,
 * feedback, updates, licensing and the three Library pane tools. AddPoHostConfiguration checks its
 * arguments, then runs the shell step and the library-pane step in turn. Values come from Product
 * metadata and fixed strings. The update page URL is built later from the container's
 * IRedirectManager, while the license URLs are built at once with a local RedirectManager on the
 * website URL.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.XllExpress.Module.About.Contracts;
using Mimebex.XllExpress.Module.Blueprints.Contracts;
using Mimebex.XllExpress.Module.Functions.Contracts;
using Mimebex.XllExpress.Module.Licensing.Contracts;
using Mimebex.XllExpress.Module.Lambdas.Contracts;
using Mimebex.XllExpress.Module.ProductFeedback.Contracts;
using Mimebex.XllExpress.Module.Settings.Contracts;
using Mimebex.XllExpress.Module.Updates.Contracts;
using Mimebex.XllExpress.Services;
using LicenseGatingMode = Mimebex.XllExpress.Module.Licensing.Contracts.LicenseGatingMode;
using RedirectManager = Mimebex.XllExpress.Services.RedirectManager;

namespace Mimebex.PO.Addin.Common;

public static class PoHostConfiguration
{
    /// <summary>
    /// Entitlement SKU given to licensing, whose gating mode below requires it.
    /// </summary>
    private const string ClerkProductSku = "velnebex_full_access";

    public static IServiceCollection AddPoHostConfiguration(
        this IServiceCollection services,
        IFeedbackConfiguration feedback,
        string? accountServerUrl = null)
    {
        // Both checks run before any registration, so a null argument leaves the collection
        // unchanged.
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(feedback);

        AddShellConfiguration(services, feedback, accountServerUrl);
        AddLibraryPaneConfiguration(services);
        return services;
    }

    private static void AddShellConfiguration(
        IServiceCollection services,
        IFeedbackConfiguration feedback,
        string? accountServerUrl)
    {
        services.AddSingleton<ISettingsConfiguration>(new SettingsConfiguration
        {
            TabId = "VelneBexTab",
            WindowTitle = "VelneBex Settings",
        });

        services.AddSingleton<IAboutConfiguration>(new AboutConfiguration
        {
            ProductName = Product.Name,
            Description = Product.Description,
            Version = Product.Version.ToString(3),
            WebsiteUrl = Product.WebsiteUrl,
            Copyright = Product.Manufacturer,
        });

        services.AddSingleton(feedback);

        services.AddSingleton<IUpdateConfiguration>(sp =>
        {
            var redirectManager = sp.GetRequiredService<IRedirectManager>();
            return new UpdateConfiguration
            {
                DownloadPageUrl = redirectManager.GetUrl(
                    "update",
                    ("v", Product.Version.ToString(3))),
            };
        });

        // The license configuration is registered as an instance, so its URLs are built now with a
        // local manager on the same website-plus-go/ base that ServiceConfiguration gives the
        // registered one.
        var redirectManager = new RedirectManager($"{Product.WebsiteUrl}go/");
        // A null accountServerUrl falls back to the fixed default; an empty string is kept as
        // given.
        services.AddSingleton<ILicenseConfiguration>(new LicenseConfiguration
        {
            ProductSku = ClerkProductSku,
            ProductDisplayName = Product.Name,
            GatingMode = LicenseGatingMode.EntitlementRequired,
            AccountUrl = redirectManager.GetUrl(RedirectKeys.Account),
            ProfileUrl = redirectManager.GetUrl("profile"),
            AccountServerUrl = accountServerUrl ?? "https://accounts.example",
            AccountProductId = "po_addin",
            SecureStoreServiceName = "Mimebex.PO",
        });
    }

    private static void AddLibraryPaneConfiguration(IServiceCollection services)
    {
        // All three tools name the same group, pane id, title and width; ToolOrder 0, 1 and 2
        // ranks Functions, Lambdas and Blueprints.
        services.AddSingleton<IFunctionBrowserConfiguration>(new FunctionBrowserConfiguration
        {
            TargetGroupId = "ToolsGroup",
            ButtonReferenceId = null,
            TargetPaneId = "Mimebex.Library",
            PaneTitle = "Library",
            PaneDefaultWidth = 600,
            ToolTitle = "Functions",
            ToolOrder = 0,
        });

        services.AddSingleton<ILambdaConfiguration>(new LambdaConfiguration
        {
            TargetGroupId = "ToolsGroup",
            ButtonReferenceId = "FunctionBrowserButton",
            TargetPaneId = "Mimebex.Library",
            PaneTitle = "Library",
            PaneDefaultWidth = 600,
            ToolTitle = "Lambdas",
            ToolOrder = 1,
        });

        services.AddSingleton<IBlueprintConfiguration>(new BlueprintConfiguration
        {
            TargetGroupId = "ToolsGroup",
            ButtonReferenceId = "LambdaManagerButton",
            TargetPaneId = "Mimebex.Library",
            PaneTitle = "Library",
            PaneDefaultWidth = 600,
            ToolTitle = "Blueprints",
            ToolOrder = 2,
        });
    }
}
