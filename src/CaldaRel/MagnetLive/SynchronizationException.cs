/*
 * Exception type that carries a message and wraps the underlying exception that caused the
 * failure.
 */
using System;

namespace CaldaRel.MagnetLive
{
	public class SynchronizationException : Exception
	{
		public SynchronizationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
