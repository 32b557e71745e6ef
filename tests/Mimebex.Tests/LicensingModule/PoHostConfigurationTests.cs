/*
 * Tests the services that AddPoHostConfiguration registers by resolving them from a built
 * provider: the licence, update and library-tool configurations, and the content-refresh gate's
 * reaction to licence-change messages. The first test supplies a RedirectManager under the Go
 * prefix, and the expected account, profile, update and help links are all built from that prefix.
 * The SignedOut licence state defined here is also registered as a parent state by the licensing
 * module tests.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Licensing.Contracts;
using Mimebex.PO.Addin.Common;
using Mimebex.PO.Addin.Common.Adapters;
using Mimebex.XllExpress.Licensing;
using Mimebex.XllExpress.Module.Blueprints.Contracts;
using Mimebex.XllExpress.Module.Functions.Contracts;
using Mimebex.XllExpress.Module.Lambdas.Contracts;
using Mimebex.XllExpress.Module.Licensing.Contracts;
using Mimebex.XllExpress.Module.ProductFeedback.Contracts;
using Mimebex.XllExpress.Module.Updates.Contracts;
using Mimebex.XllExpress.Services;
using LicenseChangedMessage = Mimebex.XllExpress.Extensibility.Messages.LicenseChangedMessage;

namespace Mimebex.Tests.LicensingModule;

/// <summary>052: the host configuration VelneBexAddIn registers through ServiceConfiguration.</summary>
public class PoHostConfigurationTests
{
    /// <summary>
    /// Prefix every redirect link is expected under; it ends with a slash, so each expected URL is
    /// Go plus a bare path, such as Go + "account".
    /// </summary>
    private const string Go = "https://product-site.example/go/";

    /// <summary>
    /// Feedback settings handed to AddPoHostConfiguration; ProductVersion 1.15.0 is what reappears
    /// as the v query value of the update download URL.
    /// </summary>
    private static readonly FeedbackConfiguration Feedback = new()
    { ApplicationInsightsConnectionString = "", ProductName = "VelneBex", ProductVersion = "1.15.0", DefaultEnabled = true };

    // A licence state with nobody signed in; sign-in is refused.
    internal sealed class SignedOut : ILicenseState
    {
        public LicenseView? Current => null;
        public bool IsSignedIn => false;
        public bool IsLicensed => false;
        public string UserName => "";
        /// <summary>
        /// Throws directly instead of returning a faulted task, so a caller sees the exception at
        /// the call itself.
        /// </summary>
        public Task SignInAsync() => throw new InvalidOperationException("refused");
        public void SignOut() { }
        public Task<string> GetAccessTokenAsync(CancellationToken ct = default) => Task.FromResult("");
    }

    [Fact]
    public void HostConfiguration_PointsAtTheAccountServer_AndRedirectsUnderGo()
    {
        // Both arguments are null-checked: a null service collection and a null feedback
        // configuration each throw ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => PoHostConfiguration.AddPoHostConfiguration(null!, Feedback));
        Assert.Throws<ArgumentNullException>(() => new ServiceCollection().AddPoHostConfiguration(null!));

        using var sp = new ServiceCollection()
            .AddSingleton<IRedirectManager>(new RedirectManager(Go))
            .AddPoHostConfiguration(Feedback)
            .BuildServiceProvider();

        var licence = sp.GetRequiredService<ILicenseConfiguration>();
        // Account server, gating mode and display name are compared as one tuple, so a failure
        // shows all three values together.
        Assert.Equal(("https://accounts.example", LicenseGatingMode.EntitlementRequired, "VelneBex"),
            (licence.AccountServerUrl, licence.GatingMode, licence.ProductDisplayName));
        Assert.Equal((Go + "account", Go + "profile"), (licence.AccountUrl, licence.ProfileUrl));

        // The update link carries the feedback ProductVersion as its v parameter: Go +
        // "update?v=1.15.0".
        Assert.Equal(Go + "update?v=1.15.0", sp.GetRequiredService<IUpdateConfiguration>().DownloadPageUrl);

        // BuildUrl trims the prefix's slash; ProductInfo adds one back.
        Assert.Equal(Go + "function/", new ProductInfo().FunctionHelpUrlBase);
    }

    [Fact]
    public void LibraryTools_ShareOnePane_AndEachButtonFollowsThePreviousTool()
    {
        // No IRedirectManager is registered here, yet all three library-tool configurations are
        // expected to resolve.
        using var sp = new ServiceCollection().AddPoHostConfiguration(Feedback).BuildServiceProvider();
        var functions = sp.GetRequiredService<IFunctionBrowserConfiguration>();
        var lambdas = sp.GetRequiredService<ILambdaConfiguration>();
        var blueprints = sp.GetRequiredService<IBlueprintConfiguration>();

        // Distinct over the three (pane id, title, width) tuples leaving one element means all
        // three tools open in the same pane with the same title and width.
        Assert.Single(new[] { (functions.TargetPaneId, functions.PaneTitle, functions.PaneDefaultWidth),
            (lambdas.TargetPaneId, lambdas.PaneTitle, lambdas.PaneDefaultWidth), (blueprints.TargetPaneId, blueprints.PaneTitle, blueprints.PaneDefaultWidth) }.Distinct());
        // ToolOrder 0, 1, 2 fixes the order functions, lambdas, blueprints; each later tool's
        // ButtonReferenceId names the button of the tool just before it, and the first has none.
        Assert.Equal(new[] { 0, 1, 2 }, new[] { functions.ToolOrder, lambdas.ToolOrder, blueprints.ToolOrder });

        Assert.Null(functions.ButtonReferenceId);
        Assert.Equal(FunctionBrowserIds.Controls.FunctionBrowserButton, lambdas.ButtonReferenceId);
        Assert.Equal(LambdaManagerIds.Controls.LambdaManagerButton, blueprints.ButtonReferenceId);
    }

    [Fact]
    public void ContentRefreshGate_ShutWhileSignedOut_SilentOnceDisposed()
    {
        var messenger = new StrongReferenceMessenger();
        // The gate is built over a licence state that is never signed in, so IsReady must stay
        // false whatever message arrives.
        var gate = new LicenseStateContentRefreshGate(new SignedOut(), messenger);
        var raised = 0;
        gate.ReadyChanged += (_, _) => raised++;

        Assert.False(gate.IsReady);
        // A licence-change message still raises ReadyChanged once, although readiness stays false;
        // the handler only counts raises.
        messenger.Send(new LicenseChangedMessage());
        Assert.Equal(1, raised);

        // After Dispose the gate must ignore the messenger: the next send has to leave the count
        // at 1.
        gate.Dispose();
        messenger.Send(new LicenseChangedMessage());
        Assert.Equal(1, raised);
    }
}
