using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using ValneVio.LEDNET3.LEC3Keys;
using ValneVio.SystemUtils;
using System.Runtime.InteropServices;
namespace ValneVio.LEDNET3
{
    /// <summary>
    /// Builds, saves, reads back and sends the encrypted special-settings payload that sets a
    /// device's pixel count.
    /// </summary>
    public static class LEC3PixelCountSet
    {
        /// <summary>
        /// New encrypted format for pixel count setting (Based on .act file)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3SpecialSettingsFileHeader
        {
            /// <summary>
            /// Checked by IsValid when a file is read back; the header is written as 16 bytes, four
            /// uints with Pack = 1.
            /// </summary>
            public const uint ActFileHeader = 0x4358504C; // file identifier
            public uint header;         // file identifier
            public uint serial;         // Serial number for check
            public uint checksum;       // Checksum containing SpecialSettings struct
            public uint dataSize;       // size of encoded data in this file
            /// <summary>
            /// The checksum is taken over the encrypted payload that follows the header, not over
            /// the SpecialSettings struct.
            /// </summary>
            public void Init(uint serial, uint checksum, uint dataSize)
            {
                this.header = ActFileHeader;
                this.serial = serial;
                this.checksum = checksum;
                this.dataSize = dataSize;
            }
            public bool IsValid()
            {
                return this.header == ActFileHeader;
            }
        };
        /// <summary>
        /// Waits up to 10 s for the connection, then builds the payload with the key looked up for
        /// the given serial, not the serial the device reports.
        /// </summary>
        public static bool SetLEC3PixelCount(LEC3Device ld, uint serial, ushort ledCount, LEC3KeyDatabase db)
        {
            if (!ld.WaitForConnection(10000))
            {
                EZLogger.Error("LEC3PixelCountSetting: Device is closed. Can't send data. IP:" + ld.IP.ToString());
                return false;
            }
            EZLogger.Info("LEC3PixelCountSetting: Device connected, Serial: " + ld.Config.Value.blConfig.SerialNumber.ToString());
            LEC3Keys.LEC3Key dev = db.GetKeyForSerial(serial); // we need the crypt key for this serial
            return (SpecialSettingsFunc(ld, ledCount, dev));
        }

        /// <summary>
        /// Payload layout before encryption: a 12-byte DataReadyToCrypt header (checksum,
        /// compressed size, raw size), then the compressed SpecialSettings bytes.
        /// </summary>
        private static bool SpecialSettingsFunc(LEC3Device ld, ushort ledCount, LEC3Keys.LEC3Key key)
        {
            // An empty or missing master key stops here, before anything is built or sent.
            if (key.MasterActivationKey == null || key.MasterActivationKey.Length == 0)
            {
                EZLogger.Error("LEC3PixelCountSetting: Particular device don't have master key in DB");
                return false;
            }
            // create data
            LEC3Structs.SpecialSettings specialSettings = new LEC3Structs.SpecialSettings();
            specialSettings.Init(ledCount, key.MasterActivationKey);
            byte[] rawSpecialSettings = MarshalUtils.ConvertStructureToByte(specialSettings); // convert them to byte array
            LEC3Structs.DataReadyToCrypt itemReadyToCrypt = new LEC3Structs.DataReadyToCrypt();
            itemReadyToCrypt.rawSize = (uint)rawSpecialSettings.Length;
            // The checksum and rawSize are taken over the uncompressed bytes, so they must be
            // computed before compression.
            itemReadyToCrypt.checksum = LEC3Utils.CountChecksum(rawSpecialSettings); // count checksum
            byte[] compressed = LEC3Utils.CompressFrame(rawSpecialSettings);      // Compress data
            itemReadyToCrypt.comressedSize = (uint)compressed.Length;

            byte[] itemHeaderBytes = MarshalUtils.ConvertStructureToByte(itemReadyToCrypt);        // convert header to byte array

            byte[] crypted = new byte[itemHeaderBytes.Length + compressed.Length];
            itemHeaderBytes.CopyTo(crypted, 0);
            compressed.CopyTo(crypted, itemHeaderBytes.Length);                 // copy compressed data behind header in one array

            // Header and compressed data are encrypted together as one block; a null result counts
            // as failure and nothing is sent.
            byte[] dataToSend = key.CryptOverRSA(crypted);

            if (dataToSend == null)
            {
                EZLogger.Error("LEC3PixelCountSetting: Internal error, Null data for encoding PixelCountSetting");
                return false;
            }
            EZLogger.Info("LEC3PixelCountSetting: Sending Special Settings Command");
            ld.SendCommand(LEC3Command.Commands.SpecialSettings, dataToSend, false);

            EZLogger.Info("LEC3PixelCountSetting: Special Settings Command sended to device IP:" + ld.TcpSocket.ConnectedIPAddress.ToString());
            // The 10 s deadline is moved on by 1 s for each SpecialSettings reply, so a device
            // that keeps answering with non-zero status can stretch the wait.
            long maxTimeMs = MiscSystemUtils.CurrentTimeMs + 10000;        // set timeout
            bool replyOk = false;       // relpy is command and first byte == 0
            while (!replyOk && maxTimeMs > MiscSystemUtils.CurrentTimeMs)     // while reply not ok and timeout not finished
            {
                LEC3Command cmd = ld.GetReceivedCommand(LEC3Command.Commands.SpecialSettings);    // check received command filter
                if (cmd != null)
                {
                    EZLogger.Info("LEC3PixelCountSetting: Command received from device IP:" + ld.TcpSocket.ConnectedIPAddress.ToString());
                    maxTimeMs += 1000;                         // increase timeout timer ( we wait until whole reaction is ok)
                    // An empty reply or a first byte other than 0 is not success; the loop keeps
                    // polling until the deadline.
                    if (cmd.CmdData.Length > 0)
                        if (cmd.CmdData[0] == 0)              // first byte == 0 ... that is ok
                        {
                            EZLogger.Info("LEC3PixelCountSetting: Reply acquired");
                            replyOk = true;
                            break;
                        }
                }
                System.Threading.Thread.Sleep(10);

            }
            // close connection, because after delay device change IP and port
            // if device is restarted or something it is need to close ou connection
            // client comunicate on fixed IP and port
            ld.Close();
            ld.Init();

            if (!replyOk)
                EZLogger.Info("LEC3PixelCountSetting: response not acquired");

            if (!replyOk)
                return false;
            return true;

        }


