/*
 * Wraps one IPv4 TCP client connection whose state, kept in connectState, gates every send and
 * receive. Connect starts a non-blocking connect that ConnectCallback later completes, while
 * ConnectBlocking connects in place; one of them must succeed before SendBlocking, ReceiveBlocked,
 * TryToReceive or BeginAsyncReceiveing do anything. The asynchronous path keeps two buffers:
 * ReceiveAsyncCallback fills one while CopyReceivedData hands out the other. Socket errors in
 * SendBlocking, ReceiveBlocked and the callbacks close the socket and return the state to
 * NotConnected, so callers reconnect through Connect or ConnectBlocking.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using ValneVio.SystemUtils;

namespace ValneVio.Ethernet
{
    /// <summary>
    /// Blocking TCP socket
    /// </summary>
    public partial class SoltetixTCPSocket
    {
        public SoltetixTCPSocket()
        {

        }

        /// <summary>
        /// Moves from NotConnected to Connecting while a Connect is pending, then to Connected;
        /// every send and receive path checks it first.
        /// </summary>
        ConnectionState connectState;
        /// <summary>
        /// Holds the ErrorCode of the last SocketException caught by SendBlocking or
        /// ReceiveBlocked.
        /// </summary>
        int lastError;

        public bool IsConnected
        {
            get { return connectState == ConnectionState.Connected; }
        }

        /// <summary>
        /// Endpoint of the last connect attempt; Connect records it before the attempt finishes,
        /// and a failed asynchronous connect resets it to IPAddress.None and port 0.
        /// </summary>
        IPAddress connectedIPAddress = IPAddress.None;
        int connectedPort = 0;
        public IPAddress ConnectedIPAddress
        {
            get { return connectedIPAddress; }
        }

        public int ConnectedPort
        {
            get { return connectedPort; }
        }
        #region Snow tiger socket

        /// <summary>
        /// Connection socket
        /// </summary>
        Socket connectionSocket = null;
        /// <summary>
        /// The setter swaps the socket without touching connectState, so the state checks in the
        /// other methods still decide whether it is used.
        /// </summary>
        public Socket ConnectionSocket
        {
            get { return connectionSocket; }
            set { connectionSocket = value; }
        }
        /// <summary>
        /// Serializes connect, disconnect, send and receive-callback access to connectionSocket and
        /// connectState.
        /// </summary>
        object socketLockObject = new object();

        /// <summary>
        /// Returns true only when Socket.Send reports the whole array sent. A short send returns
        /// false but keeps the connection, while a SocketException records the code, closes the
        /// socket and drops to NotConnected, so later calls fail at once until a reconnect.
        /// </summary>
        public bool SendBlocking(byte[] data)
        {
            lock (socketLockObject)
            {
                if (connectState != ConnectionState.Connected)
                {
                    return false;
                }
                try
                {
                    if (connectionSocket.Send(data) != data.Length)
                    {
                        return false;
                    }
                }
                catch (SocketException e)
                {
                    ValneVio.SystemUtils.EZLogger.Error("SendBlocking : "+e.ErrorCode);
                    lastError = e.ErrorCode;
                    connectionSocket.Close();
                    connectState = ConnectionState.NotConnected;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads and writes the socket's own timeout, so it needs a socket created by Connect or
        /// ConnectBlocking; with the blocking receives an expired timeout surfaces as a
        /// SocketException.
        /// </summary>
        public int ReceiveTimeoutMs { get { return connectionSocket.ReceiveTimeout; } set { connectionSocket.ReceiveTimeout = value; } }
        /// <summary>
        /// Blocks until data arrives or the timeout expires and reports the byte count through
        /// receivedSize. A return of true with receivedSize 0 means the peer closed and the
        /// connection has been dropped; a SocketException, a timeout included, closes the socket
        /// and returns false.
        /// </summary>
        public bool ReceiveBlocked(byte[] data, out int receivedSize)
        {
            receivedSize = 0;
            if (connectState != ConnectionState.Connected)
            {
                return false;
            }
            try
            {
                receivedSize = connectionSocket.Receive(data);
                // 0 bytes from a blocking receive means the peer has closed.
                if (receivedSize == 0 && data.Length > 0)
                {
                    // The length test keeps an empty buffer, which also yields 0, from being taken
                    // as a close.
                    Disconnect();
                }
            }
            catch (SocketException e)
            {
                ValneVio.SystemUtils.EZLogger.Error("Receive : " + e.ErrorCode);
                lastError = e.ErrorCode;
                connectionSocket.Close();
                connectState = ConnectionState.NotConnected;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works like ReceiveBlocked, except that a SocketException such as a receive timeout
        /// returns false and leaves the connection open and lastError unchanged, so it can be
        /// called repeatedly with ReceiveTimeoutMs set.
        /// </summary>
        public bool TryToReceive(byte[] data, out int receivedSize)
        {
            receivedSize = 0;
            if (connectState != ConnectionState.Connected)
            {
                return false;
            }
            try
            {
                receivedSize = connectionSocket.Receive(data);
                // 0 bytes from a blocking receive means the peer has closed.
                if (receivedSize == 0 && data.Length > 0)
                {
                    Disconnect();
                }
            }
            catch (SocketException)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Set by the callback when a buffer has been filled and cleared when CopyReceivedData
        /// takes it.
        /// </summary>
        bool newDataReceivedFromAsynchRecv;
        /// <summary>
        /// Index of the buffer the pending BeginReceive writes into; the last filled buffer is the
        /// other one.
        /// </summary>
        int activeReceiveBufferInAsyncReceive;
        int receivedSizeInAsyncReceive;
        /// <summary>
        /// Two receive buffers used alternately, so one can be read while the socket writes into
        /// the other.
        /// </summary>
        byte[][] asyncReceiveBuffers = new byte[2][];
        /// <summary>
        /// Guards the asynchronous receive fields between the callback thread and CopyReceivedData.
        /// </summary>
        object receiveAsyncLockObject = new object();

        /// <summary>
        /// Allocates both buffers of sizeOfBuffer bytes and starts the first receive into buffer 0;
        /// each later receive is started by ReceiveAsyncCallback. Returns true whenever the state
        /// is Connected, even when BeginReceive threw, which is only logged.
        /// </summary>
        public bool BeginAsyncReceiveing(int sizeOfBuffer = 2048)
        {
            if (connectState != ConnectionState.Connected)
            {
                return false;
            }
            lock (receiveAsyncLockObject)
            {
                asyncReceiveBuffers[0] = new byte[sizeOfBuffer];
                asyncReceiveBuffers[1] = new byte[sizeOfBuffer];
                activeReceiveBufferInAsyncReceive = 0;

                lock (socketLockObject)
                {
                    try
                    {
                        connectionSocket.BeginReceive(asyncReceiveBuffers[activeReceiveBufferInAsyncReceive], 0, asyncReceiveBuffers[activeReceiveBufferInAsyncReceive].Length, SocketFlags.None, new AsyncCallback(ReceiveAsyncCallback), this);
                    }
                    catch (Exception)
                    {
                        SystemUtils.EZLogger.Info("BeginAsyncReceiveing finnaly RecheveiWrong");
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copy received data to given buffer.
        /// Bufer must be initialized and have suffisient space.
        /// </summary>
        /// <param name="copyToBuff"></param>
        /// <param name="receivedDataSize">How many of the copied bytes were received.</param>
        /// <returns></returns>
        public bool CopyReceivedData(byte[] copyToBuff, out int receivedDataSize)
        {
            lock (receiveAsyncLockObject)
            {
                receivedDataSize = 0;
                if (!newDataReceivedFromAsynchRecv)
                {
                    return false;
                }
                // Clearing the flag hands each filled buffer out once; a second call before new
                // data arrives returns false.
                newDataReceivedFromAsynchRecv = false;
                receivedDataSize = receivedSizeInAsyncReceive;
                // Example: the callback has just filled buffer 0 and moved the active index to 1,
                // so (1 + 1) % 2 = 0 selects buffer 0. The whole buffer is copied, not just
                // receivedDataSize bytes, so copyToBuff must be at least sizeOfBuffer long.
                int activeSwitchedBuff = (activeReceiveBufferInAsyncReceive + 1) % 2;
                asyncReceiveBuffers[activeSwitchedBuff].CopyTo(copyToBuff, 0);
                return true;
            }
        }

        /// <summary>
        /// Runs when a receive completes: it reads the byte count, flips the active index so the
        /// next receive goes into the other buffer, marks the filled buffer as new data and re-arms
        /// BeginReceive. A zero count or a socket error disconnects and ends the chain; if the
        /// state is no longer Connected, the result is dropped and no new receive is started.
        /// </summary>
        private static void ReceiveAsyncCallback(IAsyncResult a)
        {
            SoltetixTCPSocket th = (SoltetixTCPSocket)a.AsyncState;
            byte[] activeInitReceiveBuff;
            int rec = 0;
            lock (th.socketLockObject)
            {
                if (th.connectState != ConnectionState.Connected)
                {
                    return;
                }
                try
                {
                    rec = th.connectionSocket.EndReceive(a);
                }
                catch (SocketException)
                {
                    th.Disconnect();
                    return;
                }
                lock (th.receiveAsyncLockObject)
                {
                    if (rec > 0)
                    {
                        th.newDataReceivedFromAsynchRecv = true;
                        th.receivedSizeInAsyncReceive = rec;
                        th.activeReceiveBufferInAsyncReceive = (th.activeReceiveBufferInAsyncReceive + 1) % 2;
                        activeInitReceiveBuff = th.asyncReceiveBuffers[th.activeReceiveBufferInAsyncReceive];
                        // go to listen on second received buffer
                    }
                    else
                    {
                        th.Disconnect();
                        return;
                    }
                }
                try
                {
                    // Re-arming while socketLockObject is held keeps Disconnect from closing the
                    // socket between the state check and this call.
                    th.connectionSocket.BeginReceive(activeInitReceiveBuff, 0, activeInitReceiveBuff.Length, SocketFlags.None, new AsyncCallback(ReceiveAsyncCallback), th);
                }
                catch (SocketException)
                {
                    th.Disconnect();
                }
            }
        }

        #endregion


        /// <summary>
        /// The first call creates an IPv4 socket, starts BeginConnect and returns false;
        /// ConnectCallback later sets Connected or resets to NotConnected. Calls made while the
        /// connect is pending return false, and a call once connected returns true, so callers can
        /// poll this method or IsConnected.
        /// </summary>
        public bool Connect(IPAddress address, int port, int timeOutMs = 1_000)
        {
            lock (socketLockObject)
            {
                if (connectState == ConnectionState.Connected)
                {
                    return true;
                }
                if (connectState == ConnectionState.Connecting)
                {
                    return false;
                }
                connectState = ConnectionState.Connecting;
                connectionSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                connectionSocket.BeginConnect(address, port, new AsyncCallback(ConnectCallback), null);
                connnectBeginTickFileTime = DateTime.Now.ToFileTime();

                connectedIPAddress = new IPAddress(address.GetAddressBytes());
                connectedPort = port;
                return false;
            }
        }

        /// <summary>
        /// Closes and clears the socket and marks NotConnected, but does nothing while a Connect is
        /// pending, so ConnectCallback still finds the socket it began with.
        /// </summary>
        public void Disconnect()
        {
            lock (socketLockObject)
            {
                if (connectState == ConnectionState.Connecting)
                {
                    return;
                }
                if (connectionSocket != null)
                {
                    connectionSocket.Close();
                    connectionSocket = null;
                }
                connectState = ConnectionState.NotConnected;
            }
        }

        /// <summary>
        /// Start time of the last Connect, as a file time in 100-nanosecond ticks.
        /// </summary>
        long connnectBeginTickFileTime;

        /// <summary>
        /// Connects synchronously and only from NotConnected, so it returns false while a Connect
        /// is pending or once connected. On failure the state stays NotConnected and the endpoint
        /// fields keep their previous values.
        /// </summary>
        public bool ConnectBlocking(IPAddress address, int port)
        {
            lock (socketLockObject)
            {
                if (connectState != ConnectionState.NotConnected)
                {
                    return false;
                }
                connectionSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    connectionSocket.Connect(address, port);
                }
                catch (SocketException)
                {
                    connectState = ConnectionState.NotConnected;
                    return false;
                }
                connectedIPAddress = new IPAddress(address.GetAddressBytes());
                connectedPort = port;
                connectState = ConnectionState.Connected;
                return true;
            }
        }

        /// <summary>
        /// Completes the BeginConnect started by Connect while socketLockObject is held. Success
        /// moves to Connected; a SocketException clears the endpoint and the socket and returns to
        /// NotConnected.
        /// </summary>
        private void ConnectCallback(IAsyncResult a)
        {
            lock (socketLockObject)
            {
                try
                {
                    connectionSocket.EndConnect(a);
                    connectState = ConnectionState.Connected;
                }
                catch (SocketException)
                {
                    connectedIPAddress = IPAddress.None;
                    connectedPort = 0;
                    connectionSocket.Close();
                    connectionSocket = null;
                    connectState = ConnectionState.NotConnected;
                }
                catch (ObjectDisposedException)
                {

                }
            }
        }



    }
}
