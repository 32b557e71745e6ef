/*
 * Exception signalling that the product has not been activated.
 */
namespace wyDay.TurboActivate
{
	public class NotActivatedException : TurboActivateException
	{
		public NotActivatedException()
			: base("The product needs to be activated.")
		{
		}
	}
}
