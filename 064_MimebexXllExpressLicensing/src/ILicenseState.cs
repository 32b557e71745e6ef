using Mimebex.Licensing.Contracts;

namespace Mimebex.XllExpress.Licensing;

/// <summary>
/// UI-facing interface for licence state and account sign-in.
/// </summary>
public interface ILicenseState
{
    /// <summary>Latest licence snapshot, or <see langword="null"/> when unlicensed/not signed in.</summary>
    LicenseView? Current { get; }

    /// <summary>Whether the user has a valid cached session.</summary>
    bool IsSignedIn { get; }

    /// <summary>Whether the user holds an active, unexpired licence. Always <see langword="true"/> in pass-through mode.</summary>
    bool IsLicensed { get; }

    /// <summary>Display name for the signed-in user, or empty string when signed out.</summary>
    string UserName { get; }

    /// <summary>Starts the interactive sign-in flow. No-op in pass-through mode.</summary>
    Task SignInAsync();

    /// <summary>Signs out and clears cached credentials. No-op in pass-through mode.</summary>
    void SignOut();

    /// <summary>Gets the current access token for API calls, or an empty string when unavailable.</summary>
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
}
