/*
 * Tracks the user's licence by checking the account client's sign-in state, fetching a snapshot
 * from the licence client and announcing each change through the messenger. Nothing is fetched
 * until the host's add-in-loaded message arrives. That message initializes the account client and
 * runs the first refresh, and later sign-in and sign-out events trigger more refreshes. Temporary
 * client or identity failures keep the last snapshot, while rejected credentials and other errors
 * clear it.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Mimebex.Account.Client;
using Mimebex.Licensing.Contracts;
using Mimebex.XllExpress.Extensibility.Messages;

namespace Mimebex.XllExpress.Licensing;

public sealed class LicenseState : ILicenseState
{
    private readonly IAccountClient _account;
    private readonly ILicenseClient _license;
    private readonly IMessenger _messenger;
    private readonly ILogger<LicenseState> _logger;

    /// <summary>
    /// Background refreshes write this field and UI properties read it without locks, so volatile
    /// makes each read see the latest assigned reference.
    /// </summary>
    private volatile LicenseView? _view;

    public LicenseState(
        IAccountClient account,
        ILicenseClient license,
        IMessenger messenger,
        ILogger<LicenseState> logger)
    {
        _account = account ?? throw new ArgumentNullException(nameof(account));
        _license = license ?? throw new ArgumentNullException(nameof(license));
        _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Refetch whenever the user signs in or out; a fresh sign-in bypasses the cached licence.
        _account.SignedIn += (_, _) => _ = RefreshAsync(true);
        _account.SignedOut += (_, _) => _ = RefreshAsync(false);

        // The host signals once add-ins have loaded; that is the trigger for the first licence refresh.
        _messenger.Register<LicenseState, AddinLoadedMessage>(this, static (recipient, _) => recipient.OnHostReady());
    }

    public LicenseView? Current => _view;

    public bool IsSignedIn => _account.IsSignedIn;

    /// <summary>
    /// Expiry is checked on every read, so a snapshot can become unlicensed without a refresh; with
    /// no snapshot the result is false.
    /// </summary>
    public bool IsLicensed => _view?.IsLicensed(DateTime.UtcNow) == true;

    /// <summary>
    /// Uses the account email first, then the snapshot's user name, and never returns null.
    /// </summary>
    public string UserName => _account.GetUserEmail() ?? _view?.UserName ?? string.Empty;

    public Task SignInAsync() => _account.SignInAsync();

    public void SignOut()
    {
        // Clearing the snapshot and notifying at once lets the UI drop licensed state before the
        // asynchronous sign-out completes.
        _view = null;
        PublishChanged();

        // Fire and forget; the SignedOut event handler will trigger RefreshAsync which sets _view=null
        _ = _account.SignOutAsync();
    }

    public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
    {
        // A null token from the account client becomes an empty string, as the interface promises.
        return await _account.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false) ?? string.Empty;
    }

    private void OnHostReady()
    {
        _ = InitializeAndRefreshAsync();
    }

    private async Task InitializeAndRefreshAsync()
    {
        try
        {
            // A failed initialization is only logged, and the refresh below still runs.
            await _account.InitializeAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "AccountClient.InitializeAsync failed; continuing signed-out.");
        }

        await RefreshAsync(false).ConfigureAwait(false);
    }

    private async Task RefreshAsync(bool forceRefresh)
    {
        try
        {
            // When the user is signed out, the licence client is not called and the snapshot is
            // cleared.
            if (!_account.IsSignedIn)
            {
                _view = null;
            }
            else
            {
                var fetched = await _license.GetCurrentAsync(forceRefresh: forceRefresh).ConfigureAwait(false);

                // The cached answer can be stale; when it reads unlicensed, re-check once against
                // the server before locking the user out.
                if (!forceRefresh && fetched is { } cached && !cached.IsLicensed(DateTime.UtcNow))
                {
                    _logger.LogInformation("Cached licence reads unlicensed; re-checking against the server in case it changed.");
                    fetched = await _license.GetCurrentAsync(forceRefresh: true).ConfigureAwait(false);
                }

                _view = fetched;
            }
        }
        catch (LicenseClientUnavailableException ex)
        {
            // Unlike the catches below, these two failures leave _view as it was, so a temporary
            // outage does not revoke a licence that was valid before.
            _logger.LogWarning(ex, "License client unavailable; keeping last-known license.");
        }
        catch (UserIdentityUnavailableException ex)
        {
            _logger.LogWarning(ex, "User identity unavailable (status {StatusCode}); keeping last-known license.", ex.StatusCode);
        }
        catch (LicenseAuthExpiredException ex)
        {
            _logger.LogWarning(ex, "License bearer rejected (401); treating as unlicensed — re-authentication required.");
            _view = null;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to refresh license; treating as unlicensed.");
            _view = null;
        }

        // Reading the field once keeps the logged values from a single snapshot, even if another
        // refresh replaces it meanwhile.
        var view = _view;
        _logger.LogInformation(
            "License refreshed: signedIn={SignedIn} licensed={Licensed} type={Type} status={Status}.",
            _account.IsSignedIn,
            view?.IsLicensed(DateTime.UtcNow) ?? false,
            view?.Type.ToString() ?? "(none)",
            view?.Status(DateTime.UtcNow).ToString() ?? "(none)");

        // Runs after success and after every caught failure, so subscribers re-read state after
        // each refresh attempt.
        PublishChanged();
    }

    private void PublishChanged()
    {
        // Send failures are logged and swallowed, so they cannot stop a refresh or a sign-out.
        try
        {
            _messenger.Send(new LicenseChangedMessage());
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to publish LicenseChangedMessage.");
        }
    }
}
