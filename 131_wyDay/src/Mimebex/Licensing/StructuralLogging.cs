/*
 * Writes structured log entries for a license, choosing fields by its runtime type. No entry is
 * written for license types other than the three handled.
 */
using Serilog;
using Mimebex.Licensing.Models;

namespace Mimebex.Licensing
{
    public static class StructuralLogging
    {
        public static void LogLicenseDetails(this ILogger logger, LicenseBase license)
        {
            switch (license)
            {
                // The indexer reads require the Key, UserName and ExpireDate entries to exist,
                // otherwise a KeyNotFoundException is thrown.
                case StandardLicense sl:
                    var key = MaskKey(sl.Features[LimeLm.FeatureNames.Key]);
                    var userName = sl.Features[LimeLm.FeatureNames.UserName];
                    var exp = sl.Features[LimeLm.FeatureNames.ExpireDate];
                    logger.Information("License: {License}, LicenseKey {LicenseKey}, LicenseUserName {LicenseUserName}, LicenseExpireDate {LicenseExpireDate}",
                        license, key, userName, exp);
                    break;
                case TrialLicense tl:
                    var days = tl.DaysRemaining;
                    logger.Information("License: {License}, LicenseDaysRemaining {LicenseDaysRemaining}", license, days);
                    break;
                case EmptyLicense _:
                    logger.Information("License: {License}", license);
                    break;
            }
        }

        /// <summary>
        /// Hides all but the last four characters. For example, "ABCDEFGH" becomes "****EFGH" and
        /// "ABC" becomes "***". Null or empty input is returned unchanged.
        /// </summary>
        private static string MaskKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            if (key.Length <= 4)
            {
                return new string('*', key.Length);
            }

            return new string('*', key.Length - 4) + key.Substring(key.Length - 4);
        }
    }
}
