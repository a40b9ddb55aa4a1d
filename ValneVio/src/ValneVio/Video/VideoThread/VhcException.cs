/*
 * Exception type that carries only a message string.
 */
using System;

namespace ValneVio.Video.VideoThread
{
    class VHCException : Exception
    {
        public VHCException(string message) : base(message) {}
    }
}
