/*
 * Base exception for the activation errors, carrying only a message.
 */
using System;

namespace wyDay.TurboActivate
{
	public class TurboActivateException : Exception
	{
		public TurboActivateException(string message)
			: base(message)
		{
		}
	}
}
