/*
 * Exception type for invalid essence-alias cases, with the usual message, inner-exception and
 * serialization constructors, each passing straight to Exception.
 */
using System.Runtime.Serialization;

namespace DraneTia.Xbrl.Data.Linkbase
{
	[Serializable]
	public class InvalidEssenceAliasException : Exception
	{
		public InvalidEssenceAliasException()
		{
		}

		public InvalidEssenceAliasException(string message) : base(message)
		{
		}

		public InvalidEssenceAliasException(string message, Exception inner) : base(message, inner)
		{
		}

		protected InvalidEssenceAliasException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
