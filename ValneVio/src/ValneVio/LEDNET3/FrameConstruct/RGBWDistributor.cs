/*
 * Holds one distributor, made of its index and its list of RGBWStrip objects, which it reads from
 * LN2 or LNT streams and writes back as LN2. Both imports read a fixed header and then let each
 * RGBWStrip read its own record from the same stream. They then compare the bytes consumed against
 * the header's dataSize. The export has every strip export first and sums their sizes. It then
 * writes a packed LDISHeader at the start of a reused ByteArray and appends the strip data after
 * it. Imports append to Strips rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ValneVio.Mathematics;
using ValneVio.Performance;
using ValneVio.SystemUtils;

namespace ValneVio.LEDNET3.FrameConstruct
{
    public class RGBWDistributor
    {
        /// <summary>
        /// Pack = 1 with sequential layout leaves no padding, so Marshal.SizeOf gives 4+2+4+2+20 =
        /// 32 bytes for this header.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct LDISHeader
        {
            public const uint VDISHeaderIdentifier = 0x5349444C; //LDIS
            public uint header; //V souboru „LDIS“
            public ushort distrIndex;//Index distributoru
            public uint dataSize;//Velikost obsahu včetně DISC strukur a dat šířky 1 byte
            public ushort numOfStrips;//Počet pásků pro HW distributor Uklády na výchozí pozici 0

            public const int ReservedSize = 20;
            public unsafe fixed byte reserved[ReservedSize];//Nenastaveno

            public bool IsHeaderOk
            {
                get
                {
                    return header == VDISHeaderIdentifier;
                }
            }
            /// <summary>
            /// Sets the marker so that IsHeaderOk passes when the header is read back, and zeroes
            /// the reserved bytes so they hold defined values in the output.
            /// </summary>
            public unsafe void Init(ushort distrIndex, uint dataSize, ushort numOfStrips)
            {
                this.header = VDISHeaderIdentifier;
                this.distrIndex = distrIndex;
                this.dataSize = dataSize;
                this.numOfStrips = numOfStrips;

                fixed (byte* p = this.reserved)
                {
                    for (int i = 0; i < ReservedSize; i++)
                    {
                        p[i] = 0x00;
                    }
                }
            }
        };
        private ushort distrIndex = 0;
        /// <summary>
        /// Index aktuálního distributoru
        /// </summary>
        public ushort DistrIndex
        {
            get { return distrIndex; }
            set { distrIndex = value; }
        }
        private List<RGBWStrip> strips = new List<RGBWStrip>();
        /// <summary>
        /// Pásky aktuálního distributoru
        /// </summary>
        public List<RGBWStrip> Strips
        {
            get { return strips; }
            set { strips = value; }
        }
        public RGBWDistributor()
        {
        }

        /// <summary>
        /// Načte distributor LN2 z DTS.
        /// </summary>
        /// <param name="s">Stream ze kterého se cte</param>
        public void ImportFromLN2(Stream s)
        {
            // IsHeaderOk is checked only after a successful read, because of the short-circuit.
            if (!MarshalFileUtils.ReadStructFromStream<LDISHeader>(s, out LDISHeader header) || !header.IsHeaderOk)
            {
                throw new Exception("Distributor is not corect");
            }
            DistrIndex = header.distrIndex;
            // The position is taken after the header, so dataSize covers only the strip records
            // and not the 32-byte header.
            long startingPos = s.Position;
            for (int a = 0; a < header.numOfStrips; a++)
            {
                RGBWStrip strip = new RGBWStrip();
                strip.ImportFromLN2(s);
                this.strips.Add(strip);
            }
            // A mismatch throws, but the strips read so far stay in Strips.
            if (s.Position - startingPos != header.dataSize)
            {
                throw new Exception("Out of range");
            }
        }

        /// <summary>
        /// Načte distributor LNT
        /// </summary>
        /// <param name="s">Stream ze kterého se cte</param>
        public void ImportFromLNT(Stream s)
        {
            if (!MarshalFileUtils.ReadStructFromStream<LNTFiles.LNT.LNTStructs.DistributorHeader>(s, out LNTFiles.LNT.LNTStructs.DistributorHeader header))
            {
                throw new Exception("Distributor is not corect");
            }
            DistrIndex = header.index;
            long startingPos = s.Position;
            for (int i = 0; i < header.stripCount; i++)
            {
                RGBWStrip strip = new RGBWStrip();
                strip.ImportFromLNT(s);
                this.strips.Add(strip);
            }
            // In LNT the declared size may exceed the strip bytes by a few padding bytes. For
            // example, dataSize 100 with 97 bytes consumed gives rest 3, and the seek skips those
            // 3 bytes so the stream sits on the next record. A negative rest, meaning the strips
            // overread, or a value outside the bounds 0 and 7 throws.
            int rest = (int)header.dataSize - (int)(s.Position - startingPos);
            if (!MathUtils.IsInRange(rest, 0, 7))
            {
                throw new Exception("Out of range");
            }

            s.Seek(rest, SeekOrigin.Current);
        }

        /// <summary>
        /// Vytvoří ze třídy RGBWDistributor výstupní data formátu LN2
        /// </summary>
        public ByteArray ExportToLN2()
        {
            // This local list hides the strips field. A strip that exports null is skipped and not
            // counted, so numOfStrips counts only the exported strips.
            List<ByteArray> strips = new List<ByteArray>();
            int dataSize = 0;
            this.strips.ForEach(strip => //Vytvoří data jednotlivých pásků a sečte jejich velikost
            {
                ByteArray arr = strip.ExportToLN2();
                if (arr != null)
                {
                    strips.Add(arr);
                    dataSize += arr.UsedLength;
                }
            });

            // For example, two strips of 50 bytes each need 32 + 100 = 132 bytes.
            int maxSize = Marshal.SizeOf(typeof(LDISHeader)) + dataSize;
            resultData.IncreaseMaxSize(maxSize);

            unsafe
            {
                // Pins the buffer and writes the header in place at offset 0 through a pointer
                // cast.
                fixed (byte* p = resultData.Array)
                {
                    LDISHeader* ds = (LDISHeader*)p;
                    ds->Init(DistrIndex, (uint)dataSize, (ushort)strips.Count);
                }
            }
            // Resetting UsedLength to the header size places the appended strips directly after
            // the header. It also drops whatever a previous export left, because the buffer is
            // reused.
            resultData.UsedLength = Marshal.SizeOf(typeof(LDISHeader));

            strips.ForEach(str => resultData.Append(str));

            return resultData;
        }

        /// <summary>
        /// Reused across exports, and ExportToLN2 returns this same object, so a later export
        /// overwrites data that an earlier caller still holds.
        /// </summary>
        ByteArray resultData = new ByteArray();
    }
}
