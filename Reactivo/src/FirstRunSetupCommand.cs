/*
 * Runs a first-start setup only when bank 0 holds no scenes and there are no devices of either
 * kind. The wizard polls the render loop with ItemCollector jobs until nodes are found or about
 * two seconds pass, then asks for an LED count. BuildWorkspace then adds one device with one strip
 * per node, renders, and adds and selects a grabber scene in bank 0. With a non-empty workspace it
 * returns at once, minimizing the main window when AppEnvironment.GetFlag() is true.
 */
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using ValneVio.WPF.GUI;
using System.Threading.Tasks;
using System.Windows;
using Data = Reactivo.Data;

/// <summary>
/// Action that starts the wizard
/// </summary>
internal sealed class FirstRunSetupCommand : CommandBase
{
	/// <summary>
	/// Execute the action
	/// </summary>
    public override void Execute()
	{
		if (!IsWorkspaceEmpty())
		{
			if (AppEnvironment.GetFlag())
			{
				((Window)AppServices.GetMainWindow()).WindowState = WindowState.Minimized;
			}
            return;
        }

        RunWizard();
    }

	/// <summary>
	/// Checks whether the workspace has no scenes and no devices
	/// </summary>
	/// <returns>True if the workspace is empty</returns>
	private bool IsWorkspaceEmpty()
	{
		var banks = AppServices.GetWorkspace().GetElem<Data.WEBanks>();
		// Only bank 0 is checked for scenes, so scenes that sit only in later banks do not make
		// the workspace count as non-empty.
		if (banks.Banks.Count > 0 && banks.Banks[0].Scenes.Count > 0)
		{
            return false;
		}
		if (AppServices.GetWorkspace().GetElem<Data.WEDevices>().Devices.Count > 0)
		{
			return false;
		}
        if (AppServices.GetWorkspace().GetElem<Data.WEDevices3RD>().Devices.Count > 0)
        {
            return false;
        }
        return true;
	}

    /// <summary>
    /// Starts the wizard
    /// </summary>
    private void RunWizard()
    {
        #region Add devices
        Task.Delay(1000).Wait();
        var ADs = new ItemCollector();
        AppServices.GetRenderLoop().Enqueue(ADs);
        var timer2 = new MeasureDuration(true);
        while (true)
        {
            // A collector that finished with no items is replaced by a fresh one so the scan
            // repeats. The loop polls every 100 ms and ends on the first non-empty result or once
            // timer2 reaches 2000 ms.
            if (ADs.IsLoaded())
            {
                if (ADs.GetItems().Count > 0)
                {
                    break;
                }
                ADs = new ItemCollector();
                AppServices.GetRenderLoop().Enqueue(ADs);
            }
            Task.Delay(100).Wait();

            if (timer2.MeasuredTime >= 2000)
            {
                break;
            }
        }
        if (ADs.GetItems().Count == 0)
        {
            MessageBoxUtils.ShowErrorInfo(StringTable.GetString(1176691628), StringTable.GetString(1176691587));
            return;
        }
        var val = 100;
        var dlg = new NumberDialog()
        {
            NumOfDecimalPlaces = 0,
            MinValue = 2,
            MaxValue = 1024,
            DefaultValue = val,
            Value = val,
            Description = StringTable.GetString(1176691304),
            Owner = (Window)AppServices.GetMainWindow()
        };
        var ret = dlg.ShowDialog();
        // Cancelling keeps the default of 100; the dialog limits the value to the range 2 through
        // 1024.
        if (ret == true)
        {
            val = (int)dlg.Value;
        }
        BuildWorkspace(ADs.GetItems(), val);
    }

    /// <summary>
    /// The wizard's work beneath its dialogs: one strip of val LEDs per found node, and a grabber
    /// scene in bank 0, selected.
    /// </summary>
    internal static void BuildWorkspace(System.Collections.Generic.List<DeviceEntry> nodes, int val)
    {
        var WDevices = AppServices.GetWorkspace().GetElem<Data.WEDevices>();
        for (var i = 0; i < nodes.Count; i++)
        {
            var device = nodes[i];
            var DD = new Data.Devices.ReactivoDevice()
            {
                Serial = device.Serial,
                Output = device.Output
            };
            var val2 = 0.5;
            // The vertical position is 0.5 for a single node and is otherwise spread evenly from
            // 1/3 to 2/3, e.g. 3 nodes give 1/3, 0.5 and 2/3.
            if (nodes.Count > 1)
            {
                var f = (double)i / (double)(nodes.Count - 1);
                val2 = (1.0 / 3) + (1.0 / 3) * f;
            }

            var RS = new BezierCurve(AppServices.GetWorkspace().GetElem<Data.WESettings>().NextCurveID);
            var line = new LedLine();
            // Each strip runs horizontally from x 0.25 to 0.75, and the first point carries val -
            // 1 LEDs, e.g. 99 for the default 100.
            line.MoveMainPoint(new System.Windows.Point(.25, val2));
            line.SetLedCount(val - 1);
            RS.GetPoints().Add(line);
            RS.GetPoints().Add(new LedLine(new System.Windows.Point(.75, val2)));
            DD.BG.GetStrokes().Add(RS);
            WDevices.Devices.Add(DD);
        }
        var up = new RenderSceneCommand();
        up.Execute();
        #endregion

        #region Add scene
        var WBanks = AppServices.GetWorkspace().GetElem<Data.WEBanks>();
        // A bank is created when none exists, so the grabber scene always has a bank 0 to go into.
        if (WBanks.Banks.Count == 0)
        {
            WBanks.Banks.Add(new Data.Scenes.Bank());
        }

        var GSS = new Data.Scenes.Grabber.SceneGrabber()
        {
            Name = StringTable.GetString(1176691269)
        };
        WBanks.Banks[0].Scenes.Add(GSS);
        AppServices.GetMainViewModel().UpdateListOfScenes();

        var LS = new SelectSceneCommand();
        LS.SetScene(GSS);
        LS.Execute();
        // finally mark workspace modified so there is prompt to save when exiting.
        AppServices.GetWorkspace().WorkspaceHasChanged = true;
        #endregion
    }

}
