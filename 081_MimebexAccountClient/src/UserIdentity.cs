using System.Text.Json.Serialization;

namespace Mimebex.Account.Client;

/// <summary>
/// Verified identity for the current session. Subject comes from the access-token's
/// <c>sub</c> claim (Clerk's user id). Email + verified-emails come from the
/// Account Server's <c>/api/me</c> response.
/// </summary>
/// <param name="Subject">Stable Clerk user id (the <c>sub</c> claim on the access token).</param>
/// <param name="Email">Primary email on file with Clerk. Convenient for activation modals.</param>
/// <param name="VerifiedEmails">
/// All emails on file with Clerk, in display order. Currently unused by t76 but
/// surfaced so future tools can match against any of the user's emails when
/// validating <c>invitation</c>-scoped licenses (which bind to a recipient email
/// after the H2 redeem binding lands).
/// </param>
public sealed record UserIdentity(
    [property: JsonPropertyName("subject")] string Subject,
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("verified_emails")] string[] VerifiedEmails);
