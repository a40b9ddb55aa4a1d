/// <summary>
/// Shows the About window modally; Execute returns once the window is closed.
/// </summary>
internal sealed class ShowAboutCommand : CommandBase
{
    public ShowAboutCommand()
    {
    }

    public override void Execute()
    {
        Reactivo.GUI.Dialogs.AboutWindow ws = new Reactivo.GUI.Dialogs.AboutWindow();

        ws.ShowDialog();
    }
}
