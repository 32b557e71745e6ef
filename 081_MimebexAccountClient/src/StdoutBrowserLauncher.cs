namespace Mimebex.Account.Client;

/// <summary>
/// Daemon-friendly <see cref="IBrowserLauncher"/>: emits the auth URL to
/// stdout as a single parseable line, exits immediately. Useful for
/// service-style hosts (e.g. node-pairing agents) where the operator
/// captures stdout and opens the URL in their own browser session.
/// </summary>
/// <remarks>
/// Line format: <c>OAUTH_URL: &lt;url&gt;</c>. The agent
/// should capture the rest of the line as the URL to open. No quoting or
/// escaping of the URL itself.
/// </remarks>
public sealed class StdoutBrowserLauncher : IBrowserLauncher
{
    /// <inheritdoc />
    /// <remarks>
    /// Writes one line and returns immediately.
    /// </remarks>
    /// <exception cref="ArgumentException"><paramref name="url"/> is <c>null</c> or empty.</exception>
    public Task LaunchAsync(string url, CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(url))
            throw new ArgumentException("URL must be non-empty.", nameof(url));

        // This runs after the URL check, so an empty URL throws ArgumentException even when the
        // token is already cancelled. Once the line is written there is nothing left to cancel.
        ct.ThrowIfCancellationRequested();

        // Agents capturing stdout match on this exact prefix, so changing it breaks them.
        Console.WriteLine($"OAUTH_URL: {url}");

        return Task.CompletedTask; // synchronous; daemon returns the URL to its caller immediately.
    }
}
