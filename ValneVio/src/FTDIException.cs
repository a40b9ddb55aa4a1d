/*
 * Exception type for FTDI errors that takes a message, a message with an inner exception, or
 * serialization data so the exception can be rebuilt from SerializationInfo.
 */
using System;
using System.Xml.Serialization;

internal sealed class FtdiException : Exception
{
    public FtdiException() { }
    public FtdiException(String msg)
        : base(msg)
    {
    }

    public FtdiException(String msg, Exception inner)
        : base(msg, inner)
    {
    }
    public FtdiException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
           : base(info, context)
    {
    }
}
