using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using ExcelDna.Integration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Mimebex.Account.Client;
using Mimebex.Licensing.Contracts;
using Mimebex.Logging.AppInsight;
using Mimebex.Logging.Framework;
using Mimebex.SecureStorage;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Aspects;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Licensing;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Licensing;
using Mimebex.XllExpress.Module.Settings.Contracts.Messages;
using Mimebex.XllExpress.Module.Licensing.Contracts;
using Mimebex.XllExpress.Module.Licensing.ViewModels;

namespace Mimebex.XllExpress.Module.Licensing;

/// <summary>
/// Core licensing services module that wraps the Clerk licensing provider.
/// Provides ILicenseState.
///
/// Configurable via ILicenseConfiguration (registered by the parent addin).
/// </summary>
[AppModule(Id = "Mimebex.XllExpress.Licensing", Name = "Licensing", LoadOrder = 20)]
public class LicensingModule : ExcelModuleBase
{
    /// <summary>
    /// Ribbon action messages can carry any control ID; anything not listed here is ignored by this
    /// module.
    /// </summary>
    private static readonly HashSet<string> _licensingControlIds = new HashSet<string>
    {
        "LicenseStatus",
        "SignInButton",
        "ProfileMenu",
        "ProfilePOAccount",
        "ProfileClerkAccount",
        "ProfileSignOut"
    };

    // Controls that stay usable regardless of license status — notably Settings, which must
    // be reachable to sign in or restore a license. DefaultEnabled=false would otherwise gate them.
    private static readonly string[] _alwaysEnabledControls = { "SettingsButton" };

    public override ModuleDescriptor Describe()
    {
        return new ModuleDescriptor
        {
            Description = "Core licensing services - wraps Clerk licensing provider"
        };
    }

    public LicensingModule(IAddinContext context) : base(context)
    {
    }

    /// <summary>
    /// The section view model is registered whenever configuration exists, even when the parent
    /// addin supplies ILicenseState, so this must stay ahead of the early return below.
    /// </summary>
    public override void ConfigureServices(IServiceCollection services)
    {
        // Peek ILicenseConfiguration (registered by the parent addin *before* modules) to decide
        // whether the Licensing Settings section is in scope for this addin.
        var licenseConfig = services.PeekInstance<ILicenseConfiguration>();
        if (licenseConfig != null)
        {
            services.AddTransient<LicensingSectionViewModel>();
        }

        // Check if ILicenseState is already registered (e.g., by parent addin like WorksheetFunctions)
        var hasLicenseState = services.Any(d => d.ServiceType == typeof(ILicenseState));

        // Skip if already registered
        if (hasLicenseState)
        {
            // The parent's ILicenseState is used as-is, and none of the account, token or licence
            // client services below are added by this module.
            return;
        }

        // No-op if the configuration intentionally has no account server (provider swap).
        if (licenseConfig == null || string.IsNullOrWhiteSpace(licenseConfig.AccountServerUrl))
        {
            // Without a configured account server, nothing licensing-related is registered, so
            // GetService<ILicenseState> returns null and the null checks elsewhere treat the user
            // as signed out and unlicensed.
            return;
        }

        // Drive token + license resolution from the configured account server.
        services.AddTeam76AccountClient(opts => { opts.ServerUrl = licenseConfig.AccountServerUrl; opts.ProductId = licenseConfig.AccountProductId; });
        services.AddSecureTokenStore(opts => opts.ServiceName = licenseConfig.SecureStoreServiceName);
        services.AddSecureLicenseEnvelopeStore();
        // The client services are registered before LicenseState, which adapts over them.
        services.AddLicenseClient();
        // Default seams for the license client.
        services.AddDefaultLicenseClientSeams();

        // Host-app adapter over the SDK's login/account clients.
        services.AddSingleton<ILicenseState, LicenseState>();
    }

    public override void Configure(IExcelKernelBuilder builder)
    {
        // Get license configuration
        var config = Services?.GetService<ILicenseConfiguration>();
        if (config == null) { Logger.LogWarning("{Module}: ILicenseConfiguration not registered in DI — skipping ribbon and panel contributions. The Licensing panel will not appear in the Settings dialog and the Profile/SignIn/LicenseStatus ribbon controls will not be created.", nameof(LicensingModule)); return; }

        ConfigureRibbon(builder.Ribbon, config);
        ConfigureSettingsPanels(builder.Settings);
    }

