// Stand-in for an Art-Net node (a device), for tests: answers ArtPoll on 127.0.0.1 and records the ArtDmx packets it gets.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Devices
{
    /// <summary>One ArtDmx packet as received: universe (16 bits, low byte first), length and DMX bytes.</summary>
    public sealed class ArtDmxPacket
    {
        public int Universe;
        public int Length;
        public byte[] Data;
    }

    public sealed class ArtNetNodeStandIn : IDisposable
    {
        const ushort OpPoll = 0x2000, OpPollReply = 0x2100, OpDmx = 0x5000;
        const int ReplySize = 239;
        readonly UdpClient udp;
        readonly Thread thread;
        readonly List<ArtDmxPacket> dmx = new List<ArtDmxPacket>();
        volatile bool running = true;

        /// <summary>Serial put in the long name ("Serial #:" and six or more digits).</summary>
        public int Serial { get; set; }
        /// <summary>Output number put in the long name "E131Box_1&lt;output&gt;".</summary>
        public int Output { get; set; } = 1;
        /// <summary>Output universes of the ports (up to 4, sharing net and sub-net).</summary>
        public int[] Universes { get; set; } = { 0 };
        /// <summary>Long name sent as is when set (NULs split it into parts); when null it is
        /// "E131Box_1{Output}\0Serial #:{Serial:D6}". Set e.g. "Unknown node" for a reply the scanner skips.</summary>
        public string LongName { get; set; }
        /// <summary>Port actually bound (useful when 0 was given).</summary>
        public int Port { get; }

        public ArtNetNodeStandIn(int serial, int port = 6454)
        {
            Serial = serial;
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            udp.Client.ReceiveTimeout = 200;
            Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            thread = new Thread(Run) { IsBackground = true, Name = "ArtNetNodeStandIn" };
            thread.Start();
        }

        /// <summary>Waits until at least <paramref name="count"/> ArtDmx packets came (or the timeout
        /// passed) and returns a copy of all received so far.</summary>
        public List<ArtDmxPacket> WaitForDmx(int count, int timeoutMs = 5000)
        {
            return Received.WaitFor(dmx, count, timeoutMs);
        }

        /// <summary>Forgets the packets received so far.</summary>
        public void ClearDmx()
        {
            lock (dmx)
                dmx.Clear();
        }

        void Run()
        {
            while (running)
            {
                byte[] b;
                IPEndPoint from = null;
                try { b = udp.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                if (b.Length < 10 || Encoding.ASCII.GetString(b, 0, 8) != "Art-Net\0")
                    continue;
                ushort op = (ushort)(b[8] | b[9] << 8);
                if (op == OpPoll)
                {
                    var reply = BuildReply();
                    try { udp.Send(reply, reply.Length, from); } catch (SocketException) { }
                }
                else if (op == OpDmx && b.Length >= 18)
                {
                    int len = b[16] << 8 | b[17];
                    var p = new ArtDmxPacket { Universe = b[14] | b[15] << 8, Length = len, Data = new byte[Math.Min(len, b.Length - 18)] };
                    Array.Copy(b, 18, p.Data, 0, p.Data.Length);
                    Received.Add(dmx, p);
                }
            }
        }

        /// <summary>ArtPollReply: ID, opcode, IP, port, net/sub-net, names, port count, port types,
        /// good output, SwOut, bind IP; the rest stays zero.</summary>
        byte[] BuildReply()
        {
            var r = new byte[ReplySize];
            Encoding.ASCII.GetBytes("Art-Net").CopyTo(r, 0);
            r[8] = OpPollReply & 0xFF; r[9] = OpPollReply >> 8;
            var ip = IPAddress.Loopback.GetAddressBytes();
            ip.CopyTo(r, 10);
            r[14] = 6454 & 0xFF; r[15] = 6454 >> 8;
            var u = Universes ?? new int[0];
            int n = Math.Min(u.Length, 4);
            if (n > 0)
            {
                r[18] = (byte)(u[0] >> 8 & 0x7F);
                r[19] = (byte)(u[0] >> 4 & 0x0F);
            }
            Encoding.ASCII.GetBytes("StandIn").CopyTo(r, 26);
            var name = Encoding.ASCII.GetBytes(LongName ?? "E131Box_1" + Output + "\0Serial #:" + Serial.ToString("D6"));
            Array.Copy(name, 0, r, 44, Math.Min(name.Length, 63));
            r[173] = (byte)n;
            for (int i = 0; i < n; i++)
            {
                r[174 + i] = 0x80;              // port can output DMX
                r[182 + i] = 0x80;              // output sends data
                r[190 + i] = (byte)(u[i] & 0x0F);
            }
            ip.CopyTo(r, 207);
            return r;
        }

        public void Dispose()
        {
            running = false;
            udp.Close();
            thread.Join(1000);
        }
    }
}
