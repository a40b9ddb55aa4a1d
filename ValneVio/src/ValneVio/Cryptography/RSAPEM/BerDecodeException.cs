using System;

namespace ValneVio.Cryptography.RSAPEM
{
    /// <summary>
    /// Thrown by BerReader for malformed BER data; Position is the offset where the failed read
    /// began.
    /// </summary>
    public sealed class BerDecodeException : Exception
    {
        public int Position { get; private set; }

        public BerDecodeException(string message, int position) : this(message, position, null)
        {
        }

        public BerDecodeException(string message, int position, Exception inner) : base(message, inner)
        {
            Position = position;
        }
    }
}
