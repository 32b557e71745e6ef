/*
 * A trial license that is valid only while DaysRemaining is positive. It defaults to 0, so it
 * starts invalid.
 */
namespace Mimebex.Licensing.Models
{
    public class TrialLicense : LicenseBase
    {
        public int DaysRemaining { get; set; }

        public TrialLicense()
        {
            DaysRemaining = 0;
        }

        public override bool IsValid()
        {
            return DaysRemaining > 0;
        }
    }
}
