/*
 * Reads product metadata once from the JSON resource embedded in this assembly and serves it
 * through static properties. The first read of any property runs LoadProductData through the Lazy
 * field. That method opens the manifest resource, reads it as text and hands it to
 * ProductData.FromJson. FromJson requires each of the seven fields as a JSON string, so a missing
 * resource, a missing field, a null value or an unparsable version makes that first read throw.
 */
using System.Reflection;
using System.Text.Json;

namespace Mimebex.PO.Addin.Common;

/// <summary>
/// Provides product metadata loaded from the embedded product.json resource.
/// This ensures a single source of truth for product information across the entire codebase.
/// </summary>
public static class Product
{
    /// <summary>
    /// Lazy's default mode is thread-safe and caches exceptions, so a failed load throws the same
    /// exception on every later read.
    /// </summary>
    private static readonly Lazy<ProductData> _data = new(LoadProductData);

    public static string Name => _data.Value.Name;

    public static string Description => _data.Value.Description;

    public static string Manufacturer => _data.Value.Manufacturer;

    public static Version Version => _data.Value.Version;

    public static string WixUpgradeCode => _data.Value.WixUpgradeCode;

    public static string WebsiteUrl => _data.Value.WebsiteUrl;

    public static string RedirectBaseUrl => _data.Value.RedirectBaseUrl;

    private static ProductData LoadProductData()
    {
        var assembly = Assembly.GetAssembly(typeof(Product))
            ?? throw new InvalidOperationException("Failed to get assembly for Product class");

        // Must match the manifest name the build gives product.json, which is the namespace plus
        // the file name.
        const string resourceName = "Mimebex.PO.Addin.Common.product.json";

        using var stream = assembly.GetManifestResourceStream(resourceName)
            ?? throw new InvalidOperationException($"Embedded resource '{resourceName}' not found. Ensure product.json is included as EmbeddedResource.");

        using var reader = new StreamReader(stream);
        var json = reader.ReadToEnd();

        return ProductData.FromJson(json);
    }

    /// <summary>
    /// Represents the structure of product.json
    /// </summary>
    private class ProductData
    {
        public required string Name { get; init; }

        public required string Description { get; init; }

        public required string Manufacturer { get; init; }

        /// <summary>
        /// Parsed by Version.Parse, which takes two to four numeric parts; callers format it with
        /// ToString(3), so at least three parts, e.g. 1.2.3, are needed.
        /// </summary>
        public required Version Version { get; init; }

        public required string WixUpgradeCode { get; init; }

        public required string WebsiteUrl { get; init; }

        public required string RedirectBaseUrl { get; init; }

        public static ProductData FromJson(string json)
        {
            // TryGetProperty throws InvalidOperationException if the root is not a JSON object.
            var root = JsonDocument.Parse(json).RootElement;

            return new ProductData
            {
                Name = GetRequiredString(root, "name"),
                Description = GetRequiredString(root, "description"),
                Manufacturer = GetRequiredString(root, "manufacturer"),
                Version = Version.Parse(GetRequiredString(root, "version")),
                WixUpgradeCode = GetRequiredString(root, "wixUpgradeCode"),
                WebsiteUrl = GetRequiredString(root, "websiteUrl"),
                RedirectBaseUrl = GetRequiredString(root, "redirectBaseUrl"),
            };
        }

        private static string GetRequiredString(JsonElement root, string propertyName)
        {
            // The name match is case-sensitive: "Name" does not satisfy "name".
            if (!root.TryGetProperty(propertyName, out var property))
            {
                throw new InvalidOperationException($"Required property '{propertyName}' not found in product.json");
            }

            // GetString also throws InvalidOperationException for non-string values, e.g. a
            // numeric version.
            return property.GetString() ?? throw new InvalidOperationException($"Property '{propertyName}' in product.json is null");
        }
    }
}
