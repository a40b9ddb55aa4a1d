/*
 * Defines byte-packed records for the LNT format: a file header with frame count, fps and the
 * number of frame offsets, a per-frame header with a magic value, eight 16-bit offsets and a frame
 * size, and 6-byte distributor and strip headers. Before writing, the file and frame headers are
 * filled with Init, which sets the magic value and zeroes the reserved bytes. After reading, they
 * are checked by comparing that magic value.
 */
using System.Runtime.InteropServices;



namespace ValneVio.LEDNET3.LNTFiles.LNT
{
    public static class LNTStructs
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FrameHeader
        {
            public const byte FrameOffsetCount = 8;
            public const uint RequiredHeader = 0x4D52464C;
            public const int ReservedSize = 10;

            public uint lntFrameHeader;
            /// <summary>
            /// ByValArray makes the marshaller treat offsets as eight inline ushorts, so the
            /// marshaled frame header is 32 bytes: 4 + 16 + 2 + 10.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FrameOffsetCount)]
            public ushort[] offsets;
            public ushort frameSize;

            public unsafe fixed byte reserved[ReservedSize];

            /// <summary>
            /// Only the magic value is checked; frameSize and offsets are not looked at.
            /// </summary>
            public bool IsValid()
            {
                if (lntFrameHeader != RequiredHeader)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }


            public unsafe void Init(ushort frameSize)
            {
                this.lntFrameHeader = RequiredHeader;
                this.frameSize = frameSize;

                // Allocates the eight offsets as zeros; a default-constructed FrameHeader has
                // offsets set to null.
                this.offsets = new ushort[FrameOffsetCount];

                for (int i = 0; i < ReservedSize; ++i)
                {
                    this.reserved[i] = 0;
                }
            }
        }


        /// <summary>
        /// Pack = 1 gives 4+2+2+2 bytes plus 22 reserved, 32 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct LNTHeader
        {
            public const uint LEDNHeaderIdentifier = 0x4E44454C;
            public const int ReservedSize = 22;

            public uint header;
            public ushort numOfFrames;
            public ushort fps;
            public ushort numOfFrameOffsets;

            public fixed byte reserved[ReservedSize];

            public void Init(ushort numOfFrames, ushort fps, ushort numOfFrameOffsets)
            {
                this.header = LEDNHeaderIdentifier;
                this.numOfFrames = numOfFrames;
                this.fps = fps;
                this.numOfFrameOffsets = numOfFrameOffsets;

                for (int i = 0; i < ReservedSize; ++i)
                {
                    this.reserved[i] = 0;
                }
            }

            public bool IsHeaderOk()
            {
                if (this.header != LEDNHeaderIdentifier)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// This header and StripHeader are each three ushorts, 6 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DistributorHeader
        {
            public ushort index;
            public ushort dataSize;
            public ushort stripCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StripHeader
        {
            public ushort stripType;
            public ushort stripIndex;
            public ushort numberOfLEDs;
        }
    }
}
