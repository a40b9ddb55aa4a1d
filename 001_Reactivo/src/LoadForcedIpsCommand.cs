/// <summary>
/// Reloads the ini, starts a new render loop and queues the forced IP list to it.
/// </summary>
internal sealed class LoadForcedIpsCommand : CommandBase
{
    public LoadForcedIpsCommand()
    {
    }

    public override void Execute()
    {
        ValneVio.SystemUtils.EZLogger.LogFunctionNameInfo();

        new LoadIniCommand().Execute();

        // Replaces the render loop; it must happen after the ini load and before GetRenderLoop
        // below.
        AppServices.SetRenderLoop(new RenderLoop());

        Reactivo.Data.IniFileItems.ProgramIniItems items =
            AppServices.GetIniItems().GetItem<Reactivo.Data.IniFileItems.ProgramIniItems>();

        RenderLoop loop = AppServices.GetRenderLoop();

        ForcedIpsPanel panel =
            new ForcedIpsPanel();
        panel.SetForcedIps(items.ForcedIPs);
        loop.Enqueue(panel);
    }
}
