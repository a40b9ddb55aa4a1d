// Stand-in for StclSharpDX's DeviceManager: creates the Direct3D 11.1 device and its immediate context with SharpDX.
using System;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace StclSharpDX
{
    public class DeviceManager : IDisposable
    {
        public Device1 Direct3DDevice { get; private set; }
        public DeviceContext1 Direct3DContext { get; private set; }

        /// <summary>
        /// Throws where Windows has no Direct3D 11.1 (or no d3d11.dll at all).
        /// </summary>
        public void Initialize()
        {
            using (var device = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport))
            {
                Direct3DDevice = device.QueryInterface<Device1>();
            }
            Direct3DContext = Direct3DDevice.ImmediateContext1;
        }

        public void Dispose()
        {
            Direct3DContext?.Dispose();
            Direct3DDevice?.Dispose();
            Direct3DContext = null;
            Direct3DDevice = null;
        }
    }
}
