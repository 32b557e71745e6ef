namespace Mimebex.XllExpress.Services;

/// <summary>
/// Resolves and opens URLs pointing into the AddIn's control panel.
/// </summary>
/// <remarks>
/// <para>
/// All URLs live under a single configurable base URL.
/// </para>
/// <para>
/// Registration (typically in <c>services.Configure&lt;RedirectManagerOptions&gt;</c>
/// followed by <c>services.AddSingleton&lt;IRedirectManager, RedirectManager&gt;()</c>):
/// <code>
/// services.Configure&lt;RedirectManagerOptions&gt;(options =>
///     options.BaseUrl = "https://your-app.azurestaticapps.net/xllexpress");
///
/// services.AddSingleton&lt;IRedirectManager, RedirectManager&gt;();
/// </code>
/// </para>
/// </remarks>
public interface IRedirectManager
{
    /// <summary>
    /// Returns the absolute URL for the given route key.
    /// Does not include any query parameters.
    /// </summary>
    /// <param name="key">
    /// A relative path on top of the base URL, e.g. <c>"auth/login"</c>,
    /// <c>"xll/components"</c>, <c>"admin/users"</c>.
    /// </param>
    string GetUrl(string key);

    /// <summary>
    /// Returns an absolute URL for the given route key with query parameters appended.
    /// Both names and values are automatically escaped with
    /// <see cref="Uri.EscapeDataString"/>.
    /// </summary>
    /// <param name="key">Relative path as described in <see cref="GetUrl(string)"/>.</param>
    /// <param name="parameters">Query parameters expressed as <c>(Name, Value)</c> tuples.</param>
    string GetUrl(string key, params (string Key, string Value)[] parameters);

    /// <summary>
    /// Opens the URL for the given route key in the system default browser without
    /// any query parameters.
    /// </summary>
    /// <param name="key">Relative path as described in <see cref="GetUrl(string)"/>.</param>
    void Open(string key);

    /// <summary>
    /// Opens the URL for the given route key with query parameters.
    /// </summary>
    /// <param name="key">Relative path as described in <see cref="GetUrl(string)"/>.</param>
    /// <param name="parameters">Query parameters expressed as <c>(Name, Value)</c> tuples.</param>
    void Open(string key, params (string Key, string Value)[] parameters);
}
