namespace Mimebex.Account.Client;

/// <summary>Settings of the <see cref="LicenseClient"/>; the server itself is <see cref="Team76AccountClientOptions.ServerUrl"/>.</summary>
public sealed class LicenseClientOptions
{
    /// <summary>Path on the Account Server that returns the caller's signed licence envelope.</summary>
    public string LicensePath { get; set; } = "/api/license";
}
