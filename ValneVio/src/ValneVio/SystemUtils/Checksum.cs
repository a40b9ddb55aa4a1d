/*
 * Sums each byte plus its index over dataSize bytes from dataStart, wrapping at 2^32; bytes {10,
 * 20} give 0+10 + 1+20 = 31.
 */
using System;

namespace ValneVio.SystemUtils
{
    public static class Checksum
    {
        public static UInt32 CountSimpleChecksum(byte[] data, UInt32 dataStart, UInt32 dataSize)
        {
            UInt32 result = 0;
            for (UInt32 i = 0; i < dataSize; i++)
            {
                result = result + i + data[dataStart + i];
            }

            return result;
        }
    }
}
