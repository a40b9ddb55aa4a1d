using System.Windows;
using Reactivo.Data;
using Reactivo.Data.Devices;
using Reactivo.GUI.Settings;
using Reactivo.GUI.Settings.Commands;
using Xunit;

public class SettingsUndoTests
{
    [Fact]
    public void UndoStepRestoresMovedPoint()
    {
        var dev = new ReactivoDevice();
        var stroke = new BezierCurve();
        stroke.GetPoints().Add(new LedLine(new Point(0.1, 0.1)));
        dev.BG.GetStrokes().Add(stroke);
        var devices = AppServices.GetWorkspace().GetElem<WEDevices>().Devices;
        devices.Add(dev);
        int i = devices.IndexOf(dev);

        var context = new SettContext();
        context.RunCommand(new Init());
        // A tool moves the point on the shared shapes and reports the action.
        context.BGContext.GetShapes()[i][0].GetPoints()[0].SetMainPointOnly(new Point(0.5, 0.5));
        context.BGContext.RaiseStatusChanged("move");

        context.UndoStepHandler.Pop().ApplyUndo(context);

        Assert.Equal(new Point(0.1, 0.1), context.BGContext.GetShapes()[i][0].GetPoints()[0].GetMainPoint());
    }
}
