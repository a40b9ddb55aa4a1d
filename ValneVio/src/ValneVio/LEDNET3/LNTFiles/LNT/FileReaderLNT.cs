/*
 * Reads an LNT animation file frame by frame through ILNTFileReader. Init validates the header and
 * places the stream at a fixed frame-area offset. Each frame is a FrameHeader followed by
 * frameSize bytes that RGBWFrame imports. GetNextFrame and GotoFrame move the same stream and keep
 * currentFrameNumber in step with it. Unlike LN2, the header has no version limit and no visual
 * representation is read. Errors in the public methods surface as a null or false result.
 */
using System;
using System.IO;

using ValneVio.LEDNET3.FrameConstruct;
using ValneVio.LEDNET3.VisualRepresentation;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;

namespace ValneVio.LEDNET3.LNTFiles.LNT
{
    public class FileReaderLNT : ILNTFileReader
    {       
        private string lastError;
        /// <summary>
        /// Frames begin at this fixed byte offset, independent of the header struct size.
        /// </summary>
        public const Int32 LFRMFromFileBeginOffset = 32;
        private BinaryReader reader = null;
        private LNTStructs.LNTHeader? LNTHeader  = null;
        private int currentFrameNumber = 0;


        public FileReaderLNT()
        {
        }

        public string LastError { get { return lastError; } }

        private void SetLastError(string val)
        {
            lastError = val;
        }

        public Int32 NumOfFrames
        {
            get
            {
                if (LNTHeader.HasValue)
                    return LNTHeader.Value.numOfFrames;

                return 0;
            }
        }

        public Int32 FPS
        {
            get
            {
                if (LNTHeader.HasValue)
                    return LNTHeader.Value.fps;

                return 0;
            }
        }

        public Int32 CurrentFrameToRead {  get { return currentFrameNumber; }}
 
        public RGBWFrame GetNextFrame()
        {
            LNTStructs.FrameHeader header;
            try
            {
                // Returns null once every frame has been read. Before a successful Init,
                // LNTHeader.Value throws and the catch turns that into null.
                if (currentFrameNumber == LNTHeader.Value.numOfFrames)
                    return null;

                if (!MarshalFileUtils.ReadStructFromStream<LNTStructs.FrameHeader>(reader.BaseStream, out header))
                    return null;

                // An invalid frame header ends the read with null without advancing the counter.
                if (!header.IsValid())
                    return null;

                RGBWFrame frameToReturn = new RGBWFrame();

                //allocate buffer
                byte[] buffer = new byte[header.frameSize];
                // A short read means the data is truncated. It is raised and caught below, so the
                // caller gets null.
                if (reader.Read(buffer, 0, (Int32)header.frameSize) != header.frameSize)
                    throw (new Exception("Couldnt read packet data "));

                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    frameToReturn.ImportFromLNT(memoryStream);
                }

                currentFrameNumber++;

                return frameToReturn;
            }
            catch (Exception ex)
            {
                SetLastError(ex.Message);
            }
            return null;
        }

        public bool GotoFrame(Int32 frameIndex)
        {
            try
            {
                if (!LNTHeader.HasValue)
                    return false;

                // The stream is rewound to the frame area, and the first frameIndex frames are
                // skipped by reading each header and seeking past frameSize bytes.
                if (!MathUtils.IsInRange((int)frameIndex, 0, (int)LNTHeader.Value.numOfFrames))
                    return false;

                reader.BaseStream.Seek(LFRMFromFileBeginOffset, SeekOrigin.Begin);
                for (int i = 0; i < frameIndex; i++)
                {
                    LNTStructs.FrameHeader header;
                    if (!MarshalFileUtils.ReadStructFromStream<LNTStructs.FrameHeader>(reader.BaseStream, out header))
                        throw new Exception("GotoFrame failed");

                    if (!header.IsValid())
                        throw new Exception("GotoFrame failed");

                    reader.BaseStream.Seek(header.frameSize, SeekOrigin.Current);
                }

                currentFrameNumber = frameIndex;
                return true;
            }
            catch (Exception ex)
            {
                SetLastError(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Always returns null, because this reader loads no visual representation.
        /// </summary>
        public VREthernet GetVisualRep()
        {
            return null;
        }

        public void Close()
        {
            SetLastError(string.Empty);
            LNTHeader = null;
            currentFrameNumber = 0;

            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
        }

        public bool Init(string filename)
        {
            // Resets any earlier file so the instance can be reused.
            Close();
            try
            {
                reader = new BinaryReader(File.Open(filename, FileMode.Open, FileAccess.Read));
                ReadHeader();
                currentFrameNumber = 0;
                reader.BaseStream.Seek(LFRMFromFileBeginOffset, SeekOrigin.Begin);
            }
            catch (Exception ex)
            {
                EZLogger.Error(ex.ToString());
                SetLastError(ex.Message);
                Close();
                return false;
            }
            return true;
        }

        private void ReadHeader()
        {
            {
                LNTStructs.LNTHeader h;
                if(!MarshalFileUtils.ReadStructFromStream<LNTStructs.LNTHeader>(reader.BaseStream, out h))
                    throw new Exception("Failed to read header");

                // Only the header check is applied here; no version comparison is made.
                if (!h.IsHeaderOk())
                    throw new Exception("Invalid LNT header");

                LNTHeader = h;
            }
        }
    }
}
