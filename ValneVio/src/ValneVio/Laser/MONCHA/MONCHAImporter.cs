/*
 * Reads a MONCHA binary file as a sequence of laser frames. The constructor scans the file once.
 * It reads the header to store the frame rate in the optional properties, then walks the frame
 * headers, skipping each frame's point data by its frameSize and recording the stream position
 * before each header and after the last frame. GetFrame reopens the file on every call, seeks to
 * the stored position, and reads one frame header plus frameSize / 8 point records into a new
 * LFrame. Because the address list holds one extra position after the last frame, the frame count
 * is the number of entries minus one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using ValneVio.SystemUtils;
using ValneVio.SystemUtils.VectorGraphicsImporting;

namespace ValneVio.Laser.MONCHA
{
    public class MONCHAImporter : ILFrames
    {
        private string filePath;
        private List<long> framesAddresses = new List<long>();
        private Dictionary<string, int> opt = new Dictionary<string, int>();

        public MONCHAImporter(string filePath)
        {
            this.filePath = filePath;
            ReadFrameAddresses();
        }

        public int GetNumberOfFrames()
        {
            // One address is added before any frame and one after each valid frame, so a file with
            // 3 frames yields 4 addresses and a count of 3; Math.Max keeps an empty list at zero.
            if (framesAddresses != null)
                return Math.Max(0, framesAddresses.Count - 1);

            return 0;
        }

        public bool GetFrame(int index, out LFrame frame)
        {
            frame = null;

            // An index at or past the frame count is rejected, since the list holds one address past
            // the last frame.
            if (index < 0 || index >= GetNumberOfFrames())
                return false;

            System.IO.BinaryReader br;
            try
            {
                // If the file cannot be opened, the method returns false and frame stays null.
                br = new System.IO.BinaryReader(System.IO.File.Open(this.filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read));
            }
            catch (Exception)
            {
                return false;
            }

            // The stored address is the start of the frame header, which GoToActualPosition reads
            // before the points.
            br.BaseStream.Position = framesAddresses.ElementAt(index);

            bool success = GoToActualPosition(ref br, out frame);

            br.Close();

            if (success)
            {
                // Frame names are 1-based, so index 0 is named "1".
                frame.Name = (index + 1).ToString();
            }

            return success;
        }

        public void Close()
        {
            // The readers are opened and closed inside each call, so no stream is left for Close
            // to release.
            return;
        }

        public Dictionary<string, int> OptionalProperties
        {
            get { return opt; }
        }

        private bool GoToActualPosition(ref System.IO.BinaryReader br, out LFrame frame)
        {
            frame = new LFrame(0);

            MONCHAFrame monchaframe = new MONCHAFrame();
            byte[] temp;
            // The header buffer is sized from the marshalled struct size, so the bytes read match
            // the layout that Fill expects.
            temp = new byte[Marshal.SizeOf(monchaframe)];
            br.Read(temp, 0, Marshal.SizeOf(monchaframe));
            monchaframe.Fill(temp);

            MONCHAFramePoint monchapoint = new MONCHAFramePoint();
            temp = new byte[Marshal.SizeOf(monchapoint)];
            // frameSize is a byte count for the point data, read here as 8 bytes per point; for
            // example, a frameSize of 800 gives 100 points.
            for (int j = 0; j < (monchaframe.frameSize / 8); j++)
            {
                br.Read(temp, 0, Marshal.SizeOf(monchapoint));
                // The same buffer and struct are reused for every point; each point's values are
                // copied into a fresh LPoint, so reuse is harmless.
                monchapoint.Fill(temp);

                LPoint newPoint = new LPoint();
                newPoint.x = monchapoint.x;
                newPoint.y = monchapoint.y;
                newPoint.r = monchapoint.r;
                newPoint.g = monchapoint.g;
                newPoint.b = monchapoint.b;
                newPoint.multiplier = 1;
                frame.AddPoint(newPoint);

            }
            return true;
        }

        private void ReadFrameAddresses()
        {
            System.IO.BinaryReader br = new System.IO.BinaryReader(System.IO.File.Open(this.filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read));

            // Reading the header leaves the stream at the first frame header, where countFrames
            // starts.
            countOptProperties(ref br);           // go past Header

            countFrames(ref br);

            br.Close();
        }

        private void countFrames(ref System.IO.BinaryReader br)
        {
            MONCHAFrame monchaframe = new MONCHAFrame();
            byte[] temp;
            temp = new byte[Marshal.SizeOf(monchaframe)];
            // The position before the first header is the first frame's address.
            this.framesAddresses.Add(br.BaseStream.Position);
            // A read that returns 0 at end of file ends the scan.
            while (br.Read(temp, 0, Marshal.SizeOf(monchaframe)) != 0)
            {
                monchaframe.Fill(temp);
                if (!monchaframe.IsValid())
                {
                    EZLogger.Error("Invalid MONCHA format!");
                    // The scan stops here, but addresses recorded for earlier frames are kept, so
                    // those frames remain readable.
                    return;
                }
                // Skipping the point data lands on the next header, so the position after the seek
                // is both the end of this frame and the next frame's address.
                br.BaseStream.Seek(monchaframe.frameSize, System.IO.SeekOrigin.Current);
                this.framesAddresses.Add(br.BaseStream.Position);
            }
        }


        private void countOptProperties(ref System.IO.BinaryReader br)
        {
            MONCHAHeader monchaheader = new MONCHAHeader();
            byte[] temp;
            temp = new byte[Marshal.SizeOf(monchaheader)];
            br.Read(temp, 0, Marshal.SizeOf(monchaheader));
            monchaheader.Fill(temp);

            // Clearing first means opt holds only this file's frame rate, and Add does not throw
            // on an existing key.
            opt.Clear();
            opt.Add("FrameRate", (int)monchaheader.frameRate);
        }
    }
}
