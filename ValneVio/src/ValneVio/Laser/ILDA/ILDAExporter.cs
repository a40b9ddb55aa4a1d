/*
 * Writes frames to an ILDA file in format 5, the 2D true-color layout, where each frame is a
 * 32-byte header followed by 8-byte point records. OpenILDAFile must succeed before AppendFrame
 * writes anything. AppendFrame writes the header with a zero record count and lets WriteFrame emit
 * the records. It then seeks back to patch the count at header offset 24 and returns to the end
 * for the next frame. Close must follow a successful open, since it uses the writer without a null
 * check.
 */
using System.Diagnostics;
using System.IO;
using ValneVio.Mathematics;

namespace ValneVio.Laser.ILDA
{
    public class ILDAExporter
    {
        BinaryWriter bw;

        public ILDAExporter()
        {
        }

        public bool IsOpened => bw != null;

        /// <summary>
        /// Any open writer is closed first. If File.Create then fails, the error is logged and the
        /// exporter stays closed.
        /// </summary>
        public bool OpenILDAFile(string fileName)
        {
            if (bw != null)
            {
                bw.Close();
                bw = null;
            }

            FileStream fs = null;
            try
            {
                // Create truncates an existing file, so no old bytes remain after the end of what
                // is written.
                fs = File.Create(fileName);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine(e.ToString());
                return false;
            }

            bw = new BinaryWriter(fs);
            return true;
        }

        public void Close()
        {
            bw.Close();
            bw = null;
        }

        public bool AppendFrame(LFrame frame, string frameName, string companyName)
        {
            if (bw == null)
                return false;

            // A null or empty frame becomes one default point with multiplier 1, so a record is
            // still written.
            if (frame == null || frame.Points.Length == 0)
            {
                frame = new LFrame(0);
                frame.Points = new LPoint[1];
                frame.Points[0].multiplier = 1;
            }

            // wrinting header
            long posStart = bw.BaseStream.Position;
            string format = Resources.Ild;
            for (int i = 0; i < 4; i++)
                bw.Write((byte)format[i]);
            // Header bytes 4 to 7 are 0, 0, 0, 5, the format code.
            byte[] buff = new byte[8];
            buff[0] = 0; buff[1] = 0; buff[2] = 0; buff[3] = 5;
            bw.Write(buff, 0, 4);
            int i1, i2, i3;
            // Names shorter than 8 characters are padded with spaces, and longer ones are cut to
            // their first 8. Each char is cast to a byte, keeping only its low 8 bits.
            for (i3 = frameName.Length; i3 < 8; i3++)
            {
                frameName += " ";
            }
            for (i1 = 0; i1 < 8; i1++)
                bw.Write((byte)frameName[i1]);
            for (i2 = companyName.Length; i2 < 8; i2++)
            {
                companyName += " ";
            }
            for (i2 = 0; i2 < 8; i2++)
                bw.Write((byte)companyName[i2]);
            // The last 8 header bytes start as zero. The first two of them, at offset 24, receive
            // the record count once it is known.
            for (i3 = 0; i3 < 8; i3++)
                buff[i3] = 0;
            bw.Write(buff, 0, 8);

            ushort pointCount;
            WriteFrame(frame.Points, bw, out pointCount);

            // update pointCount in header
            long posCur = bw.BaseStream.Position;
            // Offset 24 from posStart is the record count, written high byte first: 300 gives 0x01
            // 0x2C.
            bw.BaseStream.Seek(posStart + 24, SeekOrigin.Begin);

            buff[0] = (byte)((pointCount & 0xFF00) >> 8);
            buff[1] = (byte)(pointCount & 0x00FF);
            bw.Write(buff, 0, 2);

            // Returning to the end makes the next AppendFrame write after this frame.
            bw.BaseStream.Seek(posCur, SeekOrigin.Begin);

            return true;
        }

