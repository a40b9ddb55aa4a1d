/// <summary>
/// Render-loop item carrying the forced IP list; Submit hands it to the session's Art-Net dispatcher.
/// </summary>
internal sealed class ForcedIpsPanel : IFrameSink
{
    private System.Collections.Generic.List<Reactivo.Data.Devices.ForcedIP> forcedIps;

    public ForcedIpsPanel()
    {
    }

    public System.Collections.Generic.List<Reactivo.Data.Devices.ForcedIP> GetForcedIps()
    {
        return forcedIps;
    }

    public void SetForcedIps(System.Collections.Generic.List<Reactivo.Data.Devices.ForcedIP> value)
    {
        forcedIps = value;
    }

    public void Submit(RenderSession session)
    {
        session.GetStateDisplay().SetForcedIps(forcedIps);
    }
}
