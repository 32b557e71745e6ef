using Mimebex.Licensing.Models;

namespace Mimebex.Licensing
{
    /// <summary>
    /// Implementations must always return a license object, falling back to a default rather than
    /// throwing.
    /// </summary>
    public interface ILicensingService
    {
        /// <summary>
        /// Checks license details for sufficient rights and expiry.
        /// </summary>
        /// <returns>License that applies to the application.</returns>
        LicenseBase GetLicense();

        /// <summary>
        /// Removes license key from (registry and) local database.
        /// </summary>
        void RemoveLicenseKey();
    }
}
