namespace Mimebex.Account.Client;

/// <summary>
/// The licence service could not be reached or answered with a non-2xx status other than 401.
/// Hosts keep their last-known licence on this error.
/// </summary>
public sealed class LicenseClientUnavailableException : Exception
{
    public LicenseClientUnavailableException(string message, int? statusCode = null, Exception? inner = null)
        : base(message, inner)
    {
        // Null means no HTTP response arrived at all.
        StatusCode = statusCode;
    }

    /// <summary>The HTTP status code returned by the licence endpoint, if one was received.</summary>
    public int? StatusCode { get; }
}

/// <summary>The licence service rejected the bearer token (HTTP 401); the user must sign in again.</summary>
public sealed class LicenseAuthExpiredException : Exception
{
    public LicenseAuthExpiredException(string message, Exception? inner = null)
        : base(message, inner)
    {
    }
}
