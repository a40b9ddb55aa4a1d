/*
 * Discovers Art-Net devices by sending a poll request and gathering replies for a fixed time.
 * Start opens the sending sockets: one per usable network adapter when polling by broadcast, or a
 * single one otherwise. SendRequest sends the same request from each socket, blocks the caller for
 * WaitReplyDuration while reading answers, and keeps the valid ones in Replies. Stop closes the
 * sockets, and Start calls it first, so restarting leaves no old sockets open.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using ValneVio.Ethernet;
using ValneVio.SystemUtils;

namespace ValneVio.ArtNet.Poll
{
    public class ArtNetPeriodicPoll
    {
        long pollWaitDuration = 2000;
        List<ArtNetPoll.ArtNetPollReply> arnNetPollReply = new List<ArtNetPoll.ArtNetPollReply>();
        List<UdpClient> artNetPollSocks = new List<UdpClient>();

        /// <summary>
        /// How long SendRequest keeps reading replies, measured against
        /// MeasureDuration.MeasuredTime; 2000 by default.
        /// </summary>
        public long WaitReplyDuration { get => pollWaitDuration; set => pollWaitDuration = value; }

        /// <summary>
        /// Where polls are sent. Broadcast polls the network of every adapter; any other address
        /// (127.0.0.1 for test runs) is polled through one socket bound to all interfaces.
        /// </summary>
        public static IPAddress PollAddress { get; set; } = IPAddress.Broadcast;
        public List<ArtNetPoll.ArtNetPollReply> Replies { get => arnNetPollReply; }

        public ArtNetPeriodicPoll()
        {
        }

        public bool Start()
        {
            Stop();

            EZLogger.LogFunctionNameInfo();

            if (!PollAddress.Equals(IPAddress.Broadcast))
            {
                // This socket is created outside any try, so a SocketException here leaves Start
                // by throwing, unlike the per-adapter path below.
                artNetPollSocks.Add(new UdpClient(new IPEndPoint(IPAddress.Any, SocketUtils.GetFreeUDPPort(10000))));
                return true;
            }

            foreach (var neta in NetworkAdapters.GetAvailableValidNetworks())
            {
                // Adapters with no address are skipped, and each remaining adapter's socket binds
                // to its first address.
                if (neta.AllIPAddrs.Count == 0)
                    continue;

                EZLogger.Info("Port for Enumerating DMX devices has been created." + neta.AllIPAddrs[0]);

                UdpClient artSock;
                try
                {
                    artSock = new UdpClient(new IPEndPoint(neta.AllIPAddrs[0], SocketUtils.GetFreeUDPPort(10000)));
                }
                catch (SocketException e)
                {
                    // A failed bind only skips that adapter; Start still returns true even when no
                    // socket was created, and SendRequest then returns false.
                    EZLogger.Error("Port for Enumerating DMX devices is being used." + neta.AllIPAddrs[0].ToString());
                    EZLogger.Error(e.ToString());
                    continue;
                }

                artNetPollSocks.Add(artSock);
            }

            return true;
        }

        /// <summary>
        /// Returns false only when Start left no sockets; otherwise it returns true after the full
        /// wait, even if no device answered. Replies is cleared before sending, so entries from
        /// earlier rounds are dropped.
        /// </summary>
        public bool SendRequest()
        {
            if (artNetPollSocks.Count == 0)
                return false;

            ArtNetPoll.ArtNetPollRequest stub = new ArtNetPoll.ArtNetPollRequest();
            stub.Init();
            var sendBuff = MarshalUtils.ConvertStructureToByte(stub);
            Replies.Clear();

            IPEndPoint ipe = new IPEndPoint(PollAddress, 6454);
            artNetPollSocks.ForEach(a => { a.Send(sendBuff, sendBuff.Length, ipe); });

            MeasureDuration mdWait = new MeasureDuration(true);
            // Each pass reads at most one datagram per socket and then sleeps 50 ms, so a wait of
            // 2000 allows about 40 reads per socket; datagrams still queued when the wait ends
            // stay in the socket.
            while (mdWait.MeasuredTime < WaitReplyDuration)
            {
                artNetPollSocks.ForEach(a =>
                {
                    if (a.Available == 0)
                        return;
                    IPEndPoint ipep = null;
                    byte[] recvBuff = a.Receive(ref ipep);

                    if (recvBuff == null || recvBuff.Length == 0)
                        return;

                    int size = Marshal.SizeOf(typeof(ArtNetPoll.ArtNetPollReply));

                    // Datagrams shorter than the reply struct, or that fail IsValid, are dropped;
                    // replies are not merged, so a device that answers twice appears twice.
                    if (recvBuff.Length < size)
                        return;

                    ArtNetPoll.ArtNetPollReply reply = (ArtNetPoll.ArtNetPollReply)MarshalUtils.ConvertByteToStruct(recvBuff, 0, typeof(ArtNetPoll.ArtNetPollReply));
                    if (reply.IsValid() == false)
                        return;

                    var ip = reply.BindIPAddr;
                    var shortname = reply.ShortName;
                    var longname = reply.LongName;
                    var macaddr = reply.MacAddr;
                    var swIn = reply.SwIn;
                    var swOut = reply.SwOut;
                    var universe = reply.UsedOutUniverses;

                    Replies.Add(reply);
                });
                Thread.Sleep(50);
            }

            return true;
        }

        public void Stop()
        {
            EZLogger.LogFunctionNameInfo();

            artNetPollSocks.ForEach(a => a.Close());
            artNetPollSocks.Clear();
        }
    }
}
