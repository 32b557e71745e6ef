using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Mimebex.XllExpress.Services;

/// <summary>
/// Configuration options for the <see cref="RedirectManager"/>.
/// </summary>
/// <remarks>
/// <para>
/// Bind this from the host configuration (e.g. an <c>IConfiguration</c>
/// section) using <c>services.Configure&lt;RedirectManagerOptions&gt;(...)</c>, then
/// register the service via <c>services.AddSingleton&lt;IRedirectManager, RedirectManager&gt;()</c>.
/// </para>
/// </remarks>
public class RedirectManagerOptions
{
    /// <summary>
    /// The root base URL for the AddIn's control panel.
    /// </summary>
    /// <example><c>https://your-app.azurestaticapps.net/xllexpress</c></example>
    public string BaseUrl { get; set; } = string.Empty;

    /// <summary>
    /// Returns <see cref="BaseUrl"/> with a single guaranteed trailing slash.
    /// </summary>
    public string NormalizedBaseUrl => BaseUrl.TrimEnd('/') + "/";

    /// <summary>
    /// Builds a URL from the normalised base URL and one or more path segments.
    /// </summary>
    /// <example>
    /// <c>options.BuildUrl("auth", "login")</c>
    /// → <c>"https://your-app.azurestaticapps.net/xllexpress/auth/login"</c>
    /// </example>
    public string BuildUrl(params string[] pathSegments)
    {
        if (pathSegments.Length == 0) return NormalizedBaseUrl;

        // Slashes are trimmed only at each segment's ends, so ("/auth/", "login") gives
        // "auth/login". An empty segment still adds a separator, as in "auth//login".
        var path = string.Join("/", pathSegments.Select(s => s.Trim('/')));
        return NormalizedBaseUrl + path;
    }

    /// <summary>
    /// Builds a URL with query string parameters appended.
    /// </summary>
    /// <example>
    /// <c>options.BuildUrl("auth/login", ("redirect", "/admin/users"))</c>
    /// → <c>"https://.../xllexpress/auth/login?redirect=%2Fadmin%2Fusers"</c>
    /// </example>
    public string BuildUrl(
        string path,
        params (string Key, string Value)[] parameters)
    {
        // An explicit array selects the segment overload, so the path gets the same slash
        // trimming.
        var url = BuildUrl(new[] { path });
        if (parameters.Length == 0) return url;

        // Escaping both names and values keeps '&', '=' and '/' from splitting the query.
        // Duplicate names are kept in order.
        var query = string.Join("&", parameters.Select(p =>
            $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));

        return $"{url}?{query}";
    }
}

/// <summary>
/// Encapsulates all URL logic for navigating the AddIn's control panel.
/// </summary>
/// <remarks>
/// <para>
/// This manager centralises URL constructions so paths don't need to be scattered
/// throughout the AddIn codebase.
/// </para>
/// <para>
/// Registration example:
/// <code>
/// services.Configure&lt;RedirectManagerOptions&gt;(options =>
///     options.BaseUrl = configuration["RedirectBaseUrl"] ?? string.Empty);
///
/// services.AddSingleton&lt;IRedirectManager, RedirectManager&gt;();
/// </code>
/// </para>
/// </remarks>
public class RedirectManager : IRedirectManager
{
    private readonly string _baseUrl;
    private readonly ILogger<RedirectManager>? _logger;

    /// <summary>
    /// Initialises a new instance using the supplied options.
    /// </summary>
    public RedirectManager(
        IOptions<RedirectManagerOptions> options,
        ILogger<RedirectManager>? logger = null)
        : this(options.Value.BaseUrl, logger) { }

    /// <summary>
    /// Initialises a new instance using an explicit base URL string.
    /// Useful when constructing manually in tests or when options are not injected.
    /// </summary>
    public RedirectManager(string baseUrl, ILogger<RedirectManager>? logger = null)
    {
        _baseUrl = baseUrl.TrimEnd('/') + "/";
        _logger  = logger;
    }

    /// <inheritdoc/>
    public string GetUrl(string key) => _baseUrl + key;

    /// <inheritdoc/>
    public string GetUrl(string key, params (string Key, string Value)[] parameters)
    {
        var url = GetUrl(key);
        if (parameters.Length == 0) return url;

        var query = string.Join("&", parameters.Select(p =>
            $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));

        return $"{url}?{query}";
    }

    /// <inheritdoc/>
    public void Open(string key) => Open(key, []);

    /// <inheritdoc/>
    public void Open(string key, params (string Key, string Value)[] parameters)
    {
        var url = GetUrl(key, parameters);

        try
        {
            // Shell execution hands the URL to the OS default handler. Without it the URL would be
            // treated as an executable path.
            Process.Start(new ProcessStartInfo
            {
                FileName        = url,
                UseShellExecute = true   // delegate to OS default browser handler
            });

            _logger?.LogDebug("Opened redirect URL: {Url}", url);
        }
        catch (Exception ex)
        {
            // Failures are swallowed, so callers get no signal. With no logger, nothing is
            // recorded.
            _logger?.LogError(ex, "Failed to open redirect URL: {Url}", url);
        }
    }
}
