/*
 * Carries the Direct3D device, its context, the viewport size and the current render and depth
 * views into scene code.
 */
using SharpDX.Direct3D11;

namespace Reactivo.GUI.Preview
{
    class D3DDrawArgs
    {
        public D3DDrawArgs()
        {
        }

        public Device1 Device { get; set; }
        public DeviceContext1 Context { get; set; }

        public float Width { get; set; }
        public float Height { get; set; }

        public DepthStencilView DSV { get; set; }
        public RenderTargetView RTV { get; set; }
    }
}
