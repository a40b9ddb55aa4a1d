using ValneVio.SystemUtils;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Canvas that renders 3D devices from 3rd party applications
/// </summary>
internal sealed class DeviceRenderHub : OutputDevice
{
    /// <summary>
    /// Scanner of ArtNet nodes
    /// </summary>
    private ArtNetNodeScanner previewLEDBoard;
    /// <summary>
    /// Renderers of 3D devices
    /// </summary>
    private System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer> _3DDevices = new System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer>();

    public System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer> GetRenderers()
    {
        return _3DDevices;
    }

    /// <summary>
    /// Get node scanner
    /// </summary>
    /// <returns>Node scanner</returns>
    public ArtNetNodeScanner GetSession()
    {
        return previewLEDBoard;
    }

    /// <summary>
    /// Set node scanner
    /// </summary>
    public void SetSession(ArtNetNodeScanner value)
    {
        previewLEDBoard = value;
    }

    /// <summary>
    /// Update device list
    /// </summary>
    /// <param name="devices">New device list</param>
    public void UpdateRenderers(System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer> devices)
    {
        // When all IDs match, the existing renderers are updated in place and not restarted.
        if (UpdateExistingRenderers(devices))
        {
            return;
        }

        // Otherwise every old renderer is closed before the new list is started.
        _3DDevices.ForEach(delegate (Reactivo.Data.Devices.IDevice3RDRenderer rend)
        {
            rend.Close();
        });
        _3DDevices.Clear();
        devices.ForEach(delegate (Reactivo.Data.Devices.IDevice3RDRenderer x)
        {
            _3DDevices.Add(x);
        });
        _3DDevices.ForEach(delegate (Reactivo.Data.Devices.IDevice3RDRenderer rend)
        {
            rend.StartRender();
        });
    }

    /// <summary>
    /// Present frame on devices
    /// </summary>
    public void Present(Reactivo.Data.Frames.RenderFrame RFrame)
    {
        // Skips output when no node scanner is set or no reply came in the last 10 minutes (600000
        // ms).
        if (GetSession() == null || MiscSystemUtils.CurrentTimeMs - 10 * 60 * 1000 > GetSession().GetLastReplyMs())
        {
            return;
        }

        if (_3DDevices == null || _3DDevices.Count == 0)
        {
            return;
        }
        // Frames are sent in parallel, so SendFrame may run on several threads at once.
        System.Threading.Tasks.Parallel.ForEach(RFrame.Frames, SendToDevice);
    }

    /// <summary>
    /// Close this renderer
    /// </summary>
    public void Close()
    {
        _3DDevices.ForEach(delegate (Reactivo.Data.Devices.IDevice3RDRenderer rend)
        {
            rend.Close();
        });
        _3DDevices.Clear();
    }



    /// <summary>
    /// Update renderers of devices to new list
    /// </summary>
    /// <param name="DeviceRenderes">New list of device renderers</param>
    /// <returns>True on success, false if renderers of 3rd party devices cannot compared</returns>
    private bool UpdateExistingRenderers(System.Collections.Generic.List<Reactivo.Data.Devices.IDevice3RDRenderer> DeviceRenderes)
    {
        // A different count means the lists differ; a full rebuild follows.
        if (DeviceRenderes.Count != _3DDevices.Count)
        {
            return false;
        }

        bool Same = true;

        DeviceRenderes.ForEach(delegate (Reactivo.Data.Devices.IDevice3RDRenderer rend)
        {
            Reactivo.Data.Devices.IDevice3RDRenderer first = _3DDevices.FirstOrDefault(delegate (Reactivo.Data.Devices.IDevice3RDRenderer x)
            {
                return x.ID == rend.ID;
            });
            if (first == null)
            {
                Same = false;
            }
            else
            {
                // Renderers with matching IDs are updated even if another ID is missing and the
                // list is rebuilt after.
                first.UpdateToNewData(rend);
            }
        });
        return Same;
    }

    /// <summary>
    /// Send frame to device 3rd party device
    /// </summary>
    /// <param name="Device3RDFrame">Device 3rd Party Frame</param>
    private void SendToDevice(Reactivo.Data.Frames.DeviceFrame Device3RDFrame)
    {
        _3DDevices.ForEach(delegate (Reactivo.Data.Devices.IDevice3RDRenderer rend)
        {
            if (rend.ID != Device3RDFrame.ID)
            {
                return;
            }
            rend.SendFrame(Device3RDFrame);
        });
    }
}
