/*
 * Captures the desktop of one adapter output on a background loop through DXGI desktop
 * duplication, and hands the latest frame to callers as a CPU buffer. Start builds the Direct3D
 * objects and starts a thread that calls AcquireFrameTickFunc repeatedly. Each tick copies the
 * newest GPU frame into a staging texture and, if the previous image has been taken, maps it and
 * copies its bytes into an unmanaged buffer. GrabData and the tick share that buffer under one
 * lock, with imageUsed as a handshake. Errors tear the objects down, and a later tick rebuilds
 * them. Close stops the thread and frees the GPU objects and the buffer.
 */
using ValneVio.SystemUtils;
using ValneVio.Threads;
using System;
using System.Runtime.InteropServices;

using Device = SharpDX.Direct3D11.Device;
using Factory1 = SharpDX.DXGI.Factory1;
using Bool = SharpDX.Mathematics.Interop.RawBool;

namespace Reactivo.Data.Scenes.Grabber
{
    class DXCaptureThread
    {
        /// <summary>
        /// HResult that the tick treats as having no new frame: it returns quietly instead of
        /// logging and tearing down.
        /// </summary>
        private const int SharpDXTimeout = unchecked((int)0x887A0027);

        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

        /// <summary>
        /// Guards bitmapData and its contents between the capture thread and GrabData callers.
        /// </summary>
        object cs = new object();
        /// <summary>
        /// Starts true so the first captured frame is copied; GrabData sets it to true and the tick
        /// sets it to false after each copy.
        /// </summary>
        bool imageUsed = true;

        public DXCaptureThread()
        {
        }
        SharpDX.DXGI.Factory1 factory1;

        /// <summary>
        /// Gets the adapter instance.
        /// </summary>
        /// <value>The adapter.</value>
        SharpDX.DXGI.Adapter1 adapter1;

        /// <summary>
        /// Gets the device instance.
        /// </summary>
        /// <value>The device.</value>
        SharpDX.Direct3D11.Device device;

        /// <summary>
        /// Gets the output instance.
        /// </summary>
        /// <value>The output.</value>
        SharpDX.DXGI.Output output;

        /// <summary>
        /// Gets the output1 instance.
        /// </summary>
        /// <value>The output1.</value>
        SharpDX.DXGI.Output1 output1;

        int width;
        int height;
        SharpDX.Direct3D11.Texture2DDescription texture2DDescription;
        SharpDX.Direct3D11.Texture2D texture2D;
        SharpDX.DXGI.OutputDuplication outputDuplication;

        /// <summary>
        /// Indices of the last successful initialization; set to -1 after teardown so the next
        /// InitDX call sees a change and rebuilds.
        /// </summary>
        int makeScreenshot_LastDisplayIndexValue;
        int makeScreenshot_LastAdapterIndexValue;

        /// <summary>
        /// Unmanaged copy of the latest frame, allocated with AllocHGlobal and freed on resize or
        /// Close.
        /// </summary>
        GrabBitmapData bitmapData;

        EasyThread captureThread;

        public bool Start()
        {
            EZLogger.LogFunctionNameInfo();
            // A second Start does nothing while the thread exists.
            if (captureThread != null)
            {
                return true;
            }

            // Forced because the stored indices start at 0, equal to the defaults, so a non-forced
            // call would skip setup on a fresh instance.
            if (!InitDX(forcedInitialization: true))
            {
                return false;
            }

            captureThread = new EasyThread();
            captureThread.SleepTime = 20;
            captureThread.TickFunc = AcquireFrameTickFunc;
            captureThread.Start(null);
            return true;
        }

        public void GrabData(DParseBitmapFunc grabberFunc)
        {
            // The callback runs inside the lock, so the tick cannot reallocate or overwrite the
            // buffer while it is being read.
            lock (cs)
            {
                // Marks the image consumed even when no frame exists yet, so the next tick copies
                // one.
                imageUsed = true;
                if (bitmapData == null)
                {
                    return;
                }

                grabberFunc(bitmapData);
            }
        }

        public void Close()
        {
            EZLogger.LogFunctionNameInfo();
            captureThread.WaitForFinish();
            DisposeVariables();
            if (bitmapData != null && bitmapData.Data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(bitmapData.Data);
            }
        }

