/*
 * Represents one LED strip: its type, its index within the distributor and its array of ColorRGBW
 * pixels, read from LN2 or LNT streams. LN2 reading checks a packed LSTRHeader whose dataSize must
 * be exactly 3 or 4 bytes per pixel, then reads that many color bytes. LNT reading uses a
 * StripHeader and derives the byte count from the strip type. Both pass the raw bytes to
 * ConvertRGB, which chooses between RGB and RGBW unpacking from the byte count.
 */
using System;
using System.IO;
using static ValneVio.LEDNET3.LNTFiles.LNT.LNTStructs;
using ValneVio.Performance;
using ValneVio.SystemUtils;

namespace ValneVio.LEDNET3.FrameConstruct
{
    public class RGBWStrip
    {
        #region Internal data
        /// <summary>
        /// Pack = 1 leaves no padding: 4+2+4+2+2+2+16 = 32 bytes.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct LSTRHeader
        {
            public const uint LSTRHeaderIdentifier = 0x5254534c; //LSTR
            public uint header; //V souboru „LSTR“
            public ushort stripIndex;//Index pásku v LED kontroléru
            public uint dataSize;//Velikost obsahu
            public ushort stripType;//enum StripType.AvTypes
            public ushort pixelCount;//Počet pixelů [B] Uklády na výchozí pozici 0
            public ushort hwBrightness;//Hardwarový jas na daném kanálu
            public const int ReservedSize = 16;
            public unsafe fixed byte reserved[ReservedSize];//Nenastaveno

            public bool IsHeaderOk
            {
                get
                {
                    return header == LSTRHeaderIdentifier;
                }
            }
            /// <summary>
            /// Sets the marker so IsHeaderOk passes on reread, and zeroes the reserved bytes.
            /// </summary>
            public unsafe void Init(uint dataSize, ushort stripIndex, StripType.AvTypes stripType, ushort pixelCount)
            {
                this.header = LSTRHeaderIdentifier;
                this.stripIndex = stripIndex;
                this.dataSize = dataSize;
                this.stripType = (ushort)(int)stripType;
                this.pixelCount = pixelCount;

                fixed (byte* p = this.reserved)
                {
                    for (int i = 0; i < ReservedSize; i++)
                    {
                        p[i] = 0x00;
                    }
                }
            }
        };
        #endregion

        private StripType.AvTypes type;
        private ushort index = 0;
        /// <summary>
        /// Starts as an empty array, not null, so loops over Pixels work before any import.
        /// </summary>
        private ColorRGBW[] colors = new ColorRGBW[0];
        private ByteArray resultData = new ByteArray();


        public RGBWStrip()
        {

        }
        /// <summary>
        /// Typ pásku
        /// </summary>
        public StripType.AvTypes Type
        {
            get { return type; }
            set { type = value; }
        }
        /// <summary>
        /// index pásku v aktuálním distributoru
        /// </summary>
        public ushort StripIndex
        {
            get { return index; }
            set { index = value; }
        }


        /// <summary>
        /// Barva pixelů pásku vyjádřena v RGBW
        /// </summary>
        public ColorRGBW[] Pixels
        {
            get { return colors; }
            set { colors = value; }
        }

        /// <summary>
        /// Načte pásek LN2
        /// </summary>
        /// <param name="s">Stream ze kterého se cte</param>
        public void ImportFromLN2(Stream s)
        {
            if (!MarshalFileUtils.ReadStructFromStream<LSTRHeader>(s, out LSTRHeader header) || !header.IsHeaderOk)
            {
                throw new Exception("Strip is not corect");
            }
            Type = (StripType.AvTypes)header.stripType;
            StripIndex = header.stripIndex;
            // Only exact multiples are accepted. For example, 10 pixels allow a dataSize of 30 or
            // 40 and nothing else, and 0 pixels allow only 0.
            if (header.dataSize != header.pixelCount * 3 && header.dataSize != header.pixelCount * 4)
            {
                throw new Exception("Strip errror, unknown wrong data");
            }
            byte[] array = new byte[(int)header.dataSize];
            long position = s.Position;
            // Stream.Read may return fewer bytes than requested, and a short read here is treated
            // as an error rather than retried.
            if (s.Read(array, 0, (int)header.dataSize) != header.dataSize)
            {
                throw new Exception("Error in reading color data");
            }
            // Reading Position requires a seekable stream.
            if (s.Position - position != header.dataSize)
            {
                throw new Exception("Out of range");
            }
            Pixels = ConvertRGB(array, header.pixelCount);
        }
        /// <summary>
        /// Načte pásek LNT
        /// </summary>
        /// <param name="s">Stream ze kterého se cte</param>
        public void ImportFromLNT(Stream s)
        {
            if (!MarshalFileUtils.ReadStructFromStream<StripHeader>(s, out StripHeader header))
            {
                throw new Exception("Strip is not corect");
            }
            Type = (StripType.AvTypes)header.stripType;
            StripIndex = header.stripIndex;
            // Bytes per color from the type times the LED count, for example 4 × 100 = 400. This
            // count is not checked against the header; the distributor's padding check catches a
            // mismatch afterwards.
            int dataSize = StripType.GetBytesPerColor(Type) * header.numberOfLEDs;
            byte[] data = new byte[dataSize];
            if (s.Read(data, 0, dataSize) != dataSize)
            {
                throw new Exception("Error in reading color data");
            }

            Pixels = ConvertRGB(data, header.numberOfLEDs);
        }


        static ColorRGBW[] ConvertRGB(byte[] data, int size)
        {
            // The format is chosen from the length alone. For example, with size 10, 40 bytes
            // unpack as RGBW and 30 bytes as RGB; any length other than 4 × size is read as 3
            // bytes per pixel.
            bool rgbw = data.Length == size * 4;

            ColorRGBW[] pix = new ColorRGBW[size];
            for (int i = 0; i < size; i++)
            {
                if (rgbw)
                {
                    int index = i * 4;
                    pix[i] = new ColorRGBW(data[index] , data[index + 1] , data[index + 2], data[index + 3]);
                }
                else
                {
                    int index = i * 3;
                    pix[i] = new ColorRGBW(data[index] , data[index + 1] , data[index + 2]);
                }
            }
            return pix;
        }
    }
}
