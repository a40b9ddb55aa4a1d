/*
 * Builds outgoing Art-Net DMX packets in place inside a reusable ByteArray. InitAndGetArray sizes
 * the buffer, writes the packed header at its start and returns the array with the offset where
 * the caller writes DMX values. Universe and Sequence then patch single header fields by laying
 * ArtNetHeader over the same bytes, and Header returns a copied snapshot. ArtNetPacket is the
 * matching overlay for a received datagram, and its IsValid is checked before its fields are used.
 */
using System;
using System.Runtime.InteropServices;
using ValneVio.Performance;
using ValneVio.SystemUtils;

namespace ValneVio.ArtNet
{
    public class ArtNetOutPacket
    {
        ByteArray ba = new ByteArray();
        public ByteArray BA { get { return ba; } set { ba = value; } }

        /// <summary>
        /// Reads and writes through a pointer cast over ba.Array, so the array must already hold a
        /// full header; the value is stored as given, without the byte swap that length and
        /// protocolVersion get.
        /// </summary>
        public ushort Universe
        {
            get
            {
                unsafe
                {
                    fixed (byte* packetBytes = ba.Array)
                    {
                        var pArtNet = (ArtNetHeader*)packetBytes;
                        return pArtNet->universe;
                    }
                }
            }
            set
            {
                unsafe
                {
                    fixed (byte* packetBytes = ba.Array)
                    {
                        var pArtNet = (ArtNetHeader*)packetBytes;
                        pArtNet->universe = value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a struct copy, so changing its fields leaves the bytes in ba untouched.
        /// </summary>
        public ArtNetHeader Header { get => (ArtNetHeader)MarshalUtils.ConvertByteToStruct(ba.Array, 0, typeof(ArtNetHeader)); }

        public byte Sequence { get { unsafe { fixed (byte* packetBytes = ba.Array) { var pArtNet = (ArtNetHeader*)packetBytes; return pArtNet->sequence; } } } set { unsafe { fixed (byte* packetBytes = ba.Array) { var pArtNet = (ArtNetHeader*)packetBytes; pArtNet->sequence = value; } } } }

        /// <summary>
        /// With dmxSize 512 the used length is 18 + 512 = 530 and bufferStart is 18; the caller
        /// fills buffer from that offset, and the header's length field holds 512 in swapped byte
        /// order.
        /// </summary>
        public void InitAndGetArray(byte outputSequence, byte physical, ushort universe, ushort dmxSize, out byte[] buffer, out int bufferStart)
        {
            ba.IncreaseMaxSize(ArtNetHeaderSize + dmxSize);
            ba.UsedLength = ArtNetHeaderSize + dmxSize;
            unsafe
            {
                fixed (byte* packetBytes = ba.Array)
                {
                    var pArtNet = (ArtNetHeader*)packetBytes;

                    pArtNet->Init(outputSequence, physical, universe, dmxSize);
                }
            }

            buffer = ba.Array;
            bufferStart = ArtNetHeaderSize;
        }

        /// <summary>
        /// Zeroes every byte after the header up to the end of the whole array, not only up to
        /// UsedLength, and leaves the header as it is.
        /// </summary>
        public void JustBlackout()
        {
            for (int i = ArtNetHeaderSize; i < ba.Array.Length; ++i)
                ba.Array[i] = 0;
        }

        /// <summary>
        /// Sequential layout with Pack = 1 gives 8 + 2 + 2 + 1 + 1 + 2 + 2 = 18 bytes, the same
        /// offset ArtNetPacket uses for dmxData.
        /// </summary>
        public int ArtNetHeaderSize { get => Marshal.SizeOf(typeof(ArtNetHeader)); }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ArtNetHeader
        {
            public const ulong HeaderIdentifier = 32762483742896705;

            public ulong header;

            public ushort opCode;
            public ushort protocolVersion;
            public byte sequence;
            public byte physical;
            public ushort universe;
            public ushort length;

            public void Init(byte sequence, byte physical, ushort universe, ushort length)
            {
                this.header = ArtNetHeader.HeaderIdentifier;
                // Only protocolVersion and length pass through SwapBytes; opCode, sequence,
                // physical and universe are stored as given.
                this.opCode = 0x5000;
                this.protocolVersion = SwapBytes(14);
                this.sequence = sequence;
                this.physical = physical;
                this.universe = universe;
                this.length = SwapBytes(length);
            }

            /// <summary>
            /// Exchanges the two bytes: 14 (0x000E) becomes 0x0E00 and 512 (0x0200) becomes 0x0002.
            /// </summary>
            private static ushort SwapBytes(ushort value)
            {
                return (ushort)(((value & 0xFF) << 8) | ((value & 0xFF00) >> 8));
            }
        }
    }

    /// <summary>
    /// Explicit offsets lay out an 18-byte header followed by 512 DMX bytes, 530 in total;
    /// ArtNetReceiever casts its receive buffer to this type.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public unsafe struct ArtNetPacket
    {
        [FieldOffset(0)]
        public fixed byte headerBytes[8];

        [FieldOffset(8)]
        public ushort otpCode;

        [FieldOffset(10)]
        public ushort version;

        [FieldOffset(12)]
        public byte sequence;

        [FieldOffset(13)]
        public byte physical;

        [FieldOffset(14)]
        public ushort universe;

        [FieldOffset(16)]
        public ushort length;

        [FieldOffset(18)]
        public fixed byte dmxData[512];

        public ushort Version => Endian.Swap(version);
        public ushort Length => Endian.Swap(length);
        public byte Sequence => sequence;
        public ushort Universe => universe;

        /// <summary>
        /// Reads the header bytes as a null-terminated string, which must equal "Art-Net"; Version
        /// and Length are swapped through Endian.Swap before the checks, and a length above 512
        /// would not fit in dmxData.
        /// </summary>
        public bool IsValid()
        {
            string headerString;
            fixed (byte* pHeader = headerBytes)
            {
                headerString = new string((sbyte*)pHeader);     // bytes to string
            }
            if (headerString != "Art-Net")
                return false;

            if (otpCode != 0x5000) return false;
            if (Version != 14) return false;
            if (Length > 512) return false;

            return true;
        }
    }
}
