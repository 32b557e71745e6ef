/*
 * Trial status values, both describing an expired trial condition.
 */
namespace wyDay.TurboActivate
{
	public enum TA_TrialStatus : uint
	{
		TA_CB_EXPIRED,
		TA_CB_EXPIRED_FRAUD
	}
}
