/*
 * Reads one strip record: a 32-byte header with the strip index, type and pixel count, then
 * pixelCount points stored as two 32-bit floats each. The header's payload size is checked twice,
 * once against the pixel count before reading and once against the bytes actually consumed. The
 * parsed points are appended to Points.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace ValneVio.LEDNET3.VisualRepresentation
{
    public class VRStrip
    {
        /// <summary>
        /// The packed field sizes 4 + 2 + 4 + 2 + 2 + 18 reserved bytes add up to 32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VSTRHeader //32bytes
        {
            public const uint VSTRHeaderIdentifier = 0x52545356;
            public const int ReservedSize = 18;

            public uint header;
            public ushort stripIndex;
            public uint dataSize; //only payload size
            public ushort stripType;
            public ushort pixelCount;

            public unsafe struct StripHeaderPadding
            {
                public fixed byte Values[ReservedSize];
            }

            public StripHeaderPadding reserved;

            public bool IsHeaderOk => header == VSTRHeaderIdentifier;

            public unsafe void Init(uint dataSize, ushort stripIndex, StripType.AvTypes stripType, ushort pixelCount)
            {
                header = VSTRHeaderIdentifier; //VSTR 
                //payload
                this.stripIndex = stripIndex;
                this.dataSize = dataSize;
                this.stripType = (ushort)stripType;
                this.pixelCount = pixelCount;

                //reserved
                fixed (byte* pvalues = reserved.Values)
                {
                    for (int byteIndex = 0; byteIndex < ReservedSize; byteIndex++)
                        pvalues[byteIndex] = 0;
                }
            }
        }


        private ushort stripIndex;
        private StripType.AvTypes type;
        private List<PointF> points = new List<PointF>();

        public VRStrip()
        {
        }

        public List<PointF> Points
        {
            get => points;
            set => this.points = value;
        }

        public StripType.AvTypes Type
        {
            get => type;
            set => this.type = value;
        }

        public ushort StripIndex
        {
            get => stripIndex;
            set => this.stripIndex = value;
        }

        public void ImportFromBin(Stream s)
        {
            //load strip header
            VSTRHeader vstr;

            if (!SystemUtils.MarshalFileUtils.ReadStructFromStream(s, out vstr) || !vstr.IsHeaderOk)
            {
                throw new Exception("error format VSTRheader");
            }

            // The stored ushort is cast to the enum without a check, so a value that names no
            // member still becomes the Type.
            Type = (StripType.AvTypes)vstr.stripType;
            StripIndex = vstr.stripIndex;

            // Each point takes 2 floats of 4 bytes, so 10 pixels require a dataSize of 80. The
            // largest product, 2 * 65535 * 4, fits easily.
            if ((ulong)vstr.dataSize != (ulong)(2 * vstr.pixelCount) * 4)
            {
                throw new Exception("error vstr payload size");
            }
            // The second check measures from here and catches a stream whose Position did not
            // advance by exactly the payload size while the points were read.
            long sPos = s.Position;
            //load points
            BinaryReader br = new BinaryReader(s);
            // Floats are read little-endian. A stream that ends early makes BinaryReader throw
            // before the loop finishes.
            for (int pixelIndex = 0; pixelIndex < vstr.pixelCount; pixelIndex++)
            {
                float px = br.ReadSingle();
                float py = br.ReadSingle();

                this.points.Add(new PointF(px, py));
            }

            //control
            if ((s.Position - sPos) != vstr.dataSize)
            {
                throw new Exception("error vstr payload size");
            }
        }
    }
}
