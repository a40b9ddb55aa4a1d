using Reactivo.GUI.Settings;

/// <summary>
/// Opens settings window
/// </summary>
internal sealed class OpenSettingsCommand : CommandBase
{
	/// <summary>
	/// Executes the menu item
	/// </summary>
	public override void Execute()
	{
        ValneVio.SystemUtils.EZLogger.LogFunctionNameInfo();
        var window = new SettingsWindow();
		window.Owner = AppServices.GetMainWindow();
		window.ShowDialog();
		// Marked as changed even if the dialog was cancelled.
		AppServices.GetWorkspace().WorkspaceHasChanged = true;
    }
}
