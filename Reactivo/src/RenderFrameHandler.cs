/// <summary>
/// Frame sink carrying a render frame and a list of device renderers: Submit first gives the frame
/// to the session, then hands the list to the session's device render hub. Both values are passed
/// on as they stand when Submit runs.
/// </summary>
internal sealed class RenderFrameHandler : IFrameSink
{
    private Reactivo.Data.Frames.RenderFrame renderFrame;

    private System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer> renderers;

    public RenderFrameHandler()
    {
    }

    public Reactivo.Data.Frames.RenderFrame GetRenderFrame()
    {
        return renderFrame;
    }

    public void SetRenderFrame(Reactivo.Data.Frames.RenderFrame value)
    {
        renderFrame = value;
    }

    public System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer> GetRenderers()
    {
        return renderers;
    }

    public void SetRenderers(System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer> value)
    {
        renderers = value;
    }

    public void Submit(RenderSession session)
    {
        session.SetRenderFrame(GetRenderFrame());
        session.GetDeviceRenderHub().UpdateRenderers(renderers);
    }
}
