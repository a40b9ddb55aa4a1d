/*
 * Exception type whose only constructor takes a message.
 */
using System;

internal sealed class FtdiMessageException : Exception
{
    public FtdiMessageException(String msg)
        : base(msg)
    {
    }
}
