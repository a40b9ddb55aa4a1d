/*
 * Decodes BER/DER-encoded data by consuming bytes from the front of an internal list, so every
 * successful read advances a single cursor and GetConsumed reports the offset reached. Each typed
 * Read method checks the expected tag byte and decodes the length with ReadLength. It then either
 * returns the contents or, for SEQUENCE and OCTET STRING, returns only the length and leaves the
 * cursor on the first content byte for the reads that follow. The Is methods peek at the next tag
 * without consuming it, so a caller can choose which Read to call. Failures detected here surface
 * as a BerDecodeException carrying the offset where the failing read began.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using ValneVio.Cryptography.RSAPEM;

internal sealed class BerReader
{
    /// <summary>
    /// Unread bytes. Reads remove from index 0, so data[0] is always the next byte to decode.
    /// </summary>
    private List<byte> data;
    /// <summary>
    /// Total input size, fixed at construction; subtracting data.Count gives the consumed offset.
    /// </summary>
    private int initialLength;
    /// <summary>
    /// Copies the input into the list, so later changes to the caller's array do not affect
    /// decoding.
    /// </summary>
    internal BerReader(byte[] bytes)
    {
        this.data = new List<byte>(bytes.Length);
        this.data.AddRange(bytes);
        this.initialLength = this.data.Count;
    }

    internal int GetConsumed()
    {
        return this.initialLength - this.data.Count;
    }

    internal int GetRemaining()
    {
        return this.data.Count;
    }

    /// <summary>
    /// Decodes a BER length. If the high bit of the first byte is clear, that byte is the length
    /// itself (0x25 gives 37). Otherwise its low seven bits count the big-endian length bytes that
    /// follow, so 0x82 0x01 0x00 gives a count of 2 and a length of 256.
    /// </summary>
    private int ReadLength()
    {
        int result = 0;
        int position = this.GetConsumed();
        try
        {
            byte first = this.ReadByte();
            if (first == (first & 127))
            {
                result = (int)first;
            }
            else
            {
                int byteCount = (int)first & 127;
                // Lengths wider than four bytes cannot fit in an int, so they are rejected with
                // the offset of the first length byte.
                if (byteCount > 4)
                {
                    StringBuilder message = new StringBuilder(StringTable.aft(614180360));
                    message.AppendFormat(StringTable.aft(614180392), byteCount.ToString(CultureInfo.InvariantCulture));
                    throw new BerDecodeException(message.ToString(), position);
                }

                while (byteCount-- != 0)
                {
                    // Shifts the value up one byte before OR-ing in the next one, building the
                    // big-endian number.
                    result <<= 8;
                    result |= (int)this.ReadByte();
                }
            }
        }
        catch (ArgumentOutOfRangeException ex)
        {
            // Any list index failure while reading the length is reported as a decode error at the
            // offset where the length began.
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }

        return result;
    }

    /// <summary>
    /// Skips one tag byte without checking its value, then reads the length and returns exactly
    /// that many content bytes. A length larger than what remains is rejected before anything is
    /// copied.
    /// </summary>
    internal byte[] ReadContents()
    {
        int position = this.GetConsumed();
        byte[] result;
        try
        {
            this.ReadByte();
            int length = this.ReadLength();
            if (length > this.GetRemaining())
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614180447));
                message.AppendFormat(StringTable.aft(614179877), length.ToString(CultureInfo.InvariantCulture), this.GetRemaining().ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            result = this.ReadBytes(length);
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }

        return result;
    }

    /// <summary>
    /// Reads one byte, and reports a request for 1 against 0 remaining when the input is exhausted,
    /// instead of letting the list index fail.
    /// </summary>
    internal byte ReadByte()
    {
        int position = this.GetConsumed();
        if (this.GetRemaining() == 0)
        {
            StringBuilder message = new StringBuilder(StringTable.aft(614180447));
            message.AppendFormat(StringTable.aft(614179877), 1.ToString(CultureInfo.InvariantCulture), this.GetRemaining().ToString(CultureInfo.InvariantCulture));
            throw new BerDecodeException(message.ToString(), position);
        }

        return this.ReadBytes(1)[0];
    }

    /// <summary>
    /// Returns the next count bytes in a new array and removes them from the list. A count above
    /// the remaining size throws before any byte is consumed, so the cursor is unchanged on that
    /// failure.
    /// </summary>
    internal byte[] ReadBytes(int count)
    {
        int position = this.GetConsumed();
        if (count > this.GetRemaining())
        {
            StringBuilder message = new StringBuilder(StringTable.aft(614180447));
            message.AppendFormat(StringTable.aft(614179877), count.ToString(CultureInfo.InvariantCulture), this.GetRemaining().ToString(CultureInfo.InvariantCulture));
            throw new BerDecodeException(message.ToString(), position);
        }

        byte[] array = new byte[count];
        try
        {
            // The copy comes before the removal; in the reverse order the bytes being returned
            // would already be gone.
            this.data.CopyTo(0, array, 0, count);
            this.data.RemoveRange(0, count);
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }

        return array;
    }

    /// <summary>
    /// Peeks for tag 5 (ASN.1 NULL) without consuming it. At least one unread byte is needed,
    /// because on an empty list the indexer throws ArgumentOutOfRangeException with no wrapping
    /// here. The same holds for the other Is methods.
    /// </summary>
    internal bool IsNull()
    {
        return 5 == this.data[0];
    }

    /// <summary>
    /// Consumes a NULL element, which must be exactly the two bytes 05 00. The return value is
    /// always 0.
    /// </summary>
    internal int ReadNull()
    {
        int position = this.GetConsumed();
        try
        {
            byte tag = this.ReadByte();
            if (5 != tag)
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614180468));
                message.AppendFormat(StringTable.aft(614180746), tag.ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            // The second byte is the NULL's content length and must be zero.
            tag = this.ReadByte();
            if (tag != 0)
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614180778));
                message.AppendFormat(StringTable.aft(614180811), tag.ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            return 0;
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }
    }

    /// <summary>
    /// Peeks for tag 48 (0x30, a constructed SEQUENCE).
    /// </summary>
    internal bool IsSequence()
    {
        return 48 == this.data[0];
    }

    /// <summary>
    /// Consumes only the SEQUENCE tag and length and returns that length, leaving the cursor on the
    /// first element for the caller to read in order. Checking the length against the remaining
    /// bytes makes a truncated buffer fail here.
    /// </summary>
    internal int ReadSequence()
    {
        int position = this.GetConsumed();
        try
        {
            byte tag = this.ReadByte();
            if (48 != tag)
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614180827));
                message.AppendFormat(StringTable.aft(614180746), tag.ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            int length = this.ReadLength();
            if (length > this.GetRemaining())
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614179845));
                StringBuilder target = message;
                string format = StringTable.aft(614179877);
                object[] args = new object[2];
                int firstIndex = 0;
                args[firstIndex] = length.ToString(CultureInfo.InvariantCulture);
                int secondIndex = 1;
                int remaining = this.GetRemaining();
                args[secondIndex] = remaining.ToString(CultureInfo.InvariantCulture);
                target.AppendFormat(format, args);
                throw new BerDecodeException(message.ToString(), position);
            }

            return length;
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }
    }

    /// <summary>
    /// Peeks for tag 4, OCTET STRING.
    /// </summary>
    internal bool IsOctetString()
    {
        return 4 == this.data[0];
    }

    /// <summary>
    /// Like ReadSequence, consumes only the header and returns the content length, so the octets
    /// that follow are read by later calls.
    /// </summary>
    internal int ReadOctetString()
    {
        int position = this.GetConsumed();
        try
        {
            byte tag = this.ReadByte();
            if (4 != tag)
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614180853));
                message.AppendFormat(StringTable.aft(614180746), tag.ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            int length = this.ReadLength();
            if (length > this.GetRemaining())
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614180627));
                StringBuilder target = message;
                string format = StringTable.aft(614179877);
                object[] args = new object[2];
                int firstIndex = 0;
                args[firstIndex] = length.ToString(CultureInfo.InvariantCulture);
                int secondIndex = 1;
                int remaining = this.GetRemaining();
                args[secondIndex] = remaining.ToString(CultureInfo.InvariantCulture);
                target.AppendFormat(format, args);
                throw new BerDecodeException(message.ToString(), position);
            }

            return length;
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }
    }

    /// <summary>
    /// Peeks for tag 3, BIT STRING.
    /// </summary>
    internal bool IsBitString()
    {
        return 3 == this.data[0];
    }

    /// <summary>
    /// Consumes the BIT STRING header plus the leading unused-bits byte, which must be 0, and
    /// returns the remaining content length. For 03 82 01 0F 00 the length is 271 and the result is
    /// 270, with the cursor on the first content byte.
    /// </summary>
    internal int ReadBitString()
    {
        int position = this.GetConsumed();
        int result;
        try
        {
            byte tag = this.ReadByte();
            if (3 != tag)
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614180663));
                message.AppendFormat(StringTable.aft(614180746), tag.ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            int length = this.ReadLength();
            // The unused-bits byte is taken straight from the list; on an empty list the indexer's
            // ArgumentOutOfRangeException is caught below and turned into a decode error.
            tag = this.data[0];
            this.data.RemoveAt(0);
            // Removes the unused-bits byte just consumed from the encoded length.
            int contentLength = length - 1;
            if (tag != 0)
            {
                throw new BerDecodeException(StringTable.aft(614180691), position);
            }

            result = contentLength;
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }

        return result;
    }

    /// <summary>
    /// Peeks for tag 2, INTEGER.
    /// </summary>
    internal bool IsInteger()
    {
        return 2 == this.data[0];
    }

    /// <summary>
    /// Returns the raw INTEGER content bytes in encoded order (big-endian two's complement),
    /// without stripping a leading 0x00 or interpreting the sign.
    /// </summary>
    internal byte[] ReadInteger()
    {
        int position = this.GetConsumed();
        byte[] result;
        try
        {
            byte tag = this.ReadByte();
            if (2 != tag)
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614180734));
                message.AppendFormat(StringTable.aft(614180746), tag.ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            int length = this.ReadLength();
            if (length > this.GetRemaining())
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614181017));
                message.AppendFormat(StringTable.aft(614179877), length.ToString(CultureInfo.InvariantCulture), this.GetRemaining().ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            result = this.ReadBytes(length);
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }

        return result;
    }

    /// <summary>
    /// Returns the content bytes of an OBJECT IDENTIFIER (tag 6) exactly as encoded; the arcs are
    /// not decoded here.
    /// </summary>
    internal byte[] ReadObjectIdentifier()
    {
        int position = this.GetConsumed();
        byte[] result;
        try
        {
            byte tag = this.ReadByte();
            if (6 != tag)
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614181046));
                message.AppendFormat(StringTable.aft(614180746), tag.ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            int length = this.ReadLength();
            if (length > this.GetRemaining())
            {
                StringBuilder message = new StringBuilder(StringTable.aft(614181083));
                message.AppendFormat(StringTable.aft(614179877), length.ToString(CultureInfo.InvariantCulture), this.GetRemaining().ToString(CultureInfo.InvariantCulture));
                throw new BerDecodeException(message.ToString(), position);
            }

            byte[] array = new byte[length];
            // Moves bytes one at a time from the front of the list. The length check above
            // guarantees that data[0] exists on every pass.
            for (int i = 0; i < length; i++)
            {
                array[i] = this.data[0];
                this.data.RemoveAt(0);
            }

            result = array;
        }
        catch (ArgumentOutOfRangeException ex)
        {
            throw new BerDecodeException(StringTable.aft(614180423), position, ex);
        }

        return result;
    }
}
