/*
 * A license that stays valid while Expiration is later than the current local time. It starts at
 * DateTime.MinValue, so it is invalid until set.
 */
using System;

namespace Mimebex.Licensing.Models
{
    public class StandardLicense : LicenseBase
    {
        public DateTime Expiration { get; set; }

        public StandardLicense()
        {
            Expiration = DateTime.MinValue;
        }

        public override bool IsValid()
        {
            return Expiration > DateTime.Now;
        }
    }
}