        void WriteFrame(LPoint[] frame, BinaryWriter bw, out ushort pointCount)
        {
            byte[] buff = new byte[8];

            // Each point is written multiplier times, so the record count is the sum of the
            // multipliers. Multipliers 2, 0 and 1 give point 0 twice and point 2 once, 3 records
            // in all.
            int finalCount = 0;
            for (int i = 0; i < frame.Length; i++)
                finalCount += frame[i].multiplier;
            // Points with multiplier 0 are written zero times. A frame with no records to write
            // gets this one record instead, since a point count of 0 ends an ILDA file.
            if (finalCount == 0)
            {
                buff[0] = 0b10000000;
                buff[1] = 0b00000000;
                buff[2] = 0b10000000;
                buff[3] = 0b00000000;
                buff[4] = 0;
                buff[5] = 0;
                buff[6] = 0;
                buff[7] = 0;
                bw.Write(buff, 0, 8);
                pointCount = 1;
                return;
            }

            // The count field holds 16 bits, so records past 65535 are dropped by the pointCount
            // check inside the loop.
            if (finalCount > 65535)
                finalCount = 65535;
            byte[] localBuf = new byte[8 * finalCount];

            pointCount = 0;
            int signed = 0;
            ushort unsigned = 0;
            for (var k = 0; k < frame.Length; k++)
            {
                // The cast drops the fraction toward zero; the value is then clamped to the 16-bit
                // signed range and stored as its two's complement bits, high byte first. For
                // example, -1.7 becomes -1 and is written as 0xFF 0xFF, while 40000 becomes 32767
                // and is written as 0x7F 0xFF.
                signed = (int)frame[k].x;
                MathUtils.PutToRange(ref signed, -32768, 32767);
                if (signed < 0)
                {
                    unsigned = (ushort)(signed + 65536);
                }
                else
                    unsigned = (ushort)(signed);

                buff[0] = (byte)((unsigned & 0xFF00) >> 8);
                buff[1] = (byte)(unsigned & 0x00FF);

                signed = (int)frame[k].y;
                MathUtils.PutToRange(ref signed, -32768, 32767);
                if (signed < 0)
                    unsigned = (ushort)(signed + 65536);
                else
                    unsigned = (ushort)(signed);

                buff[2] = (byte)((unsigned & 0xFF00) >> 8);
                buff[3] = (byte)(unsigned & 0x00FF);
                buff[4] = 0;
                // 0x40 is the ILDA blanking bit in the status byte.
                if (frame[k].IsBlank)
                    buff[4] |= 0b01000000;
                if (k == frame.Length)
                    buff[4] |= 0b10000000;
                // Colors go in blue, green, red order, as the format 5 record expects.
                buff[5] = frame[k].b;
                buff[6] = frame[k].g;

                buff[7] = frame[k].r;
                for (int i = 0; i < frame[k].multiplier; i++)
                {
                    if (pointCount >= finalCount)
                        break;
                    buff.CopyTo(localBuf, 8 * pointCount);
                    pointCount++;
                }
            }

            // The status and color bytes (offsets 4 to 7) move one record earlier while positions
            // stay put, and the first record's bytes go to the last. Colors c0, c1, c2 at
            // positions p0, p1, p2 end up as c1, c2, c0.
            byte[] bcache = new byte[4];
            bcache[0] = localBuf[4];
            bcache[1] = localBuf[5];
            bcache[2] = localBuf[6];
            bcache[3] = localBuf[7];
            // pointCount is at least 1 here, so the index below is never negative.
            for (int i = 0; i < pointCount - 1; i++)
            {
                localBuf[i * 8 + 4] = localBuf[(i + 1) * 8 + 4];
                localBuf[i * 8 + 5] = localBuf[(i + 1) * 8 + 5];
                localBuf[i * 8 + 6] = localBuf[(i + 1) * 8 + 6];
                localBuf[i * 8 + 7] = localBuf[(i + 1) * 8 + 7];
            }

            localBuf[(pointCount - 1) * 8 + 4] = bcache[0];
            localBuf[(pointCount - 1) * 8 + 5] = bcache[1];
            localBuf[(pointCount - 1) * 8 + 6] = bcache[2];
            localBuf[(pointCount - 1) * 8 + 7] = bcache[3];
            // pointCount equals finalCount here, so exactly the filled part of localBuf is
            // written.
            bw.Write(localBuf, 0, 8 * pointCount);
        }
    }
}
