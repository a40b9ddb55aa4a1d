using ValneVio.Cryptography;
using ValneVio.LEDNET3.LEC3Keys;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;

namespace ValneVio.LEDNET3.LEC3Keys
{
    /// <summary>
    /// Holds one device's RSA key pair as DER bytes, its serial number and a 256-byte master
    /// activation key. The public half can be written to a small binary record and the whole key to
    /// XML.
    /// </summary>
    public class LEC3Key
    {
        /// <summary>
        /// Written little-endian by BitConverter, so the file's first four bytes read "GKEY".
        /// </summary>
        public const UInt32 KeyHeader = 0x59454B47; // "GKEY"

        private DerFile private_key; 
        /// <summary>
        /// DerFile is a struct, so this getter returns a copy. Calling FillPrivate or SetKey on the
        /// returned value leaves the stored key unchanged; assign a whole DerFile back instead.
        /// </summary>
        public DerFile Private_key
        {
            get { return private_key; }
            set { private_key = value; }
        }
        private bool bIsPrivate = false;

        private DerFile public_key;

        public DerFile Public_key
        {
            get { return public_key; }
            set { public_key = value; }
        }
        /// <summary>
        /// Six bytes are reserved, but only the first four are ever written or read, through
        /// BitConverter.
        /// </summary>
        private byte[] serialNumber = new byte[6];

        public byte[] SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
        /// <summary>
        /// Reads the first four bytes little-endian. Bytes 0x88 0x13 0x00 0x00 give 5000. The array
        /// needs at least four bytes or this throws.
        /// </summary>
        public UInt32 SerialNumberUInt32 {
            get => BitConverter.ToUInt32(serialNumber, 0);
        }

        private byte[] masterActivationKey = new byte[256];

        public byte[] MasterActivationKey
        {
            get { return masterActivationKey; }
        }

        private string id = String.Empty;

        public LEC3Key()
        {
        }

        /// <summary>
        /// Raw DER bytes of one key. The private flag is only a marker and is not checked against
        /// the contents.
        /// </summary>
        public struct DerFile
        {
            private byte[] contents;
            private bool isPrivate;

            /// <summary>
            /// Keeps its own copy of the DER bytes, separate from the buffer returned by the PEM
            /// decoder.
            /// </summary>
            private void LoadFromString(string s)
            {
                var buff = Cryptography.RSACryptoServiceProviderExtension.GetDERFromPEM(s);
                contents = new byte[buff.Length];
                buff.CopyTo(contents, 0);
            }

            public void FillPrivate(RSACryptoServiceProvider rsa)
            {
                LoadFromString(Cryptography.RSAPEM.Crypto.ExportPrivateKeyToRSAPEM(rsa));
                isPrivate = true;
            }

            public void FillPublic(RSACryptoServiceProvider rsa)
            {
                LoadFromString(Cryptography.RSAPEM.Crypto.ExportPublicKeyToX509PEM(rsa));
                isPrivate = false;
            }

            public bool IsPrivate()
            {
                return isPrivate;
            }

            public override string ToString()
            {
                return ByteArrToString(contents);
            }

            /// <summary>
            /// Expects the uppercase hex text produced by ToString. An odd length or a non-hex pair
            /// throws in StringToByteArr.
            /// </summary>
            public void FromString(string s, bool isPrivate = false)
            {
                this.isPrivate = isPrivate;
                contents = StringToByteArr(s);
            }
            public byte[] GetKey()
            {
                return contents;
            }

            public void SetKey(byte[] newKey)
            {
                contents = newKey;
            }
        }

