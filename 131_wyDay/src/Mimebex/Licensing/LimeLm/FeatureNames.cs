/*
 * Holds the feature-name keys shared by the license Features dictionaries, the TurboActivate field
 * lookups and the logging code.
 */
namespace Mimebex.Licensing.LimeLm
{
    public static class FeatureNames
    {
        public static readonly string LicenseType = "license_type";
        public static readonly string UserName = "user_name";
        public static readonly string ExpireDate = "expire_date";
        public static readonly string Key = "key";
    }
}
