/*
 * Defines the binary layouts exchanged with LEC3 devices and written into files. Each struct uses
 * Pack = 1, so fields lie back to back with no padding and their declared order is their byte
 * order. LEC3Cmd prefixes every command buffer, and BLConfig3 is embedded in LEC3Config. The
 * pixel-count code marshals SpecialSettings, prepends a DataReadyToCrypt header and encrypts the
 * result. Arrays marked ByValArray are marshaled inline at their SizeConst length, so changing a
 * SizeConst or reordering fields changes the layout the other side reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using ValneVio.SystemUtils;
namespace ValneVio.LEDNET3
{
    /// <summary>
    /// Only a container for the nested structs and the enum; it holds no state of its own.
    /// </summary>
    public class LEC3Structs
    {
        public LEC3Structs()
        {
        }

        /// <summary>
        /// Marshaled layout: version 2 + mac 6 + serial 6 + hwVersion 2 + date 4 + productType 2 +
        /// reserved 10 = 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLConfig3
        {
            public const UInt16 CurrentVersion = 256;    // BL_FIRMWARE_VERSION + BL_CONFIG_VERSION

            /// <summary>
            /// Stored as its numeric value in productType, counting from None = 0 in declaration
            /// order, so inserting a member shifts the numbers of all later ones.
            /// </summary>
            public enum ProductType
            {
                None,
                LEC3,
                SPIMatrix,
                Reactivo,
            }

            public UInt16 version;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public Byte[] mac;            // 6byte
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public Byte[] serial;         // serial number - usually used on 4 byte

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] hwVersion;      // hw version - mayor.minor ... 0.1
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] date;           // production date year16.month8.day8
            public UInt16 productType;     // product type. LEC3/RDM
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public Byte[] reserved;
            /// <summary>
            /// Fills placeholder values; the serial is all zeros, so SerialNumber returns 0 rather
            /// than -1 for a struct set up this way.
            /// </summary>
            public void Init(ProductType productType)
            {
                version = CurrentVersion;
                this.productType = (UInt16)productType;

                mac = new byte[6];
                // Byte i * 17 gives 0x00, 0x11, ... 0x55, which ToString shows as
                // 00:11:22:33:44:55.
                for (Byte i = 0; i < 6; i++)
                    mac[i] = (Byte)(i * 17);

                serial = new byte[6];
                serial[0] = 0;
                serial[1] = 0;
                serial[2] = 0;
                serial[3] = 0;
                serial[4] = 0;
                serial[5] = 0;

                hwVersion = new byte[2];
                hwVersion[0] = 0;
                hwVersion[1] = 1;     // this is how to access

                date = new byte[4];
                date[0] = 1;
                date[1] = 2;
                date[2] = 3;
                date[3] = 4;
                reserved = new byte[14];
                for (Byte i = 0; i < 14; i++)
                    reserved[i] = 0;
            }
            public override string ToString()
            {
                string macStr = String.Empty;
                // The MAC is built as six uppercase hex pairs with a colon between pairs and none
                // after the last.
                for (int i = 0; i < 6; i++)
                {
                    macStr += mac[i].ToString("X2");
                    if (i < 5)
                        macStr += ":";
                }
                int i3;
                string serialNumberStr = string.Empty;
                uint serialNumberNum = 0;
                for (i3 = 0; i3 < 6; i3++)
                    serialNumberNum |= (UInt32)(this.serial[i3] << (8 * i3));
                serialNumberStr = serialNumberNum.ToString();

                // The first two bytes print as single numbers and the last two form a
                // little-endian 16-bit value, e.g. the bytes 1, 2, 3, 4 set by Init give
                // "1-2-1027".
                String dateStr = date[0].ToString() + '-' + date[1].ToString() + '-' + ((date[2] + (date[3] << 8)).ToString());

                return string.Format("MAC:{0}, S/N:{1}, HW:v{2}.{3} , Date {4}", macStr, serialNumberStr, hwVersion[1], hwVersion[0], dateStr);
            }

            /// <summary>
            /// Each source array is copied into a new array of the fixed length, so a source longer
            /// than that target makes CopyTo throw and a shorter one leaves zero bytes at the end.
            /// </summary>
            public void Fill(ProductType productType, byte[] mac, byte[] serial, byte[] hwVers, byte[] date)
            {
                version = CurrentVersion;
                this.productType = (UInt16)productType;

                this.mac = new byte[6];
                mac.CopyTo(this.mac, 0);

                this.serial = new byte[6];
                serial.CopyTo(this.serial, 0);

                hwVersion = new byte[2];
                hwVers.CopyTo(hwVersion, 0);

                this.date = new byte[4];
                date.CopyTo(this.date, 0);

                reserved = new byte[14];
                Array.Clear(reserved, 0, reserved.Length);
            }

            /// <summary>
            /// If serial not exist it is -1
            /// </summary>
            public int SerialNumber
            {
                get
                {
                    bool serialExist = false;
                    int serialNumber = 0;
                    // Bytes are combined little-endian, e.g. serial {0x39, 0x30, 0, 0, 0, 0} gives
                    // 0x3039 = 12345; -1 is returned only when every byte is 255.
                    for (int i = 0; i < serial.Length; i++)
                    {
                        serialNumber += serial[i] << (8 * i);
                        if (serial[i] != 255)
                            serialExist = true;
                    }
                    if (serialExist)
                        return serialNumber;
                    else
                        return -1;
                }
            }

            public uint GetSize()
            {
                // Adds up the current lengths of the five arrays as they are held in this
                // instance.
                return (uint)(mac.Length + serial.Length + hwVersion.Length + date.Length + reserved.Length);
            }
            public byte[] GetByteArray()
            {
                int size = (int)GetSize();
                byte[] result = new byte[size];

                // The buffer is at least the marshaled struct size so StructureToPtr has room for
                // the whole struct, though only the first GetSize bytes are copied out.
                IntPtr tempPtr = Marshal.AllocHGlobal(Math.Max(size, Marshal.SizeOf(typeof(BLConfig3))));
                Marshal.StructureToPtr(this, tempPtr, true);
                Marshal.Copy(tempPtr, result, 0, size);
                Marshal.FreeHGlobal(tempPtr);

                return result;
            }
        };

        /// <summary>
        /// Serialized by hand in GetByteArray rather than by the marshaler: the embedded service
        /// record, derSize, a key buffer of KeyLength bytes and the master activation key.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLConfigFull
        {
            public const UInt32 KeyLength = 2048;
            public const UInt32 MasterActivationLength = 256;

            BLConfig3 blService;      // eeprom service data
            public UInt16 derSize;        // der size
            /// <summary>
            /// Zero-filled buffer of KeyLength bytes holding the DER private key at its start;
            /// derSize records how many of its bytes are used.
            /// </summary>
            byte[] key;                 // key (private)
            byte[] masterActivationKey;
            /// <summary>
            /// Must run, or Fill must, before GetSize or GetByteArray, since both read the array
            /// lengths.
            /// </summary>
            public void Init(BLConfig3.ProductType productType)
            {
                blService.Init(productType);
                derSize = 0;
                key = new byte[KeyLength];
                for (int i = 0; i < KeyLength; i++)
                    key[i] = 0;
                masterActivationKey = new byte[MasterActivationLength];
            }
            /// <summary>
            /// derPrivate must not be longer than KeyLength or CopyTo throws; the
            /// masterActivationKey array itself is stored, not a copy.
            /// </summary>
            public void Fill(BLConfig3.ProductType productType, byte[] mac, byte[] serial, byte[] hwVers, byte[] date,byte[] derPrivate, byte[] masterActivationKey)
            {
                blService.Fill(productType,mac, serial, hwVers, date);
                key = new byte[KeyLength];
                for (int i = 0; i < KeyLength; i++)
                    key[i] = 0;
                derSize = (UInt16)derPrivate.Length;
                derPrivate.CopyTo(key, 0);
                this.masterActivationKey = masterActivationKey;
            }
            public uint GetSize()
            {
                return (UInt32)(blService.GetSize() + 2 + key.Length + masterActivationKey.Length);
            }
            /// <summary>
            /// Output order: service bytes, then 2 bytes of derSize in the machine's byte order
            /// through BitConverter, then the full key buffer, then the master key; offset advances
            /// by each part's length so the parts sit back to back.
            /// </summary>
            public byte[] GetByteArray()
            {
                byte[] bytes = new byte[this.GetSize()];

                UInt32 offset = 0;
                byte[] temp = blService.GetByteArray();
                temp.CopyTo(bytes, offset);
                offset += (UInt32)temp.Length;

                byte[] tempArr = System.BitConverter.GetBytes(derSize);
                tempArr.CopyTo(bytes, offset);
                offset += 2;

                key.CopyTo(bytes, offset);
                offset += (UInt32)key.Length;

                masterActivationKey.CopyTo(bytes, offset);
                offset += (UInt32)masterActivationKey.Length;

                return bytes;
            }
        };


        #region Fileheader

        /// <summary>
        /// Layout: five UInt32 fields of 4 bytes, settings of 2 bytes and ReservedSize 10 bytes =
        /// 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct CryptedDataHeader
        {
            public const UInt32 CRPTHeaderIdentifier = 0x54505243; // "CRPT"
            public const int ReservedSize = 10;

            [Flags]
            public enum DataProperties
            {
                None = 0x0000,
                Compressed = 0x0001,        // data are compressed
                Crypted = 0x0002,           // data are crypted (RSA)
            }

            // header data
            public UInt32 header;               // "CRPT"
            // CRC32 CheckSum of data
            public UInt32 dataChecksum;
            // size of data during crypting (can be larger then original data)
            public UInt32 cryptedSize;
            // size of compressed data (no header, not crypted)
            public UInt32 compressedSize;
            // raw data size (size of data before compressing and RSA crypt)
            public UInt32 rawSize;
            // settings of data
            public UInt16 settings;
            // reserved
            public fixed byte reserved[ReservedSize];

            #region Init
            /// <summary>
            /// Writes the identifier so IsHeaderOk holds, and stores properties as their flag bits,
            /// e.g. Compressed | Crypted becomes settings = 3.
            /// </summary>
            public unsafe void Init(UInt32 dataChecksum, UInt32 cryptedSize, UInt32 compressedSize, UInt32 decompressedSize, DataProperties properties)
            {
                header = CRPTHeaderIdentifier;
                this.dataChecksum = dataChecksum;
                this.cryptedSize = cryptedSize;
                this.compressedSize = compressedSize;
                this.rawSize = decompressedSize;
                this.settings = (UInt16)properties;
                // A fixed buffer has to be pinned through a pointer before its bytes can be
                // written here.
                fixed (byte* pByte = reserved)
                {
                    for (int idx = 0; idx < ReservedSize; idx++)
                        pByte[idx] = 0;
                }
            }
            #endregion


            #region Usefull properties
            /// <summary>
            /// Check header for right Header TAG
            /// </summary>
            public bool IsHeaderOk
            {
                get { return (header == CRPTHeaderIdentifier); }    // check header tag ... must be this
            }
            /// <summary>
            /// returns if data in data1 are compressed
            /// </summary>
            public bool IsCompressed
            {
                // Tests a single bit, so a header with both flags set reports true for both
                // IsCompressed and IsCrypted.
                get { return (Settings & DataProperties.Compressed) != 0; }
            }
            /// <summary>
            /// returns if data in data1 are crypted
            /// </summary>
            public bool IsCrypted
            {
                get { return (Settings & DataProperties.Crypted) != 0; }
            }
            /// <summary>
            /// Informations what is done with data (Crypt, Compressed)
            /// </summary>
            public DataProperties Settings
            {
                get { return (DataProperties)settings; }
            }
            #endregion
        }

        #endregion

        
        /// <summary>
        /// distributor frame header in RGBWstrip data
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct DistributorRGBWHeader
        {
            /// <summary>
            /// Layout: 4 + 2 + 4 + 2 + 20 reserved = 32 bytes.
            /// </summary>
            public const UInt32 DistrHeader = 0x5349444C;    // distributor header identifier
            public const int ReservedSize = 20;

            public UInt32 header;               // 4bytes
            public UInt16 distrIndex;           // 2bytes
            public UInt32 dataSize;             // 4 bytes
            public UInt16 stripCount;           // 2 bytes
            public fixed byte reserved[ReservedSize];   // add some padding
            #region Init
            public unsafe void Init(UInt16 distrIndex, UInt32 dataSize, UInt16 stripCount)
            {
                header = DistrHeader;
                this.distrIndex = distrIndex;
                this.dataSize = dataSize;
                this.stripCount = stripCount;
                fixed (byte* pByte = reserved)
                {
                    for (int idx = 0; idx < ReservedSize; idx++)
                        pByte[idx] = 0;
                }
            }
            #endregion
        };
        /// <summary>
        /// Data about one strip in data1
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct StripRGBWHeader
        {
            /// <summary>
            /// Layout: 4 + 2 + 4 + 2 + 2 + 2 + 16 reserved = 32 bytes.
            /// </summary>
            public const UInt32 StripHeader = 0x5253544C;       // strip header identifier
            public const int ReservedSize = 16;

            public UInt32 header;                               // 4bytes
            public UInt16 stripIndex;                           // 2byte index
            public UInt32 dataSize;                             // size of data 
            public UInt16 stripType;                            // type of strip lenght,topology, pixel_count and type
            public UInt16 ledCount;                            // number of leds of strip
            public UInt16 hwBrightness;                         // HW brightness
            public fixed byte reserved[ReservedSize];
            #region Init
            public unsafe void Init(UInt16 stripIndex, UInt32 dataSize, UInt16 stripType, UInt16 ledCount, UInt16 hwBrightness)
            {
                header = StripRGBWHeader.StripHeader;
                this.stripIndex = stripIndex;
                this.dataSize = dataSize;
                this.stripType = stripType;
                this.ledCount = ledCount;
                this.hwBrightness = hwBrightness;
                fixed (byte* pByte = reserved)
                {
                    for (int idx = 0; idx < ReservedSize; idx++)
                        pByte[idx] = 0;
                }
            }
            #endregion
        };

        /// <summary>
        /// RAW item data, used for autoNegotiation about number of pixels
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DataReadyToCrypt
        {
            /// <summary>
            /// The pixel-count code fills this from the uncompressed SpecialSettings bytes and
            /// places this 12-byte header in front of the compressed bytes before the RSA step.
            /// </summary>
            public uint checksum;       // checksum of compressed data
            public uint comressedSize;  // size of compressed data
            public uint rawSize;        // size of source data

        };

        /// <summary>
        /// Three UInt32 fields make a 12-byte header; LEC3StaticCmd.CmdType relies on cmd being the
        /// second of them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3Cmd       // 2. header of command.. for one command to generate
        {
            public const UInt32 LEDNETHeader = 0x4E45444C;     // command header identifier

            public UInt32 header;
            public UInt32 cmd;
            public UInt32 dataSize;

            /// <summary>
            /// The header parameter defaults to LEDNETHeader, so HeaderIsCorrect holds unless a
            /// different identifier is passed.
            /// </summary>
            public void Init(UInt32 cmd, UInt32 dataSize, UInt32 header = LEDNETHeader)
            {
                this.header = header;
                this.cmd = cmd;
                this.dataSize = dataSize;
            }

            public bool HeaderIsCorrect
            {
                get
                {
                    return header == LEDNETHeader;
                }
            }

            /// <summary>
            /// The header followed by the payload, laid out as LEC3StaticCmd.InitAndCopyDataFrom
            /// writes it.
            /// </summary>
            public static unsafe byte[] CreateCommand(UInt32 cmd, byte[] data)
            {
                // E.g. a 5-byte payload gives a 17-byte array whose dataSize field is 5 and whose
                // payload starts at offset 12.
                byte[] raw = new byte[sizeof(LEC3Cmd) + data.Length];
                fixed (byte* rawPtr = raw)
                    ((LEC3Cmd*)rawPtr)->Init(cmd, (UInt32)data.Length);
                Buffer.BlockCopy(data, 0, raw, sizeof(LEC3Cmd), data.Length);
                return raw;
            }
        }

        /// <summary>
        /// Layout: 1 + 1 + 2 + the 32-byte BLConfig3 = 36 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3Config
        {
            public byte firmwareVersionHigh;    // firmware version highbyte
            public byte firmwareVersionLow;     // firmware version lowbyte
            public UInt16 maxBufferSize;        // Maximal size of tcp buffer on device
            public BLConfig3 blConfig;          // service config (mac, serial number, hw version, compilation date, productType(LEC3, RDM)
            public override string ToString()
            {
                // Both version bytes print as plain numbers, e.g. high 1 and low 4 gives "FW
                // Version 1.4".
                return string.Format("FW Version {0}.{1}, MaxTxBufferSize {2}b ", this.firmwareVersionHigh, this.firmwareVersionLow, this.maxBufferSize) + this.blConfig.ToString();
            }
        }

        /// <summary>
        /// Layout: 3 UInt32 = 12, 3 UInt16 = 6, then mac 6, date 4 and reserved 24 = 52 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3BroadcastReply
        {
            public UInt32 ipv4;
            public UInt32 ipv4Mask;
            public UInt32 deviceSerial;
            public UInt16 masterSlave;
            public UInt16 hardwareVersion;
            public UInt16 firmwareVersion;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public Byte[] mac;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] date;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public Byte[] reserved;

            public string MAC
            {
                get
                {
                    StringBuilder sb = new StringBuilder();

                    for (int i = 0; i < mac.Length; i++)
                    {
                        // Joined with dots, not colons, and the loop breaks before appending a dot
                        // after the last byte.
                        sb.Append(mac[i].ToString("X2"));
                        if (i == mac.Length - 1)
                            break;
                        sb.Append('.');
                    }
                    return sb.ToString();
                }
            }

            public DateTime ProductionDate
            {
                get
                {
                    // Year is 2000 plus the little-endian value of date[0] and date[1], month is
                    // date[2] and day date[3]; a zero or out-of-range month or day makes the
                    // DateTime constructor throw ArgumentOutOfRangeException.
                    return new DateTime(2000 + (date[0] + (date[1] << 8)), date[2], date[3]);
                }
            }
            public override string ToString()
            {
                return "ipv4" + (this.ipv4 & 0xFF).ToString() + "." + ((this.ipv4 >> 8) & 0xFF).ToString() + "." + ((this.ipv4 >> 16) & 0xFF).ToString() + "." + ((this.ipv4 >> 24) & 0xFF).ToString() + " Serial:" + this.deviceSerial.ToString() + " Master:" + this.masterSlave.ToString() + " HW:" + (this.hardwareVersion >> 8) + "." + (this.hardwareVersion & 0xFF) + " FW:" + (this.firmwareVersion >> 8) + "." + (this.firmwareVersion & 0xFF) + " MAC";
            }
        }

        /// <summary>
        /// info about container for new settings - only pixel count now
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SpecialSettings
        {
            /// <summary>
            /// Layout: version 2 + masterData 256 + ledCount 2 + reserved 62 = 322 bytes.
            /// </summary>
            public UInt16 version;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public Byte[] masterData;     // master secret key stored on device for identification
            public UInt16 ledCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 62)]
            public Byte[] reserved;

            /// <summary>
            /// Sets version to BLConfig3.CurrentVersion, shared with the bootloader config.
            /// </summary>
            public void Init(UInt16 ledCount, byte[] masterData)
            {
                this.version = BLConfig3.CurrentVersion;
                this.ledCount = (ushort)ledCount;
                this.masterData = new byte[256];
                // masterData longer than 256 bytes makes CopyTo throw; a shorter one leaves the
                // rest zero.
                masterData.CopyTo(this.masterData, 0);
                this.reserved = new byte[62];
            }
        }

        /// <summary>
        /// distributor header in single STRIP command data (In command added to strip data)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DistributorHeader
        {
            /// <summary>
            /// A 6-byte header of three UInt16 fields.
            /// </summary>
            public UInt16 distrIndex;           // 2bytes
            public UInt16 dataSize;             // 2 bytes
            public UInt16 stripCount;           // 2 bytes
        };

        /// <summary>
        /// A 2-byte layout; FrameRGBWHeader has the same single field and size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FrameHeader
        {
            public UInt16 numOfDistributors;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FrameRGBWHeader
        {
            public UInt16 numOfDistributors;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GetFileInfo
        {
            public UInt32 fileSize;
        };
        /// <summary>
        /// 4 bytes: version then the UDP port, both UInt16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LEC3UDPConfig
        {
            public UInt16 version;
            public UInt16 udpPort;
        };

        /// <summary>
        /// 6 bytes; the same three values as StripRGBWHeader but in a different order and without
        /// its identifier or reserved bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StripHeader
        {
            public UInt16 stripType;            // strip type
            public UInt16 stripIndex;           // strip index
            public UInt16 numOfLEDs;            // pixel count of this strip
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UploadAnyFile
        {
            /// <summary>
            /// A fixed 12-element name field followed by the UInt32 size; the name must fit in 12
            /// characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public Char[] filename;
            public UInt32 fileSize;
        }

        /// <summary>
        /// Values count from Ok = 0 in declaration order; every member except Ok has a Description
        /// text.
        /// </summary>
        public enum UploadError
        {
            Ok,
            [System.ComponentModel.Description("Error")]
            Err,
            [System.ComponentModel.Description("File is too large")]
            FileTooLarge,
            [System.ComponentModel.Description("SD card is not inserted")]
            CardNotInserted,
            [System.ComponentModel.Description("Can't read SD card file system")]
            CantReadFS,
            [System.ComponentModel.Description("Can't open file on SD card")]
            CantOpenFile,
            [System.ComponentModel.Description("Can't read Ethernet data")]
            CantReadEthernetData,
            [System.ComponentModel.Description("Can't write to file")]
            CantWriteToFile
        };
    }
}