    /// <summary>
    /// SignInButton is anchored after ProfileMenu and LicenseStatus after SignInButton, so in
    /// SettingsGroup the status button follows whichever of Profile or Sign In is visible.
    /// </summary>
    private static void ConfigureRibbon(IRibbonBuilder builder, ILicenseConfiguration config)
    {
        // Use product name directly from configuration.
        string serviceName = config.ProductDisplayName;

        // Create Profile menu
        var profileMenu = new RibbonMenu("ProfileMenu", "Profile")
        {
            Size = "large",
            ImageMso = "AccountMenu",
            GetVisible = "GetVisible",
            Screentip = "Account",
            Supertip = $"Manage your {serviceName} account."
        };

        profileMenu.AddButton(new RibbonButton("ProfilePOAccount", "My Profile")
        {
            ImageMso = "EnterPerson",
            OnAction = "OnAction",
            Screentip = "My Profile",
            Supertip = $"Open your {serviceName} profile page."
        });

        profileMenu.AddButton(new RibbonButton("ProfileClerkAccount", "Manage Account")
        {
            ImageMso = "UserRolesManage",
            OnAction = "OnAction",
            Screentip = "Manage Account",
            Supertip = "Manage your account settings, billing, and subscription."
        });

        profileMenu.AddSeparator(new RibbonMenuSeparator("ProfileSeparator1"));

        profileMenu.AddButton(new RibbonButton("ProfileSignOut", "Sign Out")
        {
            OnAction = "OnAction",
            Screentip = "Sign Out",
            Supertip = $"Sign out of your {serviceName} account."
        });

        // GetVisible and OnAction name ribbon callbacks; visibility comes from the
        // MetadataProvider values set in the Update*Visibility methods, and clicks arrive as
        // RibbonOnActionMessage.
        builder.AddMenuToGroup("SettingsGroup", profileMenu);

        // Create Sign In button (shown when NOT signed in)
        var signInButton = new RibbonButton("SignInButton", "Sign In")
        {
            Size = "large",
            ImageMso = "AccountMenu",
            GetVisible = "GetVisible",
            OnAction = "OnAction",
            Screentip = "Sign In",
            Supertip = $"Sign in to your {serviceName} account to access your subscription."
        };

        builder.AddButtonToGroup("SettingsGroup", signInButton, RibbonPosition.After, "ProfileMenu");

        // Create License Status button (shown when not licensed). Inserted after the sign-in/profile
        // pair so it's always adjacent to whichever one is currently visible.
        var licenseStatusButton = new RibbonButton("LicenseStatus", "No License")
        {
            Size = "large",
            ImageMso = "Risks",
            GetVisible = "GetVisible",
            OnAction = "OnAction",
            Screentip = "License Invalid",
            Supertip = $"Your {serviceName} license is invalid or missing. Click to activate or update your license."
        };

        builder.AddButtonToGroup("SettingsGroup", licenseStatusButton, RibbonPosition.After, "SignInButton");
    }

    private static void ConfigureSettingsPanels(ISettingsPanelBuilder builder)
    {
        builder.AddPanel<LicensingSectionViewModel>(10);
    }

    /// <summary>
    /// The ribbon-action handler is registered first so clicks are handled even if a later step
    /// fails. The gate is seeded before the ribbon is first updated.
    /// </summary>
    public override void OnInitialized(IServiceProvider serviceProvider)
    {
        // Register for ribbon button clicks
        Messenger.Register<Extensibility.Messages.RibbonOnActionMessage>(this, OnRibbonAction);

        SeedLicenseGateFromSession(serviceProvider);

        // Update button visibility based on current license status
        UpdateLicenseStatusVisibility();
        UpdateSignInProfileVisibility();
        UpdateLicenseGatedVisibility();

        // Reads "None" when there is no ILicenseState or no current licence.
        string licenseType = serviceProvider.GetService<ILicenseState>()?.Current?.Type.ToString() ?? "None";
        Logger.GatePointReached("LicenseResolved:" + licenseType);

        PublishTelemetryUserContext(serviceProvider);

        // Listen for license state changes (e.g., after wizard completes)
        Messenger.Register<Extensibility.Messages.LicenseChangedMessage>(this, (r, m) =>
        {
            // The gate is refreshed before the ribbon updates, so cache clearing and recalculation
            // are started on the same message that changes the buttons.
            RefreshLicenseGate(serviceProvider);
            PublishTelemetryUserContext(serviceProvider);
            UpdateLicenseStatusVisibility();
            UpdateSignInProfileVisibility();
            UpdateLicenseGatedVisibility();
        });
    }

