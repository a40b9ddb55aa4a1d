using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace ValneVio.ArtNet.Poll
{
    /// <summary>
    /// Art-Net ArtPoll request and ArtPollReply packets, laid out byte for byte as sent on the
    /// wire (same "Art-Net" header as ArtNetOutPacket).
    /// </summary>
    public static class ArtNetPoll
    {
        public const ushort OpPoll = 0x2000;
        public const ushort OpPollReply = 0x2100;

        private static readonly byte[] Id = Encoding.ASCII.GetBytes("Art-Net\0");

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ArtNetPollRequest
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] id;
            public ushort opCode;           // little-endian
            public byte protVerHi;
            public byte protVerLo;
            public byte flags;
            public byte priority;

            public void Init()
            {
                id = (byte[])Id.Clone();
                opCode = OpPoll;
                protVerHi = 0;
                protVerLo = 14;
                flags = 0;
                priority = 0;
            }
        }

        /// <summary>
        /// The reply up to Status2; longer replies carry later fields that are not read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ArtNetPollReply
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] id;
            public ushort opCode;           // little-endian
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ipAddress;
            public ushort port;
            public byte versInfoHi;
            public byte versInfoLo;
            public byte netSwitch;
            public byte subSwitch;
            public byte oemHi;
            public byte oemLo;
            public byte ubeaVersion;
            public byte status1;
            public ushort estaMan;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
            public byte[] shortName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] longName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] nodeReport;
            public byte numPortsHi;
            public byte numPortsLo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] portTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] goodInput;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] goodOutput;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] swIn;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] swOut;
            public byte swVideo;
            public byte swMacro;
            public byte swRemote;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] spare;
            public byte style;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] mac;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] bindIp;
            public byte bindIndex;
            public byte status2;

            public bool IsValid()
            {
                return id != null && Encoding.ASCII.GetString(id) == "Art-Net\0" && opCode == OpPollReply;
            }

            public IPAddress IP => new IPAddress(ipAddress);
            public IPAddress BindIPAddr => new IPAddress(bindIp);
            public string ShortName => ToText(shortName);
            public string LongName => ToText(longName);
            public byte[] LongNameArray => longName;
            public PhysicalAddress MacAddr => new PhysicalAddress(mac);
            public byte[] SwIn => swIn;
            public byte[] SwOut => swOut;

            /// <summary>
            /// 15-bit Port-Address (Net, Sub-Net, SwOut) of each port that can output DMX.
            /// </summary>
            public List<ushort> UsedOutUniverses
            {
                get
                {
                    var universes = new List<ushort>();
                    int ports = System.Math.Min(4, (numPortsHi << 8) | numPortsLo);
                    for (int i = 0; i < ports; i++)
                        if ((portTypes[i] & 0x80) != 0)
                            universes.Add((ushort)(((netSwitch & 0x7F) << 8) | ((subSwitch & 0x0F) << 4) | (swOut[i] & 0x0F)));
                    return universes;
                }
            }

            private static string ToText(byte[] bytes)
            {
                int n = System.Array.IndexOf(bytes, (byte)0);
                return Encoding.ASCII.GetString(bytes, 0, n < 0 ? bytes.Length : n);
            }
        }
    }
}
