// Stand-in for a Nanoleaf controller (a device), for tests: the HTTP API NanoleafHandler calls and a UDP receiver for streamed panel colours, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs.Devices
{
    public sealed class NanoleafPanel
    {
        public int Id, X, Y, O;
        public NanoleafPanel(int id, int x, int y, int o) { Id = id; X = x; Y = y; O = o; }
    }

    /// <summary>One streamed panel colour: panel id, R, G, B, W.</summary>
    public sealed class NanoleafPanelColor
    {
        public int PanelId;
        public byte R, G, B, W;
    }

    public sealed class NanoleafControllerStandIn : IDisposable
    {
        readonly HttpListener http = new HttpListener();
        readonly UdpClient udp;
        readonly Thread httpThread, udpThread;
        readonly List<List<NanoleafPanelColor>> frames = new List<List<NanoleafPanelColor>>();
        volatile bool running = true;
        volatile bool pairing;

        public string Token { get; set; } = "standintoken01";
        public string Name { get; set; } = "Stand-in Nanoleaf";
        public string SerialNo { get; set; } = "S0000001";
        public int SideLength { get; set; } = 150;
        public List<NanoleafPanel> Panels { get; } = new List<NanoleafPanel>
        {
            new NanoleafPanel(11, 0, 0, 0), new NanoleafPanel(22, 75, 43, 60), new NanoleafPanel(33, 150, 0, 0)
        };
        public bool IsOn { get; private set; }
        public string SelectedEffect { get; private set; }
        /// <summary>extControlVersion the last stream-mode request asked for (null before one).</summary>
        public string StreamVersionAsked { get; private set; }
        public int HttpPort { get; }
        public int UdpPort { get; }

        /// <summary>HTTP on 127.0.0.1:httpPort (the handler uses 16021), UDP stream receiver on 127.0.0.1:udpPort (0: any).</summary>
        public NanoleafControllerStandIn(int httpPort = 16021, int udpPort = 0)
        {
            HttpPort = httpPort;
            http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            http.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            udp.Client.ReceiveTimeout = 200;
            UdpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            httpThread = new Thread(ServeHttp) { IsBackground = true, Name = "NanoleafStandIn HTTP" };
            udpThread = new Thread(ReceiveUdp) { IsBackground = true, Name = "NanoleafStandIn UDP" };
            httpThread.Start();
            udpThread.Start();
        }

        /// <summary>Like holding the controller's power button: POST /api/v1/new hands out the token from now on.</summary>
        public void AllowPairing() { pairing = true; }

        /// <summary>Waits until at least <paramref name="count"/> stream packets came (or the timeout
        /// passed) and returns a copy of all received so far, each the panel colours of one packet.</summary>
        public List<List<NanoleafPanelColor>> WaitForFrames(int count, int timeoutMs = 5000)
        {
            return Received.WaitFor(frames, count, timeoutMs);
        }

        void ServeHttp()
        {
            while (running)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception) { }
                finally { ctx.Response.Close(); }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string body;
            using (var rd = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = rd.ReadToEnd();
            string method = ctx.Request.HttpMethod, path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            string api = "/api/v1/" + Token;

            if (method == "POST" && path == "/api/v1/new")
            {
                if (pairing) Reply(ctx, 200, "{\"auth_token\":\"" + Token + "\"}");
                else Reply(ctx, 403, null);
            }
            else if (path != api && !path.StartsWith(api + "/"))
                Reply(ctx, path.StartsWith("/api/v1/") ? 401 : 404, null);
            else if (method == "GET" && path == api)
                Reply(ctx, 200, "{\"name\":\"" + Name + "\",\"serialNo\":\"" + SerialNo + "\"}");
            else if (method == "GET" && path == api + "/panelLayout/layout")
                Reply(ctx, 200, LayoutJson());
            else if (method == "PUT" && path == api + "/state" && Value(body, "value") != null)
            {
                IsOn = Value(body, "value") == "true";
                Reply(ctx, 204, null);
            }
            else if (method == "PUT" && path == api + "/effects" && Value(body, "animType") == "extControl")
            {
                // Only a v1 request is answered with the UDP address; for v2 the controller replies with no body.
                StreamVersionAsked = Value(body, "extControlVersion");
                if (StreamVersionAsked != "v1") Reply(ctx, 204, null);
                else Reply(ctx, 200, "{\"streamControlIpAddr\":\"127.0.0.1\",\"streamControlPort\":\"" + UdpPort + "\",\"streamControlProtocol\":\"udp\"}");
            }
            else if (method == "PUT" && path == api + "/effects" && Value(body, "select") != null)
            {
                SelectedEffect = Value(body, "select");
                Reply(ctx, 204, null);
            }
            else
                Reply(ctx, 400, null);
        }

        string LayoutJson()
        {
            var sb = new StringBuilder();
            sb.Append("{\"numPanels\":").Append(Panels.Count).Append(",\"sideLength\":").Append(SideLength).Append(",\"positionData\":[");
            for (int i = 0; i < Panels.Count; i++)
            {
                var p = Panels[i];
                sb.Append(i == 0 ? "" : ",").AppendFormat("{{\"panelId\":{0},\"x\":{1},\"y\":{2},\"o\":{3},\"shapeType\":0}}", p.Id, p.X, p.Y, p.O);
            }
            return sb.Append("]}").ToString();
        }

        /// <summary>Value of a JSON key as plain text (string without quotes, or true/false/number), or null.</summary>
        static string Value(string json, string key)
        {
            var m = Regex.Match(json, "\"" + key + "\"\\s*:\\s*(?:\"([^\"]*)\"|([\\w.-]+))");
            return !m.Success ? null : m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
        }

        static void Reply(HttpListenerContext ctx, int status, string json)
        {
            ctx.Response.StatusCode = status;
            if (json == null)
                return;
            var b = Encoding.UTF8.GetBytes(json);
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
        }

        /// <summary>Stream packets of protocol v1, as NanoleafRenderer builds them: panel count, then per
        /// panel its id, the frame count (1) and per frame R, G, B, W, transition time.</summary>
        void ReceiveUdp()
        {
            while (running)
            {
                byte[] b;
                IPEndPoint from = null;
                try { b = udp.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { return; }
                var frame = new List<NanoleafPanelColor>();
                for (int i = 1, n = 0; n < (b.Length > 0 ? b[0] : 0) && i + 7 <= b.Length; n++)
                {
                    int nFrames = b[i + 1];
                    frame.Add(new NanoleafPanelColor { PanelId = b[i], R = b[i + 2], G = b[i + 3], B = b[i + 4], W = b[i + 5] });
                    i += 2 + 5 * Math.Max(nFrames, 1);
                }
                Received.Add(frames, frame);
            }
        }

        public void Dispose()
        {
            running = false;
            http.Close();
            udp.Close();
            httpThread.Join(1000);
            udpThread.Join(1000);
        }
    }
}
