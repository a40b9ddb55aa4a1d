/*
 * Builds one render frame from the Reactivo devices and the third-party devices of the workspace,
 * and queues it on the render loop together with the renderer of each third-party device.
 */
using Reactivo.Data.Devices;
using Reactivo.Data;
using Reactivo.Data.Frames;
using System.Collections.Generic;
using System.Linq;

internal sealed class RenderSceneCommand : CommandBase
{
    public override void Execute()
    {
        WEDevices devices = AppServices.GetWorkspace().GetElem<WEDevices>();
        List<DeviceFrame> frames = new List<DeviceFrame>();
        devices.Devices.ForEach(delegate(ReactivoDevice device)
        {
            frames.Add(device.ConvertToFrame());
        });
        WEDevices3RD devices3rd = AppServices.GetWorkspace().GetElem<WEDevices3RD>();
        // Third-party devices may return no frame and those are left out, while Reactivo frames
        // are added without a check and come first in the array.
        devices3rd.Devices.ForEach(delegate(IDevice3RD device)
        {
            DeviceFrame deviceFrame = device.ConvertToFrame();
            if (deviceFrame != null)
            {
                frames.Add(deviceFrame);
            }
        });
        List<IDevice3RDRenderer> renderers = new List<IDevice3RDRenderer>();
        // Renderers come from every third-party device, including ones whose frame was skipped
        // above.
        devices3rd.Devices.ForEach(delegate(IDevice3RD device)
        {
            renderers.Add(device.GetRenderer());
        });
        RenderLoop renderLoop = AppServices.GetRenderLoop();
        RenderFrameHandler renderer = new RenderFrameHandler();
        renderer.SetRenderFrame(new RenderFrame
        {
            Frames = frames.ToArray()
        });
        renderer.SetRenderers(renderers);
        renderLoop.Enqueue(renderer);
    }
}
