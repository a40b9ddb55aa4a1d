using Reactivo.GUI.Nanoleaf;

/// <summary>
/// Opens the Nanoleaf settings window
/// </summary>
internal sealed class NanoleafSettingsCommand : CommandBase
{
	/// <summary>
	/// Opens the Nanoleaf settings window
	/// </summary>
	public override void Execute()
	{
		var w = new NanoleafSettWindow();
		w.Owner = AppServices.GetMainWindow();
		w.ShowDialog();
		// Runs after the dialog closes, so settings changed there take effect.
		new SceneHotkeyRegistrar().Execute();
	}
}
