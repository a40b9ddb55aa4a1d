using System.IO;
using System.Linq;
using System.Net;
using Reactivo.Data.Devices.Nanoleaf;
using Reactivo.Data.Devices.Nanoleaf.Communication;
using Reactivo.Data.Frames;
using Reactivo.Data.Scenes.ColorScene;
using Stubs.Devices;
using ValneVio.ArtNet.Poll;
using ValneVio.Performance;
using ValneVio.SystemUtils;
using Xunit;

public class NanoleafTests
{
    [Fact]
    public void Pairing_StoresTheToken_AndTheLayoutGivesTheDeviceItsPanels()
    {
        using (var nl = new NanoleafControllerStandIn())
        {
            nl.AllowPairing();
            var h = new NanoleafHandler { IP = "127.0.0.1" };
            Assert.True(h.TryToConnectToNew());
            Assert.Equal(nl.Token, h.Token);
            Assert.True(h.GetInfo(out dynamic info));
            Assert.Equal(nl.SerialNo, (string)info["serialNo"]);

            var dev = new NanoleafDevice { IP = h.IP, Token = h.Token, Layout = h.GetLayout() };
            Assert.Equal(new[] { 11, 22, 33 }, dev.Layout.positionData.Select(p => p.panelId));
            Assert.Equal(new[] { 75, 43, 60 }, new[] { dev.Layout.positionData[1].X, dev.Layout.positionData[1].Y, dev.Layout.positionData[1].Rotation });
        }
    }

    [Fact]
    public void RefusedPairing_LeavesTheHandlerUnpaired_AndIsLogged()
    {
        string log = Path.Combine(Path.GetTempPath(), "NanoleafTests.log");
        using (new NanoleafControllerStandIn())
        {
            var h = new NanoleafHandler { IP = "127.0.0.1" };
            EZLogger.CreateLogger(log, false, 64);
            try { Assert.False(h.TryToConnectToNew()); }
            finally { EZLogger.CloseLogFileAndLogger(); }
            Assert.False(h.IsConnected);
            Assert.Null(h.GoToStreamMode());
        }
        Assert.Contains("Unable to connect to Nanoleaf, error: Forbidden", File.ReadAllText(log));
    }

    [Fact]
    public void StreamMode_ReplyThatIsNotJsonGivesNoSettings()
    {
        using (var http = new HttpListener())
        {
            http.Prefixes.Add("http://127.0.0.1:16021/");
            http.Start();
            http.GetContextAsync().ContinueWith(t =>
            {
                byte[] body = System.Text.Encoding.ASCII.GetBytes("Service Unavailable");
                t.Result.Response.OutputStream.Write(body, 0, body.Length);
                t.Result.Response.Close();
            });
            Assert.Null(new NanoleafHandler { IP = "127.0.0.1", Token = "standintoken01" }.GoToStreamMode());
        }
    }

    [Fact]
    public void StreamMode_RenderLoopSendsTheSceneColourToEachPanel()
    {
        IPAddress pollAddress = ArtNetPeriodicPoll.PollAddress;
        ArtNetPeriodicPoll.PollAddress = IPAddress.Loopback;
        using (new ArtNetNodeStandIn(4243))
        using (var nl = new NanoleafControllerStandIn())
        {
            var dev = new NanoleafDevice { IP = "127.0.0.1", Token = nl.Token, Serial = nl.SerialNo };
            dev.Layout = new NanoleafHandler { IP = dev.IP, Token = dev.Token }.GetLayout();
            // The frame NanoleafDevice.ConvertToFrame builds (one point per panel); its matrix step needs PresentationCore, absent under Mono.
            var seg = new DFSegment();
            dev.Layout.positionData.ForEach(p => seg.Points.Add(new FramePoint()));
            var frame = new DeviceFrame(dev.ID);
            frame.Curves.Add(new DFCurve(1));
            frame.Curves[0].Segments.Add(seg);

            var loop = new RenderLoop();
            try
            {
                var scene = new SceneRendererAttachment();
                scene.SetScene(new SColor { Color = new ColorRGBW(10, 20, 30) });
                loop.Enqueue(scene);
                var handler = new RenderFrameHandler();
                handler.SetRenderFrame(new RenderFrame { Frames = new[] { frame } });
                handler.SetRenderers(new System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer> { dev.GetRenderer() });
                loop.Enqueue(handler);

                var got = nl.WaitForFrames(2, 10000).Last();
                Assert.Equal(new[] { 11, 22, 33 }, got.Select(c => c.PanelId));
                Assert.All(got, c => Assert.Equal(new byte[] { 10, 20, 30 }, new[] { c.R, c.G, c.B }));
            }
            finally
            {
                loop.Stop();
                ArtNetPeriodicPoll.PollAddress = pollAddress;
            }
        }
    }
}