    /// <summary>
    /// Attaches the signed-in account to telemetry so every event is filterable per user. Sign-out
    /// clears it back to anonymous; failure only logs and leaves the context unchanged.
    /// </summary>
    private void PublishTelemetryUserContext(IServiceProvider serviceProvider)
    {
        try
        {
            var licenseState = serviceProvider.GetService<ILicenseState>();
            // A missing ILicenseState counts as signed out and resets telemetry to anonymous.
            if (licenseState == null || !licenseState.IsSignedIn)
            {
                TelemetryUserContext.Clear();
                return;
            }

            TelemetryUserContext.SetAuthenticatedUser(licenseState.UserName);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to publish telemetry user context; leaving it unchanged");
        }
    }

    /// <summary>
    /// Seeds <see cref="LicenseGate.IsEnabled"/> from local session (held signed-in credential),
    /// not the cached license file alone.
    /// </summary>
    internal void SeedLicenseGateFromSession(IServiceProvider serviceProvider)
    {
        try
        {
            // Startup uses IsSignedIn, not IsLicensed. The first LicenseChangedMessage replaces
            // this with IsLicensed in RefreshLicenseGate.
            var isSignedIn = serviceProvider.GetService<ILicenseState>()?.IsSignedIn ?? false;
            LicenseGate.IsEnabled = isSignedIn;
            Logger.LogInformation("Seeded LicenseGate.IsEnabled={Seeded} from held-credential presence", isSignedIn);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to seed LicenseGate from session; leaving at default (false)");
            // Set explicitly so a partial failure cannot leave an earlier true in place.
            LicenseGate.IsEnabled = false;
        }
    }

