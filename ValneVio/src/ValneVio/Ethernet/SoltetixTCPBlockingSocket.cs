/*
 * Wraps a TCP client socket for synchronous send and receive, while the connect itself runs
 * asynchronously. Connect starts the attempt and returns false. ConnectAsyncCallback marks the
 * socket connected and applies the stored receive timeout; after that, SendBlocking and
 * TryToReceive work directly on the socket under lock(this). With DisconnectTimeout set,
 * IsConnected polls the socket and closes it after a long enough unwritable period.
 */
using ValneVio.SystemUtils;
using System;
using System.Net.Sockets;
using System.Net;

namespace ValneVio.Ethernet
{
    public class SoltetixTCPBlockingSocket
    {
        public const int MaxRecvBufferSize = 2048;

        private BlockingConnectionState connectType = BlockingConnectionState.Disconnect;
        private long         connectStartTimeFileTime;
        private Socket       connectedSocket = null;
        private long         disconParamTimeout = 0;
        private long         lastErrorTimeMs = 0;
        /// <summary>
        /// A 1 ms default, applied when a connect completes, so TryToReceive returns almost at once
        /// when no data is waiting.
        /// </summary>
        private int          recvTimeoutMs = 1;
        private IPAddress    connectedIPAddr = IPAddress.None;
        private int          connectedPort = 0;

        public SoltetixTCPBlockingSocket() /* constructor */ { }

        private enum BlockingConnectionState
        {
            Disconnect,
            Connecting,
            ConnectSuccess
        }

        public bool IsConnected
        {
            get
            {
                // Reading this property can close the socket. A writable poll refreshes
                // lastErrorTimeMs, and once the socket has not been writable for more than
                // DisconnectTimeout ms, it is closed and false is returned.
                if (disconParamTimeout > 0 && connectType == BlockingConnectionState.ConnectSuccess)
                {
                    // Only a connected socket is polled.
                    if (connectedSocket.Poll(1, SelectMode.SelectWrite))
                    {
                        lastErrorTimeMs = MiscSystemUtils.CurrentTimeMs;
                    }
                    else if (MiscSystemUtils.CurrentTimeMs - lastErrorTimeMs > disconParamTimeout)
                    {
                        connectedSocket.Close();
                        connectType = BlockingConnectionState.Disconnect;

                        return false;
                    }
                }

                return connectType == BlockingConnectionState.ConnectSuccess;
            }
        }

        public IPAddress ConnectedIPAddress
        {
            get { return connectedIPAddr; }
        }

        public int ConnectedPort
        {
            get { return connectedPort; }
        }

        public long DisconnectTimeout
        {
            get { return disconParamTimeout; }
            set { disconParamTimeout = value; }
        }

        public bool SendBlocking(byte[] data, int dataLength = 0)
        {
            lock (this)
            {
                // A length of 0 means the whole array.
                if (dataLength == 0)
                {
                    dataLength = data.Length;
                }

                if (connectType != BlockingConnectionState.ConnectSuccess)
                {
                    return false;
                }

                try
                {
                    // In blocking mode Send returns the number of bytes sent, so the result is
                    // true only when all dataLength bytes went out.
                    return connectedSocket.Send(data, dataLength, SocketFlags.None) == dataLength;
                }
                catch (SocketException)
                {
                    // Disconnect takes the same lock again, which Monitor allows on the owning
                    // thread.
                    Disconnect();

                    return false;
                }
            }
        }

        public int ReceiveTimeoutMs
        {
            get { return recvTimeoutMs; }
            set
            {
                lock (this)
                {
                    recvTimeoutMs = value;
                    // When not connected, the value is only stored; ConnectAsyncCallback applies
                    // it once the connect succeeds.
                    if (connectType != BlockingConnectionState.ConnectSuccess) { return; }

                    connectedSocket.ReceiveTimeout = recvTimeoutMs;
                }
            }
        }

        public int TryToReceive(byte[] buffer)
        {
            lock (this)
            {
                if (connectType != BlockingConnectionState.ConnectSuccess) { return 0; }

                try
                {
                    // Blocks for up to the receive timeout. A timeout raises a SocketException,
                    // which the catch turns into 0 without disconnecting, so 0 means no data
                    // either way and IsConnected tells the two cases apart.
                    int received = connectedSocket.Receive(buffer);
                    // 0 bytes from a blocking receive means the peer has closed.
                    if (received == 0 && buffer.Length > 0) { Disconnect(); }
                    return received;
                }
                catch (SocketException)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Adopts an already connected socket without applying the stored receive timeout or
        /// recording the address and port.
        /// </summary>
        public void ConnectToExisting(Socket connectedSocket)
        {
            this.connectedSocket = connectedSocket;
            connectType = BlockingConnectionState.ConnectSuccess;
        }

        public bool Connect(IPAddress address, int port, int timeOutMs = 1000)
        {
            lock (this)
            {
                // try to connect
                if (connectType == BlockingConnectionState.ConnectSuccess)
                {
                    return true;
                }
                else if (connectType == BlockingConnectionState.Connecting)
                {
                    return false;
                }

                connectType = BlockingConnectionState.Connecting;

                connectedSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                connectedSocket.NoDelay = true;
                connectedSocket.BeginConnect(address, port, ConnectAsyncCallback, null);
                connectStartTimeFileTime = DateTime.Now.ToFileTime();

                connectedIPAddr = new IPAddress(address.GetAddressBytes());
                connectedPort = port;

                // False means the attempt is in progress; call again or check IsConnected for the
                // outcome.
                return false;
            }
        }

        public void Disconnect()
        {
           lock (this)
            {
                // A pending connect is not interrupted; its callback still sets the final state.
                if (connectType == BlockingConnectionState.Connecting)
                {
                    return;
                }

                if (connectedSocket != null)
                {
                    connectedSocket.Close();
                    connectedSocket = null;
                }

                connectType = BlockingConnectionState.Disconnect;
            }
        }

        private void ConnectAsyncCallback(IAsyncResult iar)
        {
            lock (this)
            {
                try
                {
                    connectedSocket.EndConnect(iar);
                    connectType = BlockingConnectionState.ConnectSuccess;

                    // Applied here because ReceiveTimeoutMs only touches the socket while it is
                    // connected.
                    connectedSocket.ReceiveTimeout = recvTimeoutMs;
                }
                catch (SocketException)
                {
                    // clear connected info
                    connectedIPAddr = IPAddress.None;
                    connectedPort = 0;

                    // close socket and free object
                    connectedSocket.Close();
                    connectedSocket = null;

                    // set disconnect state
                    connectType = BlockingConnectionState.Disconnect;
                }
                catch (ObjectDisposedException)
                {
                    // socket was closed while connecting
                }
            }
        }
    }
}
