/*
 * Holds three independent pieces: a lock-guarded wrapper over native FTDI D2XX calls, an encrypted
 * UDP link that streams compressed LED frames to a device, and two WinForms drawing helpers for
 * laser data. The link is driven by its connection object. StartHandshake sends a fresh key, a
 * type-7 reply accepted in state 7 leads to the data-channel request, and a type-200 reply
 * accepted in state 200 opens the UDP socket. After that, ProcessIncoming drains received
 * datagrams, and a frame goes out only once the device has asked for one. The editor maps a
 * piecewise-linear function's points between function space and a screen rectangle, and the
 * renderer draws a looped point list with pan and zoom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using ValneVio.Cryptography;
using ValneVio.Ethernet;
using ValneVio.GUIUtils;
using ValneVio.Laser;
using ValneVio.Laser.LaserDebug;
using ValneVio.LEDNET3;
using static ValneVio.LEDNET3.LEC3FrameStructs;
using ValneVio.Mathematics;
using ValneVio.Performance;
using ValneVio.Performance.FrameTrackers;
using ValneVio.SystemUtils;

/// <summary>
/// Static wrappers over the native D2XX entry points. Device-list rebuilding and handle closing are
/// serialised through one shared lock, while WriteDevice runs without it.
/// </summary>
internal sealed class FtdiDriver
{
    /// <summary>
    /// Each import returns the D2XX status code, where zero means success, which is what the
    /// wrappers below test.
    /// </summary>
    [DllImport(@"FTD2XX.dll")]
    private static extern unsafe int FT_ListDevices(byte* pv, byte* pBuffer, uint dwFlags);
    [DllImport(@"FTD2XX.dll")]
    private static extern unsafe int FT_CreateDeviceInfoList(uint* lpdwNumDevs);
    [DllImport(@"FTD2XX.dll")]
    private static extern unsafe int FT_GetDeviceInfoDetail(uint dwIndex, uint* lpdwFlags, uint* lpdwType, uint* lpdwID,
        uint* lpdwLocId, byte* pcSerialNumber, byte* pcDescription, byte** ftHandle);
    [DllImport(@"FTD2XX.dll")]
    private static extern unsafe int FT_Open(int deviceNumber, byte** ftHandle);
    [DllImport(@"FTD2XX.dll")]
    private static extern unsafe int FT_Close(byte* ftHandle);

    [DllImport(@"FTD2XX.dll")]
    private static extern unsafe int FT_Write(byte* ftHandle, byte* pBuffer, uint dwBytesToWrite,
        uint* lpdwBytesWritten);
    [DllImport(@"FTD2XX.dll")]
    private static extern unsafe int FT_SetTimeouts(byte* ftHandle, uint dwReadTimeout, uint dwWriteTimeout);
    /// <summary>
    /// Shared by GetDeviceCount and CloseDevice, so a device-list rebuild and a close cannot run at
    /// the same time from different threads.
    /// </summary>
    private static object syncRoot = new object();

    /// <summary>
    /// Rebuilds the driver's device info list and returns its size. Any non-zero status is reported
    /// as zero devices, so callers cannot tell a driver failure from an empty bus.
    /// </summary>
    public static unsafe int GetDeviceCount()
    {
        lock (syncRoot)
        {
            uint num = 0;
            if (FT_CreateDeviceInfoList(&num) != 0)
            {
                return 0;
            }

            return (int)num;
        }
    }

    /// <summary>
    /// Closes the handle under the lock. The status returned by FT_Close is not checked, so nothing
    /// is reported back to the caller.
    /// </summary>
    public static unsafe void CloseDevice(byte* handle)
    {
        lock (syncRoot)
        {
            FT_Close(handle);
        }
    }

    /// <summary>
    /// Returns true only when the driver call succeeds and every requested byte was written. A
    /// short write, such as 60 of 64 bytes, counts as failure, and the remainder is not resent
    /// here.
    /// </summary>
    public static unsafe bool WriteDevice(byte* handle, byte* buffer, uint length)
    {
        uint num;
        if (FT_Write(handle, buffer, length, &num) != 0)
        {
            return false;
        }


        if (num != length)
        {
            return false;
        }

        return true;
    }
}

internal sealed partial class ChaChaDeviceLink : EncryptionProtocol
{
    /// <summary>
    /// Created only when the device accepts the data channel with its type-200 reply, and null
    /// again after Disconnect. Every send and receive path returns early while it is null.
    /// </summary>
    private SoltetixUDPSocket socket;
    /// <summary>
    /// Device address paired with a port chosen per serial number. The local socket is later bound
    /// to the same port number.
    /// </summary>
    private IPEndPoint remoteEndPoint;
    /// <summary>
    /// The key, the nonce and the starting counter are regenerated randomly on each handshake and
    /// sent to the device. Every encryption builds a new cipher from these three values.
    /// </summary>
    private byte[] key = new byte[32];
    private byte[] nonce = new byte[12];
    private uint counter;
    /// <summary>
    /// Set when the device sends a type-8 request and cleared once a frame is sent, so at most one
    /// frame goes out per accepted request.
    /// </summary>
    private bool frameRequested;
    /// <summary>
    /// Holds the latest frame waiting for a request. A newer submission overwrites an unsent one,
    /// so only the most recent frame is kept.
    /// </summary>
    private byte[] pendingFrame;
    private int sentFrameCount;
    /// <summary>
    /// Control payload sent right after the next frame. A newer value replaces an older unsent one.
    /// </summary>
    private byte[] pendingControlData;
    /// <summary>
    /// Id byte of the last accepted frame request, used to ignore repeats of the same request. It
    /// is reset to null on Disconnect.
    /// </summary>
    private byte? lastFrameRequestId;
    private long lastFrameSentTime;
    private long lastControlSentTime;
    private MiniLZO2 compressor = new MiniLZO2();
    private DALDARELCompleteFrame completeFrame = new DALDARELCompleteFrame();
    /// <summary>
    /// Updated when the handshake starts, on each accepted handshake reply and on each received
    /// datagram. IsResponseTimedOut measures against it.
    /// </summary>
    private long lastActivityTime;
    /// <summary>
    /// Reused output buffer for Encrypt. It grows on demand and is never shrunk.
    /// </summary>
    private ByteArray encryptedFrame = new ByteArray();
    /// <summary>
    /// Reused command wrapper that carries the encrypted bytes as type 8 for frames or type 9 for
    /// control data.
    /// </summary>
    private LEC3StaticCmd staticCmd = new LEC3StaticCmd();
    private byte[] receiveBuffer = new byte[2048];
    /// <summary>
    /// Received commands waiting for FlushPendingCommands. ReceiveCommands keeps at most one type-3
    /// command here by replacing any older one.
    /// </summary>
    private List<LEC3Command> pendingCommands = new List<LEC3Command>();
    private int trackedFrameCount;
    private FrameTimeTracker sendTracker = new FrameTimeTracker()
    {
        Name = StringTable.aft(614192100)
    };
    private FrameTimeTracker receiveTracker = new FrameTimeTracker()
    {
        Name = StringTable.aft(614192119)
    };


    public ChaChaDeviceLink()
    {
    }

    /// <summary>
    /// Process-wide map from device serial number to UDP port, so a device that reconnects gets its
    /// earlier port. New serials take ports upward from 9765.
    /// </summary>
    private static Dictionary<int, int> portsBySerial = new Dictionary<int, int>();
    private static int nextPort = 9765;

    /// <summary>
    /// True once more than the connection's timeout has passed since the last activity on the same
    /// clock. For example, with last activity at 10000 and a timeout of 3000, it first returns true
    /// after 13000.
    /// </summary>
    public bool IsResponseTimedOut(LedConnection connection)
    {
        if (MiscSystemUtils.CurrentTimeMs > lastActivityTime + connection.GetTimeout())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks the device endpoint, generates a 32-byte key, a 12-byte nonce and a random counter,
    /// and sends them through the connection's own socket, because the link has no socket of its
    /// own yet. It then makes the connection wait in state 7 with a limit of 2000, and
    /// HandleCommandResponse handles the reply. The method returns true on every path.
    /// </summary>
    public bool StartHandshake(LedConnection connection)
    {
        ValneVio.SystemUtils.EZLogger.Info(StringTable.aft(614191883));
        IPAddress address = connection.GetAddress();
        ValneVio.LEDNET3.LEC3Structs.LEC3Config config = connection.GetConfig().Value;
        // The port depends only on the serial number from the device config, so one device keeps
        // the same port across handshakes.
        remoteEndPoint = new IPEndPoint(address, GetPortForSerial((int)config.blConfig.SerialNumber));
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
        {
            random.GetBytes(nonce);
            random.GetBytes(key);
            byte[] counterBytes = new byte[4];
            random.GetBytes(counterBytes);
            // Clearing the top bit keeps the starting counter below 2^31. For example, 0xFFFFFFFF
            // becomes 0x7FFFFFFF, which leaves at least 2^31 block counts before the 32-bit
            // counter wraps.
            counter = BitConverter.ToUInt32(counterBytes, 0) & 0x7FFFFFFFu;
        }

        connection.GetKey().SendChaChaKey(connection.GetSocket(), key, nonce, counter);
        connection.BeginWait(7u, 2000L);
        // The two trackers are registered only when time tracking is enabled. They are still
        // filled in later under the same check.
        if (LEC3Device.TrackTimes)
        {
            StaticTimeTrackers.AddTracker(receiveTracker);
            StaticTimeTrackers.AddTracker(sendTracker);
        }

        MarkActivity();
        return true;
    }

    /// <summary>
    /// Called on each tick. Receiving first means a request that arrives during this call can be
    /// served at once by a frame submitted earlier.
    /// </summary>
    public void ProcessIncoming(LedConnection connection)
    {
        ReceiveCommands();
        TrySendPendingFrame(connection);
    }

    /// <summary>
    /// Handles the two handshake replies, each accepted only when the connection's state equals the
    /// command type. Each reply must carry exactly two data bytes with a zero first byte; otherwise
    /// an exception is thrown, with the first byte appended as the status. Any other command
    /// returns false and is left unhandled.
    /// </summary>
    public bool HandleCommandResponse(LedConnection connection, LEC3Command command, byte[] data, int length)
    {
        if (connection.GetState() == 7u && command.CmdType == 7)
        {
            if (command.CmdData.Length != 2)
            {
                throw new Exception(StringTable.aft(614192039));
            }

            if (command.CmdData[0] != 0)
            {
                throw new Exception(StringTable.aft(614192064) + command.CmdData[0]);
            }

            ValneVio.SystemUtils.EZLogger.Info(StringTable.aft(614191479) + connection.GetId());
            connection.Finish();
            // The data-channel request is sent right after the key is accepted, and activity is
            // refreshed so the wait for the next reply starts from now.
            RequestDataChannel(connection);
            MarkActivity();
            return true;
        }

        if (connection.GetState() == 200u && command.CmdType == 200)
        {
            if (command.CmdData.Length != 2)
            {
                throw new Exception(StringTable.aft(614191764));
            }

            if (command.CmdData[0] != 0)
            {
                throw new Exception(StringTable.aft(614191797) + command.CmdData[0].ToString());
            }

            // The local socket binds to all interfaces on the same port number as the device
            // endpoint, taken from the per-serial map.
            socket = new SoltetixUDPSocket();
            socket.Bind(IPAddress.Any, remoteEndPoint.Port, true);
            ValneVio.SystemUtils.EZLogger.Info(string.Concat(connection.GetId(), StringTable.aft(614191837), remoteEndPoint.Port.ToString(),
                StringTable.aft(614172292)));
            connection.Finish();
            MarkActivity();
            // An empty type-0 command is the first datagram sent to the device over the new
            // socket.
            byte[] array = new LEC3Command
            {
                CmdType = 0,
                CmdData = new byte[0]
            }.ConvertToRaw();
            socket.Send(array, 0, array.Length, remoteEndPoint);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves the buffered received commands into the caller's list in arrival order and empties the
    /// buffer. Returns true only if there was at least one.
    /// </summary>
    public bool FlushPendingCommands(LedConnection connection, List<LEC3Command> commands)
    {
        if (pendingCommands.Count > 0)
        {
            pendingCommands.ForEach(delegate(LEC3Command command)
            {
                commands.Add(command);
            });
            pendingCommands.Clear();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stores the frame and sends it at once if the device is already waiting; otherwise it waits
    /// for the next accepted type-8 request. Returns true whether or not anything was sent.
    /// </summary>
    public bool SubmitFrame(LedConnection connection, byte[] frame)
    {
        pendingFrame = frame;
        TrySendPendingFrame(connection);
        return true;
    }

    /// <summary>
    /// Works like SubmitFrame after passing the frame through ByteArrayUtils.crk. Its result is
    /// false in every case.
    /// </summary>
    public bool SubmitConvertedFrame(LedConnection connection, byte[] frame)
    {
        ByteArray byteArray = ByteArrayUtils.crk(frame);
        pendingFrame = byteArray.ToArray();
        TrySendPendingFrame(connection);
        return false;
    }

    /// <summary>
    /// Only queues the data. It is sent after the next frame goes out, never directly from this
    /// method.
    /// </summary>
    public bool SubmitControlFrame(LedConnection connection, byte[] data)
    {
        pendingControlData = data;
        return true;
    }

    /// <summary>
    /// Encrypts a one-off payload into a fresh array of the same length, using a new cipher from
    /// the session values. The reusable frame buffer is not touched.
    /// </summary>
    public bool EncryptPayload(byte[] payload, out byte[] encrypted)
    {
        ChaCha20Cipher chaCha20Cipher = new ChaCha20Cipher(key, nonce, counter);
        encrypted = new byte[payload.Length];
        chaCha20Cipher.EncryptBytes(encrypted, payload, encrypted.Length);
        return true;
    }

    /// <summary>
    /// Closes the data socket if one is open and forgets the last request id, so the first request
    /// after reconnecting is accepted even if it repeats the old id. Key material and queued data
    /// are left as they are.
    /// </summary>
    public void Disconnect()
    {
        if (socket != null)
        {
            EZLogger.Info(StringTable.aft(614191622) + remoteEndPoint.Port.ToString());
            socket.Close();
            socket = null;
        }

        lastFrameRequestId = null;
    }

    /// <summary>
    /// Needs both a request and a frame. Each send consumes the request, and queued control data
    /// follows immediately. The frame and the flag are cleared even when SendFrame returns false,
    /// for example before the socket exists.
    /// </summary>
    private void TrySendPendingFrame(LedConnection connection)
    {
        if (!frameRequested || pendingFrame == null)
        {
            return;
        }

        SendFrame(connection, pendingFrame);
        pendingFrame = null;
        frameRequested = false;
        TrySendControlData(connection);
    }

    /// <summary>
    /// Clears the queued data after one send attempt, whatever the result.
    /// </summary>
    private void TrySendControlData(LedConnection connection)
    {
        if (pendingControlData == null)
        {
            return;
        }

        SendControlData(connection, pendingControlData);
        pendingControlData = null;
    }

    /// <summary>
    /// Compresses the raw frame, wraps it with a checksum of the uncompressed bytes plus both
    /// lengths, encrypts the whole wrapped frame, and sends it as a type-8 command split across UDP
    /// packets.
    /// </summary>
    private bool SendFrame(LedConnection connection, byte[] frame)
    {
        if (socket == null)
        {
            return false;
        }

        ByteArray byteArray = compressor.Compress(frame);
        completeFrame.SetFrameData(LEC3Utils.CountChecksum(frame, (uint)frame.Length), (uint)byteArray.UsedLength, (uint)frame.Length,
            byteArray);
        Encrypt(completeFrame.CompleteFrame);
        if (LEC3Device.TrackTimes)
        {
            sendTracker.RememberTime();
        }

        ++sentFrameCount;
        // ReceiveCommands uses this time to accept a repeated request id once more than 100 has
        // passed since this send.
        lastFrameSentTime = MiscSystemUtils.CurrentTimeMs;
        staticCmd.InitAndCopyDataFrom(8, encryptedFrame);
        return socket.SendSplitToPackets(staticCmd.Data.Array, staticCmd.Data.UsedLength, remoteEndPoint);
    }

    /// <summary>
    /// Throttled to one send per 25 on the millisecond clock. For example, a call 10 after the
    /// previous send returns false without sending anything. Unlike SendFrame, it does not wait for
    /// a device request.
    /// </summary>
    public bool SendControlData(LedConnection connection, byte[] data)
    {
        if (socket == null || MiscSystemUtils.CurrentTimeMs < lastControlSentTime + 25)
        {
            return false;
        }

        ByteArray byteArray = compressor.Compress(data);
        completeFrame.SetFrameData(LEC3Utils.CountChecksum(data, (uint)data.Length), (uint)byteArray.UsedLength, (uint)data.Length,
            byteArray);
        // Control data shares the compressor, the frame wrapper, the encrypted buffer and the
        // command wrapper with SendFrame. Because of these shared buffers, the two must not run
        // concurrently.
        Encrypt(completeFrame.CompleteFrame);
        lastControlSentTime = MiscSystemUtils.CurrentTimeMs;
        staticCmd.InitAndCopyDataFrom(9, encryptedFrame);
        return socket.SendSplitToPackets(staticCmd.Data.Array, staticCmd.Data.UsedLength, remoteEndPoint);
    }

    /// <summary>
    /// Grows the reused buffer when it is too small, then writes exactly UsedLength cipher bytes.
    /// Each call builds a new cipher from the session key, nonce and counter.
    /// </summary>
    private void Encrypt(ByteArray source)
    {
        ChaCha20Cipher chaCha20Cipher = new ChaCha20Cipher(key, nonce, counter);
        if (encryptedFrame.MaxLength < source.UsedLength)
        {
            encryptedFrame.IncreaseMaxSize(source.UsedLength);
        }

        encryptedFrame.Clear();
        chaCha20Cipher.EncryptBytes(encryptedFrame.Array, source.Array, source.UsedLength);
        encryptedFrame.UsedLength = source.UsedLength;
    }

    /// <summary>
    /// Reads datagrams until Recv returns 0, counting every datagram as activity. A datagram that
    /// fails to parse ends this call's draining early.
    /// </summary>
    private void ReceiveCommands()
    {
        if (socket == null)
        {
            return;
        }

        int received;
        do
        {
            received = socket.Recv(receiveBuffer);
            if (received == 0)
            {
                return;
            }

            MarkActivity();
            LEC3Command lec3Command = new LEC3Command();
            if (!lec3Command.TryConvertFromRaw(receiveBuffer, received))
            {
                return;
            }

            if (lec3Command.CmdType == 8)
            {
                if (LEC3Device.TrackTimes)
                {
                    receiveTracker.RememberTime();
                }

                // A request is accepted if it is the first one, carries a different id byte, or
                // arrives more than 100 after the last frame was sent. For example, a repeat of id
                // 5 arriving 40 after a send is ignored, while the same repeat 150 after is
                // accepted.
                if (!lastFrameRequestId.HasValue || lastFrameRequestId.Value != lec3Command.CmdData[0] ||
                    MiscSystemUtils.CurrentTimeMs > lastFrameSentTime + 100)
                {
                    frameRequested = true;
                    lastFrameRequestId = lec3Command.CmdData[0];
                    if (LEC3Device.TrackTimes)
                    {
                        // The count of accepted requests is copied into both trackers so their
                        // samples line up.
                        ++trackedFrameCount;
                        sendTracker.Counter = trackedFrameCount;
                        receiveTracker.Counter = trackedFrameCount;
                    }
                }
            }

            // Only the newest type-3 command is kept. Older type-3 entries are filtered out before
            // it is appended, and entries of other types stay.
            if (lec3Command.CmdType == 3)
            {
                pendingCommands = Enumerable.Where(pendingCommands, delegate(LEC3Command command)
                {
                    if (command.CmdType != 3)
                    {
                        return true;
                    }

                    return false;
                }).ToList();
                pendingCommands.Add(lec3Command);
            }
        } while (received != 0);
    }

    private void MarkActivity()
    {
        lastActivityTime = MiscSystemUtils.CurrentTimeMs;
    }

    /// <summary>
    /// Returns the cached port for a known serial. Otherwise, under a lock on the map, nextPort is
    /// advanced past any port that has exactly one active UDP listener, and that port is assigned.
    /// For example, with 9765 taken and 9766 free, a new serial gets 9766 and nextPort becomes
    /// 9767. Assigned ports are never released.
    /// </summary>
    private static int GetPortForSerial(int serialNumber)
    {
        lock (portsBySerial)
        {
            if (portsBySerial.ContainsKey(serialNumber))
            {
                return portsBySerial[serialNumber];
            }

            while (Enumerable.Count(Enumerable.Where(IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners(),
                       delegate(IPEndPoint listener)
                       {
                           if (listener.Port != nextPort)
                           {
                               return false;
                           }

                           return true;
                       })) == 1)
            {
                nextPort++;
            }

            portsBySerial.Add(serialNumber, nextPort);
            nextPort++;
            return portsBySerial[serialNumber];
        }
    }
}

/// <summary>
/// Mouse-driven editor for a LinearFunction's breakpoints, drawn inside the screen rectangle set by
/// SetArea. Points are stored in the function's AreaRect space with Y growing upward. Edits keep X
/// strictly increasing between neighbours and keep Y within AreaRect.
/// </summary>
internal sealed class LaserPointEditor
{
    /// <summary>
    /// These colours are static, so changing them affects every editor instance.
    /// </summary>
    public static Color pointColor = Color.FromArgb(byte.MaxValue, 180, 120, 0);
    public static Color selectedColor = Color.Red;
    private LinearFunction function;
    /// <summary>
    /// Screen rectangle that maps onto the function's AreaRect. It is an empty rectangle until
    /// SetArea is called.
    /// </summary>
    private Rectangle area;
    private bool dragging;
    /// <summary>
    /// A value of -1 means no point is selected.
    /// </summary>
    private int selectedIndex = -1;

    public LaserPointEditor(LinearFunction function)
    {
        this.function = function;
    }

    /// <summary>
    /// With no valid selection, reports the left edge of AreaRect.
    /// </summary>
    public int GetPointX()
    {
        if (0 <= selectedIndex && selectedIndex < function.Points.Length)
        {
            return function.Points[selectedIndex].X;
        }

        return function.AreaRect.X;
    }

    /// <summary>
    /// Clamps X to one unit inside its neighbours so points stay strictly ordered. For example,
    /// neighbours at 10 and 20 allow 11 to 19. The first and last points are bounded by AreaRect.X
    /// and AreaRect.Right instead.
    /// </summary>
    public void SetPointX(int x)
    {
        if (0 <= selectedIndex && selectedIndex < function.Points.Length)
        {
            int minX = function.AreaRect.X;
            int maxX = function.AreaRect.Right;
            if (selectedIndex > 0)
            {
                minX = function.Points[selectedIndex - 1].X + 1;
            }

            if (selectedIndex < function.Points.Length - 1)
            {
                maxX = function.Points[selectedIndex + 1].X - 1;
            }

            MathUtils.PutToRange(ref x, minX, maxX);
            function.Points[selectedIndex].X = x;
        }
    }

    /// <summary>
    /// With no valid selection, reports the bottom of AreaRect.
    /// </summary>
    public int GetPointY()
    {
        if (0 <= selectedIndex && selectedIndex < function.Points.Length)
        {
            return function.Points[selectedIndex].Y;
        }

        return function.AreaRect.Bottom;
    }

    /// <summary>
    /// Y is limited only to AreaRect's vertical span, so points may share Y values.
    /// </summary>
    public void SetPointY(int y)
    {
        if (0 <= selectedIndex && selectedIndex < function.Points.Length)
        {
            MathUtils.PutToRange(ref y, function.AreaRect.Y, function.AreaRect.Bottom);
            function.Points[selectedIndex].Y = y;
        }
    }

    public void SetArea(Rectangle rectangle)
    {
        area = rectangle;
    }

    /// <summary>
    /// Draws a flat line from the left edge to the first point, segments between the points, and a
    /// flat line from the last point to the right edge. With no points, a single line runs along
    /// the bottom of the area. Each point then gets a 4x4 square, in the selected colour for the
    /// selected point. The selected point's values are printed centred over the area with a
    /// half-transparent white brush.
    /// </summary>
    public void Draw(Graphics graphics)
    {
        Pen pen = new Pen(pointColor, 2f);
        if (function.Points.Length == 0)
        {
            graphics.DrawLine(pen, area.X, area.Bottom, area.Right, area.Bottom);
            return;
        }

        int i;
        Point p = ToScreen(function.Points[0]);
        graphics.DrawLine(pen, area.X, p.Y, p.X, p.Y);
        for (i = 1; i < function.Points.Length; ++i)
        {
            Point p2 = ToScreen(function.Points[i]);
            graphics.DrawLine(pen, p.X, p.Y, p2.X, p2.Y);
            p = p2;
        }

        graphics.DrawLine(pen, p.X, p.Y, area.Right, p.Y);
        Pen pen2 = new Pen(pointColor, 2f);
        for (i = 0; i < function.Points.Length; ++i)
        {
            Point point = ToScreen(function.Points[i]);
            if (i == selectedIndex)
            {
                pen2.Color = selectedColor;
            }
            else
            {
                pen2.Color = pointColor;
            }

            graphics.DrawRectangle(pen2, point.X - 2, point.Y - 2, 4, 4);
        }

        if (0 <= selectedIndex && selectedIndex < function.Points.Length)
        {
            string text = string.Format(StringTable.aft(614197238), (object)GetPointX(), (object)GetPointY());
            Font safeFont = Utils.GetSafeFont(8f, StringTable.aft(614190076), FontStyle.Bold);
            SolidBrush brush = new SolidBrush(Color.FromArgb(128, byte.MaxValue, byte.MaxValue, byte.MaxValue));
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            graphics.DrawString(text, safeFont, brush, area, stringFormat);
        }
    }

    /// <summary>
    /// Ignores clicks outside the area, with the right and bottom edges excluded. Where the new
    /// point lands in the list is decided by function.AddPoint.
    /// </summary>
    public void AddPointAt(Point location)
    {
        if (location.X < area.X || area.Right <= location.X || location.Y < area.Y || area.Bottom <= location.Y)
        {
            return;
        }

        Point point = ToFunction(location);
        function.AddPoint(point);
    }

    /// <summary>
    /// Selects the closest point whose squared screen distance is under 100, that is within 10
    /// pixels. For example, with squared distances of 81 and 36, the second point wins. A miss
    /// clears the selection; a hit also starts dragging.
    /// </summary>
    public void HitTest(Point location, out bool hit)
    {
        selectedIndex = -1;
        hit = false;
        double bestDistance = 100.0;
        for (int i = 0; i < function.Points.Length; ++i)
        {
            Point b = ToScreen(function.Points[i]);
            double distance = Distances.SquarePtDistance(location, b);
            if (distance < 100.0 && distance < bestDistance)
            {
                bestDistance = distance;
                selectedIndex = i;
            }
        }

        if (selectedIndex < 0)
        {
            return;
        }

        dragging = hit = true;
    }

    /// <summary>
    /// Converts the mouse position into function space and then applies the same limits as
    /// SetPointX and SetPointY together.
    /// </summary>
    public void DragSelected(Point location)
    {
        if (!dragging || selectedIndex < 0 || selectedIndex >= function.Points.Length)
        {
            return;
        }

        Point b = ToFunction(location);
        int minX = function.AreaRect.X;
        int maxX = function.AreaRect.Right;
        if (selectedIndex > 0)
        {
            minX = function.Points[selectedIndex - 1].X + 1;
        }

        if (selectedIndex < function.Points.Length - 1)
        {
            maxX = function.Points[selectedIndex + 1].X - 1;
        }

        int x = b.X;
        int y = b.Y;
        MathUtils.PutToRange(ref x, minX, maxX);
        MathUtils.PutToRange(ref y, function.AreaRect.Y, function.AreaRect.Bottom);
        function.Points[selectedIndex].X = x;
        function.Points[selectedIndex].Y = y;
    }

    /// <summary>
    /// Stops dragging but keeps the selection, so the point can still be edited or removed.
    /// </summary>
    public void EndDrag(Point location)
    {
        dragging = false;
    }

    /// <summary>
    /// Copies every point except the selected one into a new array one element shorter, replaces
    /// the function's points, and clears the selection.
    /// </summary>
    public void RemoveSelected(Point location)
    {
        if (selectedIndex < 0 || selectedIndex >= function.Points.Length)
        {
            return;
        }

        Point[] array = new Point[function.Points.Length - 1];
        for (int i = 0; i < selectedIndex; ++i)
        {
            array[i] = function.Points[i];
        }

        for (int i = selectedIndex + 1; i < function.Points.Length; ++i)
        {
            array[i - 1] = function.Points[i];
        }

        function.Points = array;
        selectedIndex = -1;
    }

    /// <summary>
    /// Linear map from AreaRect to the screen area, with Y flipped because function Y grows upward.
    /// For example, mapping AreaRect (0,0,100,100) to area (10,10,200,200), point (50,25) gives x =
    /// 10+200*0.5 = 110 and y = 10+200*0.75 = 160. Both results are truncated toward zero.
    /// </summary>
    private Point ToScreen(Point point)
    {
        float num = (float)(point.X - function.AreaRect.X) / (float)function.AreaRect.Width;
        float num2 = (float)area.X + (float)area.Width * num;
        num = 1f - (float)(point.Y - function.AreaRect.Y) / (float)function.AreaRect.Height;
        float num3 = (float)area.Y + (float)area.Height * num;
        return new Point((int)num2, (int)num3);
    }

    /// <summary>
    /// Inverse of ToScreen. Because both directions truncate, a round trip can drift by one unit.
    /// </summary>
    private Point ToFunction(Point point)
    {
        float num = (float)(point.X - area.X) / (float)area.Width;
        float num2 = (float)function.AreaRect.X + (float)function.AreaRect.Width * num;
        num = 1f - (float)(point.Y - area.Y) / (float)area.Height;
        float num3 = (float)function.AreaRect.Y + (float)function.AreaRect.Height * num;
        return new Point((int)num2, (int)num3);
    }
}

/// <summary>
/// Draws an LFrame's points into an off-screen bitmap, with pan and zoom driven by the mouse and
/// stepping through a selected point. Frame coordinates span a 65536-wide range centred on zero and
/// are mapped into bitmap pixels by ToScreen.
/// </summary>
internal sealed class LaserFrameRenderer
{
    private LFrame frame;
    /// <summary>
    /// Null until Resize is given a positive size. ToScreen reads its size, so it must exist before
    /// a frame is drawn or clicked.
    /// </summary>
    private Bitmap bitmap;
    private bool panning;
    private Point panStart;
    private Point lastPanPoint;
    /// <summary>
    /// Pan offset in frame units, subtracted before zoom is applied.
    /// </summary>
    private PointF offset = new PointF(0f, 0f);
    private float zoom = 1f;
    private FrameDisplayProps displayProps = new FrameDisplayProps();
    /// <summary>
    /// A value of -1 means no point is selected.
    /// </summary>
    private int selectedIndex = -1;

    internal LFrame GetFrame()
    {
        return frame;
    }

    internal void SetFrame(LFrame value)
    {
        frame = value;
    }


    internal FrameDisplayProps GetDisplayProps()
    {
        return displayProps;
    }

    internal void SetDisplayProps(FrameDisplayProps value)
    {
        displayProps = value;
    }

    public int GetSelectedIndex()
    {
        return selectedIndex;
    }

    /// <summary>
    /// Clamps the index into the frame's point range. For example, 12 on a 10-point frame selects
    /// 9, and -3 selects 0. With no frame or no points, the selection is cleared.
    /// </summary>
    public void SetSelectedIndex(int index)
    {
        if (!HasFrame() || frame.Points.Length == 0)
        {
            selectedIndex = -1;
            return;
        }

        selectedIndex = index;
        MathUtils.PutToRange(ref selectedIndex, 0, frame.Points.Length - 1);
    }

    /// <summary>
    /// Replaces the bitmap on each call. A zero or negative dimension leaves no bitmap.
    /// </summary>
    public void Resize(int width, int height)
    {
        if (width <= 0 || height <= 0)
        {
            bitmap = null;
        }
        else
        {
            bitmap = new Bitmap(width, height);
        }
    }

    /// <summary>
    /// Starts at 0 when nothing is selected and wraps from the last point back to 0.
    /// </summary>
    public void SelectNext()
    {
        if (!HasFrame())
        {
            return;
        }

        if (!HasSelection())
        {
            selectedIndex = 0;
            return;
        }

        selectedIndex++;
        if (selectedIndex >= frame.Points.Length)
        {
            selectedIndex = 0;
        }
    }

    /// <summary>
    /// Steps back and wraps to the last point. From no selection (-1) it also lands on the last
    /// point, because -2 is below zero.
    /// </summary>
    public void SelectPrevious()
    {
        if (!HasFrame())
        {
            return;
        }

        selectedIndex--;
        if (selectedIndex < 0)
        {
            selectedIndex = frame.Points.Length - 1;
        }
    }

    /// <summary>
    /// Returns the frame description and, when a point is selected, that point's index, coordinates
    /// and multiplier. These are followed by its colour, or by a fixed text for blank points.
    /// </summary>
    public override string ToString()
    {
        if (!HasFrame())
        {
            return StringTable.aft(614196488);
        }

        string text = frame.ToString();
        if (HasSelection())
        {
            LPoint lPoint = frame.Points[selectedIndex];
            text=text + StringTable.aft(614196896) + selectedIndex.ToString(StringTable.aft(614196910)) + StringTable.aft(614196923) + lPoint.x.ToString(StringTable.aft(614196933)) + StringTable.aft(614172021) + lPoint.y.ToString(StringTable.aft(614196933)) + StringTable.aft(614196945) + lPoint.multiplier.ToString(StringTable.aft(614196957)) + StringTable.aft(614185889);
            if (!lPoint.IsBlank)
            {
                text = text + StringTable.aft(614196964) + lPoint.r.ToString(StringTable.aft(614189127)) + StringTable.aft(614185889) + lPoint.g.ToString(StringTable.aft(614189127)) + StringTable.aft(614185889) + lPoint.b.ToString(StringTable.aft(614189127));
            }
            else
            {
                text += StringTable.aft(614196978);
            }
        }

        return text;
    }

    /// <summary>
    /// The bitmap is used as a back buffer: it is cleared to black, the frame is drawn onto it if
    /// there is one, and the result is copied to the target at the origin.
    /// </summary>
    public void Render(Graphics graphics)
    {
        if (bitmap == null)
        {
            return;
        }

        using (Graphics bitmapGraphics = Graphics.FromImage(bitmap))
        {
            bitmapGraphics.Clear(Color.Black);
        }
        if (frame != null)
        {
            DrawFrame(bitmap);
        }

        graphics.DrawImage(bitmap, 0, 0);
    }

    /// <summary>
    /// Each segment is coloured by its end point: grey and dotted when that point is blank,
    /// otherwise solid in the point's RGB colour. Point markers and multiplier labels are drawn at
    /// the end point of each step.
    /// </summary>
    public void DrawFrame(Bitmap target)
    {
        Graphics graphics = Graphics.FromImage(target);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        Pen pen = new Pen(Color.Black);
        SolidBrush pointBrush = new SolidBrush(displayProps.pointsColor);
        PointF point = new PointF(0f, 0f);
        PointF previousPoint = new PointF(0f, 0f);
        Font safeFont = Utils.GetSafeFont(20f);
        SolidBrush multiplierBrush = new SolidBrush(displayProps.multiplierColor);
        LPoint[] points = frame.Points;
        if (points.Length == 0)
        {
            graphics.Dispose();
            pen.Dispose();
            pointBrush.Dispose();
            multiplierBrush.Dispose();
            safeFont.Dispose();
            return;
        }

        // The loop runs points.Length + 1 steps, so the last step returns to index 0 and closes
        // the loop. For example, 3 points visit 0, 1, 2, 0. Step 0 only records the start, so
        // point 0 is marked during the closing step.
        for (int i = 0; i <= points.Length; ++i)
        {
            int index = i;
            if (index == points.Length)
            {
                index = 0;
            }

            point.X = points[index].x;
            point.Y = points[index].y;
            ToScreen(ref point);
            if (i == 0)
            {
                previousPoint = point;
                continue;
            }

            if (displayProps.drawPoints)
            {
                pointBrush.Color = displayProps.pointsColor;
                SizeF size = displayProps.pointSize;
                // Blank points are drawn grey, and the selected point's colour and size override
                // both the normal and the blank look.
                if (points[index].IsBlank)
                {
                    pointBrush.Color = Color.FromArgb(96, 96, 96);
                }

                if (index == selectedIndex)
                {
                    pointBrush.Color = displayProps.selectedPointColor;
                    size = displayProps.selectedPointSize;
                }

                graphics.FillRectangle(pointBrush, point.X - size.Width / 2f, point.Y - size.Height / 2f, size.Width,
                    size.Height);
            }

            if (displayProps.drawMultipliers)
            {
                PointF location = point;
                multiplierBrush.Color = (points[index].IsBlank ? displayProps.blankMultiplierColor : displayProps.multiplierColor);
                // Labels of blank points are raised 10 pixels, and a multiplier of 1 gets no
                // label.
                if (points[index].IsBlank)
                {
                    location.Y -= 10f;
                }

                if (points[index].multiplier != 1)
                {
                    graphics.DrawString(points[index].multiplier.ToString(), safeFont, multiplierBrush, location);
                }
            }

            if (points[index].IsBlank)
            {
                pen.Color = Color.FromArgb(96, 96, 96);
                pen.DashStyle = DashStyle.Dot;
            }
            else
            {
                pen.Color = Color.FromArgb(points[index].r, points[index].g, points[index].b);
                pen.DashStyle = DashStyle.Solid;
            }

            graphics.DrawLine(pen, previousPoint, point);
            previousPoint = point;
        }

        graphics.Dispose();
        pen.Dispose();
        pointBrush.Dispose();
        multiplierBrush.Dispose();
        safeFont.Dispose();
    }

    /// <summary>
    /// A right click resets zoom and pan. A left click on a point selects it and returns false. A
    /// left click elsewhere keeps the old selection, starts panning and returns true. Other buttons
    /// do nothing.
    /// </summary>
    public bool OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            zoom = 1f;
            offset = new PointF(0f, 0f);
            return false;
        }

        if (e.Button != MouseButtons.Left)
        {
            return false;
        }

        panStart = new Point(e.X, e.Y);
        int previousIndex = selectedIndex;
        if (SelectPointAt(panStart))
        {
            return false;
        }

        // SelectPointAt clears the selection on a miss, so the previous selection is restored
        // here.
        selectedIndex = previousIndex;
        lastPanPoint = panStart;
        panning = true;
        return true;
    }

    /// <summary>
    /// Undoes the previous move's contribution and then applies the displacement from panStart. The
    /// net effect subtracts ten times the movement since the last event, so moving 3 pixels right
    /// lowers offset.X by 30.
    /// </summary>
    public void OnMouseMove(MouseEventArgs e)
    {
        if (!panning)
        {
            return;
        }

        offset.X += 10f * (float)(lastPanPoint.X - panStart.X);
        offset.Y += 10f * (float)(lastPanPoint.Y - panStart.Y);
        offset.X -= 10f * (float)(e.X - panStart.X);
        offset.Y -= 10f * (float)(e.Y - panStart.Y);
        lastPanPoint = new Point(e.X, e.Y);
    }

    public void OnMouseUp(MouseEventArgs e)
    {
        panning = false;
    }

    /// <summary>
    /// A positive delta adds delta/5, so 10 takes a zoom of 1 to 3. A delta of -10 divides the zoom
    /// by 3.
    /// </summary>
    public void OnMouseWheel(short delta)
    {
        // A negative delta divides the zoom instead, so it stays positive.
        zoom = delta >= 0 ? zoom + delta / 5f : zoom / (1f - delta / 5f);
    }

    /// <summary>
    /// Picks the first point in list order whose screen position lies within 10 pixels on both
    /// axes, a 20x20 box, rather than the nearest point.
    /// </summary>
    private bool SelectPointAt(Point location)
    {
        selectedIndex = -1;
        if (frame == null || frame.TotalNumberOfPoints == 0)
        {
            return false;
        }

        LPoint[] points = frame.Points;
        PointF point = new PointF(0f, 0f);
        for (int i = 0; i < points.Length; ++i)
        {
            point.X = points[i].x;
            point.Y = points[i].y;
            ToScreen(ref point);
            float dx = Math.Abs(point.X - (float)location.X);
            float dy = Math.Abs(point.Y - (float)location.Y);
            if (dx < 10f && dy < 10f)
            {
                selectedIndex = i;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Subtracts the pan, applies the zoom and adds 32768 so that frame coordinate 0 falls
    /// mid-range, then scales the 65536 range to the bitmap width. Y is negated so larger frame Y
    /// is drawn higher, and both axes use the width so the view stays square before Y is recentred
    /// vertically. For example, on an 800x600 bitmap with no pan and zoom 1, frame point (0,0) maps
    /// to (400, 400-400+300) = (400, 300).
    /// </summary>
    private void ToScreen(ref PointF point)
    {
        point.X = (point.X - offset.X) * zoom + 32768f;
        point.X = point.X / 65536f * (float)bitmap.Width;
        point.Y = (0f - point.Y - offset.Y) * zoom + 32768f;
        point.Y = point.Y / 65536f * (float)bitmap.Width;
        point.Y = point.Y - (float)(bitmap.Width / 2) + (float)(bitmap.Height / 2);
    }

    /// <summary>
    /// True only when a frame exists and the index falls inside its point array.
    /// </summary>
    private bool HasSelection()
    {
        if (!HasFrame())
        {
            return false;
        }

        if (0 <= selectedIndex && selectedIndex < frame.Points.Length)
        {
            return true;
        }

        return false;
    }

    private bool HasFrame()
    {
        if (frame == null)
        {
            return false;
        }

        return true;
    }
}
