/*
 * Holds the distributors of one ethernet representation and converts them to and from bytes.
 * ExportBin writes a 16-bit distributor count followed by each distributor's exported bytes, back
 * to back. ImportFromBin reads a 16-bit count, rejects more than 32, and then lets
 * VRDistr.ImportFromBin parse that many distributor records from the same stream, in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ValneVio.LEDNET3.VisualRepresentation
{
    public class VREthernet
    {
        /// <summary>
        /// The packed layout is 4 + 4 + 24 reserved bytes = 32. Init sets the identifier and size
        /// and zeroes the reserved bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct VIREHeader  //32bytes
        {
            public const uint VIREHeaderIdentifier = 0x45524956; //VIRE
            public const int ReservedSize = 24;       //in bytes

            public uint header;
            public uint dataSize;          //only payload size

            public unsafe struct EthernetHeaderPadding
            {
                public fixed byte Values[ReservedSize];
            }

            public EthernetHeaderPadding reserved;

            public unsafe void Init(uint dataSize)
            {
                header = VIREHeaderIdentifier;
                this.dataSize = dataSize;

                //reserved
                fixed (byte* pvalues = reserved.Values)
                {
                    for (int byteIndex = 0; byteIndex < ReservedSize; byteIndex++)
                        pvalues[byteIndex] = 0;
                }
            }
        }

        private List<VRDistr> distributors = new List<VRDistr>();

        public VREthernet()
        {
        }

        public List<VRDistr> Distributors
        {
            get => this.distributors;
            set => this.distributors = value;
        }

        public byte[] ExportBin()
        {
            List<byte[]> distrsBin = new List<byte[]>();

            // The size starts with the two bytes of the count and grows by each distributor's
            // length, so the result array is sized exactly. For example, distributors of 100 and
            // 60 bytes give 2 + 100 + 60 = 162.
            int resultSize = sizeof(UInt16); //number of distributors
            foreach (var distributor in this.distributors)
            {
                byte[] data = distributor.ExportToBin();
                distrsBin.Add(data);
                resultSize += data.Length;
            }

            //sum all
            byte[] res = new byte[resultSize];

            int offset = 0;
            //count
            UInt16 distrCount = (UInt16)distrsBin.Count;
            // The count is cast to 16 bits to fit its two-byte slot, and BitConverter produces its
            // bytes in the machine's byte order.
            var distrCountBytes = BitConverter.GetBytes(distrCount);
            Buffer.BlockCopy(distrCountBytes, 0, res, offset, distrCountBytes.Length);
            offset += distrCountBytes.Length;

            foreach (var vdistrBin in distrsBin)
            {
                Buffer.BlockCopy(vdistrBin, 0, res, offset, vdistrBin.Length);
                offset += vdistrBin.Length;
            }

            return res;
        }

        public void ImportFromBin(Stream s)
        {
            // BinaryReader reads the count little-endian. The reader is not disposed, so the
            // stream stays open for the distributor reads that follow.
            ushort distrCount = new BinaryReader(s).ReadUInt16();
            if (distrCount > 32) //MaxColumns from ethernet
            {
                throw new Exception(
                    "ERROR: Count of distributors in ethernet representation file not compatible (maximum is 32).");
            }

            // Distributors are appended to the existing list. An exception from one distributor
            // stops the loop with the earlier ones already added.
            for (int i = 0; i < distrCount; i++)
            {
                VRDistr distributor = new VRDistr();
                distributor.ImportFromBin(s);
                this.distributors.Add(distributor);
            }
        }
    }
}