    private void RefreshLicenseGate(IServiceProvider serviceProvider)
    {
        try
        {
            var licenseState = serviceProvider.GetService<ILicenseState>();
            var newValue = licenseState?.IsLicensed ?? false;
            var oldValue = LicenseGate.IsEnabled;
            LicenseGate.IsEnabled = newValue;

            // Only a real transition clears the cache and recalculates. Repeated messages with an
            // unchanged state, such as several sign-in notifications, cost nothing.
            if (oldValue != newValue)
            {
                // Drop cached UDF results so every cell recalculates against the
                // new license state instead of serving stale values.
                UdfMemoizer.ClearAll();

                // Recompute as many formulas as possible on the Excel thread. Excel can refuse the
                // call while it has a workbook in a restricted state, in which case it throws and
                // whatever was calculated before keeps its value. LicenceRecalc retries a few times
                // before giving up; cells still showing stale output recalculate on Ctrl+Alt+F9 or
                // on the next calculation.
                QueueFullRecalc();

                Logger.LogInformation("License state transitioned {From} → {To}; cleared UDF cache and queued recalc.",
                    oldValue, newValue);
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to refresh LicenseGate; leaving as-is");
        }
    }

    /// <summary>
    /// Each transition gets its own LicenceRecalc, so its retry count starts at 1 independently of
    /// any earlier one still pending.
    /// </summary>
    private void QueueFullRecalc() => LicenceRecalc.ForExcel(Logger).Queue();

    private void OnRibbonAction(object recipient, RibbonOnActionMessage message)
    {
        // Only handle messages for licensing controls
        if (!_licensingControlIds.Contains(message.ControlId))
        {
            return;
        }

        // ProfileMenu is in the set but has no case here, so its messages fall through without
        // action.
        switch (message.ControlId)
        {
            case "LicenseStatus":
                HandleLicenseStatusAction();
                break;
            case "SignInButton":
                HandleSignInAction();
                break;
            case "ProfilePOAccount":
                HandlePOAccountAction();
                break;
            case "ProfileClerkAccount":
                HandleClerkAccountAction();
                break;
            case "ProfileSignOut":
                HandleSignOutAction();
                break;
        }
    }

    private void HandleLicenseStatusAction()
    {
        Logger.LogDebug("License Status button clicked - opening Settings with Licensing panel");

        var welcomeMessage = new OpenSettingsMessage(typeof(LicensingSectionViewModel));

        Messenger.Send(welcomeMessage);
    }

    /// <summary>
    /// Handles the sign-in button click.
    /// Initiates the Clerk sign-in flow.
    /// </summary>
    private void HandleSignInAction()
    {
        // Not awaited; SignInAsync catches its own exceptions and reports them in a dialog.
        _ = SignInAsync();
    }

    /// <summary>
    /// Async sign-in workflow.
    /// </summary>
    private async Task SignInAsync()
    {
        try
        {
            Logger.LogInformation("Starting sign-in flow from ribbon");

            var licenseState = Services?.GetService<ILicenseState>();
            if (licenseState == null)
            {
                Logger.LogWarning("ILicenseState not available; cannot sign in");
                return;
            }

            // Returns once the user is signed in.
            await licenseState.SignInAsync();

            // This message covers the downstream status-button visibility updates in this module.
            Messenger.Send(new Extensibility.Messages.LicenseChangedMessage());

            Logger.LogInformation("Sign-in completed successfully");
        }
        catch (Exception ex)
        {
            // The dialog shows the raw exception message to the user.
            Logger.LogError(ex, "Error during Clerk sign-in");

            // Show error dialog
            MessageBox.Show(
                $"Sign-in failed: {ex.Message}",
                "Sign In Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Handles the Profile page button click.
    /// Opens the human-facing profile page (identity-only).
    /// </summary>
    private void HandlePOAccountAction()
    {
        Logger.LogDebug("My Profile button clicked - opening profile page");

        // Use URL from configuration
        var config = Services?.GetService<ILicenseConfiguration>();
        if (config != null)
        {
            OpenUrl(config.ProfileUrl);
        }
    }

    /// <summary>
    /// Handles the Clerk account button click.
    /// Opens the Clerk account/billing page.
    /// </summary>
    private void HandleClerkAccountAction()
    {
        Logger.LogDebug("Manage Account button clicked - opening account page");

        // Use URL from configuration
        var config = Services?.GetService<ILicenseConfiguration>();
        if (config != null)
        {
            OpenUrl(config.AccountUrl);
        }
    }

    /// <summary>
    /// Handles the sign out button click.
    /// </summary>
    private void HandleSignOutAction()
    {
        try
        {
            Logger.LogInformation("Signing out");

            var licenseState = Services?.GetService<ILicenseState>();
            // With no ILicenseState nothing is signed out, but the message below is still sent, so
            // the ribbon is refreshed from the null-state defaults.
            licenseState?.SignOut();

            // Notify listeners that the license changed
            Messenger.Send(new Extensibility.Messages.LicenseChangedMessage());

            Logger.LogInformation("Sign-out completed");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error during Clerk sign-out");
        }
    }

    /// <summary>
    /// Opens a URL in the default browser.
    /// </summary>
    private void OpenUrl(string url)
    {
        // A null or blank ProfileUrl or AccountUrl in configuration ends here with a warning and
        // no browser.
        if (string.IsNullOrWhiteSpace(url))
        {
            Logger.LogWarning("OpenUrl called with empty URL");
            return;
        }

        try
        {
            // UseShellExecute must be true for a URL to open in the default browser; with false,
            // Process.Start would try to run the URL as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to open URL {Url}", url);
        }
    }

    private void UpdateLicenseStatusVisibility()
    {
        try
        {
            var licenseState = Services.GetService<ILicenseState>();
            var isLicensed = licenseState?.IsLicensed ?? false;

            // Show "License Status" when NOT licensed, hide when licensed
            MetadataProvider.SetVisible("LicenseStatus", !isLicensed);
            MetadataProvider.SetEnabled("LicenseStatus", !isLicensed);

            Messenger.Send(new Extensibility.Messages.RibbonInvalidateControlMessage("LicenseStatus"));
        }
        catch (Exception ex)
        {
            // On failure the status button is shown, so the user still has a way into the
            // Licensing panel.
            Logger.LogError(ex, "Error updating license status visibility");
            // Default to visible and enabled if we can't check
            MetadataProvider.SetVisible("LicenseStatus", true);
            MetadataProvider.SetEnabled("LicenseStatus", true);
            Messenger.Send(new Extensibility.Messages.RibbonInvalidateControlMessage("LicenseStatus"));
        }
    }

    private void UpdateSignInProfileVisibility()
    {
        try
        {
            var licenseState = Services.GetService<ILicenseState>();
            var isUserSignedIn = licenseState?.IsSignedIn ?? false;

            // Show "Sign In" when user is NOT signed in, hide when signed in
            MetadataProvider.SetVisible("SignInButton", !isUserSignedIn);
            MetadataProvider.SetEnabled("SignInButton", !isUserSignedIn);

            // Show "Profile" menu when user IS signed in, hide when not signed in
            MetadataProvider.SetVisible("ProfileMenu", isUserSignedIn);
            MetadataProvider.SetEnabled("ProfileMenu", isUserSignedIn);

            Logger.LogDebug("SignInButton visible={SignInVisible}, ProfileMenu visible={ProfileVisible} (isSignedIn={IsSignedIn})",
                !isUserSignedIn, isUserSignedIn, isUserSignedIn);

            Messenger.Send(new Extensibility.Messages.RibbonInvalidateControlsMessage(new[] { "SignInButton", "ProfileMenu" }));
        }
        catch (Exception ex)
        {
            // The fallback matches the signed-out layout, so exactly one of Sign In or Profile
            // stays visible.
            Logger.LogError(ex, "Error updating Sign In / Profile visibility");
            // Default: show sign-in, hide profile
            MetadataProvider.SetVisible("SignInButton", true);
            MetadataProvider.SetEnabled("SignInButton", true);
            MetadataProvider.SetVisible("ProfileMenu", false);
            MetadataProvider.SetEnabled("ProfileMenu", false);
            Messenger.Send(new Extensibility.Messages.RibbonInvalidateControlsMessage(new[] { "SignInButton", "ProfileMenu" }));
        }
    }

    private void UpdateLicenseGatedVisibility()
    {
        try
        {
            var licenseState = Services.GetService<ILicenseState>();
            var isLicensed = licenseState?.IsLicensed ?? false;

            // DefaultEnabled applies to every control without its own setting. Controls in
            // _alwaysEnabledControls are re-enabled explicitly on every call so Settings stays
            // reachable when unlicensed.
            MetadataProvider.DefaultEnabled = isLicensed;

            foreach (var controlId in _alwaysEnabledControls)
            {
                MetadataProvider.SetEnabled(controlId, true);
                MetadataProvider.SetVisible(controlId, true);
            }

            // All controls are invalidated because a change to DefaultEnabled can affect any of
            // them.
            Messenger.Send(new RibbonInvalidateAllMessage());

            // The mode is only logged here; HideUntilLicensed is reported when there is no
            // configuration or it gives no mode.
            var mode = Services?.GetService<ILicenseConfiguration>()?.GatingMode
                       ?? LicenseGatingMode.HideUntilLicensed;
            Logger.LogInformation(
                "License gating updated: Mode={Mode}, IsValid={IsValid}",
                mode, isLicensed);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error updating license gating");

            // On failure paid controls fall back to disabled, while Settings stays enabled and
            // visible.
            MetadataProvider.DefaultEnabled = false;
            foreach (var controlId in _alwaysEnabledControls)
            {
                MetadataProvider.SetEnabled(controlId, true);
                MetadataProvider.SetVisible(controlId, true);
            }
            Messenger.Send(new RibbonInvalidateAllMessage());
        }
    }

    public override void OnShutdown()
    {
        // Removes both the ribbon-action and licence-change handlers registered with this module
        // as recipient.
        Messenger.UnregisterAll(this);
    }
}
