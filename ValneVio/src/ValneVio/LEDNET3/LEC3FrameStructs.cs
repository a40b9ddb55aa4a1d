using ValneVio.Performance;
using System;
using System.Collections.Generic;
using System.Text;

namespace ValneVio.LEDNET3
{
    public class LEC3FrameStructs
    {
        /// <summary>
        /// The top-level colour frame: a 2-byte distributor count followed by each distributor's
        /// bytes. All fields use BitConverter's machine byte order.
        /// </summary>
        public struct DALDAREL_FRAME
        {
            public ushort numberOfDistributors;
            public DistributorFrame[] frame;

            /// <summary>
            /// Example: one distributor with two 10-LED strips. Each strip is 6 + 30 = 36, the
            /// distributor is 6 + 72 = 78, and the frame is 2 + 78 = 80.
            /// </summary>
            public uint GetSize()
            {
                uint size = 2;
                if (frame != null)
                {
                    // Only the first numberOfDistributors entries count, so the array must hold at
                    // least that many.
                    for (int i=0;i< numberOfDistributors;i++)
                    {
                        size += frame[i].GetSize();
                    }
                }
                return size;
            }


            public byte[] GetByteArray()
            {
                // The array is sized from GetSize, so the count fields must match the arrays, or
                // copying overruns.
                byte[] arr = new byte[(int)GetSize()];

                byte[] temp = System.BitConverter.GetBytes(numberOfDistributors);
                int curIndex = 0;
                temp.CopyTo(arr, curIndex);
                curIndex += temp.Length;

                for (int i = 0; i < numberOfDistributors; i++)
                {
                    byte[] src = frame[i].GetByteArray();
                    src.CopyTo(arr, curIndex);
                    curIndex += src.Length;
                }
                return arr;
            }


        }

        public struct DistributorFrame
        {
            public ushort distributorIndex;
            /// <summary>
            /// Written exactly as set; nothing here computes it from the strips.
            /// </summary>
            public ushort dataSize;
            public ushort numOfStrips;
            public StripFrame[] strip;

            public uint GetSize()
            {
                // A 6-byte header: index, dataSize and strip count, 2 bytes each.
                uint size = 6;
                if (strip != null)
                {
                    for(int i=0; i < numOfStrips; i++)
                    {
                        size += strip[i].GetSize();
                    }
                }

                return size;
            }
            public byte[] GetByteArray()
            {
                byte[] arr = new byte[(int)GetSize()];
                int curIndex;

                byte[] srcBytes = System.BitConverter.GetBytes(distributorIndex);
                curIndex = 0;
                srcBytes.CopyTo(arr, curIndex);
                curIndex += srcBytes.Length;

                byte[] tmpBytes2 = System.BitConverter.GetBytes(dataSize);
                tmpBytes2.CopyTo(arr, curIndex);
                curIndex += tmpBytes2.Length;

                byte[] tmpBytes3 = System.BitConverter.GetBytes(numOfStrips);
                tmpBytes3.CopyTo(arr, curIndex);
                curIndex += tmpBytes3.Length;

                for(int i=0 ; i < numOfStrips;i++)
                {
                    byte[] tmpBytes4 = strip[i].GetByteArray();
                    tmpBytes4.CopyTo(arr, curIndex);
                    curIndex += tmpBytes4.Length;
                }
                return arr;
            }
        }

        public struct StripFrame
        {
            public ushort stripType;
            public ushort stripIndex;
            public ushort numberOfLEDs;

            public byte[] data;

            /// <summary>
            /// A 6-byte header plus 3 bytes per LED. A null data array counts as 0 bytes.
            /// </summary>
            public uint GetSize()
            {
                uint size = 6;
                if (data != null)
                {
                    size += 3u * numberOfLEDs;
                }
                return size;
            }

            public byte[] GetByteArray()
            {
                byte[] arr = new byte[(int)GetSize()];

                byte[] tmpBytes1 = System.BitConverter.GetBytes(stripType);
                int curIndex = 0;
                tmpBytes1.CopyTo(arr, curIndex);
                curIndex += tmpBytes1.Length;

                byte[] tmpBytes2 = System.BitConverter.GetBytes(stripIndex);
                tmpBytes2.CopyTo(arr, curIndex);
                curIndex += tmpBytes2.Length;

                byte[] tmpBytes3 = System.BitConverter.GetBytes(numberOfLEDs);
                tmpBytes3.CopyTo(arr, curIndex);
                curIndex += tmpBytes3.Length;

                // Copies the whole data array, so its length must not exceed 3 × numberOfLEDs.
                // With LEDs but null data, this throws.
                if (numberOfLEDs > 0)
                {
                    data.CopyTo(arr, curIndex);
                }
                return arr;
            }
 
        }


