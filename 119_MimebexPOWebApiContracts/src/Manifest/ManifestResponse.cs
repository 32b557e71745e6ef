/*
 * Manifest snapshot: generation time, raw JSON entries by string key, and the failed keys, empty
 * by default.
 */
using System.Text.Json;

namespace Mimebex.PO.Web.Api.Contracts.Manifest;

public sealed record ManifestResponse
{
    public required DateTimeOffset GeneratedAt { get; init; }

    public required IReadOnlyDictionary<string, JsonElement> Entries { get; init; }

    public IReadOnlyList<string> FailedKeys { get; init; } = Array.Empty<string>();
}
