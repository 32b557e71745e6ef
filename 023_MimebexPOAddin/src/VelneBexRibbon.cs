/*
 * Supplies the ribbon for the modular ribbon host. The base layout comes from
 * VelneBexRibbonFactory, and three image keys are bound to resource images. After the ribbon
 * loads, it listens for license changes and asks, through a messenger message, for the license
 * controls to be refreshed.
 */
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.Logging.Framework;
using Mimebex.PO.Addin.Factories;
using Mimebex.PO.Resources;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Hosting;

namespace Mimebex.PO.Addin;

[ComVisible(true)]
public class VelneBexRibbon : ModularExcelRibbon
{
    private ILogger? _logger;

    protected override RibbonCustomUI BuildBaseRibbon()
    {
        return new VelneBexRibbonFactory().Build();
    }

    protected override void RegisterProductImages() => RegisterImages();

    public static void RegisterImages()
    {
        var metadataProvider = AddinContext.Current?.Services.GetService<IRibbonItemMetadataProvider>();

        // Without a current context or metadata provider, no images are registered and nothing
        // reports it.
        if (metadataProvider == null)
        {
            return;
        }

        metadataProvider.SetImage(
            "error",
            () => ContentUI.error);
        metadataProvider.SetImage(
            "SignIn",
            () => ContentUI.download);
        metadataProvider.SetImage(
            "Profile",
            () => ContentUI.success);
        
    }
    protected override void OnRibbonLoaded()
    {
        _logger = AddinContext.Current?.CreateLogger<VelneBexRibbon>();


        // This instance is the recipient, unlike the add-in's registration under its type, so each
        // loaded ribbon gets its own subscription.
        AddinContext.Current?.Messenger?.Register<LicenseChangedMessage>(this, (_, _) => OnLicenseChanged());

        _logger?.RibbonLoaded();
    }

    private void OnLicenseChanged()
    {
        InvalidateLicenseControls();
    }

    public static void InvalidateLicenseControls()
    {
        // Only these four control ids are refreshed. A new license-dependent control needs its id
        // added here.
        AddinContext.Current?.Messenger?.Send(new RibbonInvalidateControlsMessage("LicenseStatus", "SignInButton", "ProfileMenu", "ProfileUserName"));
    }
}
