/*
 * Supplies a licensing service that needs no activation: GetLicense always builds a fresh
 * StandardLicense with the latest possible expiry, so IsValid holds, and RemoveLicenseKey does
 * nothing.
 */
using Mimebex.Licensing.LimeLm;
using Mimebex.Licensing.Models;
using System;

namespace Mimebex.Licensing
{
    public class EmptyLicenseService : ILicensingService
    {
        public LicenseBase GetLicense()
        {
            return new StandardLicense
            {
                Expiration = DateTime.MaxValue,
                Features =
                {
                    {FeatureNames.LicenseType, "Empty"},
                    {FeatureNames.UserName, "Empty"},
                    {FeatureNames.ExpireDate, "2050-12-31 00:00:00"}
                }
            };
        }

        public void RemoveLicenseKey()
        {
        }
    }
}
