using ValneVio.Ethernet;
using ValneVio.LEDNET3.LEC3Keys;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ValneVio.LEDNET3
{
    public static class LEC3MasterActivator
    {
        /// <summary>
        /// Pack = 1 keeps the header at exactly 16 bytes with no padding, matching the file layout.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct LEC3ActivationFileHeader
        {
            /// <summary>
            /// Written little-endian, so the file begins with "LACT".
            /// </summary>
            public const UInt32 ActFileHeader = 0x5443414C; //"LACT"

            public UInt32 header;
            public UInt32 serial;
            public UInt32 checksum;
            public UInt32 dataSize;

            public void Init(UInt32 serial, UInt32 checksum, UInt32 dataSize)
            {
                header = ActFileHeader;
                this.serial = serial;
                this.checksum = checksum;
                this.dataSize = dataSize;
            }

            public bool IsValid()
            {
                return header == ActFileHeader;
            }
        }

        /// <summary>
        /// Waits up to 5 s for the connection. A serial outside the database gives a null key, and
        /// the overload below then throws on it.
        /// </summary>
        public static bool ActivateLEC3(LEC3Device ld, UInt32 serial, LEC3KeyDatabase db)
        {
            if (!ld.WaitForConnection(5000))
            {
                EZLogger.Error(StringLib.LEC3MasterActivator_ActivateLEC3_ConnectionTimeOut + ld.IP.ToString());
                return false;
            }
            EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_FoundDeviceWithSerial + ld.Config.Value.blConfig.SerialNumber.ToString());
            var keyData = db.GetKeyForSerial(serial);
            return ActivateLEC3(ld, keyData);
        }

        /// <summary>
        /// Payload: the marshalled header, with raw size and checksum of the uncompressed key plus
        /// the compressed size, followed by the compressed key. The whole payload is RSA-encrypted
        /// with the device's public key.
        /// </summary>
        private static bool ActivateLEC3(LEC3Device ld, LEC3Key key)
        {
            LEC3Structs.DataReadyToCrypt headerRaw = new LEC3Structs.DataReadyToCrypt();
            headerRaw.rawSize = (UInt32)key.MasterActivationKey.Length;
            headerRaw.checksum = LEC3Utils.CountChecksum(key.MasterActivationKey);

            //Data to be sent  = key.MasterActivationKey
            byte[] compressedKey = LEC3Utils.CompressFrame(key.MasterActivationKey);
            headerRaw.comressedSize = (UInt32)compressedKey.Length;

            byte[] headerBytes = MarshalUtils.ConvertStructureToByte(headerRaw);

            //create array for payload 
            byte[] outputData = new byte[headerBytes.Length + compressedKey.Length];
            headerBytes.CopyTo(outputData, 0);
            compressedKey.CopyTo(outputData, headerBytes.Length);

            //output data are encrypted
            byte[] payload = key.CryptOverRSA(outputData);
            //send command
            ld.SendCommand(LEC3Command.Commands.Master, payload, false);

            //waitForResponse
            EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_SendingMasterActivationCmdTo + ld.TcpSocket.ConnectedIPAddress.ToString());

            // Allows 10 s overall. Each response of the Master type adds 2 s, so a device that
            // keeps answering with errors keeps the wait open.
            long endTime = MiscSystemUtils.CurrentTimeMs + 10000;
            bool is_positive = false;

            long startTime = MiscSystemUtils.CurrentTimeMs;

            while (is_positive == false)
            {
                if (MiscSystemUtils.CurrentTimeMs > endTime)
                {
                    EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_Timeout + (MiscSystemUtils.CurrentTimeMs - startTime).ToString());
                    break;
                }

                LEC3Command response = ld.GetReceivedCommand(LEC3Command.Commands.Master);


                if (response != null)
                {
                    EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_ReceivedResponseFrom + ld.TcpSocket.ConnectedIPAddress.ToString());
                    endTime += 2000;
                    // A first data byte of 0 means success. An empty reply or a non-zero first
                    // byte keeps the loop polling.
                    if (response.CmdData.Length != 0 && response.CmdData[0] == 0)
                    {
                        EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_AppliedSuccessfully);
                        is_positive = true;
                        break;
                    }
                }

                // Polls every 10 ms instead of blocking on the socket.
                Thread.Sleep(10);
                continue;
            }
            EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_Response + is_positive.ToString());
            return is_positive;
        }



        /// <summary>
        /// fileData is sent as-is. Pass the payload from ReadMasterActivationFile, not the whole
        /// file, because the device gets no file header.
        /// </summary>
        public static bool ActivateLEC3FromFileData(LEC3Device ld, byte[] fileData)
        {
            if (!ld.WaitForConnection(5000))
            {
                EZLogger.Error(StringLib.LEC3MasterActivator_ActivateLEC3_ConnectionTimeOut + ld.IP.ToString());
                return false;
            }

            //send command
            ld.SendCommand(LEC3Command.Commands.Master, fileData, false);
            //waitForResponse
            EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_SendingMasterActivationCmdTo + ld.TcpSocket.ConnectedIPAddress.ToString());

            // A shorter 5 s deadline than the direct path, extended by 2 s for each reply.
            long endTime = MiscSystemUtils.CurrentTimeMs + 5000;
            bool is_positive = false;

            while (!is_positive)
            {
                if (endTime <= MiscSystemUtils.CurrentTimeMs)
                {
                    break;
                }

                LEC3Command response = ld.GetReceivedCommand(LEC3Command.Commands.Master);
                if (response != null)
                {
                    EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_ReceivedResponseFrom + ld.TcpSocket.ConnectedIPAddress.ToString());
                    endTime += 2000;
                    if (response.CmdData.Length != 0 && response.CmdData[0] == 0)
                    {
                        EZLogger.Info(StringLib.LEC3MasterActivator_ActivateLEC3_AppliedSuccessfully);
                        is_positive = true;
                        break;
                    }
                }

                Thread.Sleep(10);
            }

            // The connection is always reset afterwards, whether activation succeeded or failed.
            ld.Close();
            ld.Init();


            return is_positive;
        }

        /// <summary>
        /// Builds the same encrypted payload as ActivateLEC3 and stores it after a 16-byte header
        /// with the serial, checksum and length. A device can then be activated later without the
        /// key database.
        /// </summary>
        public static bool GenerateMasterActivationFile(string filename, LEC3Key key)
        {
            if (key == null)
            {
                EZLogger.Error(StringLib.LEC3MasterActivator_GenerateMasterActivationFile_InvalidKey);
                return false;
            }

            LEC3Structs.DataReadyToCrypt headerRaw = new LEC3Structs.DataReadyToCrypt();

            byte[] masterKey = key.MasterActivationKey;
            if (masterKey == null)
            {
                EZLogger.Error(StringLib.LEC3MasterActivator_GenerateMasterActivationFile_IsNULL);
                return false;
            }

            headerRaw.rawSize = (UInt32)masterKey.Length;
            headerRaw.checksum = LEC3Utils.CountChecksum(masterKey);
            //Data to be sent  = key.MasterActivationKey
            var compressedKey = LEC3Utils.CompressFrame(masterKey);
            headerRaw.comressedSize = (UInt32)compressedKey.Length;

            byte[] headerBytes = MarshalUtils.ConvertStructureToByte(headerRaw);

            //create array for payload 
            byte[] outputData = new byte[headerBytes.Length + compressedKey.Length];
            headerBytes.CopyTo(outputData, 0);
            compressedKey.CopyTo(outputData, headerBytes.Length);

            //output data are encrypted
            byte[] payload = key.CryptOverRSA(outputData);
            Trace.WriteLine(Performance.ByteArray.ByteArrayToHEXString(payload, ' '));
            using (var fs = new System.IO.BinaryWriter(System.IO.File.Create(filename)))
            {
                LEC3ActivationFileHeader headerForFile = new LEC3ActivationFileHeader();
                // The checksum covers the encrypted payload, not the raw key, so the file can be
                // checked without decrypting it.
                headerForFile.Init(key.SerialNumberUInt32, LEC3Utils.CountChecksum(payload, (UInt32)payload.Length), (UInt32)payload.Length);
                fs.Write(MarshalUtils.ConvertStructureToByte(headerForFile));
                fs.Write(payload);
            }
            return true;
        }

        /// <summary>
        /// Throws on a wrong magic, a length mismatch or a bad checksum. The out values are set
        /// only when every check passes.
        /// </summary>
        public static void ReadMasterActivationFile(string filename, out UInt32 serial, out byte[] masterData)
        {
            serial = 0;
            masterData = null;
            using (var fs = new System.IO.BinaryReader(System.IO.File.OpenRead(filename)))
            {
                int headerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(LEC3ActivationFileHeader));
                var header = (LEC3ActivationFileHeader)MarshalUtils.ConvertByteToStruct(
                    fs.ReadBytes(headerSize), 0, typeof(LEC3ActivationFileHeader));
                if (header.IsValid() == false) 
                    throw new Exception(LEC3Keys.StringLib.Exception_BadFileHeader);
                // The payload must fill the rest of the file exactly. Trailing or missing bytes
                // are rejected.
                if (header.dataSize != fs.BaseStream.Length - headerSize)
                    throw new Exception(LEC3Keys.StringLib.Exception_BadFileLength);
                masterData = fs.ReadBytes((int)header.dataSize);
                if(header.checksum != LEC3Utils.CountChecksum(masterData, (UInt32)masterData.Length))
                    throw new Exception(LEC3Keys.StringLib.Exception_BadChecksum);
                serial = header.serial;
            }
        }
    }


}
