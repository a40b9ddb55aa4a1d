/*
 * Sends an ASCII text request as a UDP broadcast from a given local IPv4 address and collects the
 * raw datagrams that come back on the same port. The first method listens until a 100 ms gap
 * passes with no datagram, keeps duplicate replies, and then waits 500 ms before returning. The
 * second listens for a total time window and drops replies that repeat an earlier one byte for
 * byte. Both return false, with replies left null, only when a caught SocketException occurs
 * during setup. Otherwise they return true with a list that may be empty.
 */
namespace ValneVio.Ethernet
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Broadcast
    /// </summary>
    public class Broadcast
    {
        /// <summary>
        /// All the work is done by the static methods, so an instance holds no state.
        /// </summary>
        public Broadcast()
        {
        }

        /// <summary>
        /// Send broadcast on local
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="replies">replies</param>
        /// <returns>return true if it's OK</returns>
        public static bool SendBroadcastOnLocal(
            IPAddress sendFromIP,
            int port,
            string request,
            out List<byte[]> replies)
        {
            // Set out data
            replies = null;

            // UDP client
            UdpClient udpClient = null;
            // The socket is bound to sendFromIP on the same port it sends to, so the broadcast
            // leaves through that address and replies addressed to that port are received.
            try
            {
                udpClient = new UdpClient();
                IPEndPoint endPointTo = new IPEndPoint(IPAddress.Parse("255.255.255.255"), port);
                IPEndPoint endPointFrom = new IPEndPoint(sendFromIP, port);
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(endPointFrom);
                udpClient.Client = socket;
                udpClient.EnableBroadcast = true;
            }
            catch (SocketException e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                return false;
            }

            // Request
            byte[] r = Encoding.ASCII.GetBytes(request);
            // The request goes out once to the limited broadcast address. There is no retry.
            udpClient.Send(r, r.Length, new IPEndPoint(IPAddress.Parse("255.255.255.255"), port));

            // Receive from any host
            IPEndPoint anyHosts = new IPEndPoint(IPAddress.Any, port);
            // Each Receive blocks for at most 100 ms. The timeout raises a SocketException, which
            // ends the loop below.
            udpClient.Client.ReceiveTimeout = 100;

            // Replies
            replies = new List<byte[]>();

            // Receive from any host
            while (true)
            {
                // Create bytes
                byte[] resultBytes;

                // Receive - try
                try
                {
                    // Receive overwrites anyHosts with each sender's endpoint, but only the
                    // payload bytes are kept. A payload equal to the request text is skipped, so
                    // an echo of the broadcast itself is not counted as a reply.
                    resultBytes = udpClient.Receive(ref anyHosts);
                }
                catch (SocketException)
                {
                    // Break
                    break;
                }

                // Add message
                if (Encoding.ASCII.GetString(resultBytes) != request)
                    replies.Add(resultBytes);
            }

            // Close
            udpClient.Close();

            // Wait
            Thread.Sleep(500);

            // Exit when OK
            return true;
        }

        /// <summary>
        /// Send broadcast on local
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="replies">replies</param>
        /// <returns>return true if it's OK</returns>
        public static bool SendBroadcastOnLocal2(
            IPAddress sendFromIP,
            int port,
            string request,
            out List<byte[]> replies,
            int receiveTimeOut = 5000)
        {
            // Check
            if (receiveTimeOut < 100)
                receiveTimeOut = 100;

            // Set out data
            replies = null;

            // UDP client
            UdpClient udpClient;
            // Only the UdpClient constructor is guarded here. Setting up the socket below runs
            // outside this try.
            try
            {
                udpClient = new UdpClient();
            }
            catch (SocketException e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                return false;
            }

            // IP endpoint
            IPEndPoint endPointTo = new IPEndPoint(IPAddress.Parse("255.255.255.255"), port);
            IPEndPoint endPointFrom = new IPEndPoint(sendFromIP, port);

            // Create socket
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(endPointFrom);
            udpClient.Client = socket;
            // The socket timeout is a tenth of the overall window, with a minimum of 100 ms. For
            // example, 5000 gives 500 ms, and 50 is first raised to 100 and then gives 10, which
            // is raised to 100.
            udpClient.Client.ReceiveTimeout = receiveTimeOut / 10;
            if (udpClient.Client.ReceiveTimeout < 100)
                udpClient.Client.ReceiveTimeout = 100;

            // Sockets settings
            udpClient.EnableBroadcast = true;
            // DontFragment sets the IP don't-fragment flag on outgoing datagrams.
            udpClient.DontFragment = true;

            // Replies
            replies = new List<byte[]>();

            // Time stamp
            DateTime startTime = DateTime.Now;

            // Request
            byte[] r = Encoding.ASCII.GetBytes(request);

            udpClient.Send(r, r.Length, endPointTo);

            // Receive from any host
            while (true)
            {

                // Receive - try
                IPEndPoint anyHosts = new IPEndPoint(IPAddress.Any, port);
                byte[] resultBytes = null;
                while (true)
                {
                    try
                    {
                        // The inner loop collects datagrams until one socket timeout passes in
                        // silence. The outer loop then checks the overall window.
                        resultBytes = udpClient.Receive(ref anyHosts);
                    }
                    catch (SocketException)
                    {
                        // Break
                        break;
                    }

                    // Add message
                    if (Encoding.ASCII.GetString(resultBytes) != request)
                    {
                        // Check if exists the same message
                        bool exists = false;
                        // The duplicate check is a linear byte-by-byte comparison against every
                        // reply kept so far, so identical answers from repeated rounds are stored
                        // once.
                        foreach (var reply in replies)
                        {
                            if (reply.SequenceEqual(resultBytes))
                            {
                                exists = true;
                                break;
                            }
                        }

                        // Add
                        if (!exists)
                            replies.Add(resultBytes);
                    }
                }

                // End time stamp
                TimeSpan timeSpan = (DateTime.Now - startTime);

                // Wait for timeout
                if (receiveTimeOut < timeSpan.Ticks / 10000)
                    break;
                // The check above converts elapsed ticks of 100 ns to milliseconds by dividing by
                // 10000. Listening continues in rounds until more than receiveTimeOut milliseconds
                // have passed since the send.
                Thread.Sleep(10);
            }

            // Close
            udpClient.Close();

            // Exit when OK
            return true;
        }
    }
}
