// Stand-in for an exception type of wyDay's managed TurboActivate wrapper, caught by
// LimeLmLicensingService.TrialDaysRemainingMethod; written in the style of the wrapper's other
// exceptions.
namespace wyDay.TurboActivate
{
    public class MustUseTrialException : TurboActivateException
    {
        public MustUseTrialException()
            : base("The trial must be started before its days can be read.")
        {
        }
    }
}
