/*
 * Checks the content API clients against a ReplyingHandler that records each request and returns a
 * chosen response, so routes, methods, headers and bodies can be inspected without a network.
 * Version calls read plain camelCase JSON and package calls expect a gzip body. Unauthorized and
 * NotFound give null, while a 500 throws. The manifest client turns a failed call into null and
 * reads entries by key. BearerTokenHandler and the DI registration are checked last.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.PO.Web.Api.Client;
using Mimebex.Tests.Modules;
using Mimebex.PO.Web.Api.Contracts.Manifest;

namespace Mimebex.Tests.WebApiClient;

public class WebApiClientTests
{
    /// <summary>
    /// Hands back the same token for every request, so a present and an empty token can be tested
    /// with separate clients.
    /// </summary>
    private sealed class FixedToken(string token) : IAccessTokenProvider
    {
        public Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default) => Task.FromResult(token);
    }

    private static HttpClient Client(HttpMessageHandler handler, string baseUrl = "http://content.test/")
        => new(handler) { BaseAddress = new Uri(baseUrl) };

    /// <summary>
    /// Closes the GZipStream before reading the buffer so the gzip trailer is flushed; leaveOpen
    /// keeps the MemoryStream usable after the gzip stream is disposed.
    /// </summary>
    private static HttpResponseMessage Gzip(string json)
    {
        using var buffer = new MemoryStream();
        using (var gzip = new GZipStream(buffer, CompressionMode.Compress, leaveOpen: true))
        {
            gzip.Write(Encoding.UTF8.GetBytes(json));
        }
        return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(buffer.ToArray()) };
    }

    [Fact]
    public async Task VersionCall_GetsRootedRoute_AndBindsCamelCaseJson()
    {
        var handler = new ReplyingHandler(_ => ReplyingHandler.Json("""{"hash":"abc","count":3,"lastModified":"2024-01-02"}"""));
        // A base path is dropped because the route starts with '/'.
        var client = new BlueprintApiClient(Client(handler, "http://content.test/app/"), NullLogger<BlueprintApiClient>.Instance);

        var version = await client.GetV2PackageVersionAsync();

        Assert.Equal("http://content.test/api/v2/blueprints/version", handler.Requests.Single().RequestUri!.ToString());
        Assert.Equal(HttpMethod.Get, handler.Requests.Single().Method);
        // Hash and Count bind from the lower-case JSON names.
        Assert.Equal("abc", version!.Hash);
        Assert.Equal(3, version.Count);
    }

    [Theory]
    [InlineData(HttpStatusCode.Unauthorized)]
    [InlineData(HttpStatusCode.NotFound)]
    public async Task UnauthorizedOrNotFound_GivesNull_SoCallerKeepsCache(HttpStatusCode status)
    {
        var handler = new ReplyingHandler(_ => ReplyingHandler.Json("{}", status));
        var client = new LambdaApiClient(Client(handler), NullLogger<LambdaApiClient>.Instance);

        // Both the version call and the package call map the status to null instead of throwing.
        Assert.Null(await client.GetV2PackageVersionAsync());
        Assert.Null(await client.GetV2PackageAsync());
    }

    [Fact]
    public async Task ServerError_IsNotSwallowed()
    {
        var handler = new ReplyingHandler(_ => ReplyingHandler.Json("{}", HttpStatusCode.InternalServerError));
        var client = new LambdaApiClient(Client(handler), NullLogger<LambdaApiClient>.Instance);

        // A 500 reaches the caller as HttpRequestException with its StatusCode set.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => client.GetV2PackageAsync());
        Assert.Equal(HttpStatusCode.InternalServerError, ex.StatusCode);
    }

    [Fact]
    public async Task Package_IsGunzippedAndParsed()
    {
        // Cells is a jagged list of rows; the second row has one cell.
        var handler = new ReplyingHandler(_ => Gzip("""{"hash":"h1","createdAt":"t","snippets":[{"id":"s1","cells":[["A","B"],["C"]]}]}"""));
        var client = new SnippetsApiClient(Client(handler), NullLogger<SnippetsApiClient>.Instance);

        var package = await client.GetV2PackageAsync();

        Assert.Equal("/api/v2/snippets/package", handler.Requests.Single().RequestUri!.AbsolutePath);
        Assert.Equal("h1", package!.Hash);
        var snippet = Assert.Single(package.Snippets);
        Assert.Equal("s1", snippet.Id);
        Assert.Equal(["C"], snippet.Cells[1]);
    }

    [Fact]
    public async Task Package_ThatIsNotGzip_Throws()
    {
        var handler = new ReplyingHandler(_ => ReplyingHandler.Json("""{"hash":"h1"}"""));
        var client = new TaxonomyApiClient(Client(handler), NullLogger<TaxonomyApiClient>.Instance);

        // Plain JSON sent to a package call fails in decompression with InvalidDataException or a
        // subtype.
        await Assert.ThrowsAnyAsync<InvalidDataException>(() => client.GetV2PackageAsync());
    }

    [Fact]
    public async Task Manifest_AnyFailure_GivesNull()
    {
        var errorClient = new ManifestApiClient(
            Client(new ReplyingHandler(_ => ReplyingHandler.Json("{}", HttpStatusCode.ServiceUnavailable))), NullLogger<ManifestApiClient>.Instance);
        var offlineClient = new ManifestApiClient(
            Client(new ReplyingHandler(_ => throw new HttpRequestException("no route"))), NullLogger<ManifestApiClient>.Instance);

        // Both an error status and an exception thrown by the handler end in null.
        Assert.Null(await errorClient.GetManifestAsync());
        Assert.Null(await offlineClient.GetManifestAsync());
    }

    [Fact]
    public async Task Manifest_EntriesAreReadByKey_AndBadEntriesGiveNull()
    {
        // Each entry is looked up by its key; the blueprints entry is a string, not an object, so
        // its getter returns null rather than throwing.
        const string body = """
            {"generatedAt":"2024-05-01T00:00:00Z","entries":{
              "content.lambdas.v2.version":{"hash":"L2","count":7,"lastModified":"x"},
              "content.blueprints.v2.version":"not an object",
              "addin.release.latest":{"version":"1.2.3","publishedAt":"2024-04-30T12:00:00Z","downloadUrl":"u"}}}
            """;
        var handler = new ReplyingHandler(_ => ReplyingHandler.Json(body));
        var client = new ManifestApiClient(Client(handler), NullLogger<ManifestApiClient>.Instance);

        ManifestResponse manifest = (await client.GetManifestAsync())!;

        Assert.Equal("/api/manifest", handler.Requests.Single().RequestUri!.AbsolutePath);
        Assert.Equal("L2", manifest.GetLambdasV2Version()!.Hash);
        Assert.Equal("1.2.3", manifest.GetLatestAddinRelease()!.Version);
        Assert.Null(manifest.GetBlueprintsV2Version());   // wrong shape
        Assert.Null(manifest.GetLambdasVersion());        // v1 key absent although v2 is there
    }

    [Fact]
    public async Task BearerHandler_AddsTokenOnlyWhenMissingAndNonEmpty()
    {
        // Both clients share one inner handler, so its Requests list holds all three calls in send
        // order.
        var inner = new ReplyingHandler(_ => ReplyingHandler.Json("{}"));
        using var withToken = new HttpClient(new BearerTokenHandler(new FixedToken("tok"), inner));
        using var emptyToken = new HttpClient(new BearerTokenHandler(new FixedToken(""), inner));

        await withToken.GetAsync("http://content.test/a");
        var preset = new HttpRequestMessage(HttpMethod.Get, "http://content.test/b");
        // A request that already carries an Authorization header keeps it; the token does not
        // overwrite it.
        preset.Headers.Authorization = new AuthenticationHeaderValue("Bearer", "own");
        await withToken.SendAsync(preset);
        await emptyToken.GetAsync("http://content.test/c");

        Assert.Equal("Bearer tok", inner.Requests[0].Headers.Authorization!.ToString());
        Assert.Equal("Bearer own", inner.Requests[1].Headers.Authorization!.ToString());
        // An empty token adds no header at all.
        Assert.Null(inner.Requests[2].Headers.Authorization);
    }

    [Fact]
    public void Registration_ConcreteAndInterfaceShareOneClient()
    {
        var services = new ServiceCollection();
        // The open-generic registration supplies the ILogger<T> the client's constructor needs
        // without any logging setup.
        services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
        services.AddBlueprintApiClient("http://content.test/");
        using var provider = services.BuildServiceProvider();

        // Resolving the concrete BlueprintApiClient and IBlueprintApiClientV2 gives the same
        // instance.
        Assert.Same(provider.GetRequiredService<BlueprintApiClient>(), provider.GetRequiredService<IBlueprintApiClientV2>());
    }
}
