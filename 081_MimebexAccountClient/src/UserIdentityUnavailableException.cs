namespace Mimebex.Account.Client;

/// <summary>
/// Thrown when the identity endpoint returned non-2xx and we couldn't recover. The
/// most common cause is a fresh sign-in before the Account Server's <c>/api/me</c>
/// path is wired to validate the Clerk-issued RS256 access token, OR a real outage.
/// </summary>
public sealed class UserIdentityUnavailableException : Exception
{
    public UserIdentityUnavailableException(string message, int? statusCode = null, Exception? inner = null)
        : base(message, inner)
    {
        // Null means no HTTP response arrived at all. A value means the endpoint did reply, with a
        // non-2xx status.
        StatusCode = statusCode;
    }

    /// <summary>The HTTP status code returned by the identity endpoint, if one was received.</summary>
    public int? StatusCode { get; }
}
