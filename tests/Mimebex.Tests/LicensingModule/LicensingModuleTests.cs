using System.Globalization;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.Excel.Core;
using Mimebex.Licensing.Contracts;
using Mimebex.Tests.Modules;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Dialogs;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Licensing;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Licensing;
using Mimebex.XllExpress.Module.Licensing.Contracts;
using Mimebex.XllExpress.Module.Licensing.ViewModels;

namespace Mimebex.Tests.LicensingModule;

using Module = Mimebex.XllExpress.Module.Licensing.LicensingModule;
using LicenseChangedMessage = Mimebex.XllExpress.Extensibility.Messages.LicenseChangedMessage;

/// <summary>Refusal paths only. No test sends AddinLoadedMessage, so the account server is never called.</summary>
// Shares the telemetry user context and the messenger with the start tests.
[Collection("Aspects")]
public class LicensingModuleTests
{
    private static LicenseConfiguration Config(string server) => new()
    {
        ProductSku = "sku", ProductDisplayName = "VelneBex", GatingMode = LicenseGatingMode.EntitlementRequired,
        AccountUrl = "", ProfileUrl = "", AccountServerUrl = server, AccountProductId = "po_addin",
    };

    // As the module manager runs it: services, contributions, initialize.
    private static (ModuleHost Context, ServiceCollection Services) Start(Action<IServiceCollection> parent)
    {
        var host = ModuleHost.Start(parent, c => new Module(c));
        return (host, host.Collection);
    }

    private static void AssertSignedOutRibbon(ModuleHost context)
    {
        Assert.False(LicenseGate.IsEnabled);
        var ribbon = context.MetadataProvider;
        Assert.True(ribbon.GetVisible("SignInButton", false));
        Assert.False(ribbon.GetVisible("ProfileMenu", true));
        Assert.True(ribbon.GetVisible("LicenseStatus", false));
        // Paid controls are disabled; Settings stays reachable to sign in.
        Assert.False(ribbon.GetEnabled("AnyPaidButton"));
        Assert.True(ribbon.GetEnabled("SettingsButton"));
    }

    [Fact]
    public void SignedOutStart_IsNotLicensed_GateClosed_SignInShown()
    {
        var (context, _) = Start(s => s.AddSingleton<ILicenseConfiguration>(Config("https://accounts.example")));

        var state = Assert.IsType<LicenseState>(context.Services.GetService<ILicenseState>());
        Assert.False(state.IsSignedIn || state.IsLicensed);
        AssertSignedOutRibbon(context);

        // A licence-change notice while signed out is no transition: the gate stays shut.
        context.Messenger.Send(new LicenseChangedMessage());
        AssertSignedOutRibbon(context);
    }

    [Fact]
    public void ConfigureServices_AddsNoLicenceStateWithoutConfig_NorOverAParentOne()
    {
        // No configuration: nothing licensing-related; the user counts as signed out.
        var (none, noneServices) = Start(_ => { });
        Assert.DoesNotContain(noneServices, d => d.ServiceType == typeof(ILicenseState) || d.ServiceType == typeof(LicensingSectionViewModel));
        AssertSignedOutRibbon(none);

        // A parent's state stays the only one; no account client is added beside it.
        var parentState = ServiceDescriptor.Singleton<ILicenseState>(new PoHostConfigurationTests.SignedOut());
        var countBefore = 0;
        var (parentContext, parent) = Start(s =>
        {
            s.AddSingleton<ILicenseConfiguration>(Config("https://accounts.example")).Add(parentState);
            countBefore = s.Count;
        });
        Assert.Same(parentState, Assert.Single(parent, d => d.ServiceType == typeof(ILicenseState)));
        Assert.Equal(countBefore + 1, parent.Count);
        Assert.Same(parentState.ImplementationInstance, parentContext.Services.GetService<ILicenseState>());
        AssertSignedOutRibbon(parentContext);
    }

    [Fact]
    public async Task SectionSignIn_IsRefused_AndLicenseStaysEmpty()
    {
        var (context, _) = Start(s => s.AddSingleton<ILicenseConfiguration>(Config("https://accounts.example")));
        var vm = new LicensingSectionViewModel(context.Messenger, context.Services.GetRequiredService<ILicenseState>(),
            context.Services.GetRequiredService<ILicenseConfiguration>(), new InlineDispatcher(), NullLogger<LicensingSectionViewModel>.Instance);

        // The account client never got its server configuration: sign-in throws, the section logs it.
        await vm.LoginCommand.ExecuteAsync(null);

        Assert.False(vm.License is not null || vm.IsSignedIn || vm.IsLicensed);
        Assert.Equal("Not signed in", vm.LicenseStatusText);
        Assert.False(LicenseGate.IsEnabled);
    }

    private static string Describe(Dictionary<string, string> claims, DateTime expires) => LicensingSectionViewModel.DescribeLicense(
        LicenseView.From(new() { Email = "u@example.com", Claims = claims, IssuedAt = expires.AddDays(-30), ExpiresAt = expires, Signature = "" }), true);

    [Fact]
    public void DescribeLicense_TellsEachRefusalApart()
    {
        var culture = CultureInfo.CurrentCulture; // the text uses the current culture's month names
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var past = DateTime.UtcNow.AddDays(-2);
            Assert.Equal("Not signed in", LicensingSectionViewModel.DescribeLicense(null, false));
            Assert.Equal("No license found for this account", LicensingSectionViewModel.DescribeLicense(null, true));

            // An unlicensed envelope's status claim picks the message.
            Assert.Equal("All seats in use for this license", Describe(new() { [LicenseClaims.Status] = "seats_exhausted" }, past.AddDays(30)));

            // An expired trial (no status claim) and an unknown status fall back to the expiry text.
            Assert.Equal("Expired on January 15, 2025", Describe(new() { [LicenseClaims.Type] = "trial", [LicenseClaims.TermEnd] = "2025-01-15T00:00:00Z" }, past));
            Assert.Equal("Expired", Describe(new() { [LicenseClaims.Status] = "revoked" }, past));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
