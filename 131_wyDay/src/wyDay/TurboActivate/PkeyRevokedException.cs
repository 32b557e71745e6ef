/*
 * Exception signalling that the product key has been revoked.
 */
namespace wyDay.TurboActivate
{
	public class PkeyRevokedException : TurboActivateException
	{
		public PkeyRevokedException()
			: base("The product key has been revoked.")
		{
		}
	}
}
