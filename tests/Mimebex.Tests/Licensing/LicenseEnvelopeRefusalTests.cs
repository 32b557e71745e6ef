/*
 * Covers only the refusal paths of licence envelope verification, public key import and the
 * licence view, with a fixed clock so the expiry edges are exact. Envelope builds an envelope
 * issued one day before Now and expiring 30 days after it. Verify checks it against a list of
 * verified emails using KeylessVerifier. Taken together, the tests show the order of checks:
 * structure first, then dates, then email, then signature.
 */
using System.Security.Cryptography;
using Mimebex.Licensing.Contracts;
using Mimebex.Tests.Modules;

namespace Mimebex.Tests.Licensing;

/// <summary>
/// Only refusal paths: no key pair is generated or loaded and nothing is signed.
/// </summary>
public class LicenseEnvelopeRefusalTests
{
    /// <summary>
    /// A fixed UTC instant, so every offset below is measured from the same moment.
    /// </summary>
    private static readonly DateTime Now = new(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);

    private static LicenseEnvelope Envelope(string signature = "AAAA", DateTime? issued = null, DateTime? expires = null) => new()
    {
        Email = "User@Example.com",
        Claims = new() { [LicenseClaims.Type] = "standard" },
        IssuedAt = issued ?? Now.AddDays(-1),
        ExpiresAt = expires ?? Now.AddDays(30),
        Signature = signature,
    };

    private static EnvelopeRejectionReason Verify(LicenseEnvelope? e, params string[] emails) =>
        LicenseEnvelopeSigner.Verify(e, emails, Now, new KeylessVerifier());

    [Fact]
    public void Verify_WithoutPublicKey_Throws()
    {
        // A null verifier throws instead of returning a rejection reason.
        Assert.Throws<ArgumentNullException>(() => LicenseEnvelopeSigner.Verify(Envelope(), ["user@example.com"], Now, null!));
    }

    [Fact]
    public void Verify_MissingEnvelopeOrClaims_IsMalformed()
    {
        Assert.Equal(EnvelopeRejectionReason.Malformed, Verify(null, "user@example.com"));
        // Null claims give Malformed even though the default dates would fail the date check, so
        // structure is checked first.
        Assert.Equal(EnvelopeRejectionReason.Malformed, Verify(new LicenseEnvelope { Claims = null!, Signature = "AAAA" }, "user@example.com"));
    }

    [Fact]
    public void Verify_EmptySignature_IsMismatch()
    {
        // An empty signature with a matching email gives a mismatch, not a malformed result.
        Assert.Equal(EnvelopeRejectionReason.SignatureMismatch, Verify(Envelope(signature: ""), "user@example.com"));
    }

    [Fact]
    public void Verify_AtExactExpiry_IsExpired()
    {
        // ExpiresAt equal to Now is already expired, so the expiry instant itself is excluded.
        Assert.Equal(EnvelopeRejectionReason.Expired, Verify(Envelope(expires: Now), "user@example.com"));
    }

    [Fact]
    public void Verify_IssuedAtPastClockSkew_IsExpired_ButFiveMinutesAheadPasses()
    {
        // An issue time 5 minutes and 1 second after Now is past the 5-minute allowance.
        Assert.Equal(EnvelopeRejectionReason.Expired, Verify(Envelope(issued: Now.AddMinutes(5).AddSeconds(1)), "user@example.com"));
        // Exactly at the tolerance the date check passes and the email check refuses next.
        Assert.Equal(EnvelopeRejectionReason.EmailNotInVerifiedEmails, Verify(Envelope(issued: Now.AddMinutes(5))));
    }

    [Fact]
    public void Verify_EmailOutsideVerifiedList_IsRefusedBeforeSignature()
    {
        // A null email list is refused the same way as a list that lacks the envelope's email.
        Assert.Equal(EnvelopeRejectionReason.EmailNotInVerifiedEmails,
            LicenseEnvelopeSigner.Verify(Envelope(), null, Now, new KeylessVerifier()));
        Assert.Equal(EnvelopeRejectionReason.EmailNotInVerifiedEmails, Verify(Envelope(), "other@example.com"));
    }

    [Fact]
    public void Verify_UndecodableSignature_IsMismatch()
    {
        // Case-insensitive email match lets these reach the signature step.
        Assert.Equal(EnvelopeRejectionReason.SignatureMismatch, Verify(Envelope(signature: "AAAAA"), "USER@example.COM"));
        // A length that base64url cannot produce and a character outside its alphabet both end as
        // a mismatch rather than an exception.
        Assert.Equal(EnvelopeRejectionReason.SignatureMismatch, Verify(Envelope(signature: "AA*A"), "user@example.com"));
    }

    [Fact]
    public void Verify_TamperedEnvelopeWithWellFormedSignature_IsMismatch()
    {
        // 64 bytes of r||s encode to 86 unpadded base64url characters; decoding must restore all 64.
        var signature = Convert.ToBase64String(new byte[64]).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var verifier = new KeylessVerifier();

        var result = LicenseEnvelopeSigner.Verify(Envelope(signature: signature), ["user@example.com"], Now, verifier);

        Assert.Equal(86, signature.Length);
        Assert.Equal(64, verifier.SignatureLength);
        // The verifier received all 64 decoded bytes, and the result is still a mismatch.
        Assert.Equal(EnvelopeRejectionReason.SignatureMismatch, result);
    }

    [Fact]
    public void ImportPublicKey_RefusesBadMaterial()
    {
        Assert.Throws<CryptographicException>(() => LicenseKeyPair.ImportPublicKey("not base64!"));
        Assert.Throws<CryptographicException>(() => LicenseKeyPair.ImportPublicKey("AAAA"));
        // Text that is not base64 and base64 that is not a key both throw CryptographicException,
        // while blank input throws ArgumentException.
        Assert.Throws<ArgumentException>(() => LicenseKeyPair.ImportPublicKey(" "));
    }

    [Fact]
    public void LicenseView_ExpiredOrUntypedEnvelopeIsNotLicensed()
    {
        var typed = LicenseView.From(Envelope(expires: Now));
        // Expiry at Now gives Expired and not licensed, matching the exclusive bound in Verify.
        Assert.Equal(LicenseStatus.Expired, typed.Status(Now));
        Assert.False(typed.IsLicensed(Now));

        // Without a licence type a signed "active" status is not among the mapped values.
        var untyped = LicenseView.From(new LicenseEnvelope { Claims = new() { [LicenseClaims.Status] = "active" }, ExpiresAt = Now.AddDays(30) });
        Assert.Equal(LicenseStatus.NotEntitled, untyped.Status(Now));
        var seats = LicenseView.From(new LicenseEnvelope { Claims = new() { [LicenseClaims.Status] = "seats_exhausted" }, ExpiresAt = Now.AddDays(30) });
        // "seats_exhausted" maps to SeatsExhausted even when no licence type is set.
        Assert.Equal(LicenseStatus.SeatsExhausted, seats.Status(Now));
    }
}
