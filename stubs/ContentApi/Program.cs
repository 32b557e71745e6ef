// Stand-in for the product's content web API (Mimebex.PO.Web.Api), which cannot be had here. It answers the
// routes that 002_MimebexPOWebApiClient calls, from a folder of content files, one plain JSON file a package:
//   dotnet run --project stubs/ContentApi -- [FOLDER] --urls http://127.0.0.1:5080
// FOLDER (absolute, or relative to stubs/ContentApi) defaults to the content/ folder shipped beside it.
// A package's version is the SHA-256 of its file; the package is the file with that hash (and, when the file
// has none, its last-write time as createdAt) set on it, gzipped. A missing file answers 404, which the
// clients read as "unavailable".
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

// The first argument, when it is not an option, is the content folder; the rest go to ASP.NET Core (--urls).
var folder = Path.GetFullPath(args.Length > 0 && !args[0].StartsWith('-') ? args[0] : Path.Combine(AppContext.BaseDirectory, "content"));
var app = WebApplication.CreateBuilder(args.Length > 0 && !args[0].StartsWith('-') ? args[1..] : args).Build();

// Route -> (content file, array property whose length is the package count, manifest key).
var packages = new Dictionary<string, (string File, string Items, string ManifestKey)>(StringComparer.OrdinalIgnoreCase)
{
    ["v2/blueprints"] = ("blueprints.json", "blueprints", "content.blueprints.v2.version"),
    ["v2/lambdas"] = ("lambdas.json", "lambdas", "content.lambdas.v2.version"),
    ["v2/snippets"] = ("snippets.json", "snippets", "content.snippets.v2.version"),
    ["v2/taxonomy"] = ("taxonomy.json", "roots", "content.taxonomy.v2.version"),
    ["functions"] = ("functions.json", "functionDocs", "content.functions.version"),
};
const string ManifestExtrasFile = "manifest.json";

string PathOf(string file) => Path.Combine(folder, file);
string HashOf(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
string LastModified(string file) => File.GetLastWriteTimeUtc(PathOf(file)).ToString("O");

JsonObject Version(string file, string items)
{
    var bytes = File.ReadAllBytes(PathOf(file));
    var count = (JsonNode.Parse(bytes)?[items] as JsonArray)?.Count ?? 0;
    return new JsonObject { ["hash"] = HashOf(bytes), ["count"] = count, ["lastModified"] = LastModified(file) };
}

IResult VersionOf(string route)
    => packages.TryGetValue(route, out var p) && File.Exists(PathOf(p.File))
        ? Results.Content(Version(p.File, p.Items).ToJsonString(), "application/json")
        : Results.NotFound();

IResult PackageOf(string route)
{
    if (!packages.TryGetValue(route, out var p) || !File.Exists(PathOf(p.File))) return Results.NotFound();
    var bytes = File.ReadAllBytes(PathOf(p.File));
    var package = JsonNode.Parse(bytes)!.AsObject();
    package["hash"] = HashOf(bytes);
    package["createdAt"] ??= LastModified(p.File);
    using var output = new MemoryStream();
    using (var gzip = new GZipStream(output, CompressionLevel.Optimal, leaveOpen: true))
        gzip.Write(JsonSerializer.SerializeToUtf8Bytes(package));
    return Results.Bytes(output.ToArray(), "application/gzip");
}

app.MapGet("/api/v2/{kind}/version", (string kind) => VersionOf("v2/" + kind));
app.MapGet("/api/v2/{kind}/package", (string kind) => PackageOf("v2/" + kind));
app.MapGet("/api/{kind}/version", (string kind) => VersionOf(kind));
app.MapGet("/api/{kind}/package", (string kind) => PackageOf(kind));

// The manifest: one version entry a content file present, plus any entries manifest.json holds (e.g. the
// latest add-in release), which win over computed ones of the same key.
app.MapGet("/api/manifest", () =>
{
    var entries = new JsonObject();
    foreach (var (_, p) in packages)
        if (File.Exists(PathOf(p.File))) entries[p.ManifestKey] = Version(p.File, p.Items);
    if (File.Exists(PathOf(ManifestExtrasFile)))
        foreach (var (key, value) in JsonNode.Parse(File.ReadAllBytes(PathOf(ManifestExtrasFile)))!.AsObject())
            entries[key] = value?.DeepClone();
    var manifest = new JsonObject { ["generatedAt"] = DateTimeOffset.UtcNow.ToString("O"), ["entries"] = entries, ["failedKeys"] = new JsonArray() };
    return Results.Content(manifest.ToJsonString(), "application/json");
});

app.Logger.LogInformation("Serving content from {Folder}", folder);
app.Run();
