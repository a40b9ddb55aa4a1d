/*
 * Wraps a TCP client socket whose connect, send and receive all complete asynchronously, with
 * state changes made under lock(this). Connect only starts the attempt and returns false;
 * ConnectAsyncCallback later sets the state, so callers call Connect again or read IsConnected.
 * Send allows one outstanding SendAsync at a time, tracked by isSendingFinished and saea, which
 * SendingAsyncCallBack clears on completion. After BeginAsyncReceiveing, each completed receive
 * fills the tail of a growable ring of 2048-byte buffers. CopyReceivedData takes those buffers
 * from the head in arrival order.
 */
using ValneVio.SystemUtils;
using System.Collections.Generic;
using System;
using System.Net.Sockets;
using ValneVio.Mathematics;
using System.Net;
using System.Diagnostics;

namespace ValneVio.Ethernet
{
    public class SoltetixAsyncTCPSocket
    {
        public const int MaxRecvBufferSize = 2048;

        private IPAddress    connectedIPAddr  = IPAddress.None;
        private int          connectedPort    = 0;
        private AsyncConnectionState connectType = AsyncConnectionState.Disconnect;
        private long         connectStartTimeFileTime;
        private int          errCode;
        private Socket       connectedSocket  = null;
        private long         disconParamTimeout = 0;
        private long         lastErrorTimeMs  = 0;
        /// <summary>
        /// Ring of receive buffers. Head is the next buffer to hand out, tail is the one the
        /// pending receive writes into, and head equal to tail means nothing is ready.
        /// </summary>
        private List<ReceiveBuffer> recvBuffArr = new List<ReceiveBuffer>();
        private int  tailIdxRecvBuffArr = 0;
        private int  headIdxRecvBuffArr = 0;
        private SocketAsyncEventArgs saea = null; // For minimizing garbage collection which prevents block
        /// <summary>
        /// False while a send started by Send has not yet completed.
        /// </summary>
        private bool       isSendingFinished = true;

        public SoltetixAsyncTCPSocket() /* constructor */ { }

