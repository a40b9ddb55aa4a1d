/*
 * Listens for Art-Net datagrams on a UDP port (6454 unless UdpPort is changed before Start) and
 * groups DMX universes into frames. Start binds the socket and runs a long-running task that loops
 * over Recv, storing each valid datagram's universe data in a shared Sequence. When a universe
 * arrives that the Sequence already holds and flags IsNew, the frame gathered so far goes to every
 * registered IArtNetReceiver before the new data is stored. Stop cancels and awaits the task and
 * closes the socket, so it needs a successful Start first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ValneVio.Ethernet;
using ValneVio.SystemUtils;

namespace ValneVio.ArtNet
{

    public class ArtNetReceiever
    {
        SoltetixUDPSocket recvSocket = null;

        Sequence sequences = new Sequence();

        int listenPort = 6454;

        byte currSeq = 0;

        public int UdpPort { get => listenPort; set => listenPort = value; }
        public long TotalBytesReceived { get => totalBytesReceived; } long totalBytesReceived = 0;
        public int NumOfNewSequences { get => numOfNewSequences; }

        int numOfNewSequences = 0;

        CancellationTokenSource listenThreadCancelSrc = null;
        Task listenThreadTask = null;

        /// <summary>
        /// Guarded by lock(artNets) because AddReceiver and RemoveReceiver can run on other threads
        /// while the listen task hands out frames.
        /// </summary>
        List<IArtNetReceiver> artNets = new List<IArtNetReceiver>();

        public SequenceDetails[] SeqDetails
        {
            get => seqDetails;
            set => seqDetails = value;
        }

        SequenceDetails[] seqDetails = new SequenceDetails[256];


        long distributedTime = 0;

        /// <summary>
        /// A second call while running returns true without rebinding; if Bind fails it returns
        /// false and starts no task.
        /// </summary>
        public bool Start()
        {
            if (listenThreadTask != null)
                return true;

            totalBytesReceived = 0;

            for (int i = 0; i < SeqDetails.Length; ++i)
                SeqDetails[i] = new SequenceDetails();

            recvSocket = new SoltetixUDPSocket();
            if (recvSocket.Bind(IPAddress.Any, UdpPort, false) == false)
                return false;

            listenThreadCancelSrc = new CancellationTokenSource();

            listenThreadTask = Task.Factory.StartNew(ListenThread, listenThreadCancelSrc.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            return true;
        }

        public void AddReceiver(IArtNetReceiver ar)
        {
            lock (artNets)
            {
                if (ar == null)
                    throw new Exception("Cannot add the nut receiver");

                if (artNets.Contains(ar))
                    return;

                artNets.Add(ar);
            }
        }

        public void RemoveReceiver(IArtNetReceiver ar)
        {
            lock (artNets)
            {
                artNets.Remove(ar);
            }
        }

        /// <summary>
        /// Receive checks cancellation only between Recv calls, so Stop waits in 5 ms steps; once
        /// MeasuredTime passes 5000 it logs an error on every step but keeps waiting.
        /// </summary>
        public void Stop()
        {
            listenThreadCancelSrc.Cancel();

            MeasureDuration disconnCheck = new MeasureDuration(true);
            while (listenThreadTask.Wait(5) == false)
            {
                if (disconnCheck.MeasuredTime > 5000)
                {
                    EZLogger.Error("FATAL error. Cannot stop an thread.");
                }
            }

            recvSocket.Close();
            recvSocket = null;

            listenThreadCancelSrc.Dispose();
            listenThreadCancelSrc = null;

            listenThreadTask.Dispose();
            listenThreadTask = null;
        }

        void Receive()
        {
            MeasureDuration sw = new MeasureDuration(true);

            // One buffer is allocated per run and refilled by every Recv, and that same array is
            // what sequences.AddUniverse receives each time.
            var buffer = Enumerable.Repeat((byte)0, 1024 * 1024).ToArray(); // 1 MBytes
            while (true)
            {
                if (listenThreadCancelSrc.Token.IsCancellationRequested)
                    break;
                int receivedBytes = recvSocket.Recv(buffer);
                // A return of 0 sleeps 1 ms; any value from 1 to 19, or below 0, is ignored and
                // not added to TotalBytesReceived.
                if (receivedBytes == 0)
                {
                    Thread.Sleep(1); // to prevent zero spining
                }
                else if (receivedBytes >= 20)
                {
                    long currentRecvTime;

                    totalBytesReceived += receivedBytes;
                    currentRecvTime = sw.MeasuredTime;
                    ProcessReceivedPacket(currentRecvTime, buffer, receivedBytes);
                }
            }
        }

        unsafe void ProcessReceivedPacket(long currentRecvTime, byte[] buffer, int receivedBytes)
        {
            fixed (byte* packetBytes = buffer)
            {
                var pArtNet = (ArtNetPacket*)packetBytes;
                if (pArtNet->IsValid() == false)
                    return;

                #region 수신 时间 数据更新
                // A universe seen again while its earlier entry is still flagged IsNew is taken as
                // the start of the next frame, so the frame gathered so far is sent out before
                // this packet is added.
                var prevUniverse = sequences.Universes.FirstOrDefault(x => x.Index == pArtNet->Universe);
                if (prevUniverse != null && prevUniverse.IsNew)
                {
                    DistributeFrame(currentRecvTime);
                    ++numOfNewSequences;
                }
                #endregion

                // Offset 18 is where dmxData starts in ArtNetPacket, and IsValid has already
                // limited Length to 512.
                sequences.AddUniverse(currentRecvTime, pArtNet->Universe, buffer, 18, pArtNet->Length);
            }
        }

        /// <summary>
        /// Receivers run on the listen thread while the lock is held, so a slow receiver delays
        /// reception and blocks AddReceiver and RemoveReceiver. A receiver that adds or removes
        /// receivers from inside Receive would change artNets during the foreach and make it throw.
        /// </summary>
        void DistributeFrame(long currentRecvTime)
        {
            lock (artNets)
            {
                foreach (var ar in artNets)
                    ar.Receive(sequences);
            }

            // --------------------------------------
            // 데이터가 도착했으면 일단 전부 체크해 주고
            // --------------------------------------
            sequences.IsSent = true;

            // --------------------------------------
            // 전송이 완료됐으면 일정 시간 동안 Universe가 안 들어온 Universe에 대해서는
            // 보내지 말라고 통합한다.
            // --------------------------------------
            sequences.RemoveUnusedUniverses(currentRecvTime);

            distributedTime = currentRecvTime;
        }

        void ListenThread()
        {
            Receive();
        }

        /// <summary>
        /// RecvDuration is recvEnd minus recvStart; Start replaces all 256 entries with zeroed
        /// instances.
        /// </summary>
        public class SequenceDetails
        {
            public long recvStart = 0;
            public long recvEnd = 0;

            public SequenceDetails()
            {
            }

            public long RecvDuration => recvEnd - recvStart;
        }
    }
}
