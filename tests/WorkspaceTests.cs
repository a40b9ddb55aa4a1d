using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Reactivo.Data;
using Reactivo.Data.Devices;
using Reactivo.Data.IniFileItems;
using Reactivo.Data.Scenes;
using Reactivo.Data.Scenes.ColorScene;
using Reactivo.Data.Scenes.Grabber;
using Reactivo.GUI.Settings;
using ValneVio.ArtNet.Poll;
using ValneVio.Performance;
using ValneVio.SystemUtils;
using Xunit;

// Workspaces, scenes, banks, hotkeys, INI settings and the first-run wizard (issue 6).
public class WorkspaceTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "WorkspaceTests" + Guid.NewGuid().ToString("N"));
    private readonly RenderLoop previousLoop = AppServices.GetRenderLoop();
    private readonly Workspace ws = AppServices.GetWorkspace();

    public WorkspaceTests()
    {
        Directory.CreateDirectory(dir);
        // As the program's start does: saved scene types are found in its assembly.
        VelveZo.SystemUtils.InheritedFinder.ApplicationAssembly = typeof(Workspace).Assembly;
        // A stopped loop: the commands queue into it and nothing renders.
        System.Net.IPAddress poll = ArtNetPeriodicPoll.PollAddress;
        ArtNetPeriodicPoll.PollAddress = System.Net.IPAddress.Loopback;
        RenderLoop loop = new RenderLoop();
        loop.Stop();
        ArtNetPeriodicPoll.PollAddress = poll;
        AppServices.SetRenderLoop(loop);
        ws.Clear();
        Banks.Add(new Bank());
    }

    public void Dispose()
    {
        ws.Clear();
        Banks.Add(new Bank());
        ws.WorkspaceHasChanged = false;
        AppServices.SetRenderLoop(previousLoop);
        Directory.Delete(dir, true);
    }

    private List<Bank> Banks => ws.GetElem<WEBanks>().Banks;
    private List<ReactivoDevice> Devices => ws.GetElem<WEDevices>().Devices;

    [Fact]
    public void SavedWorkspace_OpensAgainEqual()
    {
        FirstRunSetupCommand.BuildWorkspace(new List<DeviceEntry> { new DeviceEntry { Serial = 11 }, new DeviceEntry { Serial = 12 } }, 30);
        Devices[1].Output = 1;
        Banks.Add(new Bank());
        Banks[1].Scenes.Add(new SColor
        {
            Name = "Red",
            Color = new ColorRGBW(255, 0, 0, 7),
            HotKey = new HotkeyWithModifiers { Key = Key.F5, Modifiers = ModifierKeys.Control | ModifierKeys.Shift },
        });
        string first = Path.Combine(dir, "first.rws"), second = Path.Combine(dir, "second.rws");
        new SaveXmlCommand(first).Execute();

        ws.Clear();
        LoadWorkspaceFileCommand open = new LoadWorkspaceFileCommand(first);
        open.LoadWorkspace();

        Assert.True(open.IsLoaded());
        Assert.Equal(new[] { 11, 12 }, Devices.ConvertAll(d => d.Serial));
        Assert.IsType<SceneGrabber>(Banks[0][0]);
        SColor red = Assert.IsType<SColor>(Banks[1][0]);
        Assert.Equal(new ColorRGBW(255, 0, 0, 7), red.Color);
        Assert.Equal(ModifierKeys.Control | ModifierKeys.Shift, red.HotKey.Modifiers);
        new SaveXmlCommand(second).Execute();
        Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
    }

    [Fact]
    public void UnreadableOrForeignFile_IsRefusedAndLogged_WorkspaceKept()
    {
        Banks[0].Scenes.Add(new SColor { Name = "Kept" });
        string foreign = Path.Combine(dir, "foreign.rws"), broken = Path.Combine(dir, "broken.rws"), log = Path.Combine(dir, "log.txt");
        File.WriteAllText(foreign, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Other><a/></Other>");
        File.WriteAllText(broken, "not a workspace");
        EZLogger.CreateLogger(log, false, 65535u);
        foreach (string file in new[] { foreign, broken })
        {
            LoadWorkspaceFileCommand open = new LoadWorkspaceFileCommand(file);
            open.LoadWorkspace();
            Assert.False(open.IsLoaded());
        }
        EZLogger.CloseLogFileAndLogger();
        Assert.Equal("Kept", Banks[0][0].Name);
        Assert.Contains(foreign, File.ReadAllText(log));
        Assert.Contains(broken, File.ReadAllText(log));
    }

    [Fact]
    public void OpenAfterNoAnswer_LoadsTheFileOnce()
    {
        FirstRunSetupCommand.BuildWorkspace(new List<DeviceEntry> { new DeviceEntry { Serial = 11 }, new DeviceEntry { Serial = 12 } }, 30);
        string file = Path.Combine(dir, "open.rws");
        new SaveXmlCommand(file).Execute();
        ws.WorkspaceHasChanged = true;

        // File > Open after "No": no second question, New clears, the file loads on an empty workspace.
        // Under Mono the hotkey registrar that follows the load can't load WPF's MainWindow.
        Exception e = Record.Exception(() => OpenWorkspaceCommand.Open(file));
        Assert.True(e == null || e is TypeLoadException);

        Assert.Equal(new[] { 11, 12 }, Devices.ConvertAll(d => d.Serial));
        Assert.False(ws.WorkspaceHasChanged);
    }

    [Fact]
    public void CopyPasteAndDelete_ChangeTheBank()
    {
        SColor red = new SColor { Name = "Red", HotKey = new HotkeyWithModifiers { Key = Key.F5, Modifiers = ModifierKeys.Alt } };
        AddSceneCommand add = new AddSceneCommand();
        add.SetScene(red);
        add.Execute();
        new CopySceneCommand().Execute();
        new PasteSceneCommand().Execute();

        Assert.Equal(2, Banks[0].Scenes.Count);
        Scene copy = Banks[0][1];
        Assert.NotSame(red, copy);
        Assert.Equal("Red", copy.Name);
        Assert.False(copy.HotKey.IsUsed);
        SceneAddress selected = AppServices.GetSceneAddressState().GetAddress();
        Assert.Equal(1, selected.SceneIndex);

        DeleteSceneCommand.RemoveScene(ws.GetElem<WEBanks>(), selected, copy);
        Assert.Equal(new List<Scene> { red }, Banks[0].Scenes);
        Assert.Equal(-1, AppServices.GetSceneAddressState().GetAddress().SceneIndex);
        Assert.True(ws.WorkspaceHasChanged);
    }

    [Fact]
    public void IniValues_SavedAreReadBack()
    {
        string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        ProgramIniItems program = AppServices.GetIniItems().GetItem<ProgramIniItems>();
        SettingsIniItems gui = AppServices.GetIniItems().GetItem<SettingsIniItems>();
        string lastFile = program.LastWorkspaceFilename;
        // Window geometry holds WPF types, which Mono lacks.
        List<ValneVio.IniFile.IIniFileItem2> items = AppServices.GetIniItems().Items;
        ValneVio.IniFile.IIniFileItem2 geometry = items.Find(i => i.Name == "MetroWindow");
        items.Remove(geometry);
        try
        {
            // The INI file goes under the local application data folder, here the temp folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            program.LastWorkspaceFilename = Path.Combine(dir, "w.rws");
            program.UseGrid = true;
            program.GridRes = 777;
            gui.BackgroundBrightness = 99;
            new SaveIniCommand().Execute();
            program.LastWorkspaceFilename = "";
            program.UseGrid = false;
            program.GridRes = 1;
            gui.BackgroundBrightness = 1;

            new LoadIniCommand().Execute();

            Assert.Equal(Path.Combine(dir, "w.rws"), program.LastWorkspaceFilename);
            Assert.True(program.UseGrid);
            Assert.Equal(777, program.GridRes);
            Assert.Equal(99, gui.BackgroundBrightness);
            Assert.StartsWith(dir, new ValneVio.IniFile.IniFile2(AppEnvironment.GetSecondaryName(), AppEnvironment.GetSubfolderName(), "Solution").FilePath);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
            if (geometry != null)
                items.Add(geometry);
            program.LastWorkspaceFilename = lastFile;
            program.UseGrid = false;
            program.GridRes = 1920;
            gui.BackgroundBrightness = 255;
        }
    }

    [Fact]
    public void Wizard_BuildsOneStripPerNodeAndASelectedGrabberScene()
    {
        FirstRunSetupCommand.BuildWorkspace(new List<DeviceEntry> { new DeviceEntry { Serial = 21 }, new DeviceEntry { Serial = 22, Output = 3 } }, 50);

        Assert.Equal(new[] { 21, 22 }, Devices.ConvertAll(d => d.Serial));
        Assert.Equal(new[] { 0, 3 }, Devices.ConvertAll(d => d.Output));
        Assert.Equal(1.0 / 3, Devices[0].BG[0][0].GetMainY(), 6);
        Assert.Equal(2.0 / 3, Devices[1].BG[0][1].GetMainY(), 6);
        Assert.NotEqual(Devices[0].BG[0].GetOrAssignCurveId(), Devices[1].BG[0].GetOrAssignCurveId());
        Assert.Equal(50, Devices[0].ConvertToFrame().Curves[0].Segments.Sum(s => s.Points.Count));
        Assert.IsType<SceneGrabber>(Banks[0][0]);
        Assert.Equal(0, AppServices.GetSceneAddressState().GetAddress().SceneIndex);
        Assert.True(ws.WorkspaceHasChanged);
    }
}