        public bool IsConnected
        {
            get { return connectType == AsyncConnectionState.ConnectSuccess; }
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

        public bool Send(byte[] data, int dataLength = 0)
        {
            // A length of 0 means the whole array.
            if (dataLength == 0)
            {
                dataLength = data.Length;
            }

            if (connectType != AsyncConnectionState.ConnectSuccess)
            {
                return false;
            }


            // previously sending operation finishing wait busy flag
            // data is write lock but Send Call back read to reset flag
            int timeoutTryCnt = 10;
            // Gives a pending send about ten 1 ms sleeps to finish. If it is still pending after
            // that, the block below drops it and this call returns false without sending.
            while (!isSendingFinished)
            {
                System.Threading.Thread.Sleep(1);

                if (--timeoutTryCnt == 0)
                    break;
            }

            lock (this)
            {
                // Disposing saea and resetting the flag abandons the earlier send. Its completion
                // is then ignored, because SendingAsyncCallBack compares the event against saea.
                if (isSendingFinished == false || connectedSocket == null)
                {
                    // previous send is not finished
                    if (saea != null)
                    {
                        saea.Dispose();
                        saea = null;
                    }

                    isSendingFinished = true;

                    return false;
                }
				
                // reconnect or not connected
                if (disconParamTimeout > 0)
                {
                    // A writable poll (1 microsecond wait) refreshes lastErrorTimeMs. The socket
                    // is closed once it has stayed unwritable for longer than the timeout: with a
                    // timeout of 3000 and the last writable poll at 10000 ms, a failing poll after
                    // 13000 ms closes it.
                    if (connectedSocket.Poll(1, SelectMode.SelectWrite))
                    {
                        lastErrorTimeMs = MiscSystemUtils.CurrentTimeMs;
                    }
                    else if (MiscSystemUtils.CurrentTimeMs - lastErrorTimeMs > disconParamTimeout)
                    {
                        connectedSocket.Close();
                        connectType = AsyncConnectionState.Disconnect;

                        if (saea != null)
                        {
                            saea.Dispose();
                            saea = null;
                        }

                        isSendingFinished = true;

                        return false;
                    }
                }

                saea = new SocketAsyncEventArgs();

                try
                {
                    saea.SetBuffer(data, 0, dataLength);
                    saea.Completed += SendingAsyncCallBack;

                    isSendingFinished = false;

                    // SendAsync returns false when it finished synchronously, and in that case
                    // Completed is not raised, so the result has to be read and saea released
                    // here.
                    if (!connectedSocket.SendAsync(saea))
                    {
                        // caution succeeded connectedSocket.SendAsycn return false
                        bool sendSucceeded = saea.SocketError == SocketError.Success;
                        if (!sendSucceeded)
                        {
                            connectedSocket.Close();
                            connectType = AsyncConnectionState.Disconnect;
                        }

                        saea.Dispose();
                        saea = null;

                        isSendingFinished = true;

                        return sendSucceeded;
                    }
                }
                catch (SocketException e)
                {
                    EZLogger.Error("CSocket.Send error occurred. errCode : " + e.ErrorCode.ToString());

                    errCode = e.ErrorCode;
                    connectedSocket.Close();
                    connectType = AsyncConnectionState.Disconnect;

                    saea.Dispose();
                    saea = null;

                    isSendingFinished = true;

                    return false;
                }
            }


            // True here means the send is pending, not that it was delivered.
            return true;
        }

        public bool Connect(IPAddress address, int port, int timeOutMs = 1000)
        {
            // Waits for any pending send before replacing the socket.
            WaitSending();

            lock (this)
            {
                // try to connect
                if (connectType == AsyncConnectionState.ConnectSuccess)
                {
                    return true;
                }
                else if (connectType == AsyncConnectionState.Connecting)
                {
                    return false;
                }

                connectType     = AsyncConnectionState.Connecting;

                connectedSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                connectedSocket.NoDelay = true;
                // Returning false means the attempt is in progress; its outcome arrives in
                // ConnectAsyncCallback.
                connectedSocket.BeginConnect(address, port, ConnectAsyncCallback, null);
                connectStartTimeFileTime = DateTime.Now.ToFileTime();

                // copy
                connectedIPAddr = new IPAddress(address.GetAddressBytes());
                connectedPort   = port;

                return false;
            }
        }

        /// <summary>
        /// Adopts an already connected socket without taking the lock; ConnectedIPAddress and
        /// ConnectedPort keep their earlier values.
        /// </summary>
        public void ConnectToExisting(Socket connectedSocket)
        {
            this.connectedSocket = connectedSocket;
            connectType = AsyncConnectionState.ConnectSuccess;
        }

        public void Disconnect()
        {
            // Setting the flag first stops WaitSending from spinning on a pending send. This
            // matters when Disconnect runs from the receive callback while the lock is already
            // held.
            isSendingFinished = true;

            WaitSending();

            lock (this)
            {
                // A disconnect during a pending connect is ignored: the socket is not closed, and
                // the callback still decides the state.
                if (connectType == AsyncConnectionState.Connecting)
                {
                    return;
                }

                if (connectedSocket != null)
                {
                    EZLogger.Info("CSocket.Disconnect address : " + connectedSocket.ToString());
                    connectedSocket.Close();
                    connectedSocket = null;
                }

                connectType = AsyncConnectionState.Disconnect;
            }
        }

        private void ConnectAsyncCallback(IAsyncResult iar)
        {
            WaitSending();

            lock (this)
            {
                try
                {
                    connectedSocket.EndConnect(iar);
                    connectType = AsyncConnectionState.ConnectSuccess;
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
                    connectType = AsyncConnectionState.Disconnect;
                }
                catch (ObjectDisposedException)
                {
                    // socket was closed while connecting
                }
            }
        }

        private void WaitSending()
        {
            // Sleeps in 10 ms steps until no send is pending or the socket is disconnected,
            // without holding the lock.
            while (!isSendingFinished && connectType != AsyncConnectionState.Disconnect)
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        private void SendingAsyncCallBack(object sender, SocketAsyncEventArgs e)
        {
            lock (this)
            {
                // Completions of an abandoned send no longer match saea and are ignored. The
                // SocketError of the send is not examined here.
                if (isSendingFinished || e != saea)
                {
                    return;
                }

                saea.Dispose();
                saea = null;
                isSendingFinished = true;
            }
        }

        public int ReceiveTimeoutMs
        {
            // Reads and writes the socket option directly, so a socket object must exist.
            get { return connectedSocket.ReceiveTimeout; }
            set { connectedSocket.ReceiveTimeout = value; }
        }

        private enum AsyncConnectionState
        {
            Disconnect,
            Connecting,
            ConnectSuccess
        }

        private sealed class ReceiveBuffer
        {
            public byte[] ReceivedBytes;
            public int ReceivedLength;

            public ReceiveBuffer() {
                ReceivedBytes = new byte[MaxRecvBufferSize];
                ReceivedLength = 0;
            }
        }

        public bool BeginAsyncReceiveing(int sizeOfBuffer = MaxRecvBufferSize)
        {
            WaitSending();

            lock (this)
            {
                // Requires a connected socket. The ring is then reset to a single empty buffer,
                // which drops any data not yet copied out.
                if (connectType != AsyncConnectionState.ConnectSuccess) { return false; }

                // make recv buff queue
                recvBuffArr.Clear();
                recvBuffArr.Add(new ReceiveBuffer());
                headIdxRecvBuffArr = 0;
                tailIdxRecvBuffArr = 0;

                try
                {
                    connectedSocket.BeginReceive(recvBuffArr[headIdxRecvBuffArr].ReceivedBytes, 0,
                        recvBuffArr[headIdxRecvBuffArr].ReceivedBytes.Length, SocketFlags.None,
                        ReceiveAsyncCallback, this);
                }
                catch (Exception)
                {
                    // A failure to start receiving is only logged, and the method still returns
                    // true.
                    EZLogger.Info("connectedSocket.BeginReceive error");
                }
            }

            return true;
        }

        /// <returns>True : can copy data. False : no revd data</returns>
        public bool CopyReceivedData(byte[] copyToBuff)
        {
            lock (this)
            {
                int recvSize_DispatchAdvanced = 0;
                return CopyReceivedData(copyToBuff, out recvSize_DispatchAdvanced);
            }
        }

        public bool CopyReceivedData(byte[] copyToBuff, out int receivedDataSize)
        {
            receivedDataSize = 0;
            lock (this)
            {
                if (headIdxRecvBuffArr == tailIdxRecvBuffArr) { return false; }

                receivedDataSize = recvBuffArr[headIdxRecvBuffArr].ReceivedLength;
                // The whole 2048-byte buffer is copied, so copyToBuff must hold at least
                // MaxRecvBufferSize bytes. receivedDataSize says how many of those bytes are
                // valid.
                recvBuffArr[headIdxRecvBuffArr].ReceivedBytes.CopyTo(copyToBuff, 0);

                recvBuffArr[headIdxRecvBuffArr].ReceivedLength = 0; // clear length
                headIdxRecvBuffArr = MathUtils.SafeModulo(headIdxRecvBuffArr + 1, recvBuffArr.Count);

                return true;
            }
        }

        private static void ReceiveAsyncCallback(IAsyncResult iar)
        {
            SoltetixAsyncTCPSocket object_ = (SoltetixAsyncTCPSocket)iar.AsyncState;

            int receiveBytes = 0;

            lock (object_)
            {
                // Once the socket is no longer connected, no new receive is started, which ends
                // the receive chain.
                if (object_.connectType != AsyncConnectionState.ConnectSuccess) return;


                try
                {
                    receiveBytes = object_.connectedSocket.EndReceive(iar);
                }
                catch (SocketException)
                {
                    object_.Disconnect(); ;
                    return;
                }

                // A zero-byte receive means the peer closed the connection.
                if (receiveBytes == 0)
                {
                    object_.Disconnect();
                    return;
                }

                // Records the filled buffer and continues receiving into the next free buffer, so
                // one receive stays outstanding.
                byte[] recvBuff = object_.GetNextRecvBuffAndSetRealReceivedSize(receiveBytes);

                try
                {
                    object_.connectedSocket.BeginReceive(recvBuff, 0, recvBuff.Length, SocketFlags.None, ReceiveAsyncCallback, object_);
                }
                catch (SocketException)
                {
                    object_.Disconnect(); ;
                    return;
                }
            }
        }

        private byte[] GetNextRecvBuffAndSetRealReceivedSize(int a_receiveBytes)
        {
            lock (this)
            {
                recvBuffArr[tailIdxRecvBuffArr].ReceivedLength = a_receiveBytes;

                // add new item and return it
                // even though there is no waiting item 
                if (recvBuffArr.Count == 1)
                {
                    tailIdxRecvBuffArr++;
                    recvBuffArr.Add(new ReceiveBuffer());
                    return recvBuffArr[tailIdxRecvBuffArr].ReceivedBytes;
                }

                // try to insert new item when all item is full
                int nextRealTailValue = MathUtils.SafeModulo(tailIdxRecvBuffArr + 1, recvBuffArr.Count);
                // When advancing tail would reach head, a new buffer is inserted before head so
                // unread buffers keep their order. Example: count 2, head 0 holds 100 bytes, and
                // tail 1 has just been filled with 50. The next tail is 0, a new buffer goes in at
                // 0, head moves to 1 and tail becomes 0, so reads return 100 bytes, then 50.
                if (nextRealTailValue == headIdxRecvBuffArr)
                {
                    recvBuffArr.Insert(headIdxRecvBuffArr, new ReceiveBuffer());
                    headIdxRecvBuffArr++;

                    if (recvBuffArr.Count > 1000)
                        Trace.Write(string.Empty);
                }

                // modify recvBuffArr[tailIdxRecvBuffArr] to next idx
                tailIdxRecvBuffArr = nextRealTailValue;
                return recvBuffArr[tailIdxRecvBuffArr].ReceivedBytes;
            }
        }
    }
}
