/*
 * Bit flags for date checks. Only a has-not-expired flag is defined.
 */
using System;

namespace wyDay.TurboActivate
{
	[Flags]
	public enum TA_DateCheckFlags : uint
	{
		TA_HAS_NOT_EXPIRED = 1u
	}
}
