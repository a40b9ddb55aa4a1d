// Stand-in for StclSharpDX's D3DApplicationInControl: a swap chain, render target and depth buffer on a Windows Forms control's window.
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

namespace StclSharpDX
{
    public abstract class D3DApplicationInControl : IDisposable
    {
        private SwapChain swapChain;
        private Texture2D depthBuffer;

        public DeviceManager DeviceManager { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public RenderTargetView RenderTargetView { get; private set; }
        public DepthStencilView DepthStencilView { get; private set; }

        public bool IsInitialized => swapChain != null;

        /// <summary>
        /// Creates the device, a swap chain on the window handle and the views for its size, then
        /// lets the application build its own device resources.
        /// </summary>
        public void Initialize(IntPtr windowHandle, int width, int height)
        {
            DeviceManager = new DeviceManager();
            DeviceManager.Initialize();
            Width = Math.Max(1, width);
            Height = Math.Max(1, height);
            using (var dxgiDevice = DeviceManager.Direct3DDevice.QueryInterface<SharpDX.DXGI.Device>())
            using (var adapter = dxgiDevice.Adapter)
            using (var factory = adapter.GetParent<Factory>())
            {
                swapChain = new SwapChain(factory, DeviceManager.Direct3DDevice, new SwapChainDescription
                {
                    BufferCount = 1,
                    ModeDescription = new ModeDescription(Width, Height, new Rational(60, 1), Format.B8G8R8A8_UNorm),
                    IsWindowed = true,
                    OutputHandle = windowHandle,
                    SampleDescription = new SampleDescription(1, 0),
                    SwapEffect = SwapEffect.Discard,
                    Usage = Usage.RenderTargetOutput
                });
            }
            CreateSizeDependentResources();
            CreateDeviceDependentResources(DeviceManager);
        }

        protected virtual void CreateDeviceDependentResources(DeviceManager deviceManager)
        {
        }

        public void Resize(int width, int height)
        {
            if (!IsInitialized)
                return;
            Width = Math.Max(1, width);
            Height = Math.Max(1, height);
            ReleaseSizeDependentResources();
            swapChain.ResizeBuffers(1, Width, Height, Format.B8G8R8A8_UNorm, SwapChainFlags.None);
            CreateSizeDependentResources();
        }

        public abstract void Render();

        public void Present()
        {
            // No wait for vertical sync: the caller paces the frames on the GUI thread.
            swapChain?.Present(0, PresentFlags.None);
        }

        private void CreateSizeDependentResources()
        {
            Device device = DeviceManager.Direct3DDevice;
            using (var backBuffer = swapChain.GetBackBuffer<Texture2D>(0))
                RenderTargetView = new RenderTargetView(device, backBuffer);
            depthBuffer = new Texture2D(device, new Texture2DDescription
            {
                Width = Width,
                Height = Height,
                ArraySize = 1,
                MipLevels = 1,
                Format = Format.D24_UNorm_S8_UInt,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                BindFlags = BindFlags.DepthStencil
            });
            DepthStencilView = new DepthStencilView(device, depthBuffer);
            var context = DeviceManager.Direct3DContext;
            context.OutputMerger.SetTargets(DepthStencilView, RenderTargetView);
            context.Rasterizer.SetViewport(0, 0, Width, Height);
        }

        private void ReleaseSizeDependentResources()
        {
            DeviceManager.Direct3DContext.OutputMerger.SetTargets((RenderTargetView)null);
            RenderTargetView?.Dispose();
            DepthStencilView?.Dispose();
            depthBuffer?.Dispose();
            RenderTargetView = null;
            DepthStencilView = null;
            depthBuffer = null;
        }

        public virtual void Dispose()
        {
            if (IsInitialized)
                ReleaseSizeDependentResources();
            swapChain?.Dispose();
            swapChain = null;
            DeviceManager?.Dispose();
            DeviceManager = null;
        }
    }
}
