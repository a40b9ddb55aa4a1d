/*
 * Writes an LN2 file in one pass. Init reserves zeroed space for the header and writes the visual
 * representation, and SaveFrame appends one frame section per call. Close then goes back to the
 * start to fill in the real header. The file therefore only has a valid header after Close, and
 * frames must be saved between Init and Close.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using ValneVio.LEDNET3.FrameConstruct;
using ValneVio.LEDNET3.VisualRepresentation;
using ValneVio.SystemUtils;

namespace ValneVio.LEDNET3.LNTFiles.LN2
{
    public class FileWriterLN2
    {
        private string lastError;

        /// <summary>
        /// Frame rate written into the header unless FPS is changed before Close.
        /// </summary>
        private int fps = 35;

        private Int64 posVIRE;
        private Int32 numOfFrames;
        private BinaryWriter writer = null;

        public FileWriterLN2()
        {
        }

        public string LastError { get { return lastError; } }

        private void SetLastError(string val)
        {
            lastError = val;
        }

        public Int32 FPS
        {
            get
            {
                return fps;
            }
            set
            {
                fps = value;
            }
        }

        public bool Init( string fileName, VREthernet vr)
        {
            try
            {
                
                writer = new BinaryWriter(File.Open(fileName, FileMode.Create, FileAccess.Write));
                //provide space for header
                writer.Write(new byte[Marshal.SizeOf(typeof(LN2Structs.LN2Header))]);
                //write visual repr.
                writer.Write(vr.ExportToVIRE());
                // This value becomes the header's offsetToLFRM, which FileReaderLN2 adds back to
                // the header size.
                posVIRE = writer.BaseStream.Length-Marshal.SizeOf(typeof(LN2Structs.LN2Header)); //for simple seek without header offset
            }
            catch (Exception ex)
            {
                SetLastError(ex.Message);
                return false;
            }
            return true;
        }

        public void Close()
        {
            // Nothing is written when Init never opened a file.
            if (writer == null)
                return;

            writer.Seek(0, SeekOrigin.Begin);
            var header = new LN2Structs.LN2Header();
            //write header
            header.Init((UInt32)numOfFrames, (UInt16)FPS, (UInt32)posVIRE);
            
            // The header overwrites the zeroed placeholder because the writer was moved to offset
            // 0. The frame count and FPS are cast to the header field widths.
            MarshalFileUtils.WriteStructToStream(writer.BaseStream, header);
            writer.Close();
        }

        public bool SaveFrame(RGBWFrame frame)
        {
            try
            {
                var b = frame.ExportToLN2LFRM();
                writer.Write(b.Array, 0, b.UsedLength);
                numOfFrames++;
            }
            catch (Exception ex)
            {
                SetLastError(ex.Message);
                return false;
            }
            return true;
        }
    }
}