        /// <summary>
        /// A 12-byte header of checksum, compressedSize and rawSize, followed by data.
        /// </summary>
        public class DALDAREL_CRYPTED_FRAME
        {
            public uint checksum;
            public uint compressedSize;
            public uint rawSize;
            public byte[] data;

            public ByteArray completeFrame = new ByteArray();

            public DALDAREL_CRYPTED_FRAME()
            {

            }

            public uint GetSize()
            {

                // data must be set before sizing or serializing.
                return (uint)data.Length + 12;
            }
            public byte[] GetByteArray()
            {
                byte[] arr = new byte[(int)GetSize()];

                byte[] tmpBytes1 = System.BitConverter.GetBytes(checksum);
                int curIndex = 0;
                tmpBytes1.CopyTo(arr, curIndex);
                curIndex += tmpBytes1.Length;

                byte[] tmpBytes2 = System.BitConverter.GetBytes(compressedSize);
                tmpBytes2.CopyTo(arr, curIndex);
                curIndex += tmpBytes2.Length;

                byte[] tmpBytes3 = System.BitConverter.GetBytes(rawSize);
                tmpBytes3.CopyTo(arr, curIndex);
                curIndex += tmpBytes3.Length;

                data.CopyTo(arr, curIndex);

                return arr;
            }

            /// <summary>
            /// Builds the header and payload into a reused buffer, which grows only when it is too
            /// small. UsedLength marks the valid bytes.
            /// </summary>
            public void SetFrameData(uint checksum, uint compressedSize, uint rawSize,ByteArray frameData)
            {
                completeFrame.Clear();

                // For example, a 500-byte payload needs at least 512 bytes.
                if(completeFrame.MaxLength<12 + frameData.UsedLength)
                {
                    completeFrame.IncreaseMaxSize(12 + frameData.UsedLength);
                }
                byte[] tmpBytes1 = System.BitConverter.GetBytes(checksum);
                int curIndex = 0;
                tmpBytes1.CopyTo(completeFrame.Array, curIndex);
                curIndex += tmpBytes1.Length;

                byte[] tmpBytes2 = System.BitConverter.GetBytes(compressedSize);
                tmpBytes2.CopyTo(completeFrame.Array, curIndex);
                curIndex += tmpBytes2.Length;

                byte[] tmpBytes3 = System.BitConverter.GetBytes(rawSize);
                tmpBytes3.CopyTo(completeFrame.Array, curIndex);
                curIndex += tmpBytes3.Length;

                // The payload starts after the 12-byte header.
                Buffer.BlockCopy(frameData.Array, 0, completeFrame.Array, 12, frameData.UsedLength);
                completeFrame.UsedLength = 12 + frameData.UsedLength;
            }
        }


        /// <summary>
        /// The same layout as DALDAREL_CRYPTED_FRAME, but without a separate data array. The buffer is
        /// reused across calls, so readers must copy it before the next SetFrameData.
        /// </summary>
        public class DALDARELCompleteFrame
        {
            ByteArray _completeFrame = new ByteArray();

            public DALDARELCompleteFrame()
            {

            }

            public ByteArray CompleteFrame
            {
                get
                {
                    return _completeFrame;
                }
            }


            public void SetFrameData(uint checksum, uint compressedSize, uint rawSize, ByteArray frameData)
            {
                _completeFrame.Clear();

                if (_completeFrame.MaxLength < 12 + frameData.UsedLength)
                {
                    _completeFrame.IncreaseMaxSize(12 + frameData.UsedLength);
                }
                byte[] tmpBytes1 = System.BitConverter.GetBytes(checksum);
                int curIndex = 0;
                tmpBytes1.CopyTo(_completeFrame.Array, curIndex);
                curIndex += tmpBytes1.Length;

                byte[] tmpBytes2 = System.BitConverter.GetBytes(compressedSize);
                tmpBytes2.CopyTo(_completeFrame.Array, curIndex);
                curIndex += tmpBytes2.Length;

                byte[] tmpBytes3 = System.BitConverter.GetBytes(rawSize);
                tmpBytes3.CopyTo(_completeFrame.Array, curIndex);
                curIndex += tmpBytes3.Length;

                Buffer.BlockCopy(frameData.Array, 0, _completeFrame.Array, 12, frameData.UsedLength);
                _completeFrame.UsedLength = 12 + frameData.UsedLength;
            }
        }
    }
}
