using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mimebex.Excel.Core.Snapshots.Wire;

/// <summary>
/// The JSON boundary for snapshots. The snapshot is mapped to its wire
/// records by <c>ExcelStateSnapshotMapping</c> and serialized with camelCase
/// property names, so the on-disk keys read <c>sheets</c>/<c>cells</c>/
/// <c>charts</c>/<c>formula</c>/<c>cached</c>/<c>arrayRange</c>/<c>legacyArray</c>.
/// </summary>
public static class ExcelStateSnapshotJson
{
    /// <summary>
    /// Serializes a snapshot to a JSON string. Null members are left out.
    /// </summary>
    public static string Serialize(ExcelStateSnapshot snapshot)
    {
        // Serialize and ToElement both map through ExcelStateSnapshotMapping with the same
        // Options, so defaults are left out identically in both.
        var dto = ExcelStateSnapshotMapping.ToDto(snapshot);
        return JsonSerializer.Serialize(dto, Options);
    }

    /// <summary>The same wire shape, as a <c>JsonElement</c> rather than an encoded string.</summary>
    public static JsonElement ToElement(ExcelStateSnapshot snapshot)
    {
        var dto = ExcelStateSnapshotMapping.ToDto(snapshot);
        return JsonSerializer.SerializeToElement(dto, Options);
    }

    /// <summary>
    /// Reads a snapshot back from JSON. A document that decodes to nothing
    /// (a literal <c>null</c>) throws a <c>JsonException</c> rather than
    /// silently becoming an empty snapshot.
    /// </summary>
    public static ExcelStateSnapshot Deserialize(string json)
    {
        // Deserialize returns null only for a JSON literal null, so that is the one case turned
        // into an error here. Malformed JSON already throws a JsonException from the serializer.
        var dto = JsonSerializer.Deserialize<ExcelStateSnapshotDto>(json, Options)
                  ?? throw new JsonException("The snapshot JSON is empty.");
        return ExcelStateSnapshotMapping.ToSnapshot(dto);
    }

    /// <summary>The options every snapshot is written and read with.</summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    // The same options, indented, for output meant to be read by a person.
    public static readonly JsonSerializerOptions Indented = new(Options) { WriteIndented = true };
}
