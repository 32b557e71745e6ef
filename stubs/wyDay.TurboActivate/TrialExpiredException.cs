// Stand-in for an exception type of wyDay's managed TurboActivate wrapper, caught by
// LimeLmLicensingService.GetTrial; written in the style of the wrapper's other exceptions.
namespace wyDay.TurboActivate
{
    public class TrialExpiredException : TurboActivateException
    {
        public TrialExpiredException()
            : base("The trial has expired.")
        {
        }
    }
}
