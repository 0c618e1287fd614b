/*
 * Defines four exception types that add nothing beyond their own type, so callers can catch each
 * case separately. Each is marked Serializable and offers the usual constructors: none, a message,
 * a message with an inner exception, and a protected one for deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace DraneTia.Xbrl.Data;

[Serializable]
public class InvalidLinkbaseRefException : Exception
{
    public InvalidLinkbaseRefException()
    {
    }

    public InvalidLinkbaseRefException(string message) : base(message)
    {
    }

    public InvalidLinkbaseRefException(string message, Exception inner) : base(message, inner)
    {
    }

    /// <summary>
    /// Used when an instance is rebuilt from SerializationInfo; the base Exception restores the
    /// message and inner exception.
    /// </summary>
    protected InvalidLinkbaseRefException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}

[Serializable]
public class InvalidCalculationException : Exception
{
    public InvalidCalculationException()
    {
    }

    public InvalidCalculationException(string message) : base(message)
    {
    }

    public InvalidCalculationException(string message, Exception inner) : base(message, inner)
    {
    }

    protected InvalidCalculationException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}

/// <summary>
/// Derives directly from Exception, not from InvalidCalculationException, so catching one does not
/// catch the other.
/// </summary>
[Serializable]
public class InvalidCalculationWeightException : Exception
{
    public InvalidCalculationWeightException()
    {
    }

    public InvalidCalculationWeightException(string message) : base(message)
    {
    }

    public InvalidCalculationWeightException(string message, Exception inner) : base(message, inner)
    {
    }

    protected InvalidCalculationWeightException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}

[Serializable]
public class MissingElementAttributeException : Exception
{
    public MissingElementAttributeException()
    {
    }

    public MissingElementAttributeException(string message) : base(message)
    {
    }

    public MissingElementAttributeException(string message, Exception inner) : base(message, inner)
    {
    }

    protected MissingElementAttributeException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
