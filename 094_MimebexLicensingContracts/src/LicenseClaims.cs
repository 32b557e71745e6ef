namespace Mimebex.Licensing.Contracts;

/// <summary>
/// Well-known namespaced keys the licensing service places in
/// <see cref="LicenseEnvelope.Claims"/>. Claims are inside the signature's
/// scope, so tampering with any of them fails verification.
/// </summary>
public static class LicenseClaims
{
    /// <summary>The entitled tier (<c>standard</c>, <c>trial</c>, or
    /// <c>subscription</c>). Without a recognized tier the consumer reports the
    /// signed <see cref="Status"/> instead of deriving status from expiry.</summary>
    public const string Type = "license.type";

    /// <summary>Signed entitlement status, e.g.
    /// <see cref="StatusValues.NotEntitled"/> for an authenticated entitlement
    /// failure.</summary>
    public const string Status = "license.status";

    /// <summary>Entitlement source for active envelopes.</summary>
    public const string Source = "license.source";

    /// <summary>End of the current recurring period (ISO-8601 UTC). Distinct
    /// from <see cref="LicenseEnvelope.ExpiresAt"/>.</summary>
    public const string TermEnd = "license.term_end";

    /// <summary>Payment order identity.</summary>
    public const string OrderId = "order.id";

    /// <summary>The signed-in account's display name at grant. Companion to
    /// <see cref="UserEmail"/>.</summary>
    public const string UserName = "user.fullname";

    /// <summary>The signed-in account's email at grant.</summary>
    public const string UserEmail = "user.email";

    /// <summary>
    /// The entitled plan id — an opaque, signed identifier, not a tier.
    /// </summary>
    public const string Plan = "plan";

    /// <summary>Key id of the private key that signed this envelope — must match
    /// the <c>kid</c> in the consumer's public keyring.</summary>
    public const string SigKeyId = "sig.kid";

    /// <summary>
    /// Values for <see cref="Status"/>.
    /// </summary>
    public static class StatusValues
    {
        /// <summary>Entitlement is active.</summary>
        public const string Active = "active";

        /// <summary>No entitlement.</summary>
        public const string NotEntitled = "not_entitled";

        /// <summary>Company license with no unclaimed seats.</summary>
        public const string SeatsExhausted = "seats_exhausted";
        /// <summary>
        /// Reported only when license.type is missing or unrecognized. A typed license derives its
        /// status from ExpiresAt instead.
        /// </summary>
        public const string DomainInactive = "domain_inactive";
        /// <summary>
        /// LicenseView matches these values exactly and case-sensitively. Any unmatched value falls
        /// back to NotEntitled.
        /// </summary>
        public const string Expired = "expired";
    }
}
