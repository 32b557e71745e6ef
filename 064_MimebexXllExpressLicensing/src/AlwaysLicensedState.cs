/*
 * Reports the user as always signed in and licensed under the constructor's name, with no licence
 * snapshot and account actions that do nothing.
 */
using Mimebex.Licensing.Contracts;

namespace Mimebex.XllExpress.Licensing;

public sealed class AlwaysLicensedState : ILicenseState
{
    public AlwaysLicensedState(string userName)
    {
        UserName = userName;
    }

    public LicenseView? Current => null;

    public bool IsSignedIn => true;

    public bool IsLicensed => true;

    public string UserName { get; }

    public Task SignInAsync() => Task.CompletedTask;

    public void SignOut()
    {
    }

    /// <summary>
    /// Callers get an empty token, never null.
    /// </summary>
    public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(string.Empty);
}
