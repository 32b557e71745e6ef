/*
 * Constant string keys, one for each content kind's version plus one for the latest add-in
 * release; several kinds have both a plain key and a v2 key. The values are dotted lowercase
 * paths, so every caller uses the same spelling.
 */
namespace Mimebex.PO.Web.Api.Contracts.Manifest;

public static class ManifestKeys
{
    public const string BlueprintsVersion = "content.blueprints.version";
    public const string BlueprintsV2Version = "content.blueprints.v2.version";
    public const string FunctionsVersion = "content.functions.version";
    public const string TheoryDocsVersion = "content.docs.version";
    public const string SkillsVersion = "content.skills.version";
    public const string AgentsVersion = "content.agents.version";
    public const string LambdasVersion = "content.lambdas.version";
    public const string LambdasV2Version = "content.lambdas.v2.version";
    public const string ReadMeVersion = "content.readme.version";
    public const string TaxonomyV2Version = "content.taxonomy.v2.version";
    public const string SnippetsV2Version = "content.snippets.v2.version";
    public const string LatestAddinRelease = "addin.release.latest";
}