        private void AcquireFrameTickFunc(EasyTaskContext etc)
        {
            // Non-forced: rebuilds only after DisposeVariables has reset the indices to -1, for
            // example after a failed frame.
            if (!InitDX(forcedInitialization: false))
            {
                return;
            }
            if (width == 0 || height == 0)
            {
                return;
            }
            try
            {
                SharpDX.DXGI.OutputDuplicateFrameInformation result0;
                SharpDX.DXGI.Resource result1;
                // Zero timeout, so the tick never blocks waiting for the desktop to change.
                outputDuplication.AcquireNextFrame(0, out result0, out result1);
                // The frame is copied on the GPU into the CPU-readable staging texture, then
                // released right away.
                using (SharpDX.Direct3D11.Texture2D screenTexture2D = result1.QueryInterface<SharpDX.Direct3D11.Texture2D>())
                    device.ImmediateContext.CopyResource(screenTexture2D, texture2D);

                result1.Dispose();
                outputDuplication.ReleaseFrame();
            }
            catch (SharpDX.SharpDXException ex)
            {
                if (ex.HResult == SharpDXTimeout)
                {
                    return;
                }
                // Any other error drops all Direct3D objects; the next tick re-creates them
                // through InitDX.
                EZLogger.Error(ex.ToString());
                DisposeVariables();
                return;
            }

            // While the caller has not taken the last image, no memory copy is made.
            if (!imageUsed)
            {
                return;
            }
            lock (cs)
            {
                SharpDX.DataBox result;
                result = device.ImmediateContext.MapSubresource(texture2D, 0, SharpDX.Direct3D11.MapMode.Read, SharpDX.Direct3D11.MapFlags.None);

                // Reallocates when the size or row pitch changes; RowPitch may exceed Width × 4,
                // so the buffer holds height × RowPitch bytes, e.g. 1080 rows of 7680 bytes give
                // 8,294,400.
                if (bitmapData == null || bitmapData.Width != width || bitmapData.Height != height || bitmapData.Stride != result.RowPitch)
                {
                    if (bitmapData != null && bitmapData.Data != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(bitmapData.Data);
                    }
                    bitmapData = new GrabBitmapData
                    {
                        Width = width,
                        Height = height,
                        Stride = result.RowPitch,
                        Data = Marshal.AllocHGlobal(height * result.RowPitch)
                    };
                }
                // Copies whole rows including any padding; Stride records the pitch so readers can
                // step row by row.
                CopyMemory(bitmapData.Data, result.DataPointer, (uint)(height * result.RowPitch));
                device.ImmediateContext.UnmapSubresource(texture2D, 0);
                imageUsed = false;
            }
        }

        private bool InitDX(int displayIndex = 0, int adapterIndex = 0, bool forcedInitialization = false)
        {
            bool displayIndexChanged = (makeScreenshot_LastDisplayIndexValue != displayIndex);
            bool adapterIndexChanged = (makeScreenshot_LastAdapterIndexValue != adapterIndex);

            if (displayIndexChanged || adapterIndexChanged || forcedInitialization)
            {
                // Drops any previous objects before rebuilding.
                DisposeVariables();

                try
                {
                    factory1 = new Factory1();
                    adapter1 = factory1.GetAdapter1(adapterIndex);
                    device = new Device(adapter1);

                    // Enables Direct3D multithread protection on the new device.
                    using (var multi = device.QueryInterface<SharpDX.Direct3D11.Multithread>())
                        multi.SetMultithreadProtected(true);

                    output = adapter1.GetOutput(displayIndex);
                    output1 = output.QueryInterface<SharpDX.DXGI.Output1>();
                    // Size comes from the output's desktop bounds, e.g. (0,0) to (1920,1080) gives
                    // 1920 × 1080.
                    width = output1.Description.DesktopBounds.Right - output1.Description.DesktopBounds.Left;
                    height = output1.Description.DesktopBounds.Bottom - output1.Description.DesktopBounds.Top;

                    // Staging usage with CPU read access is what lets MapSubresource read the
                    // copied frame.
                    texture2DDescription = new SharpDX.Direct3D11.Texture2DDescription
                    {
                        CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read,
                        BindFlags = SharpDX.Direct3D11.BindFlags.None,
                        Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                        Width = width,
                        Height = height,
                        OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                        MipLevels = 1,
                        ArraySize = 1,
                        SampleDescription = { Count = 1, Quality = 0 },
                        Usage = SharpDX.Direct3D11.ResourceUsage.Staging
                    };
                    texture2D = new SharpDX.Direct3D11.Texture2D(device, texture2DDescription);

                    outputDuplication = output1.DuplicateOutput(device);

                    SharpDX.DXGI.OutputDuplicateFrameInformation result0;
                    SharpDX.DXGI.Resource result1;
                    // Waits up to 60000 ms for a first frame and releases it, so a duplication
                    // that cannot deliver frames fails here inside the try rather than in the
                    // tick.
                    outputDuplication.AcquireNextFrame(60000, out result0, out result1);
                    result1.Dispose();
                    outputDuplication.ReleaseFrame();

                    // Indices are recorded only after every step has succeeded.
                    makeScreenshot_LastAdapterIndexValue = adapterIndex;
                    makeScreenshot_LastDisplayIndexValue = displayIndex;

                    EZLogger.Info("InitDX width=" + width + " height=" + height);
                }
                catch (Exception ex) when (ex is SharpDX.SharpDXException || ex is DllNotFoundException)
                {
                    // Only SharpDX errors and a missing native library reach here; the objects are
                    // dropped and false is returned, so Start fails or the tick skips.
                    EZLogger.Error("Failed to initialize DXGI! Using GDI.");
                    EZLogger.Error(ex.ToString());
                    DisposeVariables();
                    return false;
                }
            }

            return true;
        }

        public void DisposeVariables()
        {
            // Released in reverse order of creation.
            outputDuplication?.Dispose();
            texture2D?.Dispose();
            output1?.Dispose();
            output?.Dispose();
            device?.Dispose();
            adapter1?.Dispose();
            factory1?.Dispose();

            // -1 matches no requested index, so the next InitDX rebuilds even without forcing.
            makeScreenshot_LastAdapterIndexValue = -1;
            makeScreenshot_LastDisplayIndexValue = -1;
        }
    }
}
