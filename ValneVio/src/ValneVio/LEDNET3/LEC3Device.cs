/*
 * Keeps a TCP link to one LED controller alive on a long-running background task and moves
 * commands both ways. The task loop connects, sends an Info request, and parses the configuration
 * reply. It then loads the device key and picks a protocol handler (additionalImpl) by product
 * type and firmware version. Every few milliseconds it drains received data and flushes queued
 * commands. Callers on other threads queue work with SendCommand or SendRawData and take replies
 * with GetReceivedCommand. Connection phase, socket, config and key live in impl, and the phase
 * must reach CONNECTED_AND_READY before anything is queued or sent.
 */
using ValneVio.Ethernet;
using ValneVio.LEDNET3.LEC3Keys;
using ValneVio.Performance;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ValneVio.LEDNET3
{
    public class LEC3Device
    {
        #region Constants
        public const int NumOfRGBLEDsPerOutput = 1024;
        public const int NumOfRGBWLEDsPerOutput = 768;
        public const int NumOfOutputs = 4;
        public const int DefaultLEC3TCPPort = 9764;
        public const int DefaultRecvBufferSize = 4096;
        #endregion

        #region Statics
        public static bool TrackTimes = false;

        /// <summary>
        /// Received commands of these types keep only their newest copy in rcvCommands and are not
        /// logged; see AddReceivedCommand.
        /// </summary>
        static uint[] autoLinkCmds = new uint[] { (uint)LEC3Command.Commands.DMX };
        /// <summary>
        /// Incremented per instance, so each LedConnection gets a distinct id for log prefixes.
        /// </summary>
        static uint DEV_COUNTER = 0;

        static System.IO.Stream binaryKeyDatabase;
        /// <summary>
        /// Shared by every instance. HandleConfigResponse locks it and loads keys from it, so it
        /// must be set before any device with a nonzero serial connects.
        /// </summary>
        public static System.IO.Stream BinaryKeyDatabase { get { return binaryKeyDatabase; } set { binaryKeyDatabase = value; } }
        #endregion
        private LedConnection impl;
        private EncryptionProtocol additionalImpl;
        /// <summary>
        /// Reused for every received chunk, which is why unparsed data is copied out before being
        /// queued.
        /// </summary>
        private byte[] s_readBuffer = new byte[DefaultRecvBufferSize];
        /// <summary>
        /// Time of the last Disconnect; TryConnect waits 1000 ms past it before trying again.
        /// </summary>
        private Int64 instanceDestroyTime;
        private List<LEC3Command> rcvCommands = new List<LEC3Command>();
        /// <summary>
        /// Caller threads add to this under lock(this), and the task loop moves its entries into a
        /// local list each round.
        /// </summary>
        private List<PendingCommand> toSend = new List<PendingCommand>();

        #region Constructors
        /// <summary>
        /// Init starts the background task here, so the device begins connecting as soon as it is
        /// constructed.
        /// </summary>
        public LEC3Device(IPAddress ip,int usePort=DefaultLEC3TCPPort)
        {
            impl = new LedConnection(DEV_COUNTER++, ip, usePort);

            Init();
        }
        #endregion

        #region Properties
        public IPAddress IP { get { return impl.GetAddress(); } }
        public int Port { get { return impl.GetPort(); } }


        public LEC3Structs.LEC3Config? Config { get { return impl.GetConfig(); } set { impl.SetConfig(value); } }

        public SoltetixAsyncTCPSocket TcpSocket { get { return impl.GetSocket(); } }
        public LEC3Key DALDARELKey { get { return impl.GetKey(); } }
        public long DisconnectTimeout { get { return impl.GetTimeout(); } set { impl.SetTimeout(value); } }
        #endregion

        #region Methods
        /// <summary>
        /// Returns true without starting a second task when one already exists. After Close clears
        /// the task, calling this again starts a new one.
        /// </summary>
        public bool Init()
        {
            if(AsyncMainTask!=null)
            {
                return true;
            }
            mainTaskCancelSource = new CancellationTokenSource();
            AsyncMainTask = Task.Factory.StartNew(MainTask,mainTaskCancelSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return true;
        }
        public void Close()
        {
            if(AsyncMainTask==null)
            {
                return;
            }
            EZLogger.Info(GetLogPrefix() + " closing by: " + DebugUtils.GetMyCallingMethod());
            mainTaskCancelSource.Cancel();
            MeasureDuration md = new MeasureDuration(true);
            // Waits in 100 ms steps. After about 2000 ms it logs an error and stops waiting, so
            // the fields below are cleared even if the task has not ended yet.
            while (true)
            {
                if (AsyncMainTask.IsCanceled||AsyncMainTask.IsCompleted)
                {
                    break;
                }
                if (!AsyncMainTask.Wait(100))
                {
                    if (md.MeasuredTime > 2000)
                    {
                        EZLogger.Error(impl.GetId() + " @close - cancel task timeout! retry..");
                    }
                    else
                    {
                        continue;
                    }

                }
                break;
            }


            mainTaskCancelSource.Dispose();
            AsyncMainTask = null;
            mainTaskCancelSource = null;
        }
        /// <summary>
        /// Polls every 1 ms and returns true only if the phase reaches CONNECTED_AND_READY within
        /// timeout milliseconds.
        /// </summary>
        public bool WaitForConnection(long timeout)
        {
            long timeoutTime = MiscSystemUtils.CurrentTimeMs + timeout;
            while (MiscSystemUtils.CurrentTimeMs < timeoutTime)
            {
                if (IsConnected())
                {
                    return true;
                }
                Thread.Sleep(1);
            }
            return false;
        }
        public bool IsConnected()
        {
            return (impl.GetPhase() == LedConnection.ConnectionPhase.CONNECTED_AND_READY);
        }
        /// <summary>
        /// With immediate set, the bytes go out on the caller's thread while the lock is held;
        /// otherwise they join toSend for the task loop. Returns false when not ready, and true for
        /// a queued entry before it has been sent.
        /// </summary>
        public bool SendRawData(byte[] data, bool immediate = false)
        {
            lock (this)
            {
                if (!IsConnected())
                {
                    return false;
                }
                if (immediate)
                {
                    return this.TcpSocket.Send(data, data.Length);
                }
                else
                {
                    PendingCommand con = new PendingCommand();
                    con.SetData(data);
                    toSend.Add(con);

                }
            }
            return true;
        }
        public bool SendCommand(LEC3Command.Commands cmd, byte[] data = null, bool waitForCmdSendFinish = false)
        {
            if (!IsConnected())
                return false;
            PendingCommand conDat = new PendingCommand();
            conDat.SetCommandType(cmd);
            conDat.SetData(data);
            var myCon = conDat;


            lock (this)
            {
                // Frame, FrameRGBW and DMX are latest-wins. Older queued entries of the same type
                // are dropped, so only the newest goes out. Other commands queue up in order.
                if (cmd == LEC3Command.Commands.Frame)
                {
                    toSend = toSend.Where(a => (a.GetCommandType() != LEC3Command.Commands.Frame)).ToList();
                }
                if (cmd == LEC3Command.Commands.FrameRGBW)
                {
                    toSend = toSend.Where(a => (a.GetCommandType() != LEC3Command.Commands.FrameRGBW)).ToList();
                }
                if (cmd == LEC3Command.Commands.DMX)
                {
                    toSend = toSend.Where(a => (a.GetCommandType() != LEC3Command.Commands.DMX)).ToList();
                }
                toSend.Add(myCon);
            }
            // Blocks until the task loop marks the entry sent. Returns false if the connection
            // stops being ready first, since a cleared queue would otherwise leave the entry
            // unsent forever.
            if (waitForCmdSendFinish)
            {
                while (!myCon.IsSent())
                {
                    if (!IsConnected())
                    {
                        return false;
                    }
                    Thread.Sleep(1);
                }
            }
            return true;

        }
        /// <summary>
        /// Sleeps 20 ms, then retries for up to 5000 ms until a protocol handler exists, and calls
        /// it only once. Returns false on timeout or when the handler reports failure.
        /// </summary>
        public bool EncryptData(byte[] data, out byte[] cryptedData)
        {

            bool encryptSuccess = false;
            cryptedData = null;
            var m = new MeasureDuration(true);
            while (m.MeasuredTime < 5000)
            {
                Thread.Sleep(20);
                lock (this)
                {
                    if (additionalImpl == null)
                    {
                        continue;
                    }
                    encryptSuccess = additionalImpl.EncryptData(data, out cryptedData);
                }
                break;
            }
            return encryptSuccess;
        }
        /// <summary>
        /// Also waits up to 5000 ms for a handler, but encrypts with the device key held by impl
        /// rather than through the handler. Returns true when that key returned data.
        /// </summary>
        public bool EncryptDataRSA(byte[] data, out byte[] cryptedData)
        {
            MeasureDuration m = new MeasureDuration(true);
            cryptedData = null;

            while (m.MeasuredTime < 5000)
            {
                lock (this)
                {
                    if (additionalImpl == null)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    cryptedData = impl.GetKey().CryptOverRSA(data);
                    return (cryptedData != null);

                }

            }
            return false;
        }
        /// <summary>
        /// Removes and returns the earliest queued command of that type, or null when none waits,
        /// so each reply is handed out once.
        /// </summary>
        public LEC3Command GetReceivedCommand(LEC3Command.Commands cmd)
        {
            lock (this)
            {
                for (int i = 0; i < rcvCommands.Count; i++)
                {
                    if ((uint)cmd == rcvCommands[i].CmdType)
                    {
                        LEC3Command ret = rcvCommands[i];
                        rcvCommands.RemoveAt(i);
                        return ret;
                    }
                }
                return null;
            }
        }

        void threadTask()
        {
            Thread.CurrentThread.Name = (GetLogPrefix() + " task");
            // Captured once at start, so Close can clear the field while this loop still sees the
            // cancellation.
            CancellationTokenSource cancelSource = mainTaskCancelSource;
            // A local list lets sending happen outside lock(this), so callers queuing commands are
            // not blocked by socket writes.
            List<PendingCommand> deliveredFrames = new List<PendingCommand>();

            while (true)
            {
                // This 3 ms pause sets the pace of both receiving and sending.
                Thread.Sleep(3);
                if (cancelSource.IsCancellationRequested)
                {
                    EZLogger.Info(GetLogPrefix() + " closing now..");
                    break;
                }
                UpdateConnection();
                lock (this)
                {
                    foreach (PendingCommand c in toSend)
                    {
                        deliveredFrames.Add(c);
                    }
                    toSend.Clear();
                }
                if (!IsConnected())
                {
                    toSend.Clear();
                    continue;
                }
                SendPendingCommands(deliveredFrames);
                deliveredFrames.Clear();

                // Handler callbacks run only when a handler exists; a device with serial 0 gets
                // none.
                if (additionalImpl == null)
                {
                    continue;
                }
                additionalImpl.OnFinishedSendingComands(impl);
                if (additionalImpl.ShouldDisconnect(impl))
                {
                    EZLogger.Info(GetLogPrefix() + " doimpl.AdditionalImpl shouldDisconnect");
                    Disconnect();
                }

            }
            // Leaving the loop always tears down the connection state and the handler.
            Disconnect();

            EZLogger.Info(GetLogPrefix() + " closed..");
        }
        /// <summary>
        /// One round of work: reconnect when DISCONNECTED, and disconnect when the socket has
        /// dropped. Otherwise it lets the handler inject commands, drains received chunks, and
        /// enforces the config-reply timeout.
        /// </summary>
        void UpdateConnection()
        {
            if(impl.GetPhase() == LedConnection.ConnectionPhase.DISCONNECTED)
            {
                TryConnect();
                return;
            }
            if(!impl.GetSocket().IsConnected)
            {
                EZLogger.Info(GetLogPrefix() + " TCP disconected!!");
                Disconnect();
                return;
            }
            if(additionalImpl!=null)
            {
                List<LEC3Command> cmds = new List<LEC3Command>();
                if(additionalImpl.OnBeginSendComands(impl,cmds))
                {
                    // Commands made by the handler go into the received queue, where callers take
                    // them with GetReceivedCommand.
                    cmds.ForEach(AddCustomCommand);
                }
            }


            int packetSizeReceived = 0;
            // Each copied chunk is processed as one message. The loop ends when no data is left or
            // a chunk is empty.
            while (impl.GetSocket().CopyReceivedData(s_readBuffer, out packetSizeReceived))
            {
                if (packetSizeReceived <= 0)
                {
                    break;
                }
                ProcessReceivedData(s_readBuffer, packetSizeReceived);
            }
            // The impl timeout applies only while the phase is CONNECTED_AND_WAIT_SECRET_DATA; it
            // was started by BeginWait in TryConnect.
            if(impl.GetPhase()==LedConnection.ConnectionPhase.CONNECTED_AND_WAIT_SECRET_DATA)
            {
                if (impl.IsTimedOut())
                {
                    EZLogger.Error(GetLogPrefix() + " "+impl.GetState().ToString() + " seconds; state != connected and ready -> close tcp connections, diconnecting..");
                    Disconnect();
                    return;
                }
            }
        }
        void TryConnect()
        {
            // Back-off: a new connect attempt comes at least 1000 ms after the last disconnect.
            if(MiscSystemUtils.CurrentTimeMs<instanceDestroyTime+1000)
            {
                return;
            }
            // The socket is created once and reused for later connects; its 20000 ms disconnect
            // timeout is set only here.
            if(impl.GetSocket()==null)
            {
                SoltetixAsyncTCPSocket socket = new SoltetixAsyncTCPSocket();
                socket.DisconnectTimeout = 20000;
                impl.SetSocket(socket);
            }
            if(!impl.GetSocket().Connect(impl.GetAddress(),impl.GetPort(),1000))
            {
                return;
            }

            if(!impl.GetSocket().BeginAsyncReceiveing(DefaultRecvBufferSize))
            {
                return;
            }
            // ProcessReceivedData treats the first reply to this Info request as the
            // configuration.
            if(!impl.GetSocket().Send(LEC3Structs.LEC3Cmd.CreateCommand((uint)LEC3Command.Commands.Info, null), 0))
            {
                Disconnect();
                return;
            }
            impl.BeginWait(1, 2000);
        }
        void ProcessReceivedData(byte[] data, int len)
        {
            // The first chunk after connecting must parse as configuration. If it does not, the
            // phase drops to DISCONNECTED and the next round reconnects.
            if (impl.GetPhase() == LedConnection.ConnectionPhase.CONNECTED_AND_WAIT_SECRET_DATA)
            {
                if (!impl.GetConfig().HasValue)
                {
                    if (!HandleConfigResponse(data, len))
                    {
                        Trace.WriteLine(" invalid response: is not config / config not satisfied, response: " + ByteArray.ByteArrayToHEXString(s_readBuffer, '|', 0, 8));
                        impl.SetPhase(LedConnection.ConnectionPhase.DISCONNECTED);
                    }
                    return;
                }
            }
            LEC3Command r = new LEC3Command();
            if (r.TryConvertFromRaw(data, len))
            {
                // A handler that returns true has consumed the command; otherwise it goes to
                // rcvCommands.
                if (additionalImpl == null || additionalImpl.OnCustomReceivedData(impl, r, data, len) == false)
                {
                    AddReceivedCommand(r);
                }
            }
            else
            {
                // Unparsable data is still queued, as type None with its own copy of the bytes,
                // because s_readBuffer is overwritten by the next chunk.
                r.CmdType = (uint)LEC3Command.Commands.None;
                r.CmdData = new byte[len];
                Buffer.BlockCopy(data, 0, r.CmdData, 0, len);
                AddReceivedCommand(r);
            }
        }
        void AddReceivedCommand(LEC3Command r)
        {
            lock(this)
            {
                if (r == null)
                    return;
                bool isFrameCommand = true;
                // For DMX, the only autoLinkCmds entry, older queued commands of that type are
                // dropped before the new one is added.
                if (autoLinkCmds.Contains((uint)r.CmdType))
                {
                    isFrameCommand = false;
                    rcvCommands = rcvCommands.Where(a => (a.CmdType != r.CmdType)).ToList();
                }
                if (isFrameCommand)
                {
                    EZLogger.Info(GetLogPrefix() + " adding cmd type: " + r.CmdType.ToString());
                }
                rcvCommands.Add(r);
            }
        }
        void SendPendingCommands(List<PendingCommand> toSend)
        {

            foreach (PendingCommand f in toSend)
            {
                // Frame, FrameRGBW and DMX reach the device only through the handler. Without a
                // handler they are still marked sent, so IsSent means handed on, not delivered.
                if (f.GetCommandType() == LEC3Command.Commands.Frame)
                {
                    if (additionalImpl != null)
                    {
                        additionalImpl.OnSendingFrame(impl, f.GetData());
                    }
                    f.SetSent(true);

                }
                else if(f.GetCommandType()==LEC3Command.Commands.FrameRGBW)
                {
                    if (additionalImpl != null)
                    {
                        additionalImpl.OnSendingFrameRGB_W(impl, f.GetData());
                    }
                    f.SetSent(true);
                }
                else if (f.GetCommandType() == LEC3Command.Commands.DMX)
                {
                    if (additionalImpl != null)
                    {
                        additionalImpl.OnSendingDMX(impl, f.GetData());
                    }
                    f.SetSent(true);
                }
                else
                {
                    byte[] s = null;
                    // Typed commands get LEC3Command framing; entries of type None are written as
                    // the raw bytes given.
                    if(f.GetCommandType()!=LEC3Command.Commands.None)
                    {
                        LEC3Command cm = new LEC3Command();
                        cm.CmdData = f.GetData();
                        cm.CmdType = (uint)f.GetCommandType();
                        s = cm.ConvertToRaw();
                    }
                    else
                    {
                        s = f.GetData();
                    }
                    impl.GetSocket().Send(s, 0);
                    // Marked sent whatever Send returned.
                    f.SetSent(true);
                }

            }
        }
        /// <summary>
        /// Parses the config reply and rejects firmware with a major version below 3. For a device
        /// with a serial, it loads the key and creates and initialises the protocol handler. Any
        /// failure disconnects and returns false.
        /// </summary>
        bool HandleConfigResponse(byte[] data, int len)
        {
            LEC3Structs.LEC3Config? r = ConfigParser.TryParseConfig(data, len);
            if (!r.HasValue)
            {
                return false;
            }
            if (r.HasValue)
            {
                impl.SetConfig(r);
                if (!impl.GetConfig().HasValue || impl.GetConfig().Value.firmwareVersionHigh < 3)
                {
                    EZLogger.Error("E: firmware version not supported! please update firmware version!");
                    Disconnect();
                    return false;
                }
                // For a device with a serial, the phase stays at CONNECTED_AND_WAIT_HANDSHAKE when
                // this method returns.
                impl.SetPhase(LedConnection.ConnectionPhase.CONNECTED_AND_WAIT_HANDSHAKE);

                LEC3Structs.LEC3Config lsc = impl.GetConfig().Value;
                if (lsc.blConfig.SerialNumber == 0)
                {
                    impl.SetPhase(LedConnection.ConnectionPhase.CONNECTED_AND_READY);
                    return true;//factory brand new device -> no keys, no sync data
                }

                // Locked because one static stream serves the task of every device.
                lock (BinaryKeyDatabase)
                {
                    LEC3Key key = (LEC3Keys.LEC3KeyDatabase.LoadKeyFromBinary(BinaryKeyDatabase, (uint)lsc.blConfig.SerialNumber));
                    impl.SetKey(key);
                }
      
                // For product types 1 and 2, a major version above 3 gives ProtocolV6Handler. For
                // major 3, minor 6 or above gives ProtocolV6Handler, 5 gives ChaChaDeviceLink, 4
                // gives FrameEncryptionHandler, and anything lower gives LegacyProtocolHandler.
                if(impl.GetConfig().Value.blConfig.productType == 1 || impl.GetConfig().Value.blConfig.productType == 2)
                {
                    if(impl.GetConfig().Value.firmwareVersionHigh>3 || (impl.GetConfig().Value.firmwareVersionHigh>=3 && impl.GetConfig().Value.firmwareVersionLow >=6))
                    {
                        
                        additionalImpl = new ProtocolV6Handler();
                    }
                    else if (impl.GetConfig().Value.firmwareVersionHigh >= 3 && impl.GetConfig().Value.firmwareVersionLow >= 5)
                    {
                       
                        additionalImpl = new ChaChaDeviceLink();
                    }
                    else if (impl.GetConfig().Value.firmwareVersionHigh >= 3 && impl.GetConfig().Value.firmwareVersionLow >= 4)
                    {
                        
                        additionalImpl = new FrameEncryptionHandler();
                    }
                    else
                    {
                        additionalImpl = new LegacyProtocolHandler();
                    }
                }

                // Product type 3 always gets ChaChaDeviceLink, whatever its firmware. Any type not
                // matched above falls back to LedNetCallbackHandler.
                if (impl.GetConfig().Value.blConfig.productType == 3)
                {
                    additionalImpl = new ChaChaDeviceLink();
                }
                if (additionalImpl == null)
                {
                    additionalImpl = new LedNetCallbackHandler();
                }
                // Disconnect here also drops the new handler, so a later attempt starts from a
                // null additionalImpl.
                if (!additionalImpl.Init(impl))
                {
                    EZLogger.Error(GetLogPrefix() + "failed to initialize additional impl, close connection..");
                    Disconnect();
                    return false;
                }

            }
            return true;

        }
        /// <summary>
        /// Clears both queues, closes and drops the handler, and resets impl. The time stamp it
        /// records drives TryConnect's one-second back-off.
        /// </summary>
        void Disconnect()
        {
            lock (this)
            {
                rcvCommands.Clear();
                toSend.Clear();
                if(additionalImpl!=null)
                {
                    additionalImpl.OnClose();
                    additionalImpl = null;
                }
                impl.Reset();
                instanceDestroyTime = MiscSystemUtils.CurrentTimeMs;
            }
            EZLogger.Info(GetLogPrefix() + " closed by: " + DebugUtils.GetMyCallingMethod());
        }
        string GetLogPrefix()
        {
            // Builds an "id:address : " prefix that starts every log line from this device.
            return impl.GetId().ToString() + ":" + impl.GetAddress().ToString() + " : ";
        }

        #region Tasks and events
        /// <summary>
        /// Non-null while a task exists; Init and Close use it to avoid a second start and to know
        /// what to wait on.
        /// </summary>
        Task AsyncMainTask = null;
        CancellationTokenSource mainTaskCancelSource = null;
        void MainTask()
        {
            threadTask();
        }
        /// <summary>
        /// Routes commands made by the handler into the received queue, with the same latest-wins
        /// rule for autoLinkCmds types.
        /// </summary>
        void AddCustomCommand(LEC3Command cmd)
        {
            AddReceivedCommand(cmd);
        }
        
        #endregion
        #endregion


    }
}
