using System.IO;
using System.Linq;
using System.Threading;
using Reactivo.Data.Devices;
using Reactivo.Data.IniFileItems;
using ValneVio.SystemUtils;
using Xunit;

public class StartTests
{
    [Fact]
    public void Initialize_CountsTheRunAndLeadsToTheLogFile()
    {
        AppEnvironment.Initialize();
        int before = int.Parse(File.ReadAllText(AppEnvironment.GetCounterFilePath()));
        AppEnvironment.Initialize();
        Assert.Equal((before + 1) % 100, int.Parse(File.ReadAllText(AppEnvironment.GetCounterFilePath())));

        EZLogger.CreateLogger(AppEnvironment.GetLogFilePath(), false, 65535u);
        EZLogger.Info("RunningProgram");
        EZLogger.CloseLogFileAndLogger();
        Assert.Contains("RunningProgram", File.ReadAllText(AppEnvironment.GetLogFilePath()));
    }

    [Fact]
    public void DisconnectDeviceArgument_SetsTestMode()
    {
        AppEnvironment.SetFlag(false);
        AppEnvironment.ApplyArguments(new[] { "-s" });
        Assert.False(AppEnvironment.GetFlag());
        AppEnvironment.ApplyArguments(new[] { "-s", "-DisconnectDevice" });
        Assert.True(AppEnvironment.GetFlag());
        // Drive paths are values, not flags, so two of them with the same tail start the program.
        AppEnvironment.SetFlag(false);
        AppEnvironment.ApplyArguments(new[] { @"C:\a", @"D:\a", "-DisconnectDevice" });
        Assert.True(AppEnvironment.GetFlag());
    }

    private class Probe : IFrameSink
    {
        public readonly ManualResetEventSlim Submitted = new ManualResetEventSlim();
        public void Submit(RenderSession session) { Submitted.Set(); }
    }

    [Fact]
    public void LoadForcedIps_LeavesARunningRenderLoopAndTheIniForcedIps()
    {
        // Window geometry holds WPF types, which Mono lacks.
        AppServices.GetIniItems().Items.RemoveAll(i => i.Name == "MetroWindow");
        ProgramIniItems items = AppServices.GetIniItems().GetItem<ProgramIniItems>();
        items.ForcedIPs.Clear();
        items.ForcedIPs.Add(new ForcedIP { Serial = 4242, IPAddress = "127.0.0.1" });
        new SaveIniCommand().Execute();
        items.ForcedIPs.Clear();

        ValneVio.ArtNet.Poll.ArtNetPeriodicPoll.PollAddress = System.Net.IPAddress.Loopback;
        new LoadForcedIpsCommand().Execute();
        RenderLoop loop = AppServices.GetRenderLoop();
        try
        {
            ForcedIP ip = AppServices.GetIniItems().GetItem<ProgramIniItems>().ForcedIPs.Single(f => f.Serial == 4242);
            Assert.Equal("127.0.0.1", ip.IPAddress);
            Probe probe = new Probe();
            loop.Enqueue(probe);
            Assert.True(probe.Submitted.Wait(5000));
        }
        finally
        {
            loop.Stop();
        }
    }
}
