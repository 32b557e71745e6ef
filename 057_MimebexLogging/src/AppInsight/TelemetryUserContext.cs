using System;
using System.Security.Cryptography;
using System.Text;

namespace Mimebex.Logging.AppInsight
{
    /// <summary>
    /// Static holder for the authenticated user identifier on Azure Application Insights events.
    /// Values are hashed to avoid storing readable email addresses or usernames in telemetry.
    /// Set once per session (login event); cleared/replaced on logout or session change.
    /// </summary>
    public static class TelemetryUserContext
    {
        /// <summary>
        /// Volatile makes a value written by the sign-in thread visible to the telemetry threads
        /// without a lock. A reference is written in one step, so readers see the old value or the
        /// new one.
        /// </summary>
        private static volatile string _authenticatedUserId;

        /// <summary>
        /// Gets the current authenticated user hash, or null if not set.
        /// This value is set as User.AuthenticatedUserId
        /// on all telemetry items emitted after it is set.
        /// The value is a one-way hash of the provided identifier — readable emails are never stored.
        /// </summary>
        public static string AuthenticatedUserId => _authenticatedUserId;

        /// <summary>
        /// Sets the authenticated user identifier (hashed) for subsequent telemetry.
        /// The raw identifier is hashed using SHA256 and only the hash is stored/transmitted.
        /// </summary>
        public static void SetAuthenticatedUser(string identifier)
        {
            // Null, empty or whitespace input clears the current value and does not hash a blank.
            if (string.IsNullOrWhiteSpace(identifier))
            {
                Clear();
                return;
            }

            // Trimming and lower-casing make identifiers that differ only in case or surrounding
            // spaces hash to the same value.
            var normalized = identifier.Trim().ToLowerInvariant();
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(normalized));
            // Only the first 8 of the 32 digest bytes are kept, which gives 16 lowercase hex
            // characters.
            _authenticatedUserId = Convert.ToHexString(bytes, 0, 8).ToLowerInvariant();
        }

        /// <summary>
        /// Clears the authenticated user identifier. Call on sign-out, session expiry,
        /// or when session identity is no longer valid.
        /// Subsequent telemetry will not include AuthenticatedUserId.
        /// </summary>
        public static void Clear()
        {
            _authenticatedUserId = null;
        }
    }
}