        /// <summary>
        /// Fills the serial, both key halves and a fresh random master key. Any failure is only
        /// printed, so on error the object can be left partly filled with no signal to the caller.
        /// </summary>
        public void Generate(UInt32 serialNumber, UInt32 length)
        {
            try
            {
                var rnd = new RNGCryptoServiceProvider();
                //set SerialNumber bytes
                BitConverter.GetBytes(serialNumber).CopyTo(this.serialNumber, 0);

                //creates keys of length value
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider((int)length);
                //fills private key file
                private_key = new DerFile();
                // Fields are set directly rather than through the properties, because a struct
                // returned by a property is only a copy.
                private_key.FillPrivate(rsa);
                bIsPrivate = true;
                //fills public key file
                public_key = new DerFile();
                public_key.FillPublic(rsa);
                //generates masterActivationKey
                rnd.GetBytes(masterActivationKey);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public bool isPrivate()
        {
            return bIsPrivate;
        }

        /// <summary>
        /// Builds the config block with the private key and master key, so it needs a key from
        /// Generate or from a private XML load.
        /// </summary>
        public byte[] GetBlConfigCommandData(ValneVio.LEDNET3.LEC3Structs.BLConfig3.ProductType productType, byte[] mac, byte[] hwVers, byte[] date)
        {
            LEC3Structs.BLConfigFull blConfig = new LEC3Structs.BLConfigFull();

            blConfig.Fill(productType, mac, this.SerialNumber, hwVers, date, this.private_key.GetKey(), this.masterActivationKey);


            return blConfig.GetByteArray();
        }

        /// <summary>
        /// Packs a 32-byte message: the 16-byte key at offset 0 and the 16-byte IV at offset 16.
        /// Longer arrays throw in CopyTo.
        /// </summary>
        public void SendAESKey(Ethernet.SoltetixAsyncTCPSocket tcpSocket, byte[] key, byte[] iv)
        {
            byte[] message = new byte[32];
            key.CopyTo(message, 0);
            iv.CopyTo(message, 16);
            var cmd = CryptOverRSA(message);
            SendTcpCmd(tcpSocket, (uint)TCPCommand.Commands.LEC3SendAESKey, cmd);

        }

        /// <summary>
        /// Packs a 48-byte message: the 32-byte key at 0, the 12-byte nonce at 32 and the
        /// little-endian counter at 44.
        /// </summary>
        public void SendChaChaKey(Ethernet.SoltetixAsyncTCPSocket tcpSocket, byte[] key, byte[] nonce, uint counter)
        {
            byte[] message = new byte[48];
            key.CopyTo(message, 0);
            nonce.CopyTo(message, 32);
            BitConverter.GetBytes(counter).CopyTo(message, 44);
            var cmd = CryptOverRSA(message);
            SendTcpCmd(tcpSocket, (uint)TCPCommand.Commands.LEC3SendChachaKey, cmd);
        }

        /// <summary>
        /// Same 48-byte layout as SendChaChaKey, but returns the framed command instead of sending
        /// it.
        /// </summary>
        public byte[] GetChaChaKeyCmd(byte[] key, byte[] nonce, uint counter)
        {
            byte[] message = new byte[48];
            key.CopyTo(message, 0);
            nonce.CopyTo(message, 32);
            BitConverter.GetBytes(counter).CopyTo(message, 44);
            var cmd = CryptOverRSA(message);
            return CreateTCPCmd((uint)TCPCommand.Commands.LEC3SendChachaKey, cmd);
        }

        /// <summary>
        /// Encrypts with the public key using PKCS#1 v1.5 padding (fOAEP false). Input longer than
        /// one block is split, and the encrypted blocks are joined in order.
        /// </summary>
        public byte[] CryptOverRSA(byte[] data)
        {
            var publicKeyRSA = new RSACryptoServiceProvider
            {
                PersistKeyInCsp = false
            };
            publicKeyRSA.LoadPublicKeyDER(this.public_key.GetKey());
            int position;
            int chunk;
            // This is the PKCS#1 v1.5 limit of key bytes minus 11. For a 2048-bit key:
            // (2048-384)/8+37 = 245 = 256-11.
            int maxChunkSize = ((publicKeyRSA.KeySize - 384) / 8) + 37;

            // At exactly maxChunkSize the loop below runs once, giving the same single block.
            if (data.Length < maxChunkSize)
            {
                return publicKeyRSA.Encrypt(data, false);
            }

            position = 0;
            var cipherData = new Performance.ByteArray();

            // Each chunk encrypts to a full key-size block, 256 bytes for 2048 bits. So 300 bytes
            // of input become 512 bytes: chunks of 245 and 55.
            while (position < data.Length)
            {
                // calculate remaining data in message
                chunk = data.Length - position;
                // if remaining data is too large only take its part which fits in buf
                if (chunk > maxChunkSize)
                {
                    chunk = maxChunkSize;
                }
                // copy data into buffer
                byte[] dataCycle = new byte[chunk];
                Array.Copy(data, position, dataCycle, 0, chunk);
                var encryptedData = publicKeyRSA.Encrypt(dataCycle, false);
                cipherData.Append(encryptedData);
                position += chunk; // move position in message ahead
            }
            return cipherData.ToArray();
        }

        /// <summary>
        /// Decrypts only one RSA block. Output from multi-block CryptOverRSA has to be split into
        /// key-size pieces first.
        /// </summary>
        public byte[] DecryptOverRSA(byte[] data)
        {
            var rsa = new RSACryptoServiceProvider
            {
                PersistKeyInCsp = false
            };
            rsa.LoadPrivateKeyDER(this.private_key.GetKey());
            return rsa.Decrypt(data, false);
        }

        /// <summary>
        /// A missing node gives a null from SelectSingleNode, and reading InnerText then throws.
        /// The master key is read only in private mode.
        /// </summary>
        public void LoadFromXML(XmlNode device, bool isPrivate = false)
        {
            byte[] keys;

            var serialNumberNode = device.SelectSingleNode(StringLib.LEC3Key_SerialNumber);
            this.serialNumber = StringToByteArr(serialNumberNode.InnerText);

            if (isPrivate)
            {
                var privatekeyNode = device.SelectSingleNode(StringLib.LEC3Key_private_key);
                this.private_key.FromString(privatekeyNode.InnerText, false);
                this.bIsPrivate = true;

                keys = StringToByteArr(device.SelectSingleNode(StringLib.LEC3Key_MasterKey).InnerText);
                // The master key must be exactly 256 bytes, matching the buffer that Generate
                // fills.
                if (keys.Length == this.masterActivationKey.Length)
                    this.masterActivationKey = keys;
                else
                    throw new Exception(StringLib.Exception_BadMasterActivationKeyLength);
            }

            var publickeyNode = device.SelectSingleNode(StringLib.LEC3Key_public_key);
            this.public_key.FromString(publickeyNode.InnerText, false);

            var idNode = device.SelectSingleNode(StringLib.LEC3Key_Id);
            this.id = idNode.InnerText;
        }

        /// <summary>
        /// The master key is written even in public mode, although LoadFromXML reads it back only
        /// in private mode. Write errors are only printed.
        /// </summary>
        public void SaveToXML(XmlWriter xmlWriter, bool isPrivate)
        {
            try
            {
                xmlWriter.WriteElementString(
                    StringLib.LEC3Key_SerialNumber, ByteArrToString(this.serialNumber));
                if (isPrivate)
                {
                    xmlWriter.WriteElementString(
                        StringLib.LEC3Key_private_key, this.private_key.ToString());
                }
                xmlWriter.WriteElementString(
                    StringLib.LEC3Key_public_key, this.public_key.ToString());
                xmlWriter.WriteElementString(
                    StringLib.LEC3Key_Id, this.id);
                xmlWriter.WriteElementString(
                    StringLib.LEC3Key_MasterKey, ByteArrToString(this.masterActivationKey));
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Record layout: 4-byte "GKEY", 4-byte serial, 4-byte key length, then the DER key. All
        /// values are little-endian. A 294-byte key gives 306 bytes.
        /// </summary>
        public byte[] SavePublicToBinary()
        {
            var output = new MemoryStream();
            var writer = output;
            byte[] buff = BitConverter.GetBytes(KeyHeader);
            writer.Write(buff, 0, buff.Length);
            buff = BitConverter.GetBytes(SerialNumberUInt32);
            writer.Write(buff, 0, buff.Length);
            var key = public_key.GetKey();
            buff = BitConverter.GetBytes(key.Length);
            writer.Write(buff, 0, buff.Length);
            writer.Write(key, 0, key.Length);
            return output.ToArray();
        }
        /// <summary>
        /// Reverse of SavePublicToBinary. A short buffer ends in a read exception, or ReadBytes
        /// returns fewer key bytes than dataSize.
        /// </summary>
        public void LoadPublicFromBinary(byte[] data)
        {
            var reader = new BinaryReader(new MemoryStream(data));
            if (reader.ReadUInt32() != KeyHeader)
                throw new Exception(StringLib.Exception_BadFileHeader);
            // Overwrites only the first four serial bytes and leaves the other two as they were.
            BitConverter.GetBytes(reader.ReadUInt32()).CopyTo(this.serialNumber, 0);

            uint dataSize = reader.ReadUInt32();
            var key = reader.ReadBytes((int)dataSize);
            public_key.SetKey(key);
        }

        #region Serialize Helpers
        /// <summary>
        /// Two uppercase hex digits per byte: {0x0A, 0xFF} becomes "0AFF".
        /// </summary>
        private static string ByteArrToString(byte[] arr)
        {
            var stringBuilder = new System.Text.StringBuilder(arr.Length * 2);
            foreach (byte b in arr)
                stringBuilder.AppendFormat("{0:X2}", b);
            return stringBuilder.ToString();
        }

        private static byte[] StringToByteArr(String hex)
        {
            int numberChars = hex.Length;
            byte[] arr = new byte[numberChars / 2];
            for (int i = 0; i < numberChars; i += 2)
                arr[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return arr;
        }
        #endregion

        #region TCPCommands
        void SendTcpCmd(Ethernet.SoltetixAsyncTCPSocket socket, uint commandType, byte[] data)
        {
            try
            {
                // Frame layout: the 4-byte ASCII command header, then the command type and the
                // data length as little-endian UInt32, then the data. So 245 data bytes make a
                // 257-byte frame. A header longer than 4 characters overruns into the type field
                // or throws.
                byte[] cmdData = new byte[4 + 4 + 4 + data.Length];
                System.Text.Encoding.ASCII.GetBytes(StringLib.CommandHeader).CopyTo(cmdData, 0);

                BitConverter.GetBytes(commandType).CopyTo(cmdData, 4);
                BitConverter.GetBytes(data.Length).CopyTo(cmdData, 8);
                data.CopyTo(cmdData, 12);
                socket.Send(cmdData, 0);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds the same frame as SendTcpCmd but returns it, and exceptions propagate.
        /// </summary>
        byte[] CreateTCPCmd(uint commandType, byte[] data)
        {
            byte[] cmdData = new byte[4 + 4 + 4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(StringLib.CommandHeader).CopyTo(cmdData, 0);

            BitConverter.GetBytes(commandType).CopyTo(cmdData, 4);
            BitConverter.GetBytes(data.Length).CopyTo(cmdData, 8);
            data.CopyTo(cmdData, 12);
            return cmdData;
        }
        #endregion
    }

}

namespace ValneVio.LEDNET3.LEC3Keys
{
    /// <summary>
    /// Holds keys for a contiguous serial range starting at firstSerial. Index i belongs to serial
    /// firstSerial + i.
    /// </summary>
    public class LEC3KeyDatabase
    {
        /// <summary>
        /// Written little-endian, so the file begins with "KEYS".
        /// </summary>
        public const UInt32 DatabaseHeader = 0x5359454B; // "KEYS"
        private LEC3Key[] keyDatabase;
        public LEC3Key[] KeyDatabase
        {
            get { return keyDatabase; }
            set { keyDatabase = value; }
        }
        private UInt32 KeysCount = 10000;
        private UInt32 firstSerial = 3000;

        /// <summary>
        /// serialNo here is a 1-based position in the offset table, not the device serial number.
        /// Serial 0 wraps to 0xFFFFFFFF after the subtraction and is rejected.
        /// </summary>
        public static LEC3Key LoadKeyFromBinary(System.IO.Stream s, UInt32 serialNo)
        {
            s.Seek(0, SeekOrigin.Begin);
            BinaryReader reader = new BinaryReader(s);
            if (reader.ReadUInt32() != DatabaseHeader)
                throw new Exception(StringLib.Exception_BadFileHeader);
            UInt32 cnt = reader.ReadUInt32();
            if(serialNo < 0 || cnt <= serialNo - 1)
                throw new Exception(StringLib.Exception_SerialSpecifiedIsOutOfScopeOfLoadedKeys + serialNo.ToString());
           UInt32 keyIndx = serialNo - 1;
            // The reader is already past the 8-byte header, so entry k starts at 8 + k*8.
            reader.BaseStream.Seek(keyIndx * 4 * 2, SeekOrigin.Current);
            UInt32 offset = reader.ReadUInt32();
            UInt32 size = reader.ReadUInt32();
            // Offsets are absolute positions in the stream. This only works if the database was
            // saved from position 0.
            reader.BaseStream.Seek(offset, SeekOrigin.Begin);
            byte[] keyData = reader.ReadBytes((int)size);
            LEC3Key key = new LEC3Key();
            key.LoadPublicFromBinary(keyData);
            return key;
        }

        /// <summary>
        /// Generation is slow for large counts because each key is a fresh RSA pair. A failure
        /// stops the loop and leaves later entries null.
        /// </summary>
        public void GenerateDatabase(UInt32 start = 3000, UInt32 count = 10000, UInt32 keyLength = 2048)
        {
            try
            {
                KeysCount = count;
                keyDatabase = new LEC3Key[KeysCount];
                firstSerial = start;
                for (UInt32 i = 0; i < KeysCount; i++)
                {
                    keyDatabase[i] = new LEC3Key();
                    keyDatabase[i].Generate((UInt32)(start + i), keyLength);
                    Console.WriteLine(StringLib.LEC3KeyDatabase_GeneratingKeyNoX, i);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public LEC3Key GetKeyForSerial(UInt32 sn)
        {
            try
            {
                // A serial below firstSerial wraps around to a large index and so returns null
                // rather than throwing.
                UInt32 indx = sn - firstSerial;
                if(indx > KeysCount - 1)
                    return null;
                return keyDatabase[indx];
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// A positive numOfKeysToLoad stops after that many devices. The rest of the array stays
        /// null, even though KeysCount counts every device. Zero or a negative value loads all
        /// devices.
        /// </summary>
        public bool LoadFromXML(String fileURL, bool isPrivate = false, int numOfKeysToLoad = 1000)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileURL);
                XmlNode documentNode = doc.SelectSingleNode(StringLib.XML_doument);
                // firstSerial is overwritten before parsing is known to succeed, so it can change
                // even when this returns false.
                if(!UInt32.TryParse(documentNode.Attributes[StringLib.XML_firstSerial].InnerText, out firstSerial))
                    return false;
                XmlNodeList allDeviceNodes = documentNode.SelectNodes(StringLib.XML_Device);
                KeysCount = (UInt32)allDeviceNodes.Count;
                if (keyDatabase != null)
                    keyDatabase = null;

                keyDatabase = new LEC3Key[KeysCount];
                for (int i = 0; i < KeysCount; i++)
                {
                    if (numOfKeysToLoad > 0)
                        if (i == numOfKeysToLoad)
                            break;
                    keyDatabase[i] = new LEC3Key();
                    keyDatabase[i].LoadFromXML(allDeviceNodes.Item(i), isPrivate);
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            return true;
        }
        public bool SaveToXML(string fileURL, bool isPrivate = false)
        {
            try
            {
                // Every array entry must be non-null. A null entry throws, the exception is
                // caught, the method returns false, and the file is left truncated.
                using (XmlWriter xmlWriter = XmlWriter.Create(fileURL))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement(StringLib.XML_doument);
                    xmlWriter.WriteAttributeString(StringLib.XML_firstSerial, firstSerial.ToString());
                    foreach (LEC3Key key in keyDatabase)
                    {
                        xmlWriter.WriteStartElement(StringLib.XML_Device);
                        key.SaveToXML(xmlWriter, isPrivate);
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Saving public part of database, procices discards private part of the key files
        /// </summary>
        public void SaveBinaryPublicDB(System.IO.Stream s)
        {
            byte[] buff;
            var startPos = s.Position;
            //save header "KEYS" and keySize - 8 bytes
            buff = BitConverter.GetBytes(DatabaseHeader);
            s.Write(buff, 0, buff.Length);
            buff = BitConverter.GetBytes((UInt32)keyDatabase.Length);
            s.Write(buff, 0, buff.Length);
            //reserve space for offset and size of key files - size too keySize * 2 * 4 bytes
            buff = new byte[2 * 4];
            for (int i = 0; i < keyDatabase.Length; i++)
                s.Write(buff, 0, buff.Length);

            //saves public part of all key files
            var offSizeList = new List<UInt32>();
            for (int i = 0; i < keyDatabase.Length; i++)
            {
                var keyBuff = keyDatabase[i].SavePublicToBinary();
                offSizeList.Add((UInt32)s.Position);
                offSizeList.Add((UInt32)keyBuff.Length);
                s.Write(keyBuff, 0, keyBuff.Length);
            }

            // Back-fills the table. The stream must be seekable, and it is left positioned at the
            // end of the table, not at the end of the file.
            s.Seek(startPos + 8, SeekOrigin.Begin);
            for (int i = 0; i < 2 * keyDatabase.Length; i++)
            {
                buff = BitConverter.GetBytes(offSizeList[i]);
                s.Write(buff, 0, buff.Length);
            }
        }

        /// <summary>
        /// Reads records one after another and uses only the size entries. This relies on the
        /// records being contiguous right after the table, as SaveBinaryPublicDB writes them.
        /// </summary>
        public void LoadBinaryPublicDB(System.IO.Stream s)
        {
            BinaryReader reader = new BinaryReader(s);
            if (reader.ReadUInt32() != DatabaseHeader)
                throw new Exception(StringLib.Exception_BadFileHeader);
            UInt32 size = reader.ReadUInt32();

            UInt32[] offSizes = new UInt32[2 * size];
            for (int i = 0; i < 2 * size; i++)
                offSizes[i] = reader.ReadUInt32();

            keyDatabase = new LEC3Key[size];
            for (int i = 0; i < size; i++)
            {
                int keySize = (int)offSizes[2 * i + 1];
                var keyBuff = reader.ReadBytes(keySize);
                // A truncated stream shows up as an empty read once the data runs out.
                if (keyBuff.Length == 0)
                    throw new Exception(StringLib.Exception_CorruptedFile);
                keyDatabase[i] = new LEC3Key();
                keyDatabase[i].LoadPublicFromBinary(keyBuff);
            }
        }
    }
}
