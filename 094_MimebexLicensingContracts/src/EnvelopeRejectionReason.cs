namespace Mimebex.Licensing.Contracts;

/// <summary>
/// Why a <see cref="LicenseEnvelope"/> failed to verify. <see cref="Valid"/> is
/// the only success value — any other value should be treated as "no active
/// license".
/// </summary>
public enum EnvelopeRejectionReason
{
    /// <summary>
    /// This is the zero value, so default(EnvelopeRejectionReason) reads as Valid. Only a value
    /// returned by Verify means success.
    /// </summary>
    Valid,
    Malformed,
    SignatureMismatch,
    EmailNotInVerifiedEmails,
    /// <summary>
    /// Also returned for an IssuedAt beyond the clock-skew tolerance.
    /// </summary>
    Expired,
}
