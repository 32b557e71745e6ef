/*
 * Combinable bit flags. GetLicense combines TA_SYSTEM with one of the trial kinds.
 */
using System;

namespace wyDay.TurboActivate
{
	[Flags]
	public enum TA_Flags : uint
	{
		TA_SYSTEM = 1u,
		TA_USER = 2u,
		TA_DISALLOW_VM = 4u,
		TA_UNVERIFIED_TRIAL = 16u,
		TA_VERIFIED_TRIAL = 32u
	}
}
