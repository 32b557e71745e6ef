/*
 * Checks that AddPOFunctionDocs keeps a parser the host registered first and exposes one
 * embedded-markdown repository, both directly and through the repository provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Excel.FunctionDocs.Core;
using Mimebex.PO.FunctionDocs;

namespace Mimebex.Tests.POFunctionDocs;

public class POFunctionDocsTests
{
    /// <summary>
    /// Parser registered before AddPOFunctionDocs; only its instance identity is compared, so both
    /// members just return null or failure.
    /// </summary>
    private sealed class HostParser : IFunctionDocParser
    {
        public FunctionDoc Parse(string content, string defaultId) => null!;
        public bool TryParse(string content, string defaultId, out FunctionDoc? doc, out IReadOnlyList<string> errors)
        {
            doc = null;
            errors = [];
            return false;
        }
    }

    [Fact]
    public void AddPOFunctionDocs_KeepsHostParser_AndSharesOneEmbeddedRepository()
    {
        var host = new HostParser();
        using var sp = new ServiceCollection().AddSingleton<IFunctionDocParser>(host).AddPOFunctionDocs().BuildServiceProvider();

        Assert.Same(host, sp.GetRequiredService<IFunctionDocParser>());
        var repo = sp.GetRequiredService<IFunctionDocRepository>();
        Assert.IsType<EmbeddedMarkdownFunctionDocRepository>(repo);
        Assert.Same(sp.GetRequiredService<IFunctionDocRepositoryProvider>().Repository, repo);
    }
}
