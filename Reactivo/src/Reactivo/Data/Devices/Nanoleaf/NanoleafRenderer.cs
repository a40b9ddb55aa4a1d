using Reactivo.Data.Devices.Nanoleaf.Communication;
using Reactivo.Data.Devices.Nanoleaf.Communication.Layout;
using Reactivo.Data.Frames;
using Reactivo.Data.Scenes;
using ValneVio.Ethernet;
using ValneVio.Performance;
using ValneVio.Threads;
using System.Net;

namespace Reactivo.Data.Devices.Nanoleaf
{
    /// <summary>
    /// Nanoleaf Renderer
    /// </summary>
    internal class NanoleafRenderer : IDevice3RDRenderer
    {
        /// <summary>
        /// DeviceIdentifier
        /// </summary>
        public DeviceIdentifier ID { get; set; }

        /// <summary>
        /// IP of the Nanoleaf
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// The Auth-token of the Nanoleaf
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// The Serialnumber of the Nanoleaf
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// The Layout of the Panels
        /// </summary>
        public LayoutNF Layout { get; set; }

        /// <summary>
        /// The CaptureArea of the Panels
        /// </summary>
        public CaptureArea CaptureArea { get; set; }

        /// <summary>
        /// Starts the render process
        /// </summary>
        public void StartRender()
        {
            // Only one connect task is started per renderer.
            if (startStreamTask != null)
            {
                return;
            }
            startStreamTask = new EasyTask();
            // Retries entering stream mode every 100 ms until it succeeds.
            startStreamTask.SleepTime = 100;
            startStreamTask.Tick = InitializeTick;
            startStreamTask.Start(null);
        }

        /// <summary>
        /// Sends the Frame to the Device
        /// </summary>
        /// <param name="fr"></param>
        public void SendFrame(DeviceFrame fr)
        {
            // Frames are dropped until stream mode is up.
            if (udpSocket == null)
            {
                return;
            }

            if (fr == null || fr.Curves.Count == 0 || fr.Curves[0].Segments.Count == 0)
            {
                return;
            }

            //WARNING assumes only for curve and one segment
            var seg = fr.Curves[0].Segments[0];

            buffer.Clear();
            // Packet layout: the panel count, then for each panel its ID, the count 1, R, G, B, W
            // and a transition time.
            buffer.Append((byte)Layout.numPanels);

            ColorRGBW cc = new ColorRGBW(); //current color
            cc.R = 0;
            cc.G = 0;
            cc.B = 0;
            cc.W = 0;
            // Frame points are matched to panels by index, so both lists must use the same
            // positionData order.
            for (int i = 0; i < Layout.numPanels; i++)
            {
                // If the frame has fewer points than numPanels, the loop stops, but the header
                // still states numPanels.
                if (i >= seg.Points.Count)
                {
                    break;
                }
                cc = seg.Points[i].Color;
                byte panelID = (byte)Layout.positionData[i].panelId;
                buffer.Append(panelID);
                buffer.Append((byte)1);
                buffer.Append(cc.R);
                buffer.Append(cc.G);
                buffer.Append(cc.B);
                buffer.Append(cc.W);
                buffer.Append((byte)1); //Transitiontime
            }

            udpSocket.Send(buffer.Array, 0, buffer.UsedLength, ep);
        }

        /// <summary>
        /// Updates the Renderer from a new renderer
        /// </summary>
        /// <param name="drNew"></param>
        public void UpdateToNewData(IDevice3RDRenderer drNew)
        {
            if (!(drNew is NanoleafRenderer))
            {
                return;
            }

            var renderer = (NanoleafRenderer)drNew;

            // A change of IP, token or serial means a different device or different credentials,
            // so the stream is torn down and opened again.
            if (IP != renderer.IP || Token != renderer.Token || Serial != renderer.Serial)
            {
                Close();
                //Different device, then close and reopen
                IP = renderer.IP;
                Token = renderer.Token;
                Serial = renderer.Serial;
                StartStreamMode();
            }

            Layout = renderer.Layout.Clone();
            CaptureArea = renderer.CaptureArea.Clone();
        }

        /// <summary>
        /// Closes the Renderer
        /// </summary>
        public void Close()
        {
            if (udpSocket != null)
            {
                udpSocket.Close();
                udpSocket = null;
            }

            if (startStreamTask != null)
            {
                // Blocks until the connect task has stopped.
                startStreamTask.WaitForFinish();
            }
        }

        /// <summary>
        /// Tring to Connect to the device
        /// </summary>
        /// <param name="context"></param>
        private void InitializeTick(EasyTaskContext context)
        {
            if (StartStreamMode())
            {
                // Ending the task after success stops the 100 ms retries.
                context.ShouldFinish = true;
            }
        }

        /// <summary>
        /// Start the streaming mode for devices
        /// </summary>
        private bool StartStreamMode()
        {
            if (udpSocket != null)
            {
                return true;
            }

            NanoleafHandler nh = new NanoleafHandler();
            nh.Token = Token;
            nh.IP = IP;
            // A null result means the device could not be reached or could not be switched into
            // stream mode.
            StreamModeSettings sms =  nh.GoToStreamMode();

            if (sms == null) //Couldnt connect
            {
                return false;
            }

            var us = new StclUDPSocket();

            // Binds a local port from 10000 upward; if the bind fails, this returns false so the
            // task tries again.
            if (!us.Bind(IPAddress.Any, SocketUtils.GetFreeUDPPort(10000), false))
            {
                us.Close();
                us = null;
                return false;
            }
            ep = new IPEndPoint(sms.IP, sms.Port);

            buffer = new ByteArray();

            // SendFrame checks only udpSocket, so ep and buffer must be ready before it is set.
            udpSocket = us; //WARNING needs to be set last
            ValneVio.SystemUtils.EZLogger.Info("Nanoleaf: Stream mode started!");
            return true;
        }

        private EasyTask startStreamTask = null; //Task to establish a connection with the Nanoleaf
        private StclUDPSocket udpSocket = null;
        private IPEndPoint ep = null;
        ByteArray buffer = new ByteArray();
    }
}
