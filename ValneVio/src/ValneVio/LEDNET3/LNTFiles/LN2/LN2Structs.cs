/*
 * Defines byte-packed records for the LN2 format: a file header holding a magic value, version,
 * frame count, fps and an offset, and a generic section record made of a section tag, a size and
 * 24 bytes of section data. Before writing, each record is filled with Init, which sets its fields
 * and zeroes the reserved bytes. After reading, IsHeaderAndVersionOk checks the magic value and
 * version. FRAMESectionHeader has the same value as LNTStructs.FrameHeader.RequiredHeader.
 */
using System;
using System.Runtime.InteropServices;



namespace ValneVio.LEDNET3.LNTFiles.LN2
{
    public class LN2Structs
    {
        public const uint VIRESectionHeader = 0x45524956;
        public const uint FRAMESectionHeader = 0x4D52464C;


        /// <summary>
        /// Pack = 1 removes padding, so the header is 32 bytes: 4+2+4+2+4 plus 16 reserved.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct LN2Header
        {
            public const uint LN2HeaderIdentifier = 0x32544E4C;
            public const int ReservedSize = 16;
            public const ushort Version = 0x0100;

            public uint header;
            public ushort version;
            public uint numOfFrames;
            public ushort fps;
            public uint offsetToLFRM;

            public fixed byte reserved[ReservedSize];

            public void Init(uint numOfFrames, ushort fps, uint offsetToLFRM)
            {
                this.header = LN2HeaderIdentifier;
                this.version = Version;
                this.numOfFrames = numOfFrames;
                this.fps = fps;
                this.offsetToLFRM = offsetToLFRM;

                for (int i = 0; i < ReservedSize; ++i)
                {
                    this.reserved[i] = 0;
                }
            }

            public bool IsHeaderAndVersionOk()
            {
                if (this.header != LN2HeaderIdentifier)
                {
                    return false;
                }

                // Versions equal to or older than Version pass, and only newer ones fail: 0x00FF
                // is accepted and 0x0101 is rejected.
                if (this.version > Version)
                {
                    return false;
                }

                return true;
            }
        }


        // This structure is used to properly find VIRE and LFRM sections
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct LN2Section
        {
            /// <summary>
            /// With the 4-byte tag and the 4-byte size, this makes each section record 32 bytes,
            /// the same size as LN2Header.
            /// </summary>
            public const int HeaderDataSize = 24;

            public uint header;
            public uint size;
            public fixed byte headerData[HeaderDataSize];

            public void Init(uint header, uint size)
            {
                this.header = header;
                this.size = size;

                for (int i = 0; i < HeaderDataSize; ++i)
                {
                    this.headerData[i] = 0;
                }
            }
        }
    }
}
