/*
 * A license whose IsValid always returns false.
 */
namespace Mimebex.Licensing.Models
{
    public class EmptyLicense : LicenseBase
    {
        public override bool IsValid()
        {
            return false;
        }
    }
}