        /// <summary>
        /// Builds the same encrypted payload as SpecialSettingsFunc and writes it after a
        /// LEC3SpecialSettingsFileHeader, so it can be sent later with SetPixelCountFromFileData.
        /// </summary>
        public static bool GenerateSetPixelFile(string filename, ushort ledCount, LEC3Key key)
        {
            if(key==null)
            {
                EZLogger.Error("LEC3PixelCount: Key is null");
                return false;
            }

            // create data - same as in function -send to device- above

            if (key.MasterActivationKey==null)
            {
                EZLogger.Error("LEC3PixelCountSetting: Particular device don't have master key in DB");
                return false;
            }
            // create data
            LEC3Structs.SpecialSettings specialSettings = new LEC3Structs.SpecialSettings();
            specialSettings.Init(ledCount, key.MasterActivationKey);
            byte[] rawSpecialSettings = MarshalUtils.ConvertStructureToByte(specialSettings); // convert them to byte array
            LEC3Structs.DataReadyToCrypt itemReadyToCrypt = new LEC3Structs.DataReadyToCrypt();
            itemReadyToCrypt.rawSize = (uint)rawSpecialSettings.Length;
            itemReadyToCrypt.checksum = LEC3Utils.CountChecksum(rawSpecialSettings); // count checksum
            byte[] compressed = LEC3Utils.CompressFrame(rawSpecialSettings);      // Compress data
            itemReadyToCrypt.comressedSize = (uint)compressed.Length;

            byte[] itemHeaderBytes = MarshalUtils.ConvertStructureToByte(itemReadyToCrypt);        // convert header to byte array

            byte[] crypted = new byte[itemHeaderBytes.Length + compressed.Length];
            itemHeaderBytes.CopyTo(crypted, 0);
            compressed.CopyTo(crypted, itemHeaderBytes.Length);                 // copy compressed data behind header in one array

            byte[] dataToSend = key.CryptOverRSA(crypted);

            if (dataToSend == null)
            {
                EZLogger.Error("LEC3PixelCountSetting: Internal error, Null data for encoding PixelCountSetting");
                return false;
            }


            // save data to file
            BinaryWriter bw = new BinaryWriter(File.Create(filename));

            try
            {
                LEC3SpecialSettingsFileHeader fileHeader = new LEC3SpecialSettingsFileHeader();
                // The serial comes from the key, and the checksum and size describe the encrypted
                // bytes written after the header.
                fileHeader.Init(key.SerialNumberUInt32, LEC3Utils.CountChecksum(dataToSend, (uint)dataToSend.Length), (uint)dataToSend.Length);
                bw.Write(SystemUtils.MarshalUtils.ConvertStructureToByte(fileHeader));
                bw.Write(dataToSend);
            }
            finally
            {
                bw.Dispose();
            }

            return true;
        }


