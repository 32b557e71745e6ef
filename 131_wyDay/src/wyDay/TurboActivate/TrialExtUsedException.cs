/*
 * Exception signalling that the trial extension has already been used.
 */
namespace wyDay.TurboActivate
{
	public class TrialExtUsedException : TurboActivateException
	{
		public TrialExtUsedException()
			: base("The trial extension has already been used.")
		{
		}
	}
}
