using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Microsoft.Win32;
using Reactivo.Data;
using Reactivo.Data.Devices;
using Reactivo.Data.Scenes;
using Reactivo.Data.Scenes.ColorScene;
using Reactivo.GUI;
using Reactivo.GUI.Settings;
using Reactivo.GUI.Settings.Undo;
using ValneVio.GUIUtils.UserSettings;
using Xunit;

public class GuiJobsTests
{
    [Fact]
    public void GeneralSettingsForm_KeepsTheChangedValue()
    {
        var frm = new UserSettingsForm();
        frm.Settings.Add(new USCheck { Name = "szUsingXAttribute", Value = false });
        frm.Shown += (s, e) =>
        {
            frm.Controls.OfType<System.Windows.Forms.CheckBox>().Single().Checked = true;
            ((System.Windows.Forms.Button)frm.AcceptButton).PerformClick();
        };

        Assert.Equal(DialogResult.OK, frm.ShowDialog());
        // UserSettingsCommand reads the startup check back from Settings[0].
        Assert.True(((USCheck)frm.Settings[0]).Value);
    }

    [Fact]
    public void StartWithWindows_SetsAndClearsTheRunValue()
    {
        // Under Mono HKCU is a file tree in ~/.mono/registry; Windows always has the Run key.
        const string run = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        Registry.CurrentUser.CreateSubKey(run).Close();
        ToggleStartupCommand.SetStartupEnabled(false);

        new ToggleStartupCommand().Execute();
        Assert.True(ToggleStartupCommand.IsStartupEnabled());
        Assert.EndsWith("\" -s", (string)Registry.CurrentUser.OpenSubKey(run).GetValue(AppEnvironment.GetSecondaryName()));

        new ToggleStartupCommand().Execute();
        Assert.Null(Registry.CurrentUser.OpenSubKey(run).GetValue(AppEnvironment.GetSecondaryName()));
    }

    [Fact]
    public void HotKeyPress_SelectsTheSceneItWasAssignedTo()
    {
        List<Bank> banks = AppServices.GetWorkspace().GetElem<WEBanks>().Banks;
        var saved = banks.ToList();
        RenderLoop savedLoop = AppServices.GetRenderLoop();
        var loop = new RenderLoop();
        loop.Stop();
        AppServices.SetRenderLoop(loop);
        try
        {
            var plain = new SColor { Name = "F5" };
            plain.HotKey = new HotkeyWithModifiers { Key = Key.F5, Modifiers = ModifierKeys.None };
            var assigned = new SColor { Name = "Ctrl+F5" };
            assigned.HotKey = new HotkeyWithModifiers { Key = Key.F5, Modifiers = ModifierKeys.Control };
            var bank = new Bank();
            bank.Scenes.Add(assigned);
            bank.Scenes.Add(plain);
            banks.Clear();
            banks.Add(bank);

            // What MainWindow.SceneHotkey_HotKeyPressed runs for the pressed key.
            var cmd = new OpenSceneByHotKeyCommand();
            cmd.SetHotKey(new HotKey(Key.F5, ModifierKeys.Control, true));
            cmd.Execute();

            Assert.Same(assigned, AppServices.GetMainViewModel().SelectedScene);
        }
        finally
        {
            banks.Clear();
            banks.AddRange(saved);
            AppServices.SetRenderLoop(savedLoop);
        }
    }

    [Fact]
    public void UndoStep_RestoresAMovedPoint()
    {
        var dev = new ReactivoDevice();
        var stroke = new BezierCurve();
        stroke.GetPoints().Add(new LedLine(new Point(0.1, 0.1)));
        dev.BG.GetStrokes().Add(stroke);
        var data = new SettData();
        data.Devices.Add(dev);
        var handler = new UndoStepHandler();

        // As SettContext does: a snapshot before the tool's move, one after it.
        var step = new DataChanged { OldData = data.Clone() };
        stroke.GetPoints()[0].SetMainPointOnly(new Point(0.5, 0.5));
        step.NewData = data.Clone();
        handler.AddStep(step);

        var undone = (DataChanged)handler.Pop();
        Assert.Equal(new Point(0.1, 0.1), undone.OldData.Clone().Devices[0].BG.GetStrokes()[0].GetPoints()[0].GetMainPoint());
        Assert.Equal(new Point(0.5, 0.5), ((DataChanged)handler.Push()).NewData.Devices[0].BG.GetStrokes()[0].GetPoints()[0].GetMainPoint());
    }
}
