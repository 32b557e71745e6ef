/*
 * Immutable response record pairing a template string with a hash, both required at construction.
 */
namespace Mimebex.PO.Web.Module.ReadMe.Contracts
{
    public sealed record ReadMeTemplateResponse
    {
        public required string Hash { get; init; }
        public required string Template { get; init; }
    }
}
