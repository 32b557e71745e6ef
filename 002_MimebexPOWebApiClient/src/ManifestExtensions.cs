using System;
using System.Text.Json;
using Mimebex.PO.Web.Api.Contracts.Common;
using Mimebex.PO.Web.Api.Contracts.Manifest;
using Mimebex.PO.Web.Module.Functions.Contracts.V1;

namespace Mimebex.PO.Web.Api.Client
{
    /// <summary>
    /// Typed accessors over <see cref="ManifestResponse.Entries"/>. Keys are the
    /// canonical manifest IDs consumed by the online updater.
    /// 
    /// V1 keys (legacy): content.blueprints.version, content.functions.version, etc.
    /// V2 keys (preferred): content.blueprints.v2.version, content.lambdas.v2.version, etc.
    /// </summary>
    public static class ManifestExtensions
    {
        /// <summary>
        /// Case-insensitive so entry property names bind regardless of casing in the manifest JSON.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true
        };

        /// <summary>
        /// Returns the version for the blueprints module (v1 - legacy).
        /// </summary>
        public static PackageVersionResponse? GetBlueprintsVersion(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.blueprints.version");

        /// <summary>
        /// Returns the version for the blueprints v2 module (recommended).
        /// </summary>
        public static PackageVersionResponse? GetBlueprintsV2Version(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.blueprints.v2.version");

        /// <summary>
        /// Returns the function documentation package version.
        /// </summary>
        public static FunctionDocPackageVersionResponse? GetFunctionsVersion(this ManifestResponse manifest)
            => manifest.TryGet<FunctionDocPackageVersionResponse>("content.functions.version");

        /// <summary>
        /// Returns the theory docs package version.
        /// </summary>
        public static PackageVersionResponse? GetTheoryDocsVersion(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.docs.version");

        /// <summary>
        /// Returns the skills package version.
        /// </summary>
        public static PackageVersionResponse? GetSkillsVersion(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.skills.version");

        /// <summary>
        /// Returns the lambdas package version (v1 - legacy).
        /// </summary>
        public static PackageVersionResponse? GetLambdasVersion(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.lambdas.version");

        /// <summary>
        /// Returns the lambdas v2 package version (recommended).
        /// </summary>
        public static PackageVersionResponse? GetLambdasV2Version(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.lambdas.v2.version");

        /// <summary>
        /// Returns the readme template version.
        /// </summary>
        public static PackageVersionResponse? GetReadMeVersion(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.readme.version");

        /// <summary>
        /// Returns the taxonomy v2 version.
        /// </summary>
        public static PackageVersionResponse? GetTaxonomyV2Version(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.taxonomy.v2.version");

        /// <summary>
        /// Returns the snippets v2 version.
        /// </summary>
        public static PackageVersionResponse? GetSnippetsV2Version(this ManifestResponse manifest)
            => manifest.TryGet<PackageVersionResponse>("content.snippets.v2.version");

        /// <summary>
        /// Returns the latest add-in release info.
        /// </summary>
        public static AddinReleaseInfo? GetLatestAddinRelease(this ManifestResponse manifest)
            => manifest.TryGet<AddinReleaseInfo>("addin.release.latest");

        /// <summary>
        /// Deserializes the entry at <paramref name="key"/> to <typeparamref name="T"/>, or returns
        /// null when missing or when the JSON does not match the expected shape (defensive against
        /// manifest schema drift between server and client).
        /// </summary>
        private static T? TryGet<T>(this ManifestResponse manifest, string key) where T : class
        {
            // A missing key returns null, the same as a malformed entry, so callers cannot tell an
            // absent module from a mismatched one. The v1 and v2 keys are separate entries: either
            // may be present without the other, and each getter returns null independently.
            if (!manifest.Entries.TryGetValue(key, out var element))
            {
                return null;
            }

            try
            {
                // A JSON null entry deserializes to null for a class type. A value of the wrong
                // kind, such as a string where an object is expected, throws JsonException, which
                // is caught below.
                return element.Deserialize<T>(JsonOptions);
            }
            catch (Exception ex) when (ex is JsonException or NotSupportedException or InvalidOperationException)
            {
                // Failures are swallowed without logging. Exception types other than the three
                // listed propagate to the caller.
                return null;
            }
        }
    }
}