        /// <summary>
        /// reads encoded data from file on disk
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="serial">serial number of device containing in file</param>
        /// <param name="dataToSend">encoded data with master key</param>
        /// <returns></returns>
        public static bool ReadSetPixelFile(string filename, out uint serial, out byte[] dataToSend)
        {
            // The out values stay at 0 and null on every failed path.
            serial = 0;
            dataToSend = null;

            BinaryReader br = new BinaryReader(File.OpenRead(filename));

            try
            {
                int headerSize = Marshal.SizeOf(typeof(LEC3SpecialSettingsFileHeader));

                // A file shorter than the header yields fewer bytes than headerSize for the
                // conversion.
                LEC3SpecialSettingsFileHeader fileHeader = (LEC3SpecialSettingsFileHeader)MarshalUtils.ConvertByteToStruct(br.ReadBytes(headerSize), 0, typeof(LEC3SpecialSettingsFileHeader));
                if (!fileHeader.IsValid())
                    throw new Exception("LEC3PixelCountSetting: Wrong file header");

                // The stored size must equal the file length minus the 16-byte header exactly, so
                // trailing or missing bytes are rejected.
                if ((long)fileHeader.dataSize != (br.BaseStream.Length - headerSize))
                    throw new Exception("LEC3PixelCountSetting: Wrong file size - header / real size mismatch");

                dataToSend = br.ReadBytes((int)fileHeader.dataSize);

                // A bad header or size throws, but a checksum mismatch returns false.
                if (fileHeader.checksum != LEC3Utils.CountChecksum(dataToSend, (uint)dataToSend.Length))
                {
                    EZLogger.Error("LEC3PixelCountSetting: Wrong data checksum - data lost during writing");
                    return false;
                }

                serial = fileHeader.serial;
            }
            finally
            {
                br.Dispose();
            }

            return true;
        }


        /// <summary>
        /// send pre-encoded data from file.
        /// use for send encrypted setting from file or from web
        /// </summary>
        /// <param name="ld"></param>
        /// <param name="fileData"></param>
        /// <returns></returns>
        public static bool SetPixelCountFromFileData(LEC3Device ld, byte[] fileData)
        {
            if (!ld.WaitForConnection(5000))
            {
                EZLogger.Error("LEC3PixelCountSetting: Device is closed. Can't send data. IP:" + ld.IP.ToString());
                return false;
            }

            ld.SendCommand(LEC3Command.Commands.SpecialSettings, fileData, false);
            EZLogger.Info("LEC3PixelCountSetting: Special Settings Command sended to device IP:" + ld.TcpSocket.ConnectedIPAddress.ToString());
            long maxTimeMs = MiscSystemUtils.CurrentTimeMs + 5000;        // set timeout
            bool replyOk = false;       // relpy is command and first byte == 0
            while (!replyOk && maxTimeMs > MiscSystemUtils.CurrentTimeMs)     // while reply not ok and timeout not finished
            {
                LEC3Command cmd = ld.GetReceivedCommand(LEC3Command.Commands.SpecialSettings);    // check received command filter
                if (cmd != null)
                {
                    EZLogger.Info("LEC3PixelCountSetting: Command received from device IP:" + ld.TcpSocket.ConnectedIPAddress.ToString());
                    maxTimeMs += 2000;                         // increase timeout timer ( we wait until whole reaction is ok)
                    if (cmd.CmdData.Length > 0)
                        if (cmd.CmdData[0] == 0)              // first byte == 0 ... that is ok
                        {
                            EZLogger.Info("LEC3PixelCountSetting: Reply acquired");
                            replyOk = true;
                            break;
                        }
                }
                System.Threading.Thread.Sleep(10);

            }
            // close connection, because after delay device change IP and port
            // if device is restarted or something it is need to close ou connection
            // client comunicate on fixed IP and port
            ld.Close();
            ld.Init();

            return replyOk;
        }

    }
}
