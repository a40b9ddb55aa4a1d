/*
 * Blends two frames with the same layout into a third, byte by byte. Three parsers walk frame1,
 * frame2 and frame3 together. The frame header gives the distributor count, each distributor
 * header gives its strip count, and each strip header gives its LED count, all read from frame1.
 * Every header must pass CompareAndCopy before the parsers move on. Only the colour bytes after
 * each strip header are blended.
 */
using ValneVio.Performance;
using ValneVio.Performance.ByteArrays;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace ValneVio.LEDNET3
{
    public unsafe class InterpolateFrames
    {
        unsafe byte* pConverted = null;
        ByteArray testedFrame = new ByteArray();

        public InterpolateFrames()
        {
        }
        int FRAME_HEADER_SIZE = Marshal.SizeOf(typeof(LEC3Structs.FrameHeader));
        int DISTRIBUTOR_HEADER_SIZE = Marshal.SizeOf(typeof(LEC3Structs.DistributorHeader));
        int STRIP_HEADER_SZIE = Marshal.SizeOf(typeof(LEC3Structs.StripHeader));
        private unsafe bool interpolateFramePart(byte* frame1, byte* frame2, byte* frame3, int size, float percentOfInter)
        {
            ByteArrayParser p1 = new ByteArrayParser(frame1, size);
            int bite;

            ByteArrayParser p2 = new ByteArrayParser(frame2, size);
            ByteArrayParser p3 = new ByteArrayParser(frame3, size);

            MultipleByteArrayParsers mp = new MultipleByteArrayParsers();
            mp.SetParsers(new List<ByteArrayParser>() { p1, p2, p3 });


            // The pointer is taken before mp.Move, so it points at the header itself. The loop
            // bound below is read from frame1 through it.
            LEC3Structs.FrameHeader* header = (LEC3Structs.FrameHeader*)p1.CurrentPtr;
            if (!ByteArrayParser.CompareAndCopy(p1, p2, p3, FRAME_HEADER_SIZE))
                return false;
            mp.Move(FRAME_HEADER_SIZE);
            for (int i = 0; i < header->numOfDistributors; i++)
            {
                LEC3Structs.DistributorHeader* _header = (LEC3Structs.DistributorHeader*)p1.CurrentPtr;
                // A false result ends the walk at once. Strips already blended in frame3 keep
                // their new bytes.
                if (!ByteArrayParser.CompareAndCopy(p1, p2, p3, DISTRIBUTOR_HEADER_SIZE))
                    return false;
                mp.Move(DISTRIBUTOR_HEADER_SIZE);

                for (int y = 0; y < _header->stripCount; y++)
                {
                    LEC3Structs.StripHeader* stripHeader = (LEC3Structs.StripHeader*)p1.CurrentPtr;
                    if (!ByteArrayParser.CompareAndCopy(p1, p2, p3, STRIP_HEADER_SZIE))
                        return false;
                    mp.Move(STRIP_HEADER_SZIE);

                    // Each LED takes three bytes, so a strip of 10 LEDs gives 30 bytes to blend.
                    int realNumOfLEDs = stripHeader->numOfLEDs * 3;

                    // The copy checks that the strip fits in frame3; the blend then overwrites it.
                    p3.CopyBytesFrom(p1.CurrentPtr, stripHeader->numOfLEDs * 3);
                    for (bite = 0; bite < realNumOfLEDs; bite++)
                    {
                        // Linear blend from frame1 toward frame2. With 100 and 200 at
                        // percentOfInter 0.25, the result is 100 + 0.25 × 100 = 125. With 200 and
                        // 100 at 0.5, it is 150. The float is truncated when cast to byte.
                        p3.CurrentPtr[bite] = (byte)(p1.CurrentPtr[bite] + ((percentOfInter) * (p2.CurrentPtr[bite] - p1.CurrentPtr[bite])));
                    }
                    // All three parsers move by the same count, so they stay aligned for the next
                    // strip header.
                    mp.Move(stripHeader->numOfLEDs * 3);
                }
            }
            return true;
        }
    }
}
