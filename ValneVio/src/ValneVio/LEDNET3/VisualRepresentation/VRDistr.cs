/*
 * Reads one distributor record from a binary stream: a 32-byte header followed by a payload of
 * strip records, which VRStrip.ImportFromBin parses one after another. The header supplies the
 * distributor index, the strip count and the payload size. After the strips are read, the bytes
 * actually consumed are checked against that size, so a header and its strips must agree exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ValneVio.LEDNET3.VisualRepresentation
{
    public class VRDistr
    {
        /// <summary>
        /// Pack = 1 keeps the fields back to back: 4 + 2 + 4 + 2 + 20 reserved bytes = 32, the size
        /// read from the stream.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VDISHeader  //32bytes
        {
            public const uint VDISHeaderIdentifier = 0x53494456;  //VDIS
            public const int ReservedSize = 20;

            public uint header;
            public ushort distrIndex;
            public uint dataSize;          //only payload size
            public ushort numOfStrips;

            public unsafe struct DistrHeaderPadding
            {
                public fixed byte Values[ReservedSize];
            }

            public DistrHeaderPadding reserved;

            public bool IsHeaderOk => header == VDISHeaderIdentifier;

            /// <summary>
            /// Sets every field and zeroes all 20 reserved bytes through a fixed pointer, so the
            /// padding never carries earlier contents.
            /// </summary>
            public unsafe void Init(ushort distrIndex, uint dataSize, ushort numOfStrips)
            {
                header = VDISHeaderIdentifier;
                this.distrIndex = distrIndex;
                this.dataSize = dataSize;
                this.numOfStrips = numOfStrips;

                //reserved
                fixed (byte* pvalues = reserved.Values)
                {
                    for (int byteIndex = 0; byteIndex < ReservedSize; byteIndex++)
                        pvalues[byteIndex] = 0;
                }
            }
        }

        private ushort distrRowIndex;

        public ushort DistrIndex
        {
            get { return this.distrRowIndex; }
            set { this.distrRowIndex = value; }
        }

        /// <summary>
        /// ImportFromBin appends to this list without clearing it, so importing twice into one
        /// instance keeps the earlier strips.
        /// </summary>
        private List<VRStrip> strips = new List<VRStrip>();

        public VRDistr()
        {
            
        }

        public List<VRStrip> Strips
        {
            get => this.strips;
            set => this.strips = value;
        }

        public void ImportFromBin(Stream s)
        {
            VDISHeader vdis;
            // The same exception covers both a struct that could not be read and an identifier
            // that does not match.
            if (!SystemUtils.MarshalFileUtils.ReadStructFromStream(s, out vdis) || !vdis.IsHeaderOk)
            {
                throw new Exception("format error vdis");
            }

            //load parameters
            DistrIndex = vdis.distrIndex;
            // The payload is measured from the position just after the header, so the stream must
            // report Position. For example, a single strip of 8 points consumes its 32-byte header
            // plus 8 * 8 = 64 bytes, so dataSize must be exactly 96.
            long sPos = s.Position;
            //load strip
            for (int stripIndex = 0; stripIndex < vdis.numOfStrips; stripIndex++)
            {
                VRStrip strip = new VRStrip();
                strip.ImportFromBin(s);
                this.strips.Add(strip);
            }

            //control
            if ((s.Position - sPos) != vdis.dataSize)
            {
                throw new Exception("vdist:payload size error");
            }
        }
    }
}
