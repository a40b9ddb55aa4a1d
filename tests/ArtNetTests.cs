using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Reactivo.Data;
using Reactivo.Data.Devices;
using Reactivo.Data.IniFileItems;
using Reactivo.Data.Scenes.ColorScene;
using Stubs.Devices;
using ValneVio.ArtNet.Poll;
using ValneVio.Performance;
using Xunit;

public class ArtNetTests
{
    private static readonly byte[] ThreeLeds = { 10, 20, 30, 10, 20, 30, 10, 20, 30 };

    // Makes a strip of 3 LEDs the only device of the workspace and fills it with one colour in the loop.
    private static void ShowStrip(RenderLoop loop, int serial, int output)
    {
        var stroke = new BezierCurve();
        stroke.GetPoints().Add(new LedLine(new Point(0, 0)));
        stroke.GetPoints().Add(new LedLine(new Point(30, 0)));
        stroke.GetPoints()[0].SetLedCount(3);
        var device = new ReactivoDevice { Serial = serial, Output = output };
        device.BG.GetStrokes().Add(stroke);
        var devices = AppServices.GetWorkspace().GetElem<WEDevices>().Devices;
        devices.Clear();
        devices.Add(device);
        new RenderSceneCommand().Execute();
        var scene = new SceneRendererAttachment();
        scene.SetScene(new SColor { Color = new ColorRGBW(10, 20, 30) });
        loop.Enqueue(scene);
    }

    private static List<DeviceEntry> Discover(ArtNetNodeStandIn node, int waitMs, bool startAgain = false)
    {
        ArtNetPeriodicPoll.PollAddress = IPAddress.Loopback;
        var scanner = new ArtNetNodeScanner();
        scanner.Start();
        if (startAgain)
            scanner.Start();
        try
        {
            for (int i = 0; i < waitMs / 100 && scanner.GetNodes().Count == 0; i++)
                Thread.Sleep(100);
            return scanner.GetNodes();
        }
        finally
        {
            scanner.Stop();
            node.Dispose();
            ArtNetPeriodicPoll.PollAddress = IPAddress.Broadcast;
        }
    }

    [Fact]
    public void StripOfWorkspace_ReachesDiscoveredNodeAsArtDmx()
    {
        ArtNetPeriodicPoll.PollAddress = IPAddress.Loopback;
        using (var node = new ArtNetNodeStandIn(123456) { Output = 2, Universes = new[] { 5 } })
        {
            var loop = new RenderLoop();
            AppServices.SetRenderLoop(loop);
            try
            {
                ShowStrip(loop, 123456, 2);
                ArtDmxPacket p = node.WaitForDmx(1, 8000).Last();
                Assert.Equal(5, p.Universe);
                Assert.Equal(512, p.Length);
                Assert.Equal(ThreeLeds, p.Data.Take(9));
            }
            finally
            {
                loop.Stop();
                ArtNetPeriodicPoll.PollAddress = IPAddress.Broadcast;
            }
        }
    }

    [Fact]
    public void Discovery_ListsNodeWithSerialOutputAddressAndUniverses()
    {
        DeviceEntry e = Assert.Single(Discover(new ArtNetNodeStandIn(123456) { Output = 3, Universes = new[] { 7 } }, 5000));
        Assert.Equal(123456, e.Serial);
        Assert.Equal(3, e.Output);
        Assert.Equal(IPAddress.Loopback, e.GetAddress());
        Assert.Equal(new[] { 7 }, e.GetChannels());
    }

    [Fact]
    public void Discovery_ListsNodeAfterTheScannerIsStartedAgain()
    {
        Assert.Single(Discover(new ArtNetNodeStandIn(123456) { Output = 3, Universes = new[] { 7 } }, 5000, true));
    }

    [Fact]
    public void Discovery_SkipsReplyWhoseSerialDoesNotParse()
    {
        Assert.Empty(Discover(new ArtNetNodeStandIn(0) { LongName = "E131Box_12\0Serial #:123" }, 3000));
    }

    [Fact]
    public void ForcedIpAndPollAddressFromIni_SendSerialsFramesToForcedAddress()
    {
        // Window geometry holds WPF types, which Mono lacks.
        AppServices.GetIniItems().Items.RemoveAll(i => i.Name == "MetroWindow");
        ProgramIniItems items = AppServices.GetIniItems().GetItem<ProgramIniItems>();
        items.ForcedIPs.Clear();
        items.ForcedIPs.Add(new ForcedIP { Serial = 654321, IPAddress = "127.0.0.1" });
        items.ArtNetPollAddress = "127.0.0.2";
        new SaveIniCommand().Execute();
        items.ForcedIPs.Clear();
        items.ArtNetPollAddress = string.Empty;
        // Discovery polls an address where no node listens, so only the forced address leads to the node.
        using (var node = new ArtNetNodeStandIn(654321))
        {
            new LoadForcedIpsCommand().Execute();
            RenderLoop loop = AppServices.GetRenderLoop();
            try
            {
                Assert.Equal(IPAddress.Parse("127.0.0.2"), ArtNetPeriodicPoll.PollAddress);
                ShowStrip(loop, 654321, 1);
                ArtDmxPacket p = node.WaitForDmx(1, 5000).Last();
                Assert.Equal(0, p.Universe);
                Assert.Equal(ThreeLeds, p.Data.Take(9));
            }
            finally
            {
                loop.Stop();
                ArtNetPeriodicPoll.PollAddress = IPAddress.Broadcast;
                items.ForcedIPs.Clear();
                items.ArtNetPollAddress = string.Empty;
                new SaveIniCommand().Execute();
            }
        }
    }
}
