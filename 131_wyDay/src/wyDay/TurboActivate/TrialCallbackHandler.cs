/*
 * Delegate signature for handlers that receive trial status notifications.
 */
namespace wyDay.TurboActivate
{
	public delegate void TrialCallbackHandler(object sender, StatusArgs e);
}
