/*
 * Reads an LN2 animation file frame by frame through ILNTFileReader. Init opens the file and
 * validates the header. It then scans the sections between the header and the frame area for the
 * visual representation and leaves the stream at the first frame. GetNextFrame and GotoFrame move
 * the same stream, and currentFrameNumber tracks which frame the stream sits on, so the two must
 * stay in step. Failures inside the public methods are caught and reported as a null or false
 * result instead of an exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using ValneVio.LEDNET3.FrameConstruct;
using ValneVio.LEDNET3.VisualRepresentation;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;

namespace ValneVio.LEDNET3.LNTFiles.LN2
{
    public class FileReaderLN2 : ILNTFileReader
    {
        private string lastError;

        /// <summary>
        /// ReadHeader rejects header versions above this value.
        /// </summary>
        public UInt16 SupportedVersion = 0x100;
        /// <summary>
        /// Size of the marshalled header. offsetToLFRM is counted from the end of these bytes.
        /// </summary>
        private Int32 structSize = Marshal.SizeOf(typeof(LN2Structs.LN2Header));
        private BinaryReader reader = null;
        private LN2Structs.LN2Header? LN2Header = null;
        private VREthernet VisualRepresentation = null;
        private int currentFrameNumber = 0;


        public FileReaderLN2()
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
                if (!LN2Header.HasValue)
                    return 0;

                return (Int32)LN2Header.Value.numOfFrames;
            }
        }

        public Int32 FPS
        {
            get
            {
                if (!LN2Header.HasValue)
                    return 0;

                return LN2Header.Value.fps;
            }
        }

        public Int32 CurrentFrameToRead { get { return currentFrameNumber; } }

        public RGBWFrame GetNextFrame()
        {
            try
            {
                // Reaching the frame count ends the sequence with null. Calling this before a
                // successful Init throws on LN2Header.Value, which the catch turns into null.
                if (currentFrameNumber == LN2Header.Value.numOfFrames)
                    return null;

                LN2Structs.LN2Section sect;
                if (!MarshalFileUtils.ReadStructFromStream<LN2Structs.LN2Section>(reader.BaseStream, out sect))
                    return null;

                // A section with any other tag ends the read with null and leaves the frame
                // counter unchanged.
                if (sect.header != 0x4D52464C)
                    return null;

                RGBWFrame frameToReturn = new RGBWFrame();

                // CryptedDataReader consumes the section payload from the stream and yields the
                // decompressed bytes that ImportFromLN2 parses.
                CryptedDataReader dataReader = new CryptedDataReader();
                dataReader.ReadFromStream(reader.BaseStream);
                using (MemoryStream memoryStream = new MemoryStream(dataReader.GetDecompressedData()))
                {
                    frameToReturn.ImportFromLN2(memoryStream);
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
                if (!LN2Header.HasValue)
                    return false;

                // There is no index, so the stream is rewound to the first frame and each
                // preceding section is skipped. Reaching frame 3 reads three section headers and
                // seeks past three payloads.
                if (!MathUtils.IsInRange((float)frameIndex, 0, LN2Header.Value.numOfFrames))
                    return false;
                
                reader.BaseStream.Seek(GetFramesOffset(), SeekOrigin.Begin);
                for (int i = 0; i < frameIndex; i++)
                {
                    LN2Structs.LN2Section sect;
                    if (!MarshalFileUtils.ReadStructFromStream<LN2Structs.LN2Section>(reader.BaseStream, out sect))
                        throw new Exception("GotoFrame failed");

                    if (sect.header != 0x4D52464C)
                        throw new Exception("GotoFrame failed");


                    // The size field counts only the payload after the section header, which has
                    // already been read here.
                    reader.BaseStream.Seek(sect.size, SeekOrigin.Current);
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

        public VREthernet GetVisualRep()
        {
            return VisualRepresentation;
        }

        public void Close()
        {
            SetLastError(string.Empty);
            LN2Header = null;
            VisualRepresentation = null;
            currentFrameNumber = 0;

            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
        }

        public bool Init(string filename)
        {
            // Closing first resets any earlier file, so one instance can be reused.
            Close();
            try
            {
                reader = new BinaryReader(File.Open(filename, FileMode.Open, FileAccess.Read));
                ReadHeader();
                ReadVisRepr();
                currentFrameNumber = 0;
                reader.BaseStream.Seek(GetFramesOffset(), SeekOrigin.Begin);
            }
            catch (Exception ex)
            {
                EZLogger.Error(ex.ToString());
                SetLastError(ex.Message);
                // A failed open closes the stream again, so no half-opened file stays attached.
                Close();
                return false;
            }
            return true;
        }

        private void ReadHeader()
        {
            LN2Structs.LN2Header h;
            if(!MarshalFileUtils.ReadStructFromStream<LN2Structs.LN2Header>(reader.BaseStream, out h))
                throw new Exception("Failed to read header");

            if (!h.IsHeaderAndVersionOk())
                throw new Exception("Invalid LN2 header");

            if (h.version > SupportedVersion)
                throw new Exception("LN2 unknown version");

            LN2Header = h;
        }

        private void ReadVisRepr()
        {
            // Reads sections until the stream reaches the frame area at header size plus
            // offsetToLFRM. Recognised sections are consumed by ReadVisRep and others are skipped
            // by their size. Reaching the end of the file inside the loop raises an error.
            while (reader.BaseStream.Position < structSize + LN2Header.Value.offsetToLFRM)
            {
                LN2Structs.LN2Section sect = (LN2Structs.LN2Section)MarshalFileUtils.ReadStructFromStream(reader.BaseStream, typeof(LN2Structs.LN2Section));
                if (!ReadVirSection(sect))
                {
                    reader.BaseStream.Seek(sect.size, SeekOrigin.Current);
                }

                if (reader.BaseStream.Position >= reader.BaseStream.Length)
                    throw new Exception("Vis end not found");
            }
        }

        /// <summary>
        /// Returns true only when the section was parsed, so ReadVisRepr does not skip its payload
        /// a second time.
        /// </summary>
        private bool ReadVirSection(LN2Structs.LN2Section sect)
        {
            if (sect.header == 0x45524956)
            {
                ReadVisRep();
                return true;
            }
            return false;
        }

        private void ReadVisRep()
        {
            CryptedDataReader dataReader = new CryptedDataReader();
            dataReader.ReadFromStream(reader.BaseStream);
            VisualRepresentation = new VREthernet();
            using (MemoryStream strem = new MemoryStream(dataReader.GetDecompressedData()))
                VisualRepresentation.ImportFromBin(strem);
        }

        /// <summary>
        /// With an offsetToLFRM of 100, the first frame starts at byte 100 plus the header size.
        /// FileWriterLN2 stores the offset the same way.
        /// </summary>
        private Int32 GetFramesOffset()
        {
            return (Int32)LN2Header.Value.offsetToLFRM + Marshal.SizeOf(typeof(LN2Structs.LN2Header));
        }
    }
}
