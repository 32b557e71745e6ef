// Wire shape of the theory doc package that TheoryDocApiClient downloads; no part of the project
// held it and nothing reads its contents yet, so it carries only the hash and creation time that
// every package response has.
namespace Mimebex.PO.Web.Module.Content.Contracts;

public sealed record TheoryDocPackageResponse
{
    public string Hash { get; init; } = string.Empty;
    public string CreatedAt { get; init; } = string.Empty;
}
