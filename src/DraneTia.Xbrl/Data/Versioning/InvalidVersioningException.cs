/*
 * An exception with only the usual constructors. The protected SerializationInfo constructor
 * serves the serialization that [Serializable] marks it for.
 */
using System.Runtime.Serialization;

namespace DraneTia.Xbrl.Data.Versioning;

[Serializable]
public class InvalidVersioningException : Exception
{
    public InvalidVersioningException()
    {
    }

    public InvalidVersioningException(string message) : base(message)
    {
    }

    public InvalidVersioningException(string message, Exception inner) : base(message, inner)
    {
    }

    protected InvalidVersioningException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
