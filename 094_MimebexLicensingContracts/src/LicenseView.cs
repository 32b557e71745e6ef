using System;
using System.Collections.Generic;
using System.Globalization;

namespace Mimebex.Licensing.Contracts;

/// <summary>
/// A consumer-side read wrapper over a verified <see cref="LicenseEnvelope"/>,
/// exposing its email, expiry and well-known claims as typed values.
/// </summary>
public sealed class LicenseView
{
    /// <summary>
    /// Nothing here checks the signature, email or expiry; pass only an envelope that Verify
    /// returned Valid for.
    /// </summary>
    public required LicenseEnvelope Envelope { get; init; }

    /// <summary>
    /// The claim accessors assume Claims is non-null, which a Valid result from Verify guarantees.
    /// </summary>
    public string Email => Envelope.Email;
    public DateTime IssuedAt => Envelope.IssuedAt;
    public DateTime ExpiresAt => Envelope.ExpiresAt;

    /// Parsed from the signed <see cref="LicenseClaims.TermEnd"/> claim when
    /// present, otherwise null. Distinct from <see cref="ExpiresAt"/>, which is
    /// the envelope's offline expiry.
    public DateTime? TermEnd =>
        Envelope.Claims.TryGetValue(LicenseClaims.TermEnd, out var raw) &&
        DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed)
            ? parsed.ToUniversalTime()
            : null;

    /// The entitled plan's id, from the signed <c>plan</c> claim, or
    /// <c>null</c> when absent.
    public string? Plan =>
        Envelope.Claims.GetValueOrDefault(LicenseClaims.Plan);

    public string? UserName =>
        Envelope.Claims.GetValueOrDefault(LicenseClaims.UserName);

    public string? OrderId =>
        Envelope.Claims.GetValueOrDefault(LicenseClaims.OrderId);

    /// <summary>
    /// Matching is exact and case-sensitive; a missing or unrecognized value gives None.
    /// </summary>
    public LicenseType Type => Envelope.Claims.GetValueOrDefault(LicenseClaims.Type) switch
    {
        "standard" => LicenseType.Standard,
        "trial" => LicenseType.Trial,
        "subscription" => LicenseType.Subscription,
        _ => LicenseType.None,
    };

    /// <summary>
    /// For a typed license only ExpiresAt decides. The signed status claim and TermEnd are ignored.
    /// </summary>
    public LicenseStatus Status(DateTime utcNow)
    {
        // An envelope without a licensed type reports its signed entitlement
        // status; a missing or unknown status falls back to NotEntitled.
        if (Type is LicenseType.None)
        {
            return Envelope.Claims.GetValueOrDefault(LicenseClaims.Status) switch
            {
                LicenseClaims.StatusValues.NotEntitled => LicenseStatus.NotEntitled,
                LicenseClaims.StatusValues.SeatsExhausted => LicenseStatus.SeatsExhausted,
                LicenseClaims.StatusValues.DomainInactive => LicenseStatus.DomainInactive,
                LicenseClaims.StatusValues.Expired => LicenseStatus.Expired,
                _ => LicenseStatus.NotEntitled,
            };
        }

        // The same exclusive bound as Verify: at exactly ExpiresAt this reports Expired.
        return utcNow < ExpiresAt ? LicenseStatus.Active : LicenseStatus.Expired;
    }

    /// <summary>
    /// Every status other than Active counts as unlicensed.
    /// </summary>
    public bool IsLicensed(DateTime utcNow) => Status(utcNow) == LicenseStatus.Active;

    /// <summary>
    /// <b>Pure local time-until-expiry.</b> Entitlement changes (renewal,
    /// upgrade/downgrade, revoke) are <b>NOT</b> reflected until a newer
    /// envelope is obtained.
    /// </summary>
    public TimeSpan TimeUntilExpiry(DateTime utcNow) => ExpiresAt - utcNow;

    /// <summary>
    /// A null envelope throws at once rather than on first access.
    /// </summary>
    public static LicenseView From(LicenseEnvelope envelope) => new()
    {
        Envelope = envelope ?? throw new ArgumentNullException(nameof(envelope)),
    };
}

/// <summary>
/// None is what LicenseView.Type reports when the type claim is missing or unrecognized.
/// </summary>
public enum LicenseType
{
    None,
    Standard,
    Trial,
    Subscription,
}

/// <summary>
/// Active is the zero value, so default(LicenseStatus) reads as Active.
/// </summary>
public enum LicenseStatus
{
    Active,
    Expired,
    /// <summary>
    /// Authenticated sign-in with no paid entitlement (`not_entitled`).
    /// </summary>
    NotEntitled,
    /// <summary>Company license with no unclaimed seats.</summary>
    SeatsExhausted,
    /// <summary>Company license accepted but domain verification is failing.</summary>
    DomainInactive,
}
