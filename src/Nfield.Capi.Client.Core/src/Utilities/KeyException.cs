/*
 * Exception type with the standard constructor set. The protected constructor rebuilds it from
 * SerializationInfo, matching its [Serializable] attribute.
 */
using System;
using System.Runtime.Serialization;

namespace Nfield.Capi.Client.Core.Utilities
{
	[Serializable]
	public class KeyException : Exception
	{
		public KeyException()
		{
		}

		public KeyException(string message)
			: base(message)
		{
		}

		public KeyException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected KeyException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
