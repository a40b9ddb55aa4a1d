/*
 * Writes an LNT file. Init reserves zeroed header space. SaveFrame pads each raw RGB frame to an
 * 8-byte multiple and queues it with its FrameHeader. WritePacket emits the oldest queued packet
 * once eight are waiting, so each written header can record offsets covering itself and the queued
 * frames after it. Close flushes the queue and rewrites the header at the start with the frame
 * count and FPS. The file is complete only after Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using ValneVio.LEDNET3.FrameConstruct;
using ValneVio.LEDNET3.VisualRepresentation;
using ValneVio.Performance;
using ValneVio.SystemUtils;

namespace ValneVio.LEDNET3.LNTFiles.LNT
{
    public class FileWriterLNT
    {
        private string lastError;

        /// <summary>
        /// Queued headers and packet buffers. Entry i in one list belongs to entry i in the other,
        /// so they are added and removed together.
        /// </summary>
        private List<LNTStructs.FrameHeader> listOfHeaders = new List<LNTStructs.FrameHeader>();
        private List<ByteArray> listFramesBuffers = new List<ByteArray>();
        private int fps = 35;
        private Int64 posVIRE;
        private Int32 numOfFrames;
        private BinaryWriter writer = null;

        public FileWriterLNT()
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

        public bool Init( string fileName)
        {
            try
            {
                writer = new BinaryWriter(File.Open(fileName, FileMode.Create, FileAccess.Write));
                //provide space for header
                writer.Write(new byte[Marshal.SizeOf(typeof(LNTStructs.LNTHeader))]);
                posVIRE = writer.BaseStream.Length-Marshal.SizeOf(typeof(LNTStructs.LNTHeader)); //for simple seek without header offset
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
            //put rest frames
            while(listFramesBuffers.Count>0)
                WritePacket(true);

            writer.Seek(0, SeekOrigin.Begin);
            var header = new LNTStructs.LNTHeader();
            //write header
            header.Init((UInt16)numOfFrames, (UInt16)FPS, 8);

            MarshalFileUtils.WriteStructToStream(writer.BaseStream, header);
            writer.Close();
        }

        public bool SaveFrame(RGBWFrame frame)
        {
            try
            {
                ByteArray bufFrame = frame.ExportRawRGB();
                Int32 headerSize = bufFrame.UsedLength;
                Int32 fpd = 8;///min align
                // Pads to the next multiple of 8. A length already on a multiple gains a full 8
                // bytes: 30 becomes 32, and 32 becomes 40.
                headerSize += fpd - (bufFrame.UsedLength % fpd);

                Int32 packetSize = Marshal.SizeOf(typeof(LNTStructs.FrameHeader)) + headerSize;
                // The packet, including its FrameHeader, must not exceed UInt16.MaxValue bytes.
                if (packetSize > UInt16.MaxValue)
                    throw new Exception("Frame size is too large: " + packetSize.ToString());

                ByteArray bufPacket = new ByteArray();
                //prepare header
                LNTStructs.FrameHeader packetHeader = new LNTStructs.FrameHeader();
                packetHeader.Init((UInt16)headerSize);

                listOfHeaders.Add(packetHeader);

                //save data
                bufPacket.Append(bufFrame);
                bufPacket.AppendZeros(headerSize - bufFrame.UsedLength);
                listFramesBuffers.Add(bufPacket);
                // Writes nothing until eight frames are queued.
                WritePacket(false);
                numOfFrames++;
            }
            catch (Exception ex)
            {
                SetLastError(ex.Message);
                return false;
            }
            return true;
        }

        private void WritePacket(bool force)
        {
            if (!force && listFramesBuffers.Count<8)
                return;

            ByteArray bufPacket = listFramesBuffers[0];
            var header = listOfHeaders[0];

            Int32 offset = 0;
            // Each offsets[i] is the running total of header-plus-data sizes for queued packets
            // 0..i, divided by 8. It marks the end of packet i measured from the start of packet
            // 0. With 40 data bytes per packet, offsets[0] is (header size + 40)/8 and offsets[1]
            // is twice that. When fewer than eight packets are queued, the remaining entries are
            // left as they were.
            for (int i = 0; i < 8; i++)
            {
                if (i >= listFramesBuffers.Count)
                    break;
                offset += Marshal.SizeOf(typeof(LNTStructs.FrameHeader));
                offset += listFramesBuffers[i].UsedLength;
                header.offsets[i] = (UInt16)(offset / 8);
            }
            writer.Write(MarshalUtils.ConvertStructureToByte(header));

            writer.Write(bufPacket.Array, 0, bufPacket.UsedLength);

            // Removing from both lists together keeps them paired.
            listFramesBuffers.RemoveAt(0);
            listOfHeaders.RemoveAt(0);
        }
    }
}
