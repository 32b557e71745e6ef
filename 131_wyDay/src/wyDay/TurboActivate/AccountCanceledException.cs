/*
 * Exception thrown when activation fails because the account is cancelled.
 */
namespace wyDay.TurboActivate
{
	public class AccountCanceledException : TurboActivateException
	{
		public AccountCanceledException()
			: base("Can't activate because the LimeLM account is cancelled.")
		{
		}
	}
}
