using Reactivo.Data.Devices;
using Reactivo.Data;
using Reactivo.Data.Frames;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Builds one render frame from all devices and queues it with the renderers of third-party
/// devices.
/// </summary>
internal sealed class RenderSceneCommand : CommandBase
{
    public override void Execute()
    {
        WEDevices elem = AppServices.GetWorkspace().GetElem<WEDevices>();
        List<DeviceFrame> frames = new List<DeviceFrame>();
        elem.Devices.ForEach(delegate(ReactivoDevice b)
        {
            frames.Add(b.ConvertToFrame());
        });
        WEDevices3RD elem2 = AppServices.GetWorkspace().GetElem<WEDevices3RD>();
        elem2.Devices.ForEach(delegate(IDevice3RD b)
        {
            DeviceFrame deviceFrame = b.ConvertToFrame();
            // Third-party devices may return no frame; those are skipped, yet their renderers are
            // still added below.
            if (deviceFrame != null)
            {
                frames.Add(deviceFrame);
            }
        });
        List<IDevice3RDRenderer> renderers = new List<IDevice3RDRenderer>();
        elem2.Devices.ForEach(delegate(IDevice3RD b)
        {
            renderers.Add(b.GetRenderer());
        });
        RenderLoop elem3 = AppServices.GetRenderLoop();
        RenderFrameHandler renderer = new RenderFrameHandler();
        renderer.SetRenderFrame(new RenderFrame
        {
            Frames = frames.ToArray()
        });
        renderer.SetRenderers(renderers);
        elem3.Enqueue(renderer);
    }
}
