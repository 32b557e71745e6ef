namespace Mimebex.PO.Web.Api.Contracts.Common;

/// <summary>
/// Revision metadata shared by every embedded content pack. Clients
/// compare <see cref="Hash"/> against their last-known value and only pull
/// the full pack when the hash differs from what they already hold.
/// </summary>
public sealed record PackageVersionResponse
{
    /// <summary>
    /// Lower-case hex SHA-256 identifying the pack contents.
    /// </summary>
    public required string Hash { get; init; }

    /// <summary>
    /// Required, so JSON without it fails to deserialise. Clients decide whether to download from
    /// Hash, not from this.
    /// </summary>
    public required int Count { get; init; }

    /// <summary>Timestamp the embedded pack was last generated.</summary>
    public required string LastModified { get; init; }
}
