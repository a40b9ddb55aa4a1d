/*
 * Wraps an IPv4 UDP socket that Bind creates and binds. The recorded local endpoint acts as the
 * bound marker, so Send and SendSplitToPackets fail until Bind succeeds and again after Close.
 * SendSplitToPackets cuts a buffer into datagrams through Send, and Recv polls without waiting for
 * data.
 */
using ValneVio.SystemUtils;
using System;
using System.Net.Sockets;
using System.Net;

namespace ValneVio.Ethernet
{
    public class SoltetixUDPSocket
    {
        Socket soltetixUDPSocket = null;
        /// <summary>
        /// Underlying UDP socket
        /// </summary>
        public Socket Socket
        {
            get { return soltetixUDPSocket; }
            set { soltetixUDPSocket = value; }
        }
        /// <summary>
        /// Clearing localEndPoint makes the send methods return false until Bind runs again.
        /// </summary>
        public void Close()
        {
            if (soltetixUDPSocket != null)
            {
                soltetixUDPSocket.Close();
            }
            soltetixUDPSocket = null;
            localEndPoint = null;
        }

        /// <summary>
        /// Non-null only after a successful Bind.
        /// </summary>
        IPEndPoint localEndPoint = null;

        /// <summary>
        /// Replaces any previous socket with a new one, which is non-blocking unless blocking is
        /// true. On any exception it resets localEndPoint and returns false, so sending stays
        /// disabled.
        /// </summary>
        public bool Bind(IPAddress address, int port, bool blocking = false)
        {
            try
            {
                localEndPoint = new IPEndPoint(address, port);
                soltetixUDPSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                soltetixUDPSocket.Blocking = blocking;
                // for all cases, if receive nothing - receive timeout

                soltetixUDPSocket.ReceiveTimeout = 50;
                // The 50 ms send timeout is set only in blocking mode, where a send can wait.
                if (blocking)
                {
                    soltetixUDPSocket.SendTimeout = 50;
                }
                soltetixUDPSocket.Bind(localEndPoint);
            }
            catch (Exception)
            {
                localEndPoint = null;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Sends one datagram of size bytes, starting at offset, to ep. Returns true only when all
        /// of them were sent, and false on any exception.
        /// </summary>
        public bool Send(byte[] buffer, int offset, int size, IPEndPoint ep)
        {
            if (localEndPoint == null) return false;
            int sent = 0;
            try
            {
                sent = soltetixUDPSocket.SendTo(buffer, offset, size, SocketFlags.None, ep);
            }
            catch (Exception)
            {
                return false;
            }
            return (sent == size);
        }
        /// <summary>
        /// Sends sizeToSend bytes as consecutive datagrams of at most maxPacketSize bytes and stops
        /// at the first failed Send. Example: 3000 bytes with a limit of 1400 go out as 1400, 1400
        /// and 200 bytes at offsets 0, 1400 and 2800. maxPacketSize must be above zero for the loop
        /// to advance; a sizeToSend of 0 sends nothing and returns true.
        /// </summary>
        public bool SendSplitToPackets(byte[] buffer, int sizeToSend, IPEndPoint ep, int maxPacketSize)
        {
            if (localEndPoint == null) return false;
            int sent = 0;
            int sizeToSendLIteral = 0;
            bool sending = true;
            while (sent < sizeToSend)
            {
                sizeToSendLIteral = sizeToSend - sent;
                if (sizeToSendLIteral > maxPacketSize)
                {
                    sizeToSendLIteral = maxPacketSize;
                }
                if (!Send(buffer, sent, sizeToSendLIteral, ep))
                {
                    sending = false;
                    break;
                }
                sent += sizeToSendLIteral;
            }
            return sending;
        }

        /// <summary>
        /// Returns the size of one received datagram, or 0 when there is no socket, no data is
        /// queued or a SocketException occurs. The Available check keeps the call from waiting, so
        /// callers poll it, and a return of 0 does not tell these cases apart.
        /// </summary>
        public int Recv(byte[] data)
        {
            if (soltetixUDPSocket == null)
            {
                return 0;
            }
            if (soltetixUDPSocket.Available == 0)
            {
                return 0;
            }
            int receiveSize = 0;
            try
            {
                receiveSize = soltetixUDPSocket.Receive(data);
            }
            catch (SocketException)
            {
                receiveSize = 0;
            }

            return receiveSize;
        }

    }
}

namespace ValneVio.Ethernet
{
    /// <summary>The name the programs use for SoltetixUDPSocket.</summary>
    public class StclUDPSocket : SoltetixUDPSocket { }
}
