/// <summary>
/// Reloads the ini file, applies its poll address when it parses, installs a fresh render loop and
/// queues a ForcedIpsPanel with the ini's forced IP list on that loop. The ini loads first, so both
/// the address and the list come from the new file. An address that does not parse leaves the
/// previous poll address in place.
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

        // A poll address from the ini replaces the broadcast before the new loop starts the scanner.
        System.Net.IPAddress pollAddress;
        if (System.Net.IPAddress.TryParse(AppServices.GetIniItems().GetItem<Reactivo.Data.IniFileItems.ProgramIniItems>().ArtNetPollAddress, out pollAddress))
            ValneVio.ArtNet.Poll.ArtNetPeriodicPoll.PollAddress = pollAddress;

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
