/*
 * Backs the licensing section of a settings panel by mirroring the shared license state into a
 * bindable License property and derived display values, with commands to sign in, sign out and
 * open the account page. Changes made here go through the License setter, whose property-changed
 * hook refreshes the derived values and broadcasts a LicenseChangedMessage. That message, from any
 * sender, schedules a dispatcher refresh that reloads the current license without going back
 * through the setter. The constructor loads the first license with the broadcast suppressed and
 * registers for the message only afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Settings;
using Mimebex.Licensing.Contracts;
using Mimebex.XllExpress.Licensing;
using Mimebex.XllExpress.Module.Licensing.Contracts;

namespace Mimebex.XllExpress.Module.Licensing.ViewModels;

public class LicensingSectionViewModel : SettingsPanelBase
{
    private readonly CommunityToolkit.Mvvm.Messaging.IMessenger _messenger;
    private readonly ILicenseState _licenseState;
    private readonly ILicenseConfiguration _configuration;
    private readonly ILogger<LicensingSectionViewModel> _logger;
    private readonly Excel.Core.IUIDispatcher _dispatcher;
    /// <summary>
    /// True only while the constructor runs, so the initial License assignment doesn't broadcast a
    /// change message.
    /// </summary>
    private readonly bool _isInitializing;
    private LicenseView? _license;

    public override int Order => 10;

    public LicenseView? License
    {
        get => _license;
        set => SetProperty(ref _license, value);
    }

    public CommunityToolkit.Mvvm.Input.RelayCommand LogoutCommand { get; set; }
    public CommunityToolkit.Mvvm.Input.IAsyncRelayCommand LoginCommand { get; set; }
    public ICommand AccountCommand { get; set; }

    public bool IsLicensed => _licenseState.IsLicensed;
    public bool IsSignedIn => _licenseState.IsSignedIn;
    public string? UserName => _licenseState.UserName;
    /// <summary>
    /// Recomputed on every read, so bindings learn of changes only through NotifyDerived.
    /// </summary>
    public string LicenseStatusText => DescribeLicense(License, _licenseState.IsSignedIn);

    public LicensingSectionViewModel(
        CommunityToolkit.Mvvm.Messaging.IMessenger messenger,
        ILicenseState licenseState,
        ILicenseConfiguration configuration,
        Excel.Core.IUIDispatcher dispatcher,
        ILogger<LicensingSectionViewModel> logger)
    {
        _isInitializing = true;

        _messenger = messenger;
        _licenseState = licenseState;
        _configuration = configuration;
        _dispatcher = dispatcher;
        _logger = logger;

        _logger.LogDebug($"LicensingSectionViewModel constructor called");
        Name = "Licensing";

        InitializeCommands();

        License = _licenseState.Current;
        _logger.LogInformation("Initial license: type={Type} licensed={Licensed}", License?.Type.ToString() ?? "(none)", _licenseState.IsLicensed);

        _isInitializing = false;

        // Registering after the first load means the handler only sees later changes, including
        // the ones this instance broadcasts itself.
        _messenger.Register<LicenseChangedMessage>(this, (r, m) => LicenseChanged());
    }

    private void InitializeCommands()
    {
        // The account URL is read when the command runs, not when the command is created.
        AccountCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() => OpenUrl(_configuration.AccountUrl));
        LoginCommand = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(StartSignInAsync);
        LogoutCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
        {
            // Reloading License after sign-out goes through the setter, so other listeners receive
            // the change broadcast before the wizard-exit message is sent.
            _licenseState.SignOut();
            License = _licenseState.Current;
            _messenger.Send(new WizardExitedMessage());
        }, () => true);
    }

    private void OpenUrl(string url)
    {
        // Empty or blank URLs are logged and ignored rather than handed to the shell.
        if (string.IsNullOrWhiteSpace(url))
        {
            _logger.LogWarning("OpenUrl called with empty URL");
            return;
        }
        try
        {
            // UseShellExecute lets the shell open the URL with its default handler; launch
            // failures are logged, not thrown.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to open URL {Url}", url);
        }
    }

    /// <summary>
    /// No license yields a sign-in-dependent message. An unlicensed one uses its license.status
    /// claim or its term end, and a valid one names its type, plan and term.
    /// </summary>
    internal static string DescribeLicense(LicenseView? license, bool isSignedIn)
    {
        if (license is null)
        {
            return isSignedIn ? "No license found for this account" : "Not signed in";
        }

        var now = DateTime.UtcNow;
        if (!license.IsLicensed(now))
        {
            // A missing envelope, a missing claim or an unknown status value all fall back to the
            // expiry text.
            return license.Envelope?.Claims.TryGetValue("license.status", out var statusClaim) == true
                ? statusClaim switch
                {
                    "not_entitled"     => "No license for this account",
                    "seats_exhausted"  => "All seats in use for this license",
                    "domain_inactive"  => "This license is inactive",
                    _                  => license.TermEnd is { } te ? $"Expired on {te:MMMM dd, yyyy}" : "Expired",
                }
                : license.TermEnd is { } exp ? $"Expired on {exp:MMMM dd, yyyy}" : "Expired";
        }

        // Blank plans count as absent, so a Subscription with plan "Pro" and no term end reads
        // "Subscription (Pro), no expiry", and with a blank plan "Subscription, no expiry".
        var plan   = string.IsNullOrWhiteSpace(license.Plan) ? null : license.Plan;
        var until  = license.TermEnd is { } end ? $"valid until {end:MMMM dd, yyyy}" : "no expiry";
        return license.Type switch
        {
            LicenseType.Trial        => $"Trial, {until}",
            LicenseType.Subscription => plan is null ? $"Subscription, {until}" : $"Subscription ({plan}), {until}",
            _                        => plan is null ? $"Valid, {until}" : $"Valid ({plan}), {until}",
        };
    }

    /// <summary>
    /// Only License changes trigger extra work; the nested calls from NotifyDerived pass through
    /// here with other names and go straight to the base.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(License))
        {
            _logger.LogDebug("License property changed: type={Type}, IsInitializing: {IsInit}", License?.Type.ToString() ?? "(none)", _isInitializing);
            NotifyDerived();

            if (!_isInitializing)
            {
                // Since this instance is registered for the message too, the broadcast also
                // reaches LicenseChanged and queues a refresh.
                _messenger.Send(new LicenseChangedMessage());
            }
        }
        base.OnPropertyChanged(args);
    }

    private void NotifyDerived()
    {
        OnPropertyChanged(nameof(LicenseStatusText));
        OnPropertyChanged(nameof(IsLicensed));
        OnPropertyChanged(nameof(IsSignedIn));
        OnPropertyChanged(nameof(UserName));
    }

    private void LicenseChanged()
    {
        try
        {
            // Runs the refresh through the UI dispatcher whichever thread sent the message.
            _dispatcher.BeginInvoke(() =>
            {
                // Writing the field directly raises no License change, so no new message is sent
                // that would come back here again.
                _license = _licenseState.Current;
                NotifyDerived();
                LogoutCommand?.NotifyCanExecuteChanged();
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// After a successful sign-in the License setter broadcasts the new license; on error it is
    /// logged and License stays as it was.
    /// </summary>
    private async Task StartSignInAsync()
    {
        try
        {
            await _licenseState.SignInAsync();
            License = _licenseState.Current;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "StartSignInAsync error");
        }
    }
}
